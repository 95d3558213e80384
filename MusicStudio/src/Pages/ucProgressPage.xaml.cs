/*
 * Runs the project's worker on a BackgroundWorker thread, shows its progress in the label, the
 * circle bar and the taskbar, and then navigates the wizard back or forward depending on the
 * outcome. OnEnter resets the display, OnEntered hooks the window's closing event and starts the
 * thread, and the completion handler collects errors, unhooks and navigates. The worker field
 * doubles as an "is running" flag for the closing handler and the abort button. The abort flag is
 * set on the UI thread and read by the progress callback on the worker thread. Closing the window
 * while work runs cancels the close, aborts the worker and shuts the application down once the
 * worker completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Common.Logging.Classes;
using Ash_Lang2.Interop;
using System.Windows.Shell;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : Classes.WizardPage
    {
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Snapshot of one progress update, handed to the dispatcher so the UI thread gets fixed
        /// values.
        /// </summary>
        private class ProgressInfo
        {
            private string message;
            private double progress;

            public ProgressInfo(string message, double progress)
            {
                // Only the first colon splits: "Copying: track.mp3" becomes "Copying:\ntrack.mp3",
                // while text without a colon stays as it is.
                String[] parts = message.Split(new Char[] { ':' }, 2);
                this.message = parts[0];
                if(parts.Length > 1)
                {
                    this.message += ":\n" + parts[1].Trim();
                }
                this.progress = progress;
            }

            public string Message
            {
                get { return this.message; }
            }

            public double Progress
            {
                get { return this.progress; }
            }
        }

        /// <summary>
        /// Set by the closing handler; completion then shuts the application down instead of
        /// navigating.
        /// </summary>
        private bool shutDown = false;

        private Interfaces.IWorker worker = null;
        /// <summary>
        /// Set after the user confirms an abort; it stops progress forwarding and is cleared again
        /// on enter and leave.
        /// </summary>
        private bool abort = false;

        /// <summary>
        /// Starting at -1 makes the first report pass the throttle for any progress above -0.995.
        /// </summary>
        private double lastProgress = -1;

        private BackgroundWorker thread;
        /// <summary>
        /// Stays false until the worker completes, so the page cannot be left mid-run, or at all if
        /// no project exists.
        /// </summary>
        private bool canLeavePage = false;
        /// <summary>
        /// Kept as one instance so the same delegate can be removed later.
        /// </summary>
        private CancelEventHandler mainWindowClosing;

        public ProgressPage() : base()
        {
            this.InitializeComponent();

            this.PageTitle = Lang._("MusicStudio.Pages.ProgressPage.Title", "Please wait...");
            this.HelpTopic = Constants.HelpTopic_ProgressPage;

            mainWindowClosing = new CancelEventHandler(this.MainWindow_Closing);
        }

		private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // A local copy is taken because completion sets the field to null.
            Interfaces.IWorker w = worker;
            if (w != null)
            {
                e.Cancel = true;
                this.shutDown = true;
                w.Aborted = true;
            }
        }

		/// <summary>
		/// The base check is ignored; only completion of the worker decides.
		/// </summary>
		public override bool CanLeavePage(bool nextPage)
        {
            return this.canLeavePage;
        }

		public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            this.abort = false;

            // TaskbarItemInfo can be null, so every taskbar update is guarded.
            if(Application.Current.MainWindow.TaskbarItemInfo != null)
            {
                Application.Current.MainWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = 0.0;
            }
            else
            {
                log.Info("ProgressPage - TaskbarItemInfo - NULL");
            }
            
            this.ProgressLabel.Text = Lang._("MusicStudio.ProgressPage.Initializing", "Initializing...");
            this.circleProgressBar.Percentage = 0;
        }

		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			// Also unhooked here in case the page is left by another path.
			AppInfo.MainWindow.MainWindowClosing -= this.mainWindowClosing;
			this.abort = false;

            if(Application.Current.MainWindow.TaskbarItemInfo != null)
            {
                Application.Current.MainWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            }
        }

		public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);

            AppInfo.MainWindow.MainWindowClosing += this.mainWindowClosing;

            if(AppInfo.Project != null)
            {
                // The worker is passed as the thread argument; the field keeps a reference for
                // aborting and for completion.
                this.worker = AppInfo.Project.CreateWorker();
                this.thread = new BackgroundWorker();
                this.thread.WorkerSupportsCancellation = true;
                this.thread.DoWork += new DoWorkEventHandler(this.thread_DoWork);
                this.thread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.thread_RunWorkerCompleted);
                this.thread.RunWorkerAsync(this.worker);
            }
            else
            {
                log.Warning("ProgressPage.OnEntered: AppInfo.Project = null");
            }
        }

        /// <summary>
        /// These three properties each return false and carry the attribute for one wizard button
        /// type: previous, abort and next.
        /// </summary>
        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.ButtonPrev)]
        public bool PrevButtonEnabled
        {
            get { return false; }
        }

        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.ButtonAbort)]
        public bool HomeButtonEnabled
        {
            get { return false; }
        }

        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.ButtonNext)]
        public bool NextButtonEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Runs on the UI thread after Execute returns. The worker's own LastError takes precedence
        /// over e.Error, and any exception counts as an abort. For example, a worker throwing with
        /// no user message while Prev exists is logged, triggers a report and returns to the
        /// previous page, so the generic text never reaches ResultPage.
        /// </summary>
        private void thread_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            this.canLeavePage = true;

            bool aborted = this.worker.Aborted;

            Exception workerException = null;
            String exceptionText = null;
            string logFileContent = null;

            Classes.WorkerBase workerBase = this.worker as Classes.WorkerBase;
            if(workerBase != null)
            {
                workerException = workerBase.LastError;
                exceptionText = workerBase.LastErrorUserMessage;
                logFileContent = workerBase.LogFileContent;
            }
            workerBase = null;

            if (workerException == null)
            {
                workerException = e.Error;
            }

            aborted = aborted || (workerException != null);

            // Clearing the worker stops the closing handler from cancelling window closes.
            this.worker = null;

            AppInfo.MainWindow.MainWindowClosing -= this.mainWindowClosing;

            if (exceptionText != null)
            {
                log.Info("Worker-LastErrorUserMessage: \n" + exceptionText);
            }
            log.Info("Worker-Aborted? -> " + aborted.ToString());

            if (this.shutDown)
            {
                App.Current.Shutdown();
                return;
            }
            else if (exceptionText != null && exceptionText.Length > 0)
            {
                // && binds tighter: the box shows when going back after an abort, or when no
                // ResultPage follows to show the text itself.
                if (aborted && this.Prev != null || (this.Next == null || !(this.Next is ResultPage)))
                {
                    log.Info("ProgressPage -> Display error messagebox");
                    if(logFileContent != null)
                    {
                        Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.ProgressPage.Error.Caption", "An error occured"), exceptionText, logFileContent);
                    }
                    else
                    {
                        Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.ProgressPage.Error.Caption", "An error occured"), exceptionText, false);
                    }
                }
            }
            else if (workerException != null)
            {
                log.Exception(workerException);
                exceptionText = Lang._("MusicStudio.ProgressPage.ErrorInWorker", "An unexpected error occured. Please send us an report.");
                logFileContent = null;
                if(this.Prev != null)
                { AppInfo.MainWindow.SendReport(false, true); }
            }

            // An aborted run goes back when possible; otherwise ResultPage receives the outcome
            // before the wizard moves on.
            if (aborted && this.Prev != null)
            {
                AppInfo.Wizard.PreviousPage();
            }
            else
            {
                ResultPage resultPage = this.Next as ResultPage;
                if(resultPage != null)
                {
                    resultPage.ProcessWasAborted = aborted;
                    resultPage.ErrorText = exceptionText;
                    resultPage.LogFileContent = logFileContent;
                }
                AppInfo.Wizard.NextPage();
            }
        }

        private void thread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the background thread; Execute blocks it until the work ends.
            Interfaces.IWorker w = (Interfaces.IWorker)e.Argument;
            if (w != null)
            {
                Classes.WorkerBase base_w = worker as Classes.WorkerBase;
                if(base_w != null)
                {
                    base_w.OnAskForContinue += this.worker_OnAskForContinue;
                }

                w.Progress += new Types.ProgressHandler(this.worker_Progress);
                w.Execute();
                // Removing a freshly created delegate works because delegates compare equal by
                // target and method.
                w.Progress -= new Types.ProgressHandler(this.worker_Progress);

                if(base_w != null)
                {
                    base_w.OnAskForContinue -= this.worker_OnAskForContinue;
                }
            }
            else
            {
                log.Warning("ProgressPage.thread_DoWork: worker = null");
            }
        }

        /// <summary>
        /// Called from the worker thread. Dispatcher.Invoke blocks it until the user answers on the
        /// UI thread, and the answer is returned; a positive timeout selects the auto-continue
        /// variant.
        /// </summary>
        private bool worker_OnAskForContinue(string sMessage, int nSecondsToAutoContinue)
        {            
            return (bool)Application.Current.Dispatcher.Invoke(new Func<string, int, bool>((sMsg, nTimeout) =>
            {
                return nTimeout > 0 ?
                     Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Error.AskForContinue.Caption", "Do you want to continue?"), sMsg, nTimeout, true) :
                     Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Error.AskForContinue.Caption", "Do you want to continue?"), sMsg, true);
            }), sMessage, nSecondsToAutoContinue);
        }

        /// <summary>
        /// Runs on the worker thread. It returns false once an abort is confirmed and true
        /// otherwise.
        /// </summary>
        private bool worker_Progress(Types.ProgressType progressType, String progressText, double progress)
        {
            if (this.abort)
            {
                return false;
            }

            // Update the progress when the user would see the difference
            if (this.lastProgress > progress || (progress - this.lastProgress) > 0.005)
            {
                this.lastProgress = progress;
                ProgressInfo progressInfo = new ProgressInfo(progressText, progress);

                // BeginInvoke queues the update without making the worker wait for the UI.
                this.Dispatcher.BeginInvoke((Action<ProgressInfo>)delegate(ProgressInfo _progressInfo)
                {
                    this.ProgressLabel.Text = _progressInfo.Message;
                    this.circleProgressBar.Percentage = _progressInfo.Progress;
                    if (Application.Current.MainWindow.TaskbarItemInfo != null)
                    {
                        Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = _progressInfo.Progress;
                    }
                }, progressInfo);
            }

            return true;
        }

        /// <summary>
        /// After confirmation the worker only receives a flag; it decides itself when to stop, and
        /// completion then handles the navigation.
        /// </summary>
        private void AbortButton_Click(object sender, EventArgs e)
        {
            String text = Lang._("MusicStudio.Pages.ProgressPage.Message.Abort.Text", "Abort the current operation?");
            String caption = Lang._("MusicStudio.Pages.ProgressPage.Message.Abort.Caption", "Abort");
            if (Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, caption, text, true))
            {
                this.abort = true;
                if(this.worker != null)
                {
                    this.worker.Aborted = true;
                }
            }
        }
    }
}
