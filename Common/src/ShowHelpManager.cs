/*
 * Keeps one static, application-wide list of HelpWindow instances and shows, hides or discards
 * their help together. CleanHelpWindow hides every window before emptying the list; the
 * ShowWindows setter replaces the whole list.
 */
using System.Collections.Generic;

namespace Common 
{
    public class ShowHelpManager
    {
        /// <summary>
        /// Each window is made visible before its help is shown.
        /// </summary>
        public static void ShowHelp()
        {
            foreach (HelpWindow window in showWindows)
            {
                window.Show();
                window.ShowHelp();
            }
        }

        public static void AbortHelp()
        {
            if (showWindows.Count > 0)
            {
                foreach (HelpWindow window in showWindows)
                {
                    window.HideHelp();
                }                               
            }
        }

        public static void CleanHelpWindow()
        {
            AbortHelp();
            showWindows.Clear();
        }

        public static List<HelpWindow> ShowWindows
        {
            get { return showWindows; }
            set { showWindows = value; }
        }
        
        private static List<HelpWindow> showWindows = new List<HelpWindow>();
    }
}
