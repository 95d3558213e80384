// Stand-in for the maker's Ash_Lang2 localisation library (not rebuilt): no language file is loaded, every text is the caller's default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LangID2.Interop;

namespace Ash_Lang2.Interop
{
    public static class Lang
    {
        /// <summary>The localised text for key; without language files this is always the given text.</summary>
        public static string _(string key, string text)
        {
            return text;
        }
    }
}

namespace Ash_Lang2
{
    /// <summary>A language file found in a language folder.</summary>
    public class LanguageFile
    {
        internal LanguageFile(LanguageID id, string comment)
        {
            LanguageID = id;
            Comment = comment;
        }

        public LanguageID LanguageID { get; }

        public string NativeName => LanguageID.Culture.Parent.NativeName;

        public string NativeSubName => LanguageID.Region?.NativeName ?? string.Empty;

        public string Comment { get; }
    }

    /// <summary>
    /// Keeps the language folders of each application. A folder holds one file per language named
    /// "&lt;appId&gt;_&lt;language-COUNTRY&gt;.&lt;ext&gt;" (e.g. "CommonCS_de-DE.lng"); English, the language of the
    /// default texts, is always offered.
    /// </summary>
    public static class AshLangManager
    {
        private static readonly Dictionary<string, List<string>> s_folders = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private static LanguageID s_current = new LanguageID("en-US");

        public static event EventHandler LanguageChanged;

        /// <summary>Adds a language folder (a file: URI string) for the application appId.</summary>
        public static void AddEx(string langFolderUri, string appId)
        {
            lock (s_folders)
            {
                if (!s_folders.TryGetValue(appId, out var folders)) s_folders[appId] = folders = new List<string>();
                string folder = Peru.Pathes.UriToNativePath(new Peru.Uri(langFolderUri));
                if (!folders.Contains(folder)) folders.Add(folder);
            }
        }

        public static LanguageID CurrentLanguage
        {
            get { return s_current; }
            set
            {
                if (value == null || value.FullID == s_current.FullID) return;
                s_current = value;
                LanguageChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        private static List<LanguageFile> Files(string appId)
        {
            var result = new List<LanguageFile> { new LanguageFile(new LanguageID("en-US"), string.Empty) };
            List<string> folders;
            lock (s_folders)
                folders = s_folders.TryGetValue(appId, out var f) ? new List<string>(f) : new List<string>();
            foreach (string folder in folders)
            {
                if (!Directory.Exists(folder)) continue;
                foreach (string file in Directory.GetFiles(folder, appId + "_*.*"))
                {
                    var id = new LanguageID(Path.GetFileNameWithoutExtension(file).Substring(appId.Length + 1));
                    if (id.IsOk && !result.Exists(l => l.LanguageID.FullID.Equals(id.FullID, StringComparison.OrdinalIgnoreCase)))
                        result.Add(new LanguageFile(id, string.Empty));
                }
            }
            return result;
        }

        public static int GetLanguageCount(string appId) => Files(appId).Count;

        public static LanguageFile GetLanguageFile(string appId, int index) => Files(appId)[index];
    }
}
