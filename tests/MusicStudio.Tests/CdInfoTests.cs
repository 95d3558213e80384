using System;
using CdInfo.Interop;
using Xunit;

namespace MusicStudio.Tests
{
    public class CdInfoTests
    {
        [Fact]
        public void CountryShortNamesMapToTheirCountries()
        {
            Assert.Equal(Country.WorldWide, (Country)new AudioCdCountry("XW"));
            Assert.Equal(Country.Europe, (Country)new AudioCdCountry("XE"));
            Assert.Equal(Country.Germany, (Country)new AudioCdCountry("DE"));
            Assert.Equal(Country.UnitedKingdom, (Country)new AudioCdCountry("GB"));
            Assert.Equal(Country.Zimbabwe, (Country)new AudioCdCountry("ZW"));
            // AudioCDInfo compares each country with Country.All to leave the selector out.
            Assert.True(new AudioCdCountry("US") != Country.All);
            Assert.True((AudioCdCountry)Country.All == Country.All);
        }

        [Fact]
        public void UnknownCountryShortNameIsRejected()
        {
            // AudioCDInfo skips such an entry of the native country list by catching this.
            Assert.Throws<ArgumentException>(() => new AudioCdCountry("QQ"));
            Assert.Throws<ArgumentException>(() => new AudioCdCountry(""));
        }
    }
}
