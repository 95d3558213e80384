/*
 * A wizard page where the user picks a burn job: audio CD, MP3 disc, WMA disc or mixed-format
 * disc. Each choice replaces AppInfo.Project, builds a fresh chain of pages, links their Prev and
 * Next, and then moves the wizard on. The audio CD and mixed-format paths go through file
 * selection, write-drive selection, progress and result. The MP3 and WMA paths put a codec page
 * first. The page's own Next button stays disabled, so only the choice buttons move on, and the
 * MP3 and WMA buttons are hidden when those features are switched off.
 */
using System;
using System.Windows;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using System.Windows.Controls;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;



namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for BurnSelectionPage.xaml
    /// </summary>
    public partial class BurnSelectionPage : UserControl, Common.IWizardPage
    {
        public BurnSelectionPage()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(BurnSelectionPage_Loaded);
        }

        private void BurnSelectionPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, once the buttons from the XAML exist. A switched-off feature
            // collapses its button, so that path cannot be started.
            if (!AppInfo.Features.EnableMp3Support)
            {
                BurnMP3DiscButton.Visibility = Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableWmaSupport)
            {
                BurnWMADiscButton.Visibility = Visibility.Collapsed;
            }

        }

        #region IWizardPage Members

        public bool CanLeavePage(bool nextPage)
        {
            return true;
        }

        public Common.IWizardPage Next
        {
            get;
            set;
        }

        public void OnEnter(bool nextPage)
        {
        }

        public void OnLeave(bool nextPage)
        {
        }

        public Common.IWizardPage Prev
        {
            get;
            set;
        }

        #endregion

        private void BurnAudioCDButton_Click(object sender, EventArgs e)
        {
            // Each click replaces the current project and every page after this one with new
            // instances.
            AppInfo.Project = new BurnAudioCDProject();

            var musicSelectionPage = new SelectFilesPage(true, true, false);
            var driveSelectionPage = new DriveSelectionPage(Types.DriveType.WRITE);
            var progressPage = new ProgressPage();
            var resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = musicSelectionPage;

            musicSelectionPage.Prev = this;
            musicSelectionPage.Next = driveSelectionPage;

            driveSelectionPage.Prev = musicSelectionPage;
            driveSelectionPage.Next = progressPage;

            // The progress and result pages get no previous page, so there is none to return to
            // from them. The result page leads back to the main page.
            progressPage.Prev = null;
            progressPage.Next = resultPage;

            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            // The whole chain must be linked before this call moves the wizard on.
            AppInfo.Wizard.NextPage();
        }

        private void BurnMP3DiscButton_Click(object sender, EventArgs e)
        {
            BurnFormatXDisc(CodecFactory.FindCodecByName("mp3"));
        }

        private void BurnWMADiscButton_Click(object sender, EventArgs e)
        {
            BurnFormatXDisc(CodecFactory.FindCodecByName("wma"));
        }
        /// <summary>
        /// Used by both the MP3 and WMA buttons. It builds the same chain as the audio CD path, but
        /// with a codec page in front and the third flag of the file selection page set to true.
        /// </summary>
        private void BurnFormatXDisc(MusicStudio.Interfaces.ICodec codec)
        {
            AppInfo.Project = new BurnFormatProject(codec);

            var codecPage = new CodecPage(codec);
            var musicSelectionPage = new SelectFilesPage(true, true, true);
            var driveSelectionPage = new DriveSelectionPage(Types.DriveType.WRITE);
            var progressPage = new ProgressPage();
            var resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = codecPage;

            codecPage.Prev = this;
            codecPage.Next = musicSelectionPage;

            musicSelectionPage.Prev = codecPage;
            musicSelectionPage.Next = driveSelectionPage;

            driveSelectionPage.Prev = musicSelectionPage;
            driveSelectionPage.Next = progressPage;

            progressPage.Prev = null;
            progressPage.Next = resultPage;

            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }
        private void BurnMixedFormatDiscButton_Click(object sender, EventArgs e)
        {
            // The project is given no codec, and unlike the MP3 and WMA paths no codec page is
            // added.
            AppInfo.Project = new BurnFormatProject(null);

            var musicSelectionPage = new SelectFilesPage(true, true, false);
            var driveSelectionPage = new DriveSelectionPage(Types.DriveType.WRITE);
            var progressPage = new ProgressPage();
            var resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = musicSelectionPage;

            musicSelectionPage.Prev = this;
            musicSelectionPage.Next = driveSelectionPage;

            driveSelectionPage.Prev = musicSelectionPage;
            driveSelectionPage.Next = progressPage;

            progressPage.Prev = null;
            progressPage.Next = resultPage;

            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        public void OnEntered(bool nextPage)
        {
        }

        /// <summary>
        /// The attribute ties this property to the wizard's Next button. Returning false keeps that
        /// button disabled, so the user has to pick one of the burn buttons.
        /// </summary>
        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.ButtonNext)]
        public bool NextButtonEnabled
        {
            get { return false; }
        }

        public string HelpTopic
        {
            get { return Constants.HelpTopic_BurnSelectionPage; }
        }
    }
}
