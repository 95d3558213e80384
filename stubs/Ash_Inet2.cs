// Stand-in for the maker's Ash_Inet2 library (registration, service menus, problem reports; not rebuilt): not the full version, no menu items, nothing is sent.
using System;

namespace Ash_Inet
{
    public static class Ash_Inet2
    {
        public enum AinetSharewarType
        {
            AINET_SHAREWARE_TYPE_NONE = 0,
            AINET_SHAREWARE_TYPE_PROFESSIONAL_FEATURED,
            AINET_SHAREWARE_TYPE_AMERICAN_SD,
            AINET_SHAREWARE_TYPE_HILOWTECHS_BUNDLE,
            AINET_SHAREWARE_TYPE_MADNESS_VST2
        }

        public enum AinetMenuType
        {
            MENUTYPE_ASHINET,
            MENUTYPE_PELMEREL,
            MENUTYPE_HELP
        }

        public enum AinetMenuID
        {
            AINET_MID_INVALID_ID = -1,
            MoreDownloads = 21,
            AINET_MID_TOOLS_BUY_NOW = 23,
            AINET_MID_TOOLS_MAIL_SOFTWAREMACHINE_SERVER = 24
        }

        public enum AinetResult
        {
            AINET_RESULT_OK = 0,
            AINET_RESULT_SHUTDOWN_APP,
            AINET_RESULT_SHUTDOWN_APP_AND_OPEN_BROWSER,
            NeedsRestart
        }

        public enum InAppMessageType
        {
            Update,
            Upgrade,
            CrossOffer
        }

        /// <summary>1 for a registered full version; the stand-in is never registered.</summary>
        public static int ainet_RegistrationManagerIsFullVersion() => 0;

        public static AinetSharewarType ainet_RegistrationManagerGetSharewareType() => AinetSharewarType.AINET_SHAREWARE_TYPE_NONE;

        public static int ainet_GetMenuItemsCount(AinetMenuType type) => 0;

        public static AinetMenuID ainet_GetMenuItemsID(AinetMenuType type, int index) => AinetMenuID.AINET_MID_INVALID_ID;

        public static IntPtr ainet_GetMenuItemsText(AinetMenuType type, int index) => IntPtr.Zero;

        public static IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType type, int index) => IntPtr.Zero;

        public static IntPtr ainet_GetMenuItemsTextByMenuID(int menuId) => IntPtr.Zero;

        public static void ainet_FreeWideString(IntPtr str) { }

        public static AinetResult ainet_ProcessMenuItem(IntPtr hwndParent, int menuId) => AinetResult.AINET_RESULT_OK;

        public static AinetResult ainet_ProcessInAppMessage(IntPtr hwndParent, int index) => AinetResult.AINET_RESULT_OK;

        public static void ainet_ProblemReportClearFiles() { }

        public static void ainet_ProblemReportAddFile(string file) { }

        /// <summary>A problem report goes to the maker's server; the stand-in sends nothing.</summary>
        public static void ainet_ProblemReportSend(IntPtr hwndParent) { }
    }
}
