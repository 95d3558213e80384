/*
 * Keeps product, version, registry and naming strings as public static fields; none is readonly or
 * const, so any code in the assembly can change them at runtime.
 */
namespace MusicStudio
{
    internal static class Codeman
    {
        public static string ProductNumber = "0";
        public static string ObjectName = "MusicStudio.Interop";
        public static string ModuleName = "MusicStudio";
        /// <summary>
        /// Short versions have three dot-separated parts; long versions have four, plus a number in
        /// parentheses.
        /// </summary>
        public static string VersionShort = "0.0.0";
        public static string VersionLong = "0.0.0.0 (0)";
        public static string UpdateVersionShort = "0.0.0";
        public static string DisplayVersionShort = "0.0.0";
        public static string DisplayVersionLong = "0.0.0.0 (0)";


        /// <summary>
        /// Ends in a backslash so a subkey name can be appended directly; the next field is the
        /// same path without the leading Software segment.
        /// </summary>
        public static string WindowsRegistryKey = "Software\\Pelmerel\\";
        public static string WindowsRegistryKeyNoSoftware = "Pelmerel\\";
        public static string ApplicationName = "";
        public static string ApplicationNameNoSpace = "";
        public static string ApplicationCompany = "Pelmerel";
        public static string ApplicationCopyright = "Copyright (C) 2008-2026 Pelmerel Technology GmbH & Co. KG";
    }
}
