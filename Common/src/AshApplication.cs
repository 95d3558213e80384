using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Reflection;
using System.IO;
using Peru;
using System.Security.AccessControl;
using System.Security.Permissions;
using static Peru.Pathes;
using Ash_Lang2;
using LangID2.Interop;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Trace;

namespace Common
{
    /// <summary>
    /// supply our <see cref="Application"/> class with a start-up event that
    /// handles the start-up of our splash screen
    /// </summary>
    public class AshApplication : Application
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Handler definition for the before or after startup event
        /// </summary>
        /// <param name="sender"> Sender object </param>
        /// <param name="e"> Arguments specific for the handled event </param>
        /// <returns> false: close application - true: continue</returns>
        public delegate bool AshStartupEventHandler(object sender, StartupEventArgs e);

        /// <summary>
        /// handle this event if you want to work on the command line args before the splash is shown
        /// </summary>
        /// <remarks>Runs in the GUI thread, so you can't create a modal dialog from here</remarks>
        public event AshStartupEventHandler BeforeStartup;

        /// <summary>
        /// handle this event if you want to work on the command line args after the splash is shown
        /// </summary>
        /// <remarks>Runs in the GUI thread, so you can create a modal dialog from here</remarks>
        public event AshStartupEventHandler AfterStartup;
        
        /// <summary>flags that control default behavior of class</summary>
        [Flags]
        protected enum Features
        {
            /// <summary>do not enable any additional features</summary>
            None = 0,
            /// <summary>use standard exception handling</summary>
            EnableExceptionHandling = 2,
        }

        /// <summary>
        /// members to hold instance of <see cref="SplashDialog"/>
        /// </summary>
        private SplashDialog m_splash;
        private bool m_bAutoCloseSplash = true;
        private bool m_bAutoProgress = false;

        private string skinPath;

        private DispatcherTimer m_idleTimer;

        /// <summary>
        /// Allow manual overriding of log folder which is usually auto-detected - useful for testing and debugging
        /// </summary>
        public string LogFolderOverridePath { set; get; }
        /// <summary>
        /// Allow overriding of log level which is usually set to ERROR in release version - useful for test and debugging
        /// </summary>
        public Common.Logging.Interfaces.LogLevel LogLevelOverrideForRelease { set; get; }

        private readonly Features m_features;
        private int m_onExitTimeout;
        /// <summary>
        /// Values match the flag bits of the Win32 exit and shutdown codes, where 0x04 adds
        /// forcing, so ForcedShutdown is 0x01 | 0x04 = 0x05. JustExit (-1) means no action.
        /// </summary>
        public enum ExitOptions
        {
            JustExit = -1,
            LogOff = 0x00,
            Shutdown = 0x01,
            Reboot = 0x02,
            ForcedLogOff = 0x04,
            ForcedShutdown = 0x05,
            ForcedReboot = 0x06,
            PowerOff = 0x08,
            ForcedPowerOff = 0x0c,
        }
        private ExitOptions m_doOnExit;
        /// <summary>
        /// protected constructor
        /// </summary>
        protected AshApplication(Features features = Features.EnableExceptionHandling)
        {
            // Runs first, before any other native library is loaded by this class, so later loads
            // follow the configured DLL search order.
            DllUtils.LimitDllSearchpathes(DllPathSelection.KeepStandardSearchOrdering);
            this.m_features = features;
            m_doOnExit = ExitOptions.JustExit;
            m_onExitTimeout = 30;
            // Binding error tracing is set up before any window exists, so binding errors from the
            // first window are captured too.
            BindingErrorTraceListener.SetTrace();
            this.LogFolderOverridePath = null;
            this.LogLevelOverrideForRelease = Common.Logging.Interfaces.LogLevel.INFO;

            // Each tick fires after 500 ms, at ApplicationIdle priority, on the current
            // application dispatcher, and gives up the rest of the time slice with Sleep(0); this
            // needs Application.Current to be set when the constructor runs.
            m_idleTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.ApplicationIdle, (s, e) =>
            {
                Thread.Sleep(0);
            }, Application.Current.Dispatcher);
        }

        internal EventHandler PropertyChanged;
        /// <summary>
        /// PropertyChanged is raised with a null sender; listeners attached through
        /// AshApplicationPropertyChangedEventManager receive it that way.
        /// </summary>
        protected void firePropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        public ExitOptions OnExitAction
        {
            get
            {
                return m_doOnExit;
            }
            set
            {
                m_doOnExit = value;
            }
        }
        public int OnExitTimeout
        {
            get
            {
                return m_onExitTimeout;
            }
            set
            {
                m_onExitTimeout = value;
            }
        }
        protected override void OnExit(ExitEventArgs e)
        {
            // The splash is closed before the base exit handling and the shutdown command, so it
            // never stays on screen.
            CloseSplash();
            base.OnExit(e);
            // Runs after base.OnExit so application Exit handlers have finished before a log off
            // or shutdown is requested.
            HandleExitOption();
        }

        private void HandleExitOption()
        {
            if (m_doOnExit == ExitOptions.JustExit)
            {
                return;
            }

            string sparams = "";
            switch (m_doOnExit)
            {
                case ExitOptions.LogOff:
                    sparams = "/l";
                    break;
                case ExitOptions.ForcedLogOff:
                    sparams = "/l /f";
                    break;
                case ExitOptions.Shutdown:
                    sparams = "/s";
                    break;
                case ExitOptions.ForcedShutdown:
                    sparams = "/s /f";
                    break;
                case ExitOptions.PowerOff:
                    sparams = "/p";
                    break;
                case ExitOptions.ForcedPowerOff:
                    sparams = "/p /f";
                    break;
                case ExitOptions.Reboot:
                    sparams = "/r";
                    break;
                case ExitOptions.ForcedReboot:
                    sparams = "/r /f";
                    break;
            }
            // Only a positive timeout is passed, and never with log off or power off; zero or a
            // negative value leaves shutdown.exe with its own default delay. With the default of
            // 30, ForcedReboot gives "/r /f /t 30".
            if (m_onExitTimeout > 0 && (m_doOnExit & (ExitOptions.Shutdown | ExitOptions.Reboot)) != 0)
            {
                sparams += " /t " + m_onExitTimeout.ToString();
            }
            // Runs shutdown.exe without a shell or window; the process is not waited on and its
            // exit code is not checked.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("shutdown", sparams) { CreateNoWindow = true, UseShellExecute = false });
        }

        private bool checkRedistributables()
        {
            // Uses vcomp140.dll as the test that the Visual C++ runtime is installed.
            if (!Util.canDllBeLinked("vcomp140.dll"))
            {
                // A Windows Forms message box is used here, so the message can be shown before any
                // WPF resources have been loaded.
                System.Windows.Forms.MessageBox.Show("Visual C++ Redistributables are missing. Please concact our support team.", "Cannot start application");
                return false;
            }
            return true;
        }

        /// <summary>
        /// checks for faulty behaviour by 3rd party codecs
        /// </summary>
        /// <returns>true if all standard images can be loaded, else false</returns>
        private bool checkInvalidExternalCodecs()
        {
            try
            {
                // Decoding a PNG and a JPG from the embedded resources; an exception means an
                // installed image codec cannot load them, and the application stops.
                BitmapImage testLoadPNG = new BitmapImage(new System.Uri("pack://application:,,,/Common;component/Resources/ImageLoadingTestPng_1616.png"));
                BitmapImage testLoadJPG = new BitmapImage(new System.Uri("pack://application:,,,/Common;component/Resources/ImageLoadingTestJpg_1616.jpg"));
                return true;
            }
            catch(Exception)
            {
                // Loads the language files from the "lang" folder next to this assembly and picks
                // the system language, so the error text is translated even though startup has not
                // got that far.
                AshLangManager.AddEx(NativePathToUri(System.IO.Path.Combine(Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName, "lang\\")).ToString(), "CommonCS");
                AshLangManager.CurrentLanguage = LanguageID.SystemLanguageID;
                MessageBox.Show(Lang._("Common.Ashapplication.ErrorLoadingImages.message", "Error loading image from resource. This might result from using a third-party image codec pack."), 
                                Lang._("Common.Ashapplication.ErrorLoadingImages.caption", "Cannot start application"), 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// check if a file in the temp dir cannot be created, as if that fails a lot of peru functions are not working
        /// </summary>
        /// <returns>TRUE if we succesfully created a file, false otherwise  </returns>
        private bool checkLogfileWritableInTemp()
        {
            try
            {
                // Writes a small file to the temp folder and deletes it again; only the create and
                // write have to succeed, since errors from the delete are swallowed.
                Peru.Uri file = Peru.System.CreateTempFile("temp", "test");
                using (System.IO.TextWriter tw = new System.IO.StreamWriter(Pathes.UriToNativePath(file)))
                {
                    tw.WriteLine(DateTime.Now);
                }
                try { 
                    if (Peru.System.FileExists(file))
                    {
                        Peru.System.DeleteFile(file);
                    }
                }catch(Exception) {
                }
                return true;
            }
            catch (Exception)
            {
                AshLangManager.AddEx(NativePathToUri(System.IO.Path.Combine(Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName, "lang\\")).ToString(), "CommonCS");
                AshLangManager.CurrentLanguage = LanguageID.SystemLanguageID;
                MessageBox.Show(Lang._("Common.Ashapplication.ErrorTempFolderAccess.message", "Access denied on temp folder."),
                                Lang._("Common.Ashapplication.ErrorTempFolderAccess.caption", "Cannot start application"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                return false;
            }
        }

        private void showTaskbarObjectMissingError() {

            AshLangManager.AddEx(NativePathToUri(System.IO.Path.Combine(Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName, "lang\\")).ToString(), "CommonCS");
            AshLangManager.CurrentLanguage = LanguageID.SystemLanguageID;
            MessageBox.Show(Lang._("Common.Ashapplication.TaskbarCreationError.message", "Could not initialize TaskBar object. Please reinstall the .net framework."),
                            Lang._("Common.Ashapplication.TaskbarCreationError.caption", "Cannot start application"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
        }

        /// <summary>
        /// check if a third-party malware removal software has destroyed the Task Bar CLSID entry. If it did - the Net Framework taskbar object cannot be created and we are not able to detect the correct application window for window handling.
        /// we do not fix that problem because we usually but technically do not need that API, but show an error that additional drivers need to be installed otherwise the application cannot run.
        /// </summary>
        /// <returns>true if we successfully did check the existance of the taskbar object, false on error</returns>
        private bool checkADWCleanerDestroysNetTaskbar()
        {
            // The CLSID is the shell taskbar object. The check fails both when the class is not
            // registered (null type) and when creating it throws.
            Type typeToCheck = Type.GetTypeFromCLSID(new Guid("56FDF344-FD6D-11D0-958A-006097C9A090"));
            if (typeToCheck == null)
            {
                showTaskbarObjectMissingError();
                return false;
            }
            try
            {
                System.Activator.CreateInstance(typeToCheck);
            }
            catch(System.Runtime.InteropServices.COMException)
            {
                showTaskbarObjectMissingError();
                return false;
            }
            catch(System.OutOfMemoryException)
            {
                showTaskbarObjectMissingError();
                return false;
            }
            return true;
        }

        public void InitializeLogManager()
        {
            string appname = Util.GetFilenameFromUri(Peru.System.GetMainExecutableFile());
            // The log is named after the main executable. The level and folder come from the
            // override properties, so they must be set before OnStartup reaches this call.
            LogfileManager.Instance.Initialize(appname, "", LogLevelOverrideForRelease, LogFolderOverridePath);
        }

        /// <summary>
        /// handle the before startup event
        /// </summary>
        /// <param name="e">if you need to handle any command line args, this is the place</param>
        /// <returns>true if handled successfully</returns>
        protected virtual bool handleBeforeStartup(StartupEventArgs e)
        {
            if (BeforeStartup != null)
            {
                // Only the return value of the last subscriber counts when several handlers are
                // attached.
                return BeforeStartup(null, e);
            }
            return true;
        }

        /// <summary>
        /// handle the after startup event
        /// </summary>
        /// <param name="e">if you need to handle any command line args, this is the place</param>
        /// <returns>true if handled successfully</returns>
        /// <remarks>Runs in the GUI thread, so you can create a modal dialog from here</remarks>
        protected virtual bool handleAfterStartup(StartupEventArgs e)
        {
            if (AfterStartup != null)
            {
                return AfterStartup(null, e);
            }
            return true;
        }

        /// <summary>
        /// when the application has been started call our virtual event handlers, show splash 
        /// if neccessary and initialize exception handling based on our <see cref="Features"/> flags
        /// </summary>
        /// <param name="e">not used</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Startup order: handle /exit, check prerequisites, BeforeStartup, show the splash,
            // set up logging and crash handlers, AfterStartup, then close the splash. Every
            // failure path ends the process with exit code 0.
            base.OnStartup(e);
            if (e.Args != null)
            {
                // Either /exit or -exit kills other running instances of this executable and then
                // quits without starting.
                if (e.Args.Contains("/exit") || e.Args.Contains("-exit"))
                {
                    Util.FindAndKillProcess(ExeName);
                    EnvironmentExit(0);
                    return;
                }
            }
            // The checks short-circuit, so only the first failing check shows its message.
            if (!checkRedistributables() || !checkInvalidExternalCodecs() || !checkLogfileWritableInTemp() || !checkADWCleanerDestroysNetTaskbar())
            {
                EnvironmentExit(0);
                return;
            }
            if (!handleBeforeStartup(e))
            {
                EnvironmentExit(0);
                return;
            }

            // The splash appears only if InitSplash was called before this point, typically from
            // BeforeStartup or a constructor.
            ShowSplash();
            AllocationTracker.Instance.Init();
            // Automatic progress is shown in steps of 0.25, 0.66 and 1.0 around logging setup and
            // AfterStartup.
            bool bDoAutoProgress = m_bAutoProgress && m_splash != null;
            if (bDoAutoProgress)
            {
                SplashProgress = 0.25;
            }
            // Logging is set up before the exception handlers are attached, because those handlers
            // write to LogfileManager.
            InitializeLogManager();
            if ((m_features & Features.EnableExceptionHandling) == Features.EnableExceptionHandling)
            {
                this.DispatcherUnhandledException += this.AshApplication_DispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;
                Peru.CrashHandler.init(LogfileManager.Instance.CreateCrashlogFilenameForLibrary("peru.dll"), "peru.dll", "");
            }
            if (bDoAutoProgress)
            {
                SplashProgress = 0.66;
            }
            if (!handleAfterStartup(e))
            {
                EnvironmentExit(0);
                return;
            }
            if (bDoAutoProgress)
            {
                SplashProgress = 1.0;
                // The short pause lets the full progress bar be seen before the splash closes.
                System.Threading.Thread.Sleep(100);
            }
            // With autoClose off, the caller must call CloseSplash itself; OnExit and
            // EnvironmentExit still close it.
            if (m_bAutoCloseSplash)
            {
                CloseSplash();
            }
        }
        /// <summary>
        /// From a given C# class name, this function creates a log filename stored in the correct log folder
        /// </summary>
        /// <param name="sModuleName">name of the module e.g. a3rsimon.dll</param>
        public string CreateLogFilenameForModule(string sModuleName)
        {
            return LogfileManager.Instance.CreateLogFilenameForModule(sModuleName);
        }

        /// <summary>
        /// From a given DLL module name, this function creates a crashlog filenamestored in the correct log folder
        /// a special technique is used to rename the DLL, if more than one crash happened.
        /// </summary>
        /// <param name="sModuleName">name of the module e.g. a3rsimon.dll</param>
        public string CreateCrashlogFilenameForLibrary(string sModuleName)
        {
            return LogfileManager.Instance.CreateCrashlogFilenameForLibrary(sModuleName);
        }

        /// <summary>
        /// To be queried by apps just before shutdown to see if sending data is desired.
        /// </summary>
        /// <returns> Crashlog data aviailable or not </returns>
        public bool HasCrashLogs()
        {
            return LogfileManager.Instance.HasCrashes();
        }

        /// <summary>
        /// Late addons for returning log files.
        /// </summary>
        /// <returns> string array of all crash logfiles with pathname (null if no crashlog exists) (order: last log, new to old crash logs) </returns>
        public string[] GetLogFileList_ActualLogAndAllCrashes()
        {
            return LogfileManager.Instance.ActualLogAndAllCrashes();
        }
        /// <summary>
        /// Late addons for returning log files.
        /// </summary>
        /// <returns> string array of all crash logfiles with pathname (null if no crashlog exists) (order: all logs, new to old crash logs) </returns>
        public string[] GetLogFileList_AllLogsAndAllCrashes()
        {
            return LogfileManager.Instance.AllLogsAndAllCrashes();
        }
        /// <summary>
        /// Post log file api to delete only old crash logfiles after a crash occurred but was handled properly. At next start
        /// the last crashlogs will be renamed for that mechanism
        /// </summary>
        public void CleanupLastCrashes()
        {
            LogfileManager.Instance.CleanupLastCrashes();
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public void DoEvents()
        {
            // Runs a nested dispatcher loop until all work queued above Background priority is
            // done, then the queued ExitFrame ends the frame.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (DispatcherOperationCallback)ExitFrame, frame);
            Dispatcher.PushFrame(frame);
        }

        public object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        /// <summary>
        /// wrap the static <see cref="Environment"/> exit call and close the splash window
        /// </summary>
        /// <param name="nExitCode"></param>
        public void EnvironmentExit(int nExitCode)
        {
            CloseSplash();
            // Environment.Exit ends the process without running OnExit, so the exit option in
            // OnExitAction is not applied on these paths.
            Environment.Exit(nExitCode);
        }
        /// <summary>
        /// Initialize and show splash screen
        /// </summary>
        /// <param name="backgroundImage">bitmap source for background image</param>
        /// <param name="betaLogo">show beta symbol in the top right corner</param>
        /// <param name="hasProgress">needed for progress bar if you want to use this feature</param>
        /// <param name="autoClose">should the closing of splash be done automatically, or is this done by the user code by calling <see cref="CloseSplash"/></param>
        public void InitSplash(ImageSource backgroundImage, bool betaLogo, bool hasProgress, bool autoClose, bool autoProgress = false)
        {
            // A null image leaves the splash uninitialised, so ShowSplash later does nothing.
            if (backgroundImage == null)
                return;
            this.m_bAutoCloseSplash = autoClose;
            this.m_bAutoProgress = autoProgress;
            m_splash = new Common.SplashDialog(betaLogo, hasProgress);
            if (m_splash != null)
            {
                m_splash.SplashImage = backgroundImage;
            }
        }
        /// <summary>
        /// display the splash window
        /// </summary>
        protected void ShowSplash()
        {
            if (m_splash == null || m_splash.IsVisible)
                return;
            // Blocks startup until the fade-in finishes, pumping the dispatcher every 10 ms so the
            // splash can animate on this same thread.
            AutoResetEvent splashShownEvent = new AutoResetEvent(false);
            m_splash.OnFadeInComplete += ((SplashDialog s) => { splashShownEvent.Set(); });
            m_splash.ShowSplash();
            while (!splashShownEvent.WaitOne(10))
            {
                DoEvents();
            }
        }
        /// <summary>get/set value of progress bar if avaibable and splash is initialized </summary>
        public double SplashProgress  
        {
            get {
                if (m_splash != null)
                {
                    return m_splash.CurrentProgress;
                }
                return 0.0;
            }
            set
            {
                if (m_splash == null)
                    return;
                m_splash.CurrentProgress = value;
                // Pumps the dispatcher so the new progress value is drawn even while startup work
                // blocks the UI thread.
                DoEvents();
            }          
        }

        /// <summary>
        /// close the splash window
        /// </summary>
        public void CloseSplash()
        {
            if (m_splash != null)
            {
                m_splash.HideSplash();
            }
            // Cleared after hiding, so later CloseSplash calls and the SplashProgress setter do
            // nothing.
            m_splash = null;
        }

        /// <summary>
        /// write unhandled AppDomain exceptions to the log file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs; the runtime still terminates the process afterwards for an unhandled
            // exception on a non-UI thread.
            if (Application.Current == null)
                return;
            if (LogfileManager.Instance != null)
            {
                if (e.ExceptionObject is Exception) 
                    LogfileManager.Instance.LogException((Exception)e.ExceptionObject);
                else 
                    LogfileManager.Instance.LogException("unknown exception");
            }
        }

        /// <summary>
        /// report dispatcher unhandled exceptions to the log file, and display a message to the user
        /// </summary>
        /// <param name="sender"> unused </param>
        /// <param name="e"> our exception object </param>
        private void AshApplication_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (Application.Current == null)
                return;

            if (LogfileManager.Instance != null)
            {
                if (e.Exception != null)
                    LogfileManager.Instance.LogException(e.Exception);
                else
                    LogfileManager.Instance.LogException("unknown exception");
            }

            string msg = Lang._("Common.Ashapplication.Error.message", "An unexpected error occurred. Please restart the program and ask the user support for further assistance.");
            string caption = Lang._("Common.Ashapplication.Error.caption", "Unexpected error");
            MessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Error);

            // After logging and telling the user, Handled stays false, so WPF still treats the
            // exception as unhandled and the application terminates.
            e.Handled = false;

        }

        /// <summary>
        /// Gets the application name from the executable
        /// </summary>
        public string ExeName
        {
            get
            {
               return Util.GetFilenameFromUri(Peru.System.GetMainExecutableFile());
            }
        }

        /// <summary>
        /// Gets the application path from the executable
        /// </summary>
        public string ApplicationPath
        {
            get
            {
                return Pathes.UriToNativePath(Peru.System.GetMainExecutableFile().ParentFolderURI);
            }
        }

        /// <summary>
        /// Gets the application path from the executable as Peru.Uri object
        /// </summary>
        public Peru.Uri ApplicationPathUri
        {
            get
            {
                return Pathes.GetParentFolderUri(Peru.System.GetMainExecutableFile());
            }
        }

        /// <summary>
        /// return path to language files with directory separator at end
        /// </summary>
        protected string LanguagePath
        {
            get
            {
                // ApplicationPath is used with "lang\\" appended directly, which assumes it
                // already ends in a separator.
                return this.ApplicationPath + "lang\\";
            }
        }

        /// <summary>
        /// get or initialize path to skin, this is relative path (starts with ProductFolder) only.  Finish with a slash. SkinPath == "\products\mediacenter\skins\standard";
        /// </summary>
        [Obsolete("SkinPath is deprecated, please use AshSkinnedApplication instead.")]
        protected string SkinPath
        {
            get
            {
                return skinPath;
            }
            set
            {
                skinPath = value;
                try
                {
                    // BeginInit and EndInit group the clear and add, so resources are refreshed
                    // once; the finally block keeps EndInit paired even if loading the XAML
                    // throws.
                    Application.Current.Resources.BeginInit();
                    ResourceDictionary dict = (ResourceDictionary)XamlReader.Load(new FileStream(UriToNativePath(new Peru.Uri(ApplicationPathUri, new Peru.Uri(skinPath))), FileMode.Open, FileAccess.Read));
                    Application.Current.Resources.MergedDictionaries.Clear();
                    Application.Current.Resources.MergedDictionaries.Add(dict);
                }
                finally
                {
                    Application.Current.Resources.EndInit();
                }
            }
        }

        public enum CFAState 
        {
            cfa_deactivated_all,
            cfa_deactivated_forprog,
            cfa_activated,
            cfa_error
        }


        public CFAState GetControlledFolderAccessState()
        {
            try
            {
                // Opened with the raw access flags 0x1001; a failure can show up as a null store
                // or as a pending Peru error, and both are checked.
                using (ValueStore cfa = ValueStore.CreateValueStore(new Peru.Uri("registry:HKEY_LOCAL_MACHINE/SOFTWARE/Microsoft/Windows Defender/Windows Defender Exploit Guard/Controlled Folder Access"), (ValueStore.Access)0x1001))
                {
                    Peru.Error.ThrowLastIfAvailable();
                    if (cfa == null)
                    {
                        LogfileManager.Instance?.GetCurrentClassLogger()?.Error("Error on accessing the Controlled folder access key");
                        return CFAState.cfa_error;
                    }
                    // A missing value reads as -1 and is treated like 0 (disabled). Audit mode (2)
                    // counts as activated.
                    int efca = cfa.LoadInt("EnableControlledFolderAccess", -1);
                    Peru.Error.ThrowLastIfAvailable();
                    /*
                    0 or Disable (default) - Disable Controlled folder access
                    1 or Enable - Enable Controlled folder access
                    2 or AuditMode - Enable Controlled folder access in audit mode
                    Audit mode allows you to evaluate how Controlled folder access works in your environment, 
                    and can help troubleshoot issues and create custom lists of known good executables and folders
                    */
                    if (efca <= 0)
                    {
                        LogfileManager.Instance?.GetCurrentClassLogger()?.Info("Controlled folder access is deactivated");
                        return CFAState.cfa_deactivated_all;
                    }
                    LogfileManager.Instance?.GetCurrentClassLogger()?.Info("Controlled folder access is activated - trying to check exception rules");
                    string myExeName = ExeName;
                    try
                    {
                        using (ValueStore exceptionList = cfa.OpenSubStore("AllowedApplications", ValueStore.READ))
                        {
                            Peru.Error.ThrowLastIfAvailable();
                            if (exceptionList == null)
                            {
                                LogfileManager.Instance?.GetCurrentClassLogger()?.Info("Could not find or access Controlled folder access sub registry key");
                                return CFAState.cfa_activated;
                            }
                            string myExe;
                            using (Peru.Uri myExeUri = Peru.System.GetMainExecutableFile())
                            {
                                // Paths are compared with forward slashes and in lower case, so
                                // C:\App\X.exe matches a rule named c:/app/x.exe.
                                myExe = UriToNativePath(myExeUri).Replace("\\", "/").ToLower();
                            }

                            TypedEnum<string> ruleEnum = exceptionList.GetValueNameEnum();
                            Peru.Error.ThrowLastIfAvailable();
                            while (ruleEnum.HasMore())
                            {
                                string rulename = ruleEnum.GetNext().Replace("\\", "/").ToLower();
                                if (rulename.Equals(myExe))
                                {
                                    LogfileManager.Instance?.GetCurrentClassLogger()?.Info(myExeName + " is on exceptionlist");
                                    return CFAState.cfa_deactivated_forprog;
                                }
                            }
                            LogfileManager.Instance?.GetCurrentClassLogger()?.Info(myExeName + " is NOT on exceptionlist");
                            return CFAState.cfa_activated;
                        }
                    }
                    catch
                    {
                        // sub key probably not found
                    }
                    // Reached when the AllowedApplications key cannot be opened or read; the
                    // application is then reported as not excluded.
                    LogfileManager.Instance?.GetCurrentClassLogger()?.Info(myExeName + " is NOT on exceptionlist");
                    return CFAState.cfa_activated;
                }
            }
            catch
            {
                // key not found or not accessible
                LogfileManager.Instance?.GetCurrentClassLogger()?.Info("Could not find or access Controlled folder access registry key. Admin rights?");
                return CFAState.cfa_error;
            }
        }
    }
}
