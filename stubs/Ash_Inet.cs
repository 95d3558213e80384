// Stand-in for the maker's Ash_Inet online-services library (not rebuilt): no update check, no in-app message, no web target, no log path.
using System;

namespace Ash_Inet
{
    public static class AshInetManager
    {
        /// <summary>The services keep no log folder of their own: null leaves the application's default.</summary>
        public static string GetLogPath() => null;

        /// <summary>Runs the start checks (updates, messages); with no service there is nothing to check, so the start goes on.</summary>
        public static bool StartAllChecks(IntPtr hwndParent) => true;

        public static void SetProductLang(string languageId) { }

        public static bool ChannelsGetEnabled(string channel) => false;

        public static int GetInAppMessageCount() => 0;

        public static Ash_Inet2.InAppMessageType GetInAppMessageType(int index) => throw new ArgumentOutOfRangeException(nameof(index));

        public static string GetInAppMessageName(int index) => throw new ArgumentOutOfRangeException(nameof(index));

        public static string GetInAppMessageText(int index) => throw new ArgumentOutOfRangeException(nameof(index));

        /// <summary>Opens one of the maker's web pages (help topics, EULA...); the stand-in knows no addresses and opens nothing.</summary>
        public static void OpenWebTargetInBrowser(string target) { }

        public static void OpenWebTargetInBrowser2(string target, string parameters) { }
    }
}
