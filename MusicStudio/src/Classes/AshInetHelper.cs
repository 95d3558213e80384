/*
 * Connects the WPF interface to the native registration and menu library exposed through
 * Ash_Inet2. It reports the version state, builds context menus from the item lists the native
 * side supplies, and routes each click back through ExecuteAshInetMenuID. That method handles two
 * menu IDs in managed code and passes every other ID to the native menu processor, together with
 * the main window's interop handle. Native wide strings are copied into managed strings and then
 * released with ainet_FreeWideString, so each copy must be taken before its free.
 */
using System;
using System.Runtime.InteropServices;
using Ash_Inet;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MusicStudio.Classes
{
    public static class AshInetHelper
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Unknown marks a failed native query rather than a version level.
        /// </summary>
        public enum VersionFeatures
        {
            Unknown = 0,
            TRIAL,
            FULL
        }

        /// <summary>
        /// Getting the current version information
        /// </summary>
        /// <returns>actual version type <seealso cref="VersionFeatures"/></returns>
        public static VersionFeatures GetVersionFeatures()
        {
            var confirmedVersion = VersionFeatures.Unknown;
            try
            {
                // Only a return of exactly 1 counts as full; 0 or any other value gives TRIAL.
                if (Ash_Inet2.ainet_RegistrationManagerIsFullVersion() == 1)
                {
                    confirmedVersion = VersionFeatures.FULL;
                }
                else
                {
                    confirmedVersion = VersionFeatures.TRIAL;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the native call is logged at Info level and reported as
                // Unknown instead of propagating.
                log.Info("WARNING: Can not get Version features\n" + ex.Message + "\n" + ex.StackTrace);
                confirmedVersion = VersionFeatures.Unknown;
            }
            return confirmedVersion;
        }

        /// <summary>
        /// Unlike GetVersionFeatures, this has no try/catch, so a failing native call propagates to
        /// the caller. It is true for exactly the four listed shareware types and false for all
        /// others.
        /// </summary>
        public static bool IsVNR()
        {
            switch (Ash_Inet2.ainet_RegistrationManagerGetSharewareType())
            {
                case Ash_Inet2.AinetSharewarType.AINET_SHAREWARE_TYPE_PROFESSIONAL_FEATURED:     // VNR is free
                case Ash_Inet2.AinetSharewarType.AINET_SHAREWARE_TYPE_AMERICAN_SD:              // VNR is free
                case Ash_Inet2.AinetSharewarType.AINET_SHAREWARE_TYPE_HILOWTECHS_BUNDLE:    // VNR is free
                case Ash_Inet2.AinetSharewarType.AINET_SHAREWARE_TYPE_MADNESS_VST2:         // VNR is free
                    return true;
                default:
                    return false;
            }
        }

        public static string GetMenuItemText(Ash_Inet2.AinetMenuID nMenuId)
        {
            // The enum overload only forwards its numeric value to the int overload.
            return GetMenuItemText((int)nMenuId);
        }

        public static string GetMenuItemText(int nMenuId)
        {
            // The text arrives as a native UTF-16 pointer that this method releases. The managed
            // copy must be taken before ainet_FreeWideString, because reading afterwards would
            // touch freed memory.
            IntPtr pString = Ash_Inet2.ainet_GetMenuItemsTextByMenuID(nMenuId);
            string sText = Marshal.PtrToStringUni(pString);
            Ash_Inet2.ainet_FreeWideString(pString);
            return sText;
        }

        public static void CreateAshInetMenu(ContextMenu menu, Ash_Inet2.AinetMenuType type)
        {
            // The item count is re-read from the native side on every loop check. Items are
            // appended to whatever the menu already holds, so calling this twice on the same menu
            // duplicates them.
            for (int i = 0; i < Ash_Inet2.ainet_GetMenuItemsCount(type); ++i)
            {
                var menuItemType = Ash_Inet2.ainet_GetMenuItemsID(type, i);
                // A slot whose ID is AINET_MID_INVALID_ID becomes a separator, and no text or
                // image is fetched for it.
                if (menuItemType == Ash_Inet2.AinetMenuID.AINET_MID_INVALID_ID)
                {
                    menu.Items.Add(new Separator());
                    continue;
                }

                // Text and image location are each copied to a managed string before their pointer
                // is freed.
                IntPtr pString = Ash_Inet2.ainet_GetMenuItemsText(type, i);
                string sText = Marshal.PtrToStringUni(pString);
                Ash_Inet2.ainet_FreeWideString(pString);
                IntPtr pImageUrl = Ash_Inet2.ainet_GetMenuItemsImagePNG(type, i);
                string sImage = Marshal.PtrToStringUni(pImageUrl);
                Ash_Inet2.ainet_FreeWideString(pImageUrl);

                var menuItem = new MenuItem();
                menuItem.Click += addAshInetMenuItem_OnClick;
                // The menu ID is stored in Tag so that the one shared click handler can tell which
                // item was clicked.
                menuItem.Tag = menuItemType;
                menuItem.Header = sText;
                try
                {
                    // The image string is treated as an absolute URI. If building the Uri or the
                    // bitmap throws, the exception is logged and the item is still added, only
                    // without an icon.
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(sImage, UriKind.Absolute);
                    bitmap.EndInit();
                    var img = new System.Windows.Controls.Image();
                    img.Source = bitmap;
                    img.Width = 16;
                    img.Height = 16;
                    menuItem.Icon = img;
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
                menu.Items.Add(menuItem);
            }
        }

        /// <summary>
        /// Provides external access to the menu logic at <see cref="Ash_Inet2"/>
        /// </summary>
        /// <param name="menuID">the ashinet menu id</param>
        /// <returns>the ashinet result id</returns>
        public static Ash_Inet2.AinetResult ExecuteAshInetMenuID(Ash_Inet2.AinetMenuID menuID)
        {
            log.Info("AinetMenuID: " + menuID.ToString());
            // Two IDs never reach the native processor. The mail item sends a report from the main
            // window and returns OK, and buy-now goes through ExecuteAshInetMenuIdBuyNow with the
            // menu's position tag.
            if (menuID == Ash_Inet2.AinetMenuID.AINET_MID_TOOLS_MAIL_SOFTWAREMACHINE_SERVER)
            {
                AppInfo.MainWindow.SendReport(true, true);
                return Ash_Inet2.AinetResult.AINET_RESULT_OK;
            }
            else if (menuID == Ash_Inet2.AinetMenuID.AINET_MID_TOOLS_BUY_NOW)
            {
                return ExecuteAshInetMenuIdBuyNow("x-pos=ai_menu");
            }
            // EnsureHandle creates the interop window's handle if it does not exist yet, so the
            // native side is given an owner window handle.
            return Ash_Inet2.ainet_ProcessMenuItem(AppInfo.MainWindow.AshInetInteropWindow.EnsureHandle(), (int)menuID);
        }

        public static Ash_Inet2.AinetResult ExecuteAshInetInAppMessageIndex(int index)
        {
            // Process the user action in the native part to check if there are additional interactions to handle (e.g. to direct to a certain interface)
            return Ash_Inet2.ainet_ProcessInAppMessage(AppInfo.MainWindow.AshInetInteropWindow.EnsureHandle(), index);
        }

        public static Ash_Inet2.AinetResult ExecuteAshInetMenuIdBuyNow(string sPosParam)
        {
            AshInetManager.OpenWebTargetInBrowser2("buynow", sPosParam);
            // After the browser target opens, the native side is still notified through the fixed
            // ID 23. sPosParam only affects the browser call.
            return Ash_Inet2.ainet_ProcessMenuItem(AppInfo.MainWindow.AshInetInteropWindow.EnsureHandle(), 23);
        }

        public static void ExecuteAshInetFeedbackFunction(string sPosParam)
        {
            AshInetManager.OpenWebTargetInBrowser2("feedback", sPosParam);
        }

        public static void OpenLegalLink(Common.AboutDialog.LinkType type)
        {
            // Only EULA and PrivacyPolicy are mapped. Any other link type throws
            // ArgumentException, so a new link type needs its own branch here.
            if (type == Common.AboutDialog.LinkType.EULA)
            {
                AshInetManager.OpenWebTargetInBrowser("eula");
            }
            else if (type == Common.AboutDialog.LinkType.PrivacyPolicy)
            {
                AshInetManager.OpenWebTargetInBrowser("privacypolicy");
            }
            else
            {
                throw new ArgumentException();
            }
        }

        private static void addAshInetMenuItem_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Tag was set to the menu ID in CreateAshInetMenu. A sender that is not a MenuItem, or
            // whose Tag holds no menu ID, throws here.
            Ash_Inet2.AinetResult result = ExecuteAshInetMenuID((Ash_Inet2.AinetMenuID)(sender as MenuItem).Tag);

            // Either shutdown result ends the whole WPF application; every other result is
            // ignored.
            if (result == Ash_Inet2.AinetResult.AINET_RESULT_SHUTDOWN_APP ||
                result == Ash_Inet2.AinetResult.AINET_RESULT_SHUTDOWN_APP_AND_OPEN_BROWSER)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}
