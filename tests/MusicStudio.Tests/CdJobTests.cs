using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Adav2.Interop;
using Adav2.Interop.Types;
using CdInfo.Interop;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using Xunit;

namespace MusicStudio.Tests
{
    /// <summary>
    /// The CD jobs (rip, copy, burn) and their disc information, as far as their own classes run without WPF and the engine.
    /// </summary>
    public class CdJobTests
    {
        /// <summary>
        /// The error a failed disc call reports; the engine's own constructor asks the engine.
        /// </summary>
        private static ADAVException adavError(Results code)
        {
            return (ADAVException)Activator.CreateInstance(typeof(ADAVException), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { code, "" }, null);
        }

        // --- Burn audio CD, burn data disc, copy audio CD: a failed burn is explained to the user ---

        [Fact]
        public void FailedBurnsAreExplainedByTheErrorAndTheDrivesLog()
        {
            string illegalMode = "... SENSE: ILLEGAL REQUEST - ILLEGAL MODE FOR THIS TRACK ...";
            Assert.Contains("(Disc at once)", AdavHelper.GetUserErrorMessageForAdavException(adavError(Results.AdavErrorDevice), "Disk At Once:1\n" + illegalMode));
            Assert.Contains("(Track at once)", AdavHelper.GetUserErrorMessageForAdavException(adavError(Results.AdavErrorDevice), "Disk At Once:0\n" + illegalMode));
            Assert.Contains("corrupted or not supported", AdavHelper.GetUserErrorMessageForAdavException(adavError(Results.AdavErrorDevice), "MEDIUM ERROR - WRITE ERROR"));
            Assert.Contains("lower speed", AdavHelper.GetUserErrorMessageForAdavException(adavError(Results.AdavErrorBufferunderrun), ""));
            // Codes without their own text are still read from the log before the general message.
            Assert.Contains("incompatible", AdavHelper.GetUserErrorMessageForAdavException(adavError(Results.E_ABORTED), "INCOMPATIBLE MEDIUM"));
            Assert.Contains("another drive or another disc", AdavHelper.GetUserErrorMessageForAdavException(adavError(Results.E_ABORTED), ""));
        }

        // --- Rip audio CD: disc information ---

        [Fact]
        public void UnknownCountryShortNameIsRejected()
        {
            // AudioCDInfo skips such an entry of the native country list by catching this.
            Assert.Throws<ArgumentException>(() => new AudioCdCountry("QQ"));
        }

        [Fact]
        public void TracksWithoutArtistGetTheDiscsOneArtist()
        {
            // The project's constructor reaches WPF; the disc information only uses its tracks.
            var project = (RipAudioCDProject)RuntimeHelpers.GetUninitializedObject(typeof(RipAudioCDProject));
            project.Tracks = new ObservableCollection<MusicTrack> { new MusicTrack { Title = "One", Artist = "Queen" }, new MusicTrack { Title = "Two" } };
            AppInfo.Project = project;
            ((CdInfoBackgroundWorker)RuntimeHelpers.GetUninitializedObject(typeof(CdInfoBackgroundWorker))).updateUnknownTracks();
            Assert.Equal("Queen", project.Tracks[1].Artist);
        }
    }
}
