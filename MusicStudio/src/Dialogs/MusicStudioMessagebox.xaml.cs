/*
 * Replaces a plain message box with a modal dialog that can show an abort button, a "don't show
 * again" check box, a Show Log button for attached log text, or a countdown that closes the dialog
 * by itself. The static ShowMessage overloads build a dialog and call HandleShowModal, which logs
 * and fills the caption and text before the base modal loop runs. Once content is rendered, the
 * bottom panel is set up. Log text wins over auto-close, so a dialog with both never counts down.
 * A one-second DispatcherTimer drives the countdown, and OnClosing stops it and reads the check
 * box however the dialog is closed.
 */
using MusicStudio.Classes;

using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// User can navigate through different screens. This class replaces MessageBox.Show with some more features.
    /// </summary>
    public partial class MusicStudioMessagebox : BaseDialog
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private DispatcherTimer m_timer;
        /// <summary>
        /// Seconds still shown in the countdown; set from SecondsToAutoClose when the content is
        /// rendered.
        /// </summary>
        private int m_nSecondsTillClose;



        public static bool ShowMessage(Window owner, string sCaption, string sMessage, bool bShowAbortButton)
        {
            MusicStudioMessagebox dialog = new MusicStudioMessagebox(owner, bShowAbortButton, false);

            return dialog.HandleShowModal(sCaption, sMessage);
        }

        /// <summary>
        /// Shows a modal box with only the OK button.
        /// </summary>
        public static bool ShowMessage(Window owner, string sCaption, string sMessage)
        {
            return ShowMessage(owner, sCaption, sMessage, false);
        }

        /// <summary>
        /// The abort button is always shown here, so the user can answer before the countdown ends;
        /// if it runs out, AutoCloseResult becomes the result.
        /// </summary>
        public static bool ShowMessage(Window owner, string sCaption, string sMessage, int nSecondsToAutoClose, bool bAutoCloseResult = true)
        {
            MusicStudioMessagebox dialog = new MusicStudioMessagebox(owner, true, false);
            dialog.SecondsToAutoClose = nSecondsToAutoClose;
            dialog.AutoCloseResult = bAutoCloseResult;

            return dialog.HandleShowModal(sCaption, sMessage);
        }

        /// <summary>
        /// Shows only OK, plus a Show Log button that opens sLogFileContent in a separate dialog.
        /// </summary>
        public static bool ShowMessage(Window owner, string sCaption, string sMessage, string sLogFileContent)
        {
            MusicStudioMessagebox dialog = new MusicStudioMessagebox(owner, false, false);
            dialog.LogFileContent = sLogFileContent;

            return dialog.HandleShowModal(sCaption, sMessage);
        }

        public MusicStudioMessagebox(Window owner, bool bShowAbortButton, bool bShowDontAskAgain, string sHelpTopic = "") : base(sHelpTopic)
        {
            this.InitializeComponent();
            IsIgnoredChecked = false;
            
            this.dontShowAgainCheckBox.Visibility = bShowDontAskAgain ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            // Localized template; %SECONDS% is replaced with the remaining count on each update.
            AutoCloseRemainingSecondsText = Ash_Lang2.Interop.Lang._("MusicStudio.Dialogs.MessageBox.AutoContinueLabel", "Continue in %SECONDS% seconds");
            // Any value of zero or below turns the countdown off.
            SecondsToAutoClose = -1;
            AutoCloseResult = true;

            this.Owner = owner;

            ShowAbortButton = bShowAbortButton;

            // Null means no Show Log button is added.
            LogFileContent = null;
        }

        public int SecondsToAutoClose
        {
            get;
            set;
        }

        public bool AutoCloseResult
        {
            get;
            set;
        }

        public string AutoCloseRemainingSecondsText
        {
            get;
            set;
        }

        public string LogFileContent
        {
            get;
            set;
        }

        /// <summary>
        /// Read if the check checkbox was checked by the user.
        /// </summary>
        public bool IsIgnoredChecked
        {
            get;
            set;
        }

        /// <summary>
        /// Shows the check box even when the constructor hid it; its state is read into
        /// IsIgnoredChecked on closing.
        /// </summary>
        public void ShowIgnoreCheckbox()
        {
            this.dontShowAgainCheckBox.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Show the messagebox synchronized
        /// </summary>
        /// <param name="sTitle"></param>
        /// <param name="sMessage"></param>
        /// <returns>true if OK was clicked. false if Abort was clicked.</returns>
        public bool HandleShowModal(string sTitle, string sMessage)
        {
            log.Info("Show Messagebox - Title: " + sTitle);
            log.Info("Show Messagebox - Message: " + sMessage);

            CaptionLabel.Content = sTitle;
            MessageTextBlock.Text = sMessage;
            // Owner is cleared once the modal call returns.
            bool retval = HandleShowModal();
            this.Owner = null;
            return retval;
        }

        private void logButton_Click(object sender, RoutedEventArgs e)
        {
            ShowLogDialog logbox = new ShowLogDialog(AppInfo.MainWindow, LogFileContent);
            logbox.HandleShowModal();
        }

        /// <summary>
        /// Counts down once per second and rewrites the text of the bottom panel's first child. For
        /// SecondsToAutoClose 3, the text reads 3, then 2, 1 and 0. On the third tick the timer is
        /// stopped and the dialog closes with AutoCloseResult as both DialogResult and Result.
        /// </summary>
        private void m_timer_Tick(object sender, EventArgs e)
        {
            m_nSecondsTillClose--;
             
            if (m_BottomPanel != null && m_BottomPanel.Children.Count > 0)
            {
                TextBlock textBlock = m_BottomPanel.Children[0] as TextBlock;
                if (textBlock != null)
                    textBlock.Text = AutoCloseRemainingSecondsText.Replace("%SECONDS%", m_nSecondsTillClose.ToString());
            }

            if (m_nSecondsTillClose == 0)
            {
                m_timer.Stop();
                m_timer = null;

                Dispatcher.Invoke(new Action(() =>
                    {
                        this.DialogResult = AutoCloseResult;
                        this.Result = AutoCloseResult;
                        this.Close();
                    })
                );
            }
        }

        /// <summary>
        /// Stopping the timer here keeps it from ticking after the dialog has closed, e.g. when a
        /// button is clicked before the count ends. The check box state is stored before base
        /// handling so it can be read after the modal call returns.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (m_timer != null)
                m_timer.Stop();
            m_timer = null;

            IsIgnoredChecked = this.dontShowAgainCheckBox.IsChecked.GetValueOrDefault();

            base.OnClosing(e);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (LogFileContent != null)
            {
                if (m_BottomPanel != null)
                {
                    // The button is appended after the panel's existing children.
                    var buttonLog = new Button();
                    buttonLog.Content = Ash_Lang2.Interop.Lang._("MusicStudio.ButtonLabel.ShowLog", "Show Log");
                    buttonLog.Click += new RoutedEventHandler(logButton_Click);
                    buttonLog.Style = (Application.Current.Resources["MusicStudio.Style.Button"] as Style);

                    m_BottomPanel.Children.Add(buttonLog);
                }
            }
            else if (SecondsToAutoClose > 0)
            {
                m_nSecondsTillClose = SecondsToAutoClose;

                if (m_BottomPanel != null)
                {
                    var textblock = new TextBlock();
                    textblock.Style = Application.Current.Resources["MusicStudio.Style.TextBlock"] as Style;
                    textblock.Text = AutoCloseRemainingSecondsText.Replace("%SECONDS%", m_nSecondsTillClose.ToString());
                    // The panel's existing children are removed, so the countdown text is its only
                    // child and is found at index 0 on each tick.
                    m_BottomPanel.Children.Clear();
                    m_BottomPanel.Children.Add(textblock);
                }

                m_timer = new DispatcherTimer();
                m_timer.Interval = TimeSpan.FromSeconds(1);
                m_timer.Tick += m_timer_Tick;
                m_timer.Start();
            }
        }
    }
}
