using System;

namespace CdInfo
{
    /// <summary>
    /// Static identity and version strings for this module; nothing in this module reads them, and
    /// every value here is a fixed default.
    /// </summary>
    internal static class Codeman
    {
        public static String ProductNumber = "0";
        public static String ObjectName = "CdInfo.Interop";
        public static String ModuleName = "CdInfo";
        public static String VersionShort = "0.0.0";
        public static String VersionLong = "0.0.0.0 (0)";
        public static String UpdateVersionShort = "0.0.0";
        public static String DisplayVersionShort = "0.0.0";
        public static String DisplayVersionLong = "0.0.0.0 (0)";
        /// <summary>
        /// Doubled escapes make this literal "Software\\" at runtime, two backslash characters, not
        /// one.
        /// </summary>
        public static String WindowsRegistryKey = "Software\\\\";
        public static String WindowsRegistryKeyNoSoftware = "\\";
        public static String ApplicationName = "";
        public static String ApplicationNameNoSpace = "";
        public static String ApplicationCompany = "";
        public static String ApplicationCopyright = "";
    }
}
