using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// Application with selectable themes. Each theme is a set of resource dictionaries; selecting
    /// one swaps them into the application resources (see <see cref="XamlThemeSelector"/>), where
    /// they replace the merged dictionaries of the same file name.
    /// </summary>
    public class AshThemeApplication : AshApplication
    {
        public class Theme
        {
            public Theme(string id, string localizedTitle, bool isDarkMode, params Uri[] dictionaries)
            {
                ID = id;
                LocalizedTitle = localizedTitle;
                IsDarkMode = isDarkMode;
                Dictionaries = new List<Uri>(dictionaries);
            }

            public string ID { get; private set; }
            public string LocalizedTitle { get; private set; }
            /// <summary>The window title bar is drawn dark for this theme.</summary>
            public bool IsDarkMode { get; private set; }
            public List<Uri> Dictionaries { get; private set; }
            public bool IsSelected { get; internal set; }
        }

        public delegate void AppThemeChangedHandler(object sender, Theme oldTheme, Theme newTheme);
        public event AppThemeChangedHandler OnAppThemeChanged;

        /// <summary>The themes the user can choose from; the application adds them at start-up.</summary>
        public List<Theme> AvailableThemes { get; } = new List<Theme>();

        protected AshThemeApplication(Features features = Features.EnableExceptionHandling)
            : base(features)
        {
        }

        /// <summary>The selected theme, or null while none was selected.</summary>
        public Theme GetSelectedTheme()
        {
            return AvailableThemes.Find(t => t.IsSelected);
        }

        /// <summary>An id that names no available theme leaves the current theme.</summary>
        public void SetSelectedTheme(string id)
        {
            SetSelectedTheme(AvailableThemes.Find(t => t.ID == id));
        }

        public void SetSelectedTheme(Theme theme)
        {
            Theme oldTheme = GetSelectedTheme();
            if (theme == null || theme == oldTheme || !AvailableThemes.Contains(theme))
                return;
            XamlThemeSelector.ApplyApplicationTheme(this, theme.Dictionaries);
            foreach (Theme t in AvailableThemes)
            {
                t.IsSelected = t == theme;
            }
            if (OnAppThemeChanged != null)
            {
                OnAppThemeChanged(this, oldTheme, theme);
            }
        }

        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// Draws the title bar of the window dark or light to match the theme; false when there is
        /// no theme or window, or the system doesn't support it.
        /// </summary>
        public static bool updateWindowTitleBarColorMode(IntPtr hwnd, Theme theme)
        {
            if (theme == null || hwnd == IntPtr.Zero)
                return false;
            int darkMode = theme.IsDarkMode ? 1 : 0;
            try
            {
                return DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref darkMode, sizeof(int)) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
