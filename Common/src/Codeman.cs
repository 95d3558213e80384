using Peru;

namespace Common
{
	/// <summary>
	/// Version and product constants for this module; they are read from elsewhere by name, so the
	/// field names must stay as they are.
	/// </summary>
	internal static class Codeman
	{
        public static string ProductNumber = "3210";
		public static string ObjectName = "Common";
		public static string ModuleName = "Common";
		public static string VersionShort = "1.0.0(unstable)";
		public static string VersionLong = "1.0.0.9 unstable (3210)";
		public static string UpdateVersionShort = "1.0.0(unstable)";
		public static string DisplayVersionShort = "1.0.0(unstable)";
		public static string DisplayVersionLong = "1.0.0.9 unstable (3210)";
		public static string WindowsRegistryKey = @"Software\Pelmerel\";
		public static string WindowsRegistryKeyNoSoftware = @"Pelmerel\";
		/// <summary>
		/// ApplicationName is empty here, so code using it has to cope with an empty name.
		/// </summary>
		public static string ApplicationName = "";
		public static string ApplicationNameNoSpace = "";
		public static string ApplicationCompany = @"Pelmerel";
		public static string ApplicationCopyright = "Copyright (C) 2008-2026 Pelmerel Technology GmbH & Co. KG";
	}
}
