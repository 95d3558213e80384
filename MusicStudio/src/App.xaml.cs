/*
 * Startup runs in two phases. handleBeforeStartup picks the project file from the command line and
 * lets the engine refuse the start. handleAfterStartup sets up AppInfo's settings store, the
 * language, the engine GUI, the features and the theme, and then shows the main window. OnExit
 * writes the genre list back, shuts the engine down and releases the settings store.
 */
using System;
using System.Linq;
using System.Windows;
using Ash_Lang2;
using Ash_Lang2.Interop;
using Common;
using LangID2.Interop;
using MusicStudio.Classes;
using Peru;
using Engine = MusicStudio.Interop.MusicStudio;

namespace MusicStudio
{
    /// <summary>
    /// The program's start: settings store, languages and engine, then the main window.
    /// </summary>
    public partial class App : AshThemeApplication
    {
        private const string LanguageAppId = "MusicStudioCS";
        private const string DefaultThemeId = "Default";

        /// <summary>
        /// A project file handed over on the command line; MainWindow opens it once it is shown.
        /// </summary>
        public string OpenFile { get; set; } = string.Empty;

        public void ShowHelp(string sHelpTopic)
        {
            Engine.ShowHelp(sHelpTopic);
        }

        protected override bool handleBeforeStartup(StartupEventArgs e)
        {
            // The first argument that is not a switch is taken, so { "/silent", "song.prj" } gives
            // "song.prj"; with no arguments, or only switches, it stays empty.
            OpenFile = e.Args?.FirstOrDefault(arg => !arg.StartsWith("/") && !arg.StartsWith("-")) ?? string.Empty;

            // OnBeforeStartup is called only when InitStartup succeeded; either failure returns
            // false without running the base handler.
            if (Engine.InitStartup() == MusicStudio.Interop.Types.BOOL_FALSE || Engine.OnBeforeStartup() == MusicStudio.Interop.Types.BOOL_FALSE)
                return false;

            return base.handleBeforeStartup(e);
        }

        protected override bool handleAfterStartup(StartupEventArgs e)
        {
            AppInfo.CurrentApp = this;
            // Backslashes in the registry key become slashes to fit the URI form, so a key
            // "Software\X" opens "registry:HKEY_CURRENT_USER/Software/X".
            AppInfo.ValueStore = ValueStore.CreateValueStore(new Peru.Uri("registry:HKEY_CURRENT_USER/" + Codeman.WindowsRegistryKey.Replace('\\', '/')), ValueStore.Access.ReadWrite);

            AshLangManager.AddEx(Pathes.NativePathToUri(LanguagePath).ToString(), LanguageAppId);
            string sLanguageId = AppInfo.ValueStore.LoadString(Constants.Registry_LanguageId, "");
            // An empty or missing stored id falls back to the system language.
            AshLangManager.CurrentLanguage = sLanguageId.Length > 0 ? new LanguageID(sLanguageId) : LanguageID.SystemLanguageID;
            // The engine gets the language before Init_GUI, which is handed the same language's
            // FullID.
            Engine.SetLanguageID(AshLangManager.CurrentLanguage);

            if (Engine.Init_GUI(Codeman.ApplicationName, Codeman.ProductNumber, Codeman.UpdateVersionShort, Codeman.IsBeta,
                                Codeman.WindowsRegistryKey, AshLangManager.CurrentLanguage.FullID) == MusicStudio.Interop.Types.BOOL_FALSE)
                return false;

            AppInfo.Features = Engine.Features;
            PlaylistExtensionFactory.Init();

            AvailableThemes.Add(new Theme(DefaultThemeId, Lang._("MusicStudio.Theme.Default", "Default"), false,
                                          new System.Uri("pack://application:,,,/MusicStudio;component/Themes/Default/Theme.xaml")));
            SetSelectedTheme(DefaultThemeId);

            MainWindow = new MainWindow();
            MainWindow.Show();

            return base.handleAfterStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The list is stored only if something read it this session, so an untouched list is
            // neither loaded nor rewritten on exit.
            if (AppInfo.IsGenreListLoaded)
                GenreListHelper.StoreGenreList(AppInfo.GenreList);

            Engine.DeInitAll();
            // The store is released after the engine is shut down.
            AppInfo.ValueStore?.Dispose();

            base.OnExit(e);
        }
    }
}
