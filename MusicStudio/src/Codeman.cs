/*
 * Holds the program's display name, version strings, product number and settings registry key as
 * static fields that other code reads. The key ends in a backslash, so an entry or subkey name can
 * be appended to it directly.
 */
namespace MusicStudio
{
    /// <summary>
    /// The program's identity: name, version and the registry key its settings live under.
    /// </summary>
    internal static class Codeman
    {
        public static string ProductNumber = "2030";
        public static string VersionShort = "1.0.0";
        public static string VersionLong = "1.0.0.0 (2030)";
        public static string UpdateVersionShort = "1.0.0";
        public static bool IsBeta = false;
        public static string WindowsRegistryKey = "Software\\Pelmerel\\MusicStudio\\";
        public static string ApplicationName = "Music Studio";
        public static string ApplicationNameNoSpace = "MusicStudio";
        public static string ApplicationCompany = "Pelmerel";
        public static string ApplicationCopyright = "Copyright (C) 2008-2026 Pelmerel Technology GmbH & Co. KG";
    }
}
