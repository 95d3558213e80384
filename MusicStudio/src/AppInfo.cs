/*
 * Static state shared across the program, set at startup by App and later by the windows. Each
 * button flag keeps its value in a field and also pushes it into the wizard navigation, title
 * control or service button that exist at the time it is set. GenreList is read lazily, and
 * IsGenreListLoaded lets App.OnExit skip writing a list that was never read. The message-dialog
 * helpers fall back to showing a dialog when no settings store exists.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Common;
using Common.Wizard;
using MusicStudio.Classes;
using MusicStudio.Controls;
using MusicStudio.Interfaces;
using Peru;

namespace MusicStudio
{
    /// <summary>
    /// Application-wide context: the main window and wizard, the current project, the settings store,
    /// the engine features and the shared player.
    /// </summary>
    public static class AppInfo
    {
        private static bool m_bIsHelpButtonEnabled = true;
        private static bool m_bIsHomeButtonEnabled = true;
        private static bool m_bIsFeedbackButtonEnabled = true;
        private static bool m_bIsServiceButtonEnabled = true;
        /// <summary>
        /// Mirrors the count pushed to the main window's service button.
        /// </summary>
        private static int m_nInAppMessageCount;
        private static ObservableCollection<string> m_genreList;
        /// <summary>
        /// Null until IsDesignMode is first read, then caches the answer.
        /// </summary>
        private static bool? m_bIsDesignMode;

        public static AshThemeApplication CurrentApp { get; set; }
        public static ValueStore ValueStore { get; set; }
        public static Features Features { get; set; }

        public static MainWindow MainWindow { get; set; }
        public static TitleContentControl MainWindowTitleControl { get; set; }
        public static DefaultWizard Wizard { get; set; }
        public static Controls.WizardNavigationControl WizardNavigation { get; set; }
        public static IWizardPage MainPage { get; set; }

        public static IProject Project { get; set; }

        /// <summary>
        /// Null both when no project is set and when the project is of another type.
        /// </summary>
        public static T GetProjectAs<T>() where T : class
        {
            return Project as T;
        }

        /// <summary>
        /// Disposes the project of the finished wizard run.
        /// </summary>
        public static void Clear()
        {
            // Project is cleared before Dispose runs, so code reached during disposal that reads
            // Project finds null, not a half-disposed object.
            var project = Project;
            Project = null;
            project?.Dispose();
        }

        public static MusicStudio.Interop.Player Player { get; set; }
        public static readonly object PlayerLock = new object();

        /// <summary>
        /// Needs ValueStore to be set, which App.handleAfterStartup does; before that the call
        /// throws.
        /// </summary>
        public static ValueStore openSubValueStore(string sName, ValueStore.Access access)
        {
            return ValueStore.OpenSubStore(sName, access);
        }

        public static bool DoShowMessageDialog(string sMessageId)
        {
            // Without a store, and for an id never stored, the dialog is shown (true).
            return ValueStore == null || ValueStore.LoadBool(sMessageId, true);
        }

        public static void SetShowMessageDialog(string sMessageId, bool bShow)
        {
            // Without a store the choice is not kept.
            ValueStore?.StoreBool(sMessageId, bShow);
        }

        public static bool IsHelpButtonEnabled
        {
            get { return m_bIsHelpButtonEnabled; }
            set
            {
                m_bIsHelpButtonEnabled = value;
                // The navigation control may not exist yet; the field then keeps the value.
                if (WizardNavigation != null)
                    WizardNavigation.HelpButtonEnabled = value;
            }
        }

        public static bool IsHomeButtonEnabled
        {
            get { return m_bIsHomeButtonEnabled; }
            set
            {
                m_bIsHomeButtonEnabled = value;
                if (WizardNavigation != null)
                    WizardNavigation.HomeButtonEnabled = value;
                // The home button exists in two places, and both are kept in step.
                if (MainWindowTitleControl != null)
                    MainWindowTitleControl.IsHomeButtonEnabled = value;
            }
        }

        public static bool IsFeedbackButtonEnabled
        {
            get { return m_bIsFeedbackButtonEnabled; }
            set
            {
                m_bIsFeedbackButtonEnabled = value;
                if (MainWindowTitleControl != null)
                    MainWindowTitleControl.IsFeedbackButtonEnabled = value;
            }
        }

        public static bool IsServiceButtonEnabled
        {
            get { return m_bIsServiceButtonEnabled; }
            set
            {
                m_bIsServiceButtonEnabled = value;
                // Either the window or its service button may still be missing, and then only the
                // field changes.
                if (MainWindow?.ServiceButton != null)
                    MainWindow.ServiceButton.IsEnabled = value;
            }
        }

        public static List<Ash_Inet.Ash_Inet2.InAppMessageType> InAppMessages { get; set; } = new List<Ash_Inet.Ash_Inet2.InAppMessageType>();

        public static int InAppMessageCount
        {
            get { return m_nInAppMessageCount; }
            set
            {
                m_nInAppMessageCount = value;
                // Same pattern as IsServiceButtonEnabled: the count reaches the button only if it
                // exists.
                if (MainWindow?.ServiceButton != null)
                    MainWindow.ServiceButton.InAppMessageCount = value;
            }
        }

        /// <summary>
        /// The built-in and user genres, read on first use; the user genres are written back on exit.
        /// </summary>
        public static ObservableCollection<string> GenreList
        {
            get
            {
                // The first read builds the collection from GenreListHelper, and every later read
                // returns that same instance.
                if (m_genreList == null)
                    m_genreList = new ObservableCollection<string>(GenreListHelper.GetGenres());
                return m_genreList;
            }
        }

        /// <summary>
        /// Read by App.OnExit, so that exiting does not load the genres just to store them.
        /// </summary>
        internal static bool IsGenreListLoaded => m_genreList != null;

        /// <summary>
        /// The program's folder under local application data, ending with a separator; null when
        /// it cannot be created.
        /// </summary>
        public static string GetCurrentLocalAppDataPath()
        {
            try
            {
                // The path is local application data, then the company folder, then the
                // application name without spaces; CreateDirectory does nothing when the folder
                // already exists.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                           Codeman.ApplicationCompany, Codeman.ApplicationNameNoSpace);
                Directory.CreateDirectory(path);
                // The trailing separator lets callers append a file name directly.
                return path + Path.DirectorySeparatorChar;
            }
            catch (Exception)
            {
                // Any failure, such as missing rights, gives null, so callers must check it.
                return null;
            }
        }

        public static bool IsDesignMode
        {
            get
            {
                // The designer check needs a DependencyObject; a throwaway one serves, and the
                // result is computed only once.
                if (m_bIsDesignMode == null)
                    m_bIsDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
                return m_bIsDesignMode.Value;
            }
        }
    }
}
