using System;

namespace CdInfo.Interop
{
    /// <summary>
    /// A release country as the native library names it, by its short name (ISO 3166 two-letter
    /// code, or XW, XE, XC, XG, XK, AN, CS, SU and YU for regions and former countries).
    /// </summary>
    public class AudioCdCountry
    {
        /// <summary>
        /// Short names in the order of Country, so the index is the enum value; All has none.
        /// </summary>
        private static readonly string[] ShortNames =
        {
            "XW", "AF", "AX", "AL", "DZ", "AS", "AD", "AO", "AI", "AQ", "AG", "AR", "AM", "AW", "AU", "AT",
            "AZ", "BS", "BH", "BD", "BB", "BY", "BE", "BZ", "BJ", "BM", "BT", "BO", "BQ", "BA", "BW", "BV",
            "BR", "IO", "VG", "BN", "BG", "BF", "BI", "KH", "CM", "CA", "CV", "KY", "CF", "TD", "CL", "CN",
            "CX", "CC", "CO", "KM", "CG", "CK", "CR", "CI", "HR", "CU", "CW", "CY", "CZ", "XC", "CD", "DK",
            "DJ", "DM", "DO", "XG", "EC", "EG", "SV", "GQ", "ER", "EE", "SZ", "ET", "XE", "FK", "FO", "FM",
            "FJ", "FI", "FR", "GF", "PF", "TF", "GA", "GM", "GE", "DE", "GH", "GI", "GR", "GL", "GD", "GP",
            "GU", "GT", "GG", "GN", "GW", "GY", "HT", "HM", "HN", "HK", "HU", "IS", "IN", "ID", "IR", "IQ",
            "IE", "IM", "IL", "IT", "JM", "JP", "JE", "JO", "KZ", "KE", "KI", "XK", "KW", "KG", "LA", "LV",
            "LB", "LS", "LR", "LY", "LI", "LT", "LU", "MO", "MG", "MW", "MY", "MV", "ML", "MT", "MH", "MQ",
            "MR", "MU", "YT", "MX", "MD", "MC", "MN", "ME", "MS", "MA", "MZ", "MM", "NA", "NR", "NP", "NL",
            "AN", "NC", "NZ", "NI", "NE", "NG", "NU", "NF", "MP", "KP", "MK", "NO", "OM", "PK", "PW", "PS",
            "PA", "PG", "PY", "PE", "PH", "PN", "PL", "PT", "PR", "QA", "RE", "RO", "RU", "RW", "BL", "SH",
            "KN", "LC", "MF", "PM", "VC", "WS", "SM", "ST", "SA", "SN", "RS", "CS", "SC", "SL", "SG", "SX",
            "SK", "SI", "SB", "SO", "ZA", "GS", "KR", "SS", "SU", "ES", "LK", "SD", "SR", "SJ", "SE", "CH",
            "SY", "TW", "TJ", "TZ", "TH", "TL", "TG", "TK", "TO", "TT", "TN", "TR", "TM", "TC", "TV", "UG",
            "UA", "AE", "GB", "US", "UM", "UY", "VI", "UZ", "VU", "VA", "VE", "VN", "WF", "EH", "YE", "YU",
            "ZM", "ZW",
        };

        private readonly Country country;

        /// <summary>
        /// Throws ArgumentException for a short name that names no country.
        /// </summary>
        public AudioCdCountry(string shortName)
        {
            int index = Array.IndexOf(ShortNames, shortName);
            if (index < 0)
            {
                throw new ArgumentException("Unknown country short name: '" + shortName + "'", nameof(shortName));
            }
            country = (Country)index;
        }

        private AudioCdCountry(Country country)
        {
            this.country = country;
        }

        public static explicit operator AudioCdCountry(Country country) => new AudioCdCountry(country);

        public static implicit operator Country(AudioCdCountry audioCdCountry) => audioCdCountry.country;
    }
} // CdInfo.Interop
