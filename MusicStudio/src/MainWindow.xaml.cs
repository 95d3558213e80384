/*
 * Main application window: it hosts the wizard that drives every page, saves and restores its
 * geometry through AppInfo.ValueStore, and runs start-up checks once content has rendered. The
 * constructor wires up the wizard, the background timer and the stored theme. Loaded restores the
 * window bounds and sets BelowMinSize, which ContentRendered reads later to show a resolution
 * warning. Function background changes are debounced by a 300 ms timer whose Elapsed handler
 * cross-fades two image layers on the dispatcher, with m_bBlockBackgroundUpdate marking a fade in
 * progress. The settings, toolbar and help context menus are built on first click and kept until
 * resetMenus clears them.
 */
using Ash_Inet;
using Ash_Lang2;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Common.Wizard;
using MusicStudio.Classes;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Pages;
using Peru;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using MenuItem = System.Windows.Controls.MenuItem;
using Timer = System.Timers.Timer;
using Microsoft.Win32;

namespace MusicStudio
{
    /// <summary>
    ///     Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ChromelessShortCutWindow
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Set the first time the dispatched ContentRendered action runs, so OnWindowShown, log
        /// setup, in-app messages and StartAllChecks are done once per window.
        /// </summary>
        private bool m_bShownHandled;

        /// <summary>
        /// Created lazily by whichever of ContentRendered or updateWindowTitleBarColorMode runs
        /// first; AshInetInteropWindow returns null until then.
        /// </summary>
        private WindowInteropHelper m_ashInetWindowInteropHelper;

        /// <summary>
        /// The "Appearance" submenu inside the settings context menu; it stays null when that menu
        /// has not been built, when resetMenus cleared it, or when there is only one theme.
        /// reinitThemeSubmenu does nothing while it is null.
        /// </summary>
        private MenuItem m_ThemeMenu;
        /// <summary>
        /// Debounce timer for function background changes. It is disposed and set to null on close,
        /// and after that setFunctionBackground returns without doing anything.
        /// </summary>
        private Timer m_updateFunctionBackgroundtimer;
        /// <summary>
        /// Image that the base layer falls back to after a fade, and the first fallback when no new
        /// image is pending.
        /// </summary>
        private ImageSource m_defaultFunctionBackground;
        /// <summary>
        /// Pending image handed from setFunctionBackground to the timer's Elapsed handler, which
        /// reads it and resets it to null.
        /// </summary>
        private ImageSource m_newFunctionBackground;
        /// <summary>
        /// The current theme's "MusicStudio.MainBackground" resource; it is read again when the
        /// theme changes.
        /// </summary>
        private ImageSource m_defaultBackground;
        /// <summary>
        /// True when the restored window size had to go below the XAML MinWidth or MinHeight;
        /// ContentRendered uses it to show a one-time warning.
        /// </summary>
        private bool BelowMinSize;

        /// <summary>
        /// Raised only when a project is open and closing has been confirmed or allowed without a
        /// prompt. It is not raised when no project exists.
        /// </summary>
        public event CancelEventHandler MainWindowClosing;

        public MainWindow()
        {
            InitializeComponent();
            Title = Codeman.ApplicationName;
            MainContentGrid.Effect = null;
            AppInfo.MainWindow = this;
            Closing += MainWindow_Closing;
            // AutoReset is true, but the Elapsed handler stops the timer itself. Stop here makes
            // sure nothing fires until setFunctionBackground starts it.
            m_updateFunctionBackgroundtimer = new Timer(300);
            m_updateFunctionBackgroundtimer.AutoReset = true;
            m_updateFunctionBackgroundtimer.Elapsed += m_updateFunctionBackgroundtimer_Elapsed;
            m_updateFunctionBackgroundtimer.Stop();

            // The stored theme is applied before the background resource is read at the next step,
            // so that lookup returns the selected theme's image. An empty id keeps the current
            // theme.
            var theme = AppInfo.ValueStore.LoadString(Constants.Registry_Theme, "");
            if (!string.IsNullOrEmpty(theme))
            {
                AppInfo.CurrentApp.SetSelectedTheme(theme);
                log.Info("Selected Theme: " + theme);
            }

            m_defaultBackground = System.Windows.Application.Current.Resources["MusicStudio.MainBackground"] as ImageSource;
            m_defaultFunctionBackground = m_defaultBackground;

            BaseBackground.Source = m_defaultBackground;
            FunctionBackground.Source = m_defaultBackground;

            Init();

            ResizeMode = ResizeMode.CanResize;
            WindowStyle = WindowStyle.SingleBorderWindow;
            AllowsTransparency = true;

            Resizable = false;
            Moveable = false;
            _maximized = false;

            AppInfo.MainWindowTitleControl = WizardTitleCtrl;
            AppInfo.Wizard = new DefaultWizard();
            AppInfo.Wizard.NavigationControl = AppInfo.WizardNavigation = new Controls.WizardNavigationControl();
            AppInfo.Wizard.HideNavigationControl(false);
            AppInfo.Wizard.HideTitle(false);

            AppInfo.Wizard.HelpClick += Wizard_HelpClick;
            AppInfo.Wizard.AbortClick += Wizard_AbortClick;

            // The main menu page is the wizard's first page; Wizard_AbortClick later navigates
            // back to AppInfo.MainPage.
            AppInfo.Wizard.CurrentPage = new MainMenuPage();

			AppInfo.IsHelpButtonEnabled = false;
			AppInfo.IsHomeButtonEnabled = false;
            MainContent.Content = AppInfo.Wizard;

            AllowsTransparency = false;
            Loaded += MainWindow_Loaded;

            ContentRendered += MainWindow_ContentRendered;
            WindowMaximized += MainWindow_WindowMaximized;
        }

        /// <summary>
        /// With a project open, the close either passes without a prompt (CloseAppWithoutMessage)
        /// or asks the user; answering no sets e.Cancel. Without a project the window closes
        /// without a prompt. Both paths that close stop and dispose the timer and store the window
        /// position.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            var doClose = false;
            var project = AppInfo.GetProjectAs<IProject>();
            if (project != null)
            {
                if (project.CloseAppWithoutMessage)
                {
                    doClose = true;
                }
                else
                {
                    doClose = MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.MainWindow.Message.Close", "If you proceed you will lose all changes.\nDo you really want to do this?"), true);
                }

                if (doClose)
                {
                    if (m_updateFunctionBackgroundtimer != null)
                    {
                        m_updateFunctionBackgroundtimer.Stop();
                        m_updateFunctionBackgroundtimer.Dispose();
                    }

                    m_updateFunctionBackgroundtimer = null;
                    m_defaultFunctionBackground = null;
                    m_newFunctionBackground = null;
                    m_defaultBackground = null;

                    // The geometry is saved before subscribers to MainWindowClosing run.
                    storeWindowPosition();

                    if (MainWindowClosing != null)
                    {
                        MainWindowClosing(sender, e);
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                if (m_updateFunctionBackgroundtimer != null)
                {
                    m_updateFunctionBackgroundtimer.Stop();
                    m_updateFunctionBackgroundtimer.Dispose();
                }
                m_updateFunctionBackgroundtimer = null;
                m_defaultFunctionBackground = null;
                m_newFunctionBackground = null;
                m_defaultBackground = null;

                storeWindowPosition();
            }
        }

        /// <summary>
        /// The maximized flag is always written. Bounds are written only in the normal state, so a
        /// window closed while maximized keeps the last normal bounds for the next start. Sizes are
        /// truncated to int and clamped at 0; Left and Top may be negative, for example on a
        /// monitor to the left of the primary one.
        /// </summary>
        public void storeWindowPosition()
        {
            var isMaximized = WindowState == WindowState.Maximized;

            AppInfo.ValueStore.StoreBool(Constants.Registry_MainWindowMaximized, isMaximized);

            if (!isMaximized)
            {
                AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowX, (int) Left);
                AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowY, (int) Top);
                AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowHeight, Math.Max(0, (int)Height));
                AppInfo.ValueStore.StoreInt(Constants.Registry_MainWindowWidth, Math.Max(0, (int)Width));
            }
        }

        /// <summary>
        /// Adds a blur effect to the content grid and starts the "darkenAndBlurBackground"
        /// storyboard resource.
        /// </summary>
        public void BlurBackground()
        {
            MainContentGrid.Effect = new BlurEffect();

            BeginStoryboard((Storyboard) FindResource("darkenAndBlurBackground"));
        }

        public void RevertBackground()
        {
            RevertBackground(null);
        }

        public delegate void FinishedTransition();

        /// <summary>
        /// Only one callback is held. A second call before the first storyboard completes replaces
        /// it, and the first completion then runs and clears the newer callback.
        /// </summary>
        public void RevertBackground(FinishedTransition finishedTransition)
        {
            _nextRevertFinishedTransition = finishedTransition;

            // Makes sure an effect is present while the storyboard runs, even if BlurBackground
            // was never called. The completion handler removes it again.
            if (MainContentGrid.Effect == null)
            {
                MainContentGrid.Effect = new BlurEffect();
            }

            // The resource storyboard is cloned so each run gets its own Completed subscription
            // and the shared resource never collects handlers.
            var sb = ((Storyboard) FindResource("revertBackground")).Clone();
            sb.Completed += onRevertBackgroundCompleted;
            BeginStoryboard(sb);
        }

        /// <summary>
        /// Removes the blur, then runs the pending callback once and clears it so a later revert
        /// without a callback does not call it again.
        /// </summary>
        private void onRevertBackgroundCompleted(object s, EventArgs e)
        {
            var sb = s as Storyboard;
            if (sb != null)
            {
                sb.Completed -= onRevertBackgroundCompleted;
                sb = null;
            }

            MainContentGrid.Effect = null;
            if (_nextRevertFinishedTransition != null)
            {
                _nextRevertFinishedTransition();
            }
            _nextRevertFinishedTransition = null;
        }

        /// <summary>
        /// Only the cover editor page is resized explicitly when the window is maximized.
        /// </summary>
        private void MainWindow_WindowMaximized(object sender, EventArgs e)
        {
            if (AppInfo.Wizard.CurrentPage as CoverEditorPage != null)
            {
                ((CoverEditorPage) (AppInfo.Wizard.CurrentPage)).ResizeContent();
            }
        }

        private FinishedTransition _nextRevertFinishedTransition = null;

        internal static string BackToHomeMessageCaption
        {
            get { return Lang._("MusicStudio.MainWindow.HomeClick.Caption", "Return to main menu"); }
        }

        internal static string BackToHomeMessageMessage
        {
            get { return Lang._("MusicStudio.MainWindow.HomeClick.Message", "Abort and return to the main screen?"); }
        }

        /// <summary>
        /// The confirmation is skipped when the current page allows it. Otherwise the user must
        /// confirm. Setting Prev to the main page makes PreviousPage jump straight to it. Setting
        /// GoBackToMainPageWithoutWarning also means a repeated abort on that page skips the
        /// prompt.
        /// </summary>
        private void Wizard_AbortClick(object sender, IWizardPage currentPage)
        {
            var wizardPage = AppInfo.Wizard.CurrentPage as WizardPage;
            if ((wizardPage != null && wizardPage.GoBackToMainPageWithoutWarning) || MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, BackToHomeMessageCaption, BackToHomeMessageMessage, true))
            {
				AppInfo.Wizard.CurrentPage.Prev = AppInfo.MainPage;
                if (wizardPage != null)
                {
                    wizardPage.IsGoingToMainPage = true;
                    wizardPage.GoBackToMainPageWithoutWarning = true;
                }
                AppInfo.Wizard.PreviousPage();
            }
        }

        /// <summary>
        /// The cover editor has its own help entry point; every other page uses the application
        /// help with the wizard's topic.
        /// </summary>
        private void Wizard_HelpClick(object sender, string sHelpTopic)
        {
            if (AppInfo.Wizard.CurrentPage as CoverEditorPage != null)
            {
                MusicStudio.Interop.CoverEditor.ShowHelp();
            }
            else
            {
                ((App)Application.Current).ShowHelp(sHelpTopic);
            }
        }

        /// <summary>
        /// The start-up block is queued on the dispatcher rather than run inline. The media player,
        /// resolution and folder-access checks below run in the handler itself.
        /// </summary>
        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {

                if (m_ashInetWindowInteropHelper == null)
                {
                    m_ashInetWindowInteropHelper = new WindowInteropHelper(this);
                }

                if (!m_bShownHandled)
                {
                    m_bShownHandled = true;

                    // A false result from OnWindowShown closes the window. When it returns true,
                    // logging is configured.
                    if (!MusicStudio.Interop.MusicStudio.OnWindowShown(AshInetInteropWindow))
                    {
                        Close();
                    }
                    else
                    {
                        var app = (AshApplication)Application.Current;

                        // The log folder override is set before InitializeLogManager so the log
                        // manager starts with that path.
                        app.LogFolderOverridePath = AshInetManager.GetLogPath();

                        // The verbose flag is one-shot: it is read and reset to false at once, so
                        // the debug level applies only to this run.
                        // MenuItem_VerboseLogging_Checked sets it before restarting.
                        if (AppInfo.ValueStore.LoadBool(Constants.Registry_VerboseLogging, false))
                        {
                            AppInfo.ValueStore.StoreBool(Constants.Registry_VerboseLogging, false);
                            app.LogLevelOverrideForRelease = LogLevel.DEBUG;
                            LogManager.Instance.MinLogLevel = Peru.Log.LogLevel.DEBUG;
                            MusicStudio.Interop.MusicStudio.SetLogManagerMinLogLevel(Peru.Log.LogLevel.DEBUG);
                        }

                        app.InitializeLogManager();

                        if (app.LogLevelOverrideForRelease == LogLevel.DEBUG)
                        {
                            log.Warning("Verbose logging activated - set LogLevel.LevelDebug");
                        }
                    }

                    // Handle InApp messages
                    var count = AshInetManager.GetInAppMessageCount();
                    // Message types are fetched by index from 0 to count-1; a count of 0 gives an
                    // empty list.
                    AppInfo.InAppMessages = createInAppMessageList(count);
                    AppInfo.InAppMessageCount = count;

                    // If the checks fail, the window closes and the method returns, so the
                    // auto-open step below is skipped.
                    if (!AshInetManager.StartAllChecks(AshInetInteropWindow.EnsureHandle()))
                    {
                        Close();
                        return;
                    }
                }

                // The pending file path is taken and cleared so it is opened at most once. It is
                // opened only when the main page is a MainMenuPage; otherwise it is only logged.
                var openfile = ((App)Application.Current).OpenFile;
                ((App)Application.Current).OpenFile = string.Empty;

                if (openfile != null && openfile.Length > 0)
                {
                    if (AppInfo.MainPage != null && AppInfo.MainPage is MainMenuPage)
                    {
                        ((MainMenuPage) AppInfo.MainPage).AutoOpenFile(openfile);
                    }
                    else
                    {
                        log.Warning("MainWindow: Auto open file failed (missing mainpage): " + openfile);
                    }
                }
            }), null);

            // Shown on every start where the check fails; this message has no "don't show again"
            // option.
            if (!MusicStudio.Interop.MusicStudio.CheckMediaPlayerPresence())
            {
                {
                    log.Info("Windows Media Player is not install");

                    var caption = Lang._("MusicStudio.MediaPlayerDialog.Caption", "Information");
                    var message = Lang._("MusicStudio.MediaPlayerDialog.Message", "Windows Media Player 10 or newer was not found.\nWithout this player some functions of %APPNAME% will not work properly.");
                    message = message.Replace("%APPNAME%", Codeman.ApplicationName);
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, message, false);
                }
            }

            // BelowMinSize was set in MainWindow_Loaded, which runs before ContentRendered.
            if (BelowMinSize)
            {
                {
                    log.Info("Effective screen resolution is below default min size.");
                    const string uniqueID = Constants.Registry_ShowMessage_WarnMinResolution;
                    if (AppInfo.DoShowMessageDialog(uniqueID))
                    {
                        const int minResolutionWidth = 1150;
                        const int minResolutionHeight = 768;

                        var caption = Lang._("MusicStudio.ResolutionBelowMinSize.Caption", "Information");
                        var message = Lang._("MusicStudio.ResolutionBelowMinSize.Message", "Your screen resolution is below %MIN_WIDTH% x %MIN_HEIGHT% Pixel.\nPlease note that some dialogs of %APPNAME% may not display correctly.");
                        // For example, "%MIN_WIDTH% x %MIN_HEIGHT%" becomes "1150 x 768".
                        message = message.Replace("%APPNAME%", Codeman.ApplicationName)
                                            .Replace("%MIN_HEIGHT%", minResolutionHeight.ToString())
                                            .Replace("%MIN_WIDTH%", minResolutionWidth.ToString());
                        var m = new MusicStudioMessagebox(AppInfo.MainWindow, false, true, string.Empty);
                        m.HandleShowModal(caption, message);
                        // A checked ignore box stores the suppression under the same id, so
                        // DoShowMessageDialog returns false on later starts.
                        if (m.IsIgnoredChecked)
                        {
                            AppInfo.SetShowMessageDialog(uniqueID, false);
                        }
                    }
                }
            }

            var cfaSTate = ((App)Application.Current).GetControlledFolderAccessState();

            // The reported state is checked again against a real write to the Music folder: an
            // active protection that still lets the program write counts as allowed.
            if (cfaSTate == AshApplication.CFAState.cfa_activated)
            {
                // AN EXTRA TRY FOR DEFENDER CFA STATE
                var writeAccessToFolder = Classes.Utils.IsDirectoryWritable(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), false);
                if (writeAccessToFolder)
                {
                    cfaSTate = AshApplication.CFAState.cfa_deactivated_forprog;
                }
            }

            // The warning appears only if the state is still activated after the write test and
            // the user has not suppressed it. Its help button opens
            // Constants.LinkTarget_ControlledFolderAccessDialog through
            // OnHelpClicked_OpenLinkTarget.
            if (cfaSTate == AshApplication.CFAState.cfa_activated &&
                AppInfo.DoShowMessageDialog(Constants.Registry_ShowMessage_ControlledFolderAccess))
            {
                var headerString = Lang._("MusicStudio.Messages.Information.Caption", "Information");
                var messageBodyString = Lang._("MusicStudio.Messages.ControlledFolderAccess", "Some function of the program are blocked by the controlled folder access feature.\nPlease add %APPNAME% to the list of allowed applications.");
                messageBodyString = messageBodyString.Replace("%APPNAME%", Codeman.ApplicationName);
                var m = new MusicStudioMessagebox(AppInfo.MainWindow, false, true, Constants.LinkTarget_ControlledFolderAccessDialog);
                m.onHelpClick += OnHelpClicked_OpenLinkTarget;
                m.HandleShowModal(headerString, messageBodyString);

                if (m.IsIgnoredChecked)
                {
                    AppInfo.SetShowMessageDialog(Constants.Registry_ShowMessage_ControlledFolderAccess, false);
                }
            }
        }

        /// <summary>
        /// The help topic passed in here is the link target given to the message box, and it is
        /// opened in the browser.
        /// </summary>
        private void OnHelpClicked_OpenLinkTarget(string helpTopic)
        {
            AshInetManager.OpenWebTargetInBrowser(helpTopic);
        }

        /// <summary>
        /// Builds and sends a problem report. Previously queued files can be cleared first. With
        /// bForceAllFiles, all logs and crashes are attached. Otherwise the current log and crashes
        /// are attached, but only when crash logs exist. A temp file with ADAV system info and log
        /// text is always added when it can be created.
        /// </summary>
        public void SendReport(bool bClearOldLogs, bool bForceAllFiles)
        {
            if (bClearOldLogs)
            {
                Ash_Inet2.ainet_ProblemReportClearFiles();
            }

            if (bForceAllFiles || ((App)Application.Current).HasCrashLogs())
            {
                string[] logFiles = null;
                if (bForceAllFiles)
                {
                    logFiles = ((App)Application.Current).GetLogFileList_AllLogsAndAllCrashes();
                }
                else
                {
                    logFiles = ((App)Application.Current).GetLogFileList_ActualLogAndAllCrashes();
                }

                foreach (var fileName in logFiles)
                {
                    Ash_Inet2.ainet_ProblemReportAddFile(fileName);
                }
            }

            // If writing fails, the exception is swallowed and the temp file is still attached. It
            // is also attached, without ADAV text, when ADAV is not initialized.
            Peru.Uri tmpLog = Peru.System.CreateTempFile("adavlog_", ".log");
            if (tmpLog != null)
            {
                if (Adav2.Interop.ADAV.IsInitialized)
                {
                    var systemInfo = Adav2.Interop.ADAV.SystemInfoText;
                    var adavLog = Adav2.Interop.ADAV.LogText;

                    try
                    {
                        using (var sw = new System.IO.StreamWriter(Peru.Pathes.UriToNativePath(tmpLog)))
                        {
                            sw.WriteLine(systemInfo);
                            sw.WriteLine(adavLog);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    Ash_Inet2.ainet_ProblemReportAddFile(Peru.Pathes.UriToNativePath(tmpLog));
                }
                catch (Exception)
                {
                }
            }

            // EnsureHandle creates the window handle if none exists yet, so the send call always
            // receives one.
            Ash_Inet2.ainet_ProblemReportSend(AshInetInteropWindow.EnsureHandle());
        }

        /// <summary>
        /// Collects the in-app message type for each index from 0 to count-1, in order.
        /// </summary>
        private List<Ash_Inet2.InAppMessageType> createInAppMessageList(int count)
        {
            var list = new List<Ash_Inet2.InAppMessageType>();
            for (int i = 0; i < count; ++i)
            {
                list.Add(AshInetManager.GetInAppMessageType(i));
            }
            return list;
        }

        /// <summary>
        /// Null until ContentRendered or updateWindowTitleBarColorMode has created the helper.
        /// </summary>
        public WindowInteropHelper AshInetInteropWindow
        {
            get { return m_ashInetWindowInteropHelper; }
        }

        /// <summary>
        /// Each stored value defaults to the current XAML value, so a first start keeps those
        /// bounds. The size is raised to MinWidth and MinHeight before correctWindowCoordinates
        /// runs. If the corrected size is still smaller, the minimum is lowered to match and
        /// BelowMinSize is set. For example, with MinWidth 1150 and a corrected width of 1024,
        /// MinWidth becomes 1024.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var isMaximized = AppInfo.ValueStore.LoadBool(Constants.Registry_MainWindowMaximized, false);
            int left = AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowX, (int)Left);
            int top = AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowY, (int)Top);
            int height = Math.Max(0, AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowHeight, (int) Height));
            int width = Math.Max(0, AppInfo.ValueStore.LoadInt(Constants.Registry_MainWindowWidth, (int)Width));

            width = Math.Max(width, (int) MinWidth);
            height = Math.Max(height, (int) MinHeight);

            correctWindowCoordinates(ref left, ref top, ref width, ref height, true);

            width = Math.Max(0, width);
            height = Math.Max(0, height);

            BelowMinSize = false;
            if (MinWidth > width)
            {
                MinWidth = width;
                BelowMinSize = true;
            }

            if (MinHeight > height)
            {
                MinHeight = height;
                BelowMinSize = true;
            }

            Top = top;
            Left = left;
            Width = width;
            Height = height;

            log.Info("Window hight x width: " + Height.ToString() + " x " + Width.ToString());
            log.Info("Window top x left: " + Top.ToString() + " x " + Left.ToString());

            // The maximized state is applied after the normal bounds are set, so restoring the
            // window returns it to those bounds.
            if (isMaximized)
            {
                WindowState = WindowState.Maximized;
            }

            // A failure to create the taskbar info is only logged; loading continues.
            try
            {
                {
                    log.Info("Init TaskbarItemInfo");

                    TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo
                                          {
                                              ProgressState = System.Windows.Shell.TaskbarItemProgressState.None,
                                              ProgressValue = 0.0,
                                          };

                    log.Info("Init TaskbarItemInfo Done");
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            HandleAddShortCuts();

            // The title bar is updated for the current theme, and later changes are followed
            // through the subscription below.
            updateWindowTitleBarColorMode(AppInfo.CurrentApp?.GetSelectedTheme());

            AppInfo.CurrentApp.OnAppThemeChanged += CurrentApp_OnAppThemeChanged;
        }

        /// <summary>
        /// Returns false without any change when ProductNumber parses below 2030. Otherwise
        /// EnsureHandle creates the handle if needed and the theme's title bar mode is applied. A
        /// visible window is hidden, invalidated and shown again after an update; a hidden one is
        /// only invalidated.
        /// </summary>
        private bool updateWindowTitleBarColorMode(AshThemeApplication.Theme theme)
        {
            if(int.Parse(Codeman.ProductNumber) < 2030)
            {
                return false;
            }
            m_ashInetWindowInteropHelper = m_ashInetWindowInteropHelper == null ? new WindowInteropHelper(this) : m_ashInetWindowInteropHelper;
            var updated = AshThemeApplication.updateWindowTitleBarColorMode(m_ashInetWindowInteropHelper.EnsureHandle(), theme);
            if (updated)
            {
                if (this.IsVisible)
                {
                    this.Hide();
                    this.InvalidateVisual();
                    this.Show();
                }
                else
                {
                    this.InvalidateVisual();
                }
            }
            return updated;
        }

        /// <summary>
        /// The new theme id is persisted so the constructor restores it next start; a null theme
        /// stores "", which the constructor ignores.
        /// </summary>
        private void CurrentApp_OnAppThemeChanged(object sender, AshThemeApplication.Theme oldTheme, AshThemeApplication.Theme newTheme)
        {
            var selectedThemeId = newTheme == null ? "" : newTheme.ID;
            AppInfo.ValueStore.StoreString(Constants.Registry_Theme, selectedThemeId);
            log.Info("Changed Theme to: " + selectedThemeId);

            // update titlebar
            updateWindowTitleBarColorMode(newTheme);

            // Resources are read again because the theme change replaced them.
            m_defaultBackground = System.Windows.Application.Current.Resources["MusicStudio.MainBackground"] as ImageSource;
            if (m_defaultFunctionBackground == null)
            {
                BaseBackground.Source = m_defaultBackground;
                FunctionBackground.Source = m_defaultBackground;
            }
            else
            {
                // With a non-null default, the default function background is replaced by the
                // theme's module background, even if setFunctionBackground had set another
                // default.
                m_defaultFunctionBackground = System.Windows.Application.Current.Resources["MusicStudio.ModuleBackground"] as ImageSource;

                BaseBackground.Source = m_defaultFunctionBackground;
                FunctionBackground.Source = m_defaultFunctionBackground;
            }
        }

        /// <summary>
        /// Registers F1 with the command name "Help", which doExecuteShortCut handles.
        /// </summary>
        private void HandleAddShortCuts()
        {
            AddShortCut(new KeyGesture(Key.F1), "Help", Lang._("MusicStudio.Shortcut.HelpPage", "Open the help topic for this program page."));

            log.Info("HandleAddShortCuts");
        }

        /// <summary>
        /// Returns true only when "Help" is requested and the current page is a WizardPage with a
        /// non-empty HelpTopic. Every other command or case returns false.
        /// </summary>
        protected override bool doExecuteShortCut(string sCommand)
        {
            if (sCommand == "Help")
            {
                var wizardPage = AppInfo.Wizard.CurrentPage as WizardPage;
                if (wizardPage != null && (!string.IsNullOrEmpty(wizardPage.HelpTopic)))
                {
                    ((App)Application.Current).ShowHelp(wizardPage.HelpTopic);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Debounce: each call stops the timer and starts it again, so of several calls within 300
        /// ms only the last pending image is shown. Stopping first also means that a call asking
        /// for the image already shown cancels a pending switch. A null image is allowed; Elapsed
        /// then falls back to the defaults.
        /// </summary>
        internal void setFunctionBackground(ImageSource backgroundIcon, bool doSetAsDefault = false)
        {
            if (m_updateFunctionBackgroundtimer == null)
            {
                return;
            }
            m_updateFunctionBackgroundtimer.Stop();

            // The default is updated even when the early return below follows, because the fade's
            // completion handler reads it.
            if (doSetAsDefault)
            {
                m_defaultFunctionBackground = backgroundIcon;
            }

            if (FunctionBackground.Source == backgroundIcon)
            {
                return;
            }

            m_newFunctionBackground = backgroundIcon;

            m_updateFunctionBackgroundtimer.Start();
        }

        /// <summary>
        /// True while a cross-fade is in progress. It is cleared on completion, when the target is
        /// already shown, or on an exception.
        /// </summary>
        private bool m_bBlockBackgroundUpdate = false;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so all UI work below is
        /// marshalled through Dispatcher.BeginInvoke.
        /// </summary>
        private void m_updateFunctionBackgroundtimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var tim = sender as Timer;
            if (tim == null)
            {
                return;
            }
            // With AutoReset on, the timer would fire again every 300 ms; stopping it makes each
            // start produce one update.
            tim.Stop();
            // Waits in 10 ms steps until the previous fade has cleared the flag, so two fades
            // never run at the same time.
            while (m_bBlockBackgroundUpdate)
            {
                System.Threading.Thread.Sleep(10);
            }

            m_bBlockBackgroundUpdate = true;
            var newImage = m_newFunctionBackground;
            m_newFunctionBackground = null;

            // Fallback order: pending image, then default function background, then main
            // background.
            if (newImage == null)
            {
                newImage = m_defaultFunctionBackground;
            }
            if (newImage == null)
            {
                newImage = m_defaultBackground;
            }

            Dispatcher.BeginInvoke(new Action<ImageSource>((newImg) =>
            {
				try
				{
					if (FunctionBackground.Source == newImg)
					{
						m_bBlockBackgroundUpdate = false;
						return;
					}

					Storyboard mainBackgroundStoryBoard = null;
					// When returning to the main background, an overlay that is not fully opaque
					// is reset to 0 and faded in. For any other image, a visible overlay is faded
					// out.
					if (this.MainBackgroundOverlay.IsEnabled)
					{
						if (newImage == m_defaultBackground)
						{
							if (this.MainBackgroundOverlay.Opacity < 1)
							{
								this.MainBackgroundOverlay.Opacity = 0.0d;
								this.MainBackgroundOverlay.Visibility = Visibility.Visible;
								mainBackgroundStoryBoard = (Storyboard)this.Resources["showMainBackgroundOverlay"];
							}
						}
						else
						if (this.MainBackgroundOverlay.Opacity > 0)
						{
							mainBackgroundStoryBoard = (Storyboard)this.Resources["hideMainBackgroundOverlay"];
						}
					}

					// The old image moves to the base layer at full opacity, and the new image is
					// put on the function layer at opacity 0. The showFunctionBackground
					// storyboard then runs over this layer pair.
					BaseBackground.Opacity = 1;
					BaseBackground.Visibility = Visibility.Visible;
					BaseBackground.Source = FunctionBackground.Source;

					FunctionBackground.Visibility = Visibility.Hidden;
					FunctionBackground.Source = newImg;
					FunctionBackground.Opacity = 0;
					FunctionBackground.Visibility = Visibility.Visible;

					var sb = ((Storyboard)this.Resources["showFunctionBackground"]).Clone();
					// After the fade, the base layer is reset to the default so later fades start
					// from it. The overlay stays visible only while the main background is shown.
					sb.Completed += (s2, e2) =>
					{
						BaseBackground.Source = m_defaultFunctionBackground != null ? m_defaultFunctionBackground : m_defaultBackground;
                        if (this.MainBackgroundOverlay.IsEnabled && FunctionBackground.Source != m_defaultBackground)
                        {
                            this.MainBackgroundOverlay.Visibility = Visibility.Hidden;
                        }
						m_bBlockBackgroundUpdate = false;
					};

					this.BeginStoryboard(sb);

					if (mainBackgroundStoryBoard != null)
					{
						this.BeginStoryboard(mainBackgroundStoryBoard);
					}
				}
				catch (Exception)
				{
					m_bBlockBackgroundUpdate = false;
				}
            }), newImage);
        }

        /// <summary>
        /// Drops the cached menus so the next click rebuilds them. It is called after a language
        /// change so the menus pick up the new texts.
        /// </summary>
        private void resetMenus()
        {
            SettingsButton.ContextMenu = null;
            m_ThemeMenu = null;
            PelmerelButton.ContextMenu = null;
            HelpButton.ContextMenu = null;
        }

        /// <summary>
        /// Checkable items toggle before Click fires. A newly checked item applies its theme from
        /// Tag and unchecks the rest. Clicking the checked item would uncheck it, so it is checked
        /// again and one theme always stays marked.
        /// </summary>
        private void ThemeMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            var menuItem = e.OriginalSource as MenuItem;
            if (menuItem.IsChecked)
            {
                AppInfo.CurrentApp.SetSelectedTheme((AshThemeApplication.Theme)menuItem.Tag);

                foreach (var mn in m_ThemeMenu.Items)
                {
                    var m = mn as MenuItem;
                    if (m != menuItem)
                    {
                        m.IsChecked = false;
                    }
                }
            }
            else
            {
                menuItem.IsChecked = true;
            }
        }

        /// <summary>
        /// Rebuilds the theme items ordered by LocalizedTitle, each tagged with its theme and
        /// checked when selected. The Header sort description keeps the view sorted as well.
        /// BeginInit and EndInit group the rebuild.
        /// </summary>
        private void reinitThemeSubmenu()
        {
            if (m_ThemeMenu == null)
            {
                return;
            }

            m_ThemeMenu.BeginInit();
            m_ThemeMenu.Items.SortDescriptions.Clear();
            m_ThemeMenu.Items.Clear();

            var menuItems = from th in AppInfo.CurrentApp.AvailableThemes orderby th.LocalizedTitle select th;

            MenuItem menuItem = null;

            foreach (var theme in menuItems)
            {
                menuItem = new MenuItem();
                menuItem.Header = theme.LocalizedTitle;
                menuItem.IsCheckable = true;
                menuItem.IsChecked = theme.IsSelected;
                menuItem.Tag = theme;
                menuItem.Click += ThemeMenuItem_Clicked;

                m_ThemeMenu.Items.Add(menuItem);
            }

            m_ThemeMenu.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Header", System.ComponentModel.ListSortDirection.Ascending));

            m_ThemeMenu.EndInit();
        }

        /// <summary>
        /// The menu is built on the first click and reused until resetMenus clears it.
        /// </summary>
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsButton.ContextMenu == null)
            {
                var cm = new ContextMenu();

                var mn = new MenuItem();
                mn.Header = Lang._("MusicStudio.MainWindow.Language", "Change language");
                var i = new Image();
                i.Style = (Style)System.Windows.Application.Current.Resources["MusicStudio.LanguageIcon"];
                mn.Icon = i;
                mn.Click += (s2, e2) =>
                {
                    var dlg = new LanguageDialog("MusicStudioCS", "", "");
                    var header = new TitleContentControl();
                    header.ButtonsVisible = false;
                    header.IsHomeButtonEnabled = false;
                    dlg.Header = header;
                    dlg.Title = Lang._("MusicStudio.MainWindow.LanguageDialog.Title", "Select language...");
                    dlg.CenterOnParent(this);
                    if (dlg.HandleShowModal())
                    {
                        // The value stored and passed to SetProductLang is read from
                        // AshLangManager after the dialog closed. The restart notice appears only
                        // when the dialog's CurrentLanguage differs from it.
                        var oldLang = AshLangManager.CurrentLanguage.FullID;

                        AshInetManager.SetProductLang(oldLang);
                        AppInfo.ValueStore.StoreString(Constants.Registry_LanguageId, oldLang);

                        resetMenus();

                        if (dlg.CurrentLanguage.FullID != oldLang)
                        {
                            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.MainWindow.LanguageDialog.Message.NewLanguageAfterRestart", "The new language will be active everywhere the next time the program is started."), false);
                        }
                    }
                };

                cm.Items.Add(mn);

                // The appearance submenu is added only when there is more than one theme to choose
                // from.
                if (AppInfo.CurrentApp.AvailableThemes.Count > 1)
                {
                    m_ThemeMenu = new MenuItem();
                    m_ThemeMenu.Header = Lang._("MusicStudio.MainWindow.ChangeSkin", "Appearance...");
                    i = new Image();
                    i.Style = (Style)System.Windows.Application.Current.Resources["MusicStudio.MenuIcon.ChangeTheme"];
                    m_ThemeMenu.Icon = i;
                    cm.Items.Add(m_ThemeMenu);
                    reinitThemeSubmenu();
                }

                mn = new MenuItem();
                mn.Header = Lang._("MusicStudio.MainWindow.ShowMessagesAgain", "Show hidden messages again");
                i = new Image();
                i.Style = (Style)System.Windows.Application.Current.Resources["MusicStudio.ResetHiddenMessages"];
                mn.Icon = i;
                mn.Click += (s2, e2) =>
                {
                    // Every stored value whose name contains Constants.Registry_ShowMessage_ID is
                    // set back to true, across all dialogs.
                    var names = AppInfo.ValueStore.GetValueNameEnum();
                    while (names.HasMore())
                    {
                        var entryName = names.GetNext();
                        if (entryName.Contains(Constants.Registry_ShowMessage_ID))
                        {
                            AppInfo.ValueStore.StoreBool(entryName, true);
                        }
                    }
                };

                cm.Items.Add(mn);

                // The separator and extra entries are added only when that menu type has at least
                // one item.
                if (Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.MENUTYPE_ASHINET) > 0)
                {
                    cm.Items.Add(new Separator());
                    AshInetHelper.CreateAshInetMenu(cm, Ash_Inet2.AinetMenuType.MENUTYPE_ASHINET);
                }

                SettingsButton.ContextMenu = cm;
            }
            SettingsButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Built once from the menu entries of that type and reused until resetMenus clears it.
        /// </summary>
        private void PelmerelButton_Click(object sender, RoutedEventArgs e)
        {
            if (PelmerelButton.ContextMenu == null)
            {
                var cm = new ContextMenu();
                AshInetHelper.CreateAshInetMenu(cm, Ash_Inet2.AinetMenuType.MENUTYPE_PELMEREL);
                PelmerelButton.ContextMenu = cm;
            }
            PelmerelButton.ContextMenu.IsOpen = true;
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            if (HelpButton.ContextMenu == null)
            {
                var cm = new ContextMenu();

                AshInetHelper.CreateAshInetMenu(cm, Ash_Inet2.AinetMenuType.MENUTYPE_HELP);

                var mn = new MenuItem();
                mn.Header = Lang._("MusicStudio.MainWindow.VerboseLogging", "Extended Logging");
                mn.IsCheckable = true;
                // The item shows as checked if verbose logging is pending for the next start or
                // already active. Handlers are attached after IsChecked is set, so this initial
                // value does not trigger them.
                mn.IsChecked = AppInfo.ValueStore.LoadBool(Constants.Registry_VerboseLogging, false) || LogManager.Instance.MinLogLevel == Peru.Log.LogLevel.DEBUG;
                mn.Checked += MenuItem_VerboseLogging_Checked;
                mn.Unchecked += MenuItem_VerboseLogging_Unchecked;
                cm.Items.Add(mn);

                cm.Items.Add(new Separator());
                mn = new MenuItem();
                mn.Header = Lang._("MusicStudio.MainWindow.About", "About");
                // A new About dialog is created on each click.
                mn.Click += (s2, e2) =>
                {
                    var about = new AboutDialog(false);

                    var header = new TitleContentControl();
                    header.ButtonsVisible = false;
                    header.IsHomeButtonEnabled = false;
                    about.Header = header;
                    about.Width = 600;
                    about.Height = 500;
                    about.ContentGrid.Margin = new Thickness(38, 8, 8, 8);
                    about.Title = Lang._("MusicStudio.MainWindow.AboutDialog.Title", "About...");
                    about.CenterOnParent(this);
                    about.ProductText = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";
                    about.ProductCopyright = Codeman.ApplicationCopyright;
                    about.addStaticTextBlock("CD/DVD/BD recording components licensed from:\nPelmerel Technology GmbH & Co. KG");
                    about.addStaticTextBlock("Ogg Vorbis (http://www.vorbis.com)");
                    about.addStaticTextBlock("DecMPA (http://decmpa.sourceforge.net)");
                    about.addStaticTextBlock("wxWidgets (http://wxWidgets.org)");
                    about.addStaticTextBlock("%APPNAME% uses parts of the ffmpeg library, which is copyright (c)2001 Fabrice Bellard. The library is covered by the GNU Lesser General Public Licence version 2.1 which can be found in the installation directory".Replace("%APPNAME%", Codeman.ApplicationName));
                    about.addStaticTextBlock("%APPNAME% uses parts of the SoundTouch library, which is copyright (c) Olli Parviainen 2001-2015. The library is covered by the GNU Lesser General Public Licence version 2.1 which can be found in the installation directory".Replace("%APPNAME%", Codeman.ApplicationName));

                    about.OnLinkClicked += AboutDialog_OnLinkClicked;

                    about.ShowDialog();
                };

                cm.Items.Add(mn);

                HelpButton.ContextMenu = cm;
            }
            HelpButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Turns verbose logging off at once, with no restart, and clears the stored flag.
        /// </summary>
        private void MenuItem_VerboseLogging_Unchecked(object sender, RoutedEventArgs e)
        {
            var mn = sender as MenuItem;
            if (mn == null)
            {
                return;
            }

            AshApplication app = (AshApplication)System.Windows.Application.Current;
            app.LogLevelOverrideForRelease = LogLevel.INFO;
            LogManager.Instance.MinLogLevel = Peru.Log.LogLevel.INFO;
            AppInfo.ValueStore.StoreBool(Constants.Registry_VerboseLogging, false);
        }
        /// <summary>
        /// After confirmation, the debug level is set and the stored flag is saved for the next
        /// start, where ContentRendered reads and resets it. A hidden cmd waits about 5 seconds,
        /// defaulting the prompt to Y, then starts this executable again. CloseAppWithoutMessage
        /// prevents the close prompt and the app shuts down. If the user declines, unchecking
        /// raises the Unchecked handler, which sets INFO and stores false.
        /// </summary>
        private void MenuItem_VerboseLogging_Checked(object sender, RoutedEventArgs e)
        {
            var mn = sender as MenuItem;
            if (mn == null)
            {
                return;
            }

            if(MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Error.AskForContinue.Caption", "Do you want to continue?"), Lang._("MusicStudio.Question.ActivateVerboseLogging", "Do you really want to enable extended logging and try restarting the application?"), true))
            {
                AshApplication app = (AshApplication)System.Windows.Application.Current;
                app.LogLevelOverrideForRelease = LogLevel.DEBUG;
                LogManager.Instance.MinLogLevel = Peru.Log.LogLevel.DEBUG;
                MusicStudio.Interop.MusicStudio.SetLogManagerMinLogLevel(Peru.Log.LogLevel.DEBUG);
                AppInfo.ValueStore.StoreBool(Constants.Registry_VerboseLogging, true);

                Process.Start(new ProcessStartInfo() { Arguments = "/C choice /C Y /N /D Y /T 5 & START \"\" \"" + Environment.ProcessPath + "\"", WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true, FileName = "cmd.exe"});

                if (AppInfo.Project != null)
                {
                    AppInfo.Project.CloseAppWithoutMessage = true;
                }
                System.Windows.Application.Current.Shutdown();
            }
            else
            {
                mn.IsChecked = false;
            }

        }

        /// <summary>
        /// Uninstall instructions open the local help topic; every other link type is passed to
        /// OpenLegalLink.
        /// </summary>
        private void AboutDialog_OnLinkClicked(AboutDialog.LinkType type)
        {
            if (type == AboutDialog.LinkType.UninstallInstructions)
            {
                ((App)Application.Current).ShowHelp(Constants.HelpTopic_UninstallInstructions);
            }
            else
            {
                AshInetHelper.OpenLegalLink(type);
            }
        }

        /// <summary>
        /// Mouse movement is forwarded to the overlay only while it is enabled.
        /// </summary>
        private void MainWindow_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.MainBackgroundOverlay.IsEnabled)
            {
                this.MainBackgroundOverlay.UpdateOnMouseMove(e);
            }
        }

        public ServiceMenuButton ServiceButton => this.ServiceMenuButton;
    }
}
