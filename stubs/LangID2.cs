// Stand-in for the maker's LangID2 library (not rebuilt): language identifiers over .NET culture data.
using System;
using System.Globalization;
using System.IO;

namespace LangID2.Interop
{
    /// <summary>A language such as "de-DE" (language-COUNTRY).</summary>
    public class LanguageID
    {
        private static string s_blankFlag;

        public LanguageID(string fullId)
        {
            try
            {
                Culture = CultureInfo.GetCultureInfo(fullId ?? string.Empty);
                if (!Culture.IsNeutralCulture && Culture.Name.Length > 0) Region = new RegionInfo(Culture.Name);
            }
            catch (ArgumentException)
            {
                Culture = CultureInfo.InvariantCulture;
            }
        }

        internal CultureInfo Culture { get; }

        internal RegionInfo Region { get; }

        public static LanguageID SystemLanguageID => new LanguageID(CultureInfo.CurrentUICulture.Name);

        public bool IsOk => Culture.Name.Length > 0;

        public string FullID => Culture.Name;

        public string EnglishLanguageName => (Culture.IsNeutralCulture ? Culture : Culture.Parent).EnglishName;

        public string EnglishCountryName => Region?.EnglishName ?? string.Empty;

        /// <summary>No flag images come with the stand-in: every language shows the same blank image.</summary>
        public Uri FlagResourceURI
        {
            get
            {
                if (s_blankFlag == null)
                {
                    string file = Path.Combine(Path.GetTempPath(), "langid2_blankflag.png");
                    if (!File.Exists(file))
                        File.WriteAllBytes(file, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII="));
                    s_blankFlag = file;
                }
                return new Uri(s_blankFlag);
            }
        }
    }
}
