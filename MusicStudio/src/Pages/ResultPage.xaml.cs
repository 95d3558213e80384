/*
 * Shows the outcome of a finished wizard process and offers follow-up actions from it. The caller
 * sets ProcessWasAborted, ErrorText and LogFileContent before the page is entered, because OnEnter
 * reads all three to choose the status text, image style and which buttons are visible. The Prev,
 * Abort and Next wizard buttons are forced off, so the page is left through the
 * return-to-main-menu button, which advances the wizard. The click handlers open the output folder
 * in Explorer, show the log, send a report or start the feedback function.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using MusicStudio.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Dialogs;
using Peru;
using Adav2.Interop;
using Amf2_Mediainfo.Interop;
using Ash_Lang2.Interop;

using LogfileManager = Common.Logging.Classes.LogfileManager;
using ILog = Common.Logging.Interfaces.ILog;
using String = System.String;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for ResultPage.xaml
    /// </summary>
    public partial class ResultPage : WizardPage
    {
        #region Members

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #endregion

        #region Constructors

        public ResultPage()
        {
            InitializeComponent();
            PageTitle = "";
            // The title stays empty and only the help topic is set; the outcome text goes into
            // DescriptionLabel in OnEnter.
            HelpTopic = Constants.HelpTopic_ResultPage;

        }

        #endregion

        #region Methods override

        /// <summary>
        /// Determines if it is possible to leave this page
        /// </summary>
        /// <param name="nextPage">The direction to leave</param>
        /// <returns>True if it is possible to leave the page or false if leaving the page is not possible</returns>
        public override bool CanLeavePage(bool nextPage)
        {
            // Allow page commit
            return true;
        }

        /// <summary>
        /// Called when user enters the page
        /// </summary>
        /// <param name="nextPage">The wizard direction</param>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // Once the result is shown, the project's CloseAppWithoutMessage flag is set. A
            // project that does not implement IProject (null here) is skipped.
            IProject oProject = AppInfo.GetProjectAs<IProject>();
            if (oProject != null)
            {
                oProject.CloseAppWithoutMessage = true;
            }

            bool bNoFeedback = false;

            if (ProcessWasAborted)
            {
                // An aborted run gets the localized "Aborted!" label, the error image style and no
                // feedback button.
                DescriptionLabel.Content = Ash_Lang2.Interop.Lang._("MusicStudio.ResultPage.Label.Aborted", "Aborted!");
                ResultImage.Style = (Style)Application.Current.Resources["MusicStudio.Resultpage.Error"];
                if (!bNoFeedback)
                {
                    FeedbackButton.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                // A successful run gets the "Success!" label, the ok image style and a visible
                // feedback button.
                DescriptionLabel.Content = Ash_Lang2.Interop.Lang._("MusicStudio.ResultPage.Label.Success", "Success!");
                ResultImage.Style = (Style)Application.Current.Resources["MusicStudio.Resultpage.Ok"];
                if (!bNoFeedback)
                {
                    FeedbackButton.Visibility = System.Windows.Visibility.Visible;
                }
            }

            // A log of zero or one character counts as no log. For example, "" or "x" hides the
            // button, while "ab" shows it.
            if (LogFileContent != null && LogFileContent.Length > 1)
            {
                ShowLogButton.Visibility = System.Windows.Visibility.Visible;
                ShowLogButton.IsEnabled = true;

                // A log with no error text means warnings were written. A generic warnings message
                // is put into ErrorText, so the error block below becomes visible too.
                if (ErrorText == null || ErrorText.Length < 1)
                {
                    ErrorText = Ash_Lang2.Interop.Lang._("MusicStudio.ResultPage.ProcessCompletedWithWarnings", "The process was finished with warnings. Please check the Log for details.");
                }
            }
            else
            {
                ShowLogButton.Visibility = System.Windows.Visibility.Collapsed;
                ShowLogButton.IsEnabled = false;
            }

            // This check runs after the substitution above, so any log of two or more characters
            // always shows the error block.
            if (ErrorText == null || ErrorText.Length < 1)
            {
                ErrorTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ErrorTextBlock.Text       = ErrorText;
                ErrorTextBlock.Visibility = System.Windows.Visibility.Visible;
            }

            // The report button is shown only for an abort with no error text. An aborted run that
            // produced a log already has ErrorText filled in above, so it takes the else branch.
            // The else branch never touches SendReportButton, so that button keeps its XAML
            // visibility.
            if (ProcessWasAborted && String.IsNullOrEmpty(ErrorText))
            {
                OpenOutputFolderButton.Visibility = System.Windows.Visibility.Collapsed;
                SendReportButton.Visibility       = System.Windows.Visibility.Visible;
            }
            else
            {
                ISelectedFilename oSelectedFilename = AppInfo.GetProjectAs<ISelectedFilename>();
                IOutputFormat oOutputFormat = AppInfo.GetProjectAs<IOutputFormat>();
                // The folder button is collapsed only when neither ISelectedFilename nor
                // IOutputFormat is present with DisplayOuputFolderOnResultPage set. This code
                // never makes it visible again.
                if (oSelectedFilename == null || oSelectedFilename.DisplayOuputFolderOnResultPage == false)
                {
                    if (oOutputFormat == null || oOutputFormat.DisplayOuputFolderOnResultPage == false)
                    {
                        OpenOutputFolderButton.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Called when user leaves the page
        /// </summary>
        /// <param name="nextPage">The wizard direction</param>
        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            if (nextPage == true)
            {
                // Clearing Next is queued on the Dispatcher, so it runs after the current leave
                // handling returns rather than during the wizard's navigation.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    Next = null;
                }));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Marked as the override for the wizard's Prev button and always false. The two properties
        /// below do the same for the Abort and Next buttons.
        /// </summary>
        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.ButtonPrev)]
        public bool PrevButtonEnabled
        {
            get
            {
                return false;
            }
        }

        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.ButtonAbort)]
        public bool HomeButtonEnabled
        {
            get
            {
                return false;
            }
        }

        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.ButtonNext)]
        public bool NextButtonEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Chooses the aborted or success presentation in OnEnter, and must be set before the page
        /// is entered.
        /// </summary>
        public bool ProcessWasAborted
        {
            get;
            set;
        }

        /// <summary>
        /// Shown in ErrorTextBlock. OnEnter may replace an empty value with the warnings text when
        /// a log is present.
        /// </summary>
        public string ErrorText
        {
            get;
            set;
        }

        /// <summary>
        /// Raw log text passed unchanged to ShowLogDialog. Its length decides whether the log
        /// button is shown.
        /// </summary>
        public string LogFileContent
        {
            get;
            set;
        }

        #endregion

        #region UI Event handler

        private void ReturnToMainMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Advancing the wizard is how this page returns to the main menu, since its own Next
            // button is disabled.
            AppInfo.Wizard.NextPage();
        }

        private void SendReportButton_Click(object sender, RoutedEventArgs e)
        {
            AppInfo.MainWindow.SendReport(false, true);
        }

        private void OpenOutputFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // The folder is resolved in this order: the ISelectedFilename folder, then the
            // IOutputFormat folder (with an expanded custom subfolder when only one is used), then
            // the first source track's parent folder.
            ISelectedFilename oSelectedFilename = AppInfo.GetProjectAs<ISelectedFilename>();
            IOutputFormat oOutputFormat = AppInfo.GetProjectAs<IOutputFormat>();
            if (oSelectedFilename != null || oOutputFormat != null)
            {

                Peru.Uri oSelectedFolder = null;
                if (oSelectedFilename != null)
                {
                    oSelectedFolder = oSelectedFilename.SelectedFolder;
                }else if (oOutputFormat.HasOnlyOneCustomSubFolder == true)
                {
                    string sCustomSubfolder = oOutputFormat.CustomSubfolder; ;
                    if (String.IsNullOrEmpty(sCustomSubfolder) == true)
                    {
                        oSelectedFolder = oOutputFormat.SelectedFolder;
                    }
                    else
                    {
                        IMusicTracks oMusicTracks = AppInfo.GetProjectAs<IMusicTracks>();
                        if (oMusicTracks != null)
                        {
                            // The subfolder pattern is expanded against the first track. Without
                            // IMusicTracks, the raw pattern string is joined to the folder as it
                            // is.
                            sCustomSubfolder = FilenameGenerator.Generate(oMusicTracks.Tracks[0], sCustomSubfolder);
                        }
                        oSelectedFolder = FilenameGenerator.GenerateFolder(oOutputFormat.SelectedFolder, sCustomSubfolder);
                    }
                }
                else
                {
                    oSelectedFolder = oOutputFormat.SelectedFolder;
                }

                // An empty or missing target falls back to the parent folder of the first source
                // track, when tracks exist.
                if (oSelectedFolder == null || oSelectedFolder.IsEmpty == true)
                {
                    // If we got not output folder we fallback to the folder of the first source file
                    IMusicTracks oMusicTracks = AppInfo.GetProjectAs<IMusicTracks>();
                    if (oMusicTracks != null)
                    {
                        if (oMusicTracks.Tracks != null)
                        {
                            if (oMusicTracks.Tracks.Count() > 0)
                            {
                                MusicTrack oFirstTrack = oMusicTracks.Tracks[0];

                                oSelectedFolder = oFirstTrack.SourceURI.ParentFolderURI;
                            }
                        }
                    }
                }

                // Only a URI that reports IsFolder is opened; anything else, including null, is
                // just logged as a warning.
                if (oSelectedFolder != null && oSelectedFolder.IsFolder == true)
                {
                    string sNativeFolderPath = Pathes.UriToNativePath(oSelectedFolder);

                    log.Info("Try to open output folder: " + sNativeFolderPath +
                             " (" + oSelectedFolder.ToString() + ")");
                    // Explorer is started from the WINDIR folder. The path is wrapped in quotes so
                    // that folders with spaces arrive as one argument.
                    string sWindir = Environment.GetEnvironmentVariable("WINDIR");
                    log.Info("Calling: " + sWindir + @"\explorer.exe """ + sNativeFolderPath + @"""");
                    Process oProcess = new Process();
                    oProcess.StartInfo.FileName = sWindir + @"\explorer.exe";
                    oProcess.StartInfo.Arguments = @"""" + sNativeFolderPath + @"""";
                    oProcess.Start();
                }
                else
                {
                    log.Warning("Unable to open output folder: " + (oSelectedFolder == null ? "null" : oSelectedFolder.ToString()));
                }
            }
        }

        private void ShowLogButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is owned by the main window and shown modally with the stored log text.
            ShowLogDialog oDialog = new ShowLogDialog(AppInfo.MainWindow, LogFileContent);
            oDialog.HandleShowModal();
        }


        private void FeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            // With a project whose ID is abc, the parameter becomes
            // "x-pos=result_page&module=abc". Without a project, only x-pos is sent.
            string sParam = "x-pos=result_page";
            if (AppInfo.Project != null)
            {
                sParam += "&module="+AppInfo.Project.ID;
            }
            AshInetHelper.ExecuteAshInetFeedbackFunction(sParam);
        }

        #endregion
    }
}
