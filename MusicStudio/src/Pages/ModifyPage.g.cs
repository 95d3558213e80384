namespace MusicStudio.Pages {
    
    
    /// <summary>
    /// ModifyPage
    /// </summary>
    public partial class ModifyPage : System.Windows.Controls.UserControl, Common.IWizardPage {
        
        public ModifyPage() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Check if the page can be exited. Called by the wizard control.
        /// </summary>
        public bool CanLeavePage(bool nextPage) {
            return true;
        }
        
        public Common.IWizardPage Next {
            get;
            set;
        }
        
        public void OnEnter(bool nextPage) {
        }
        
        public void OnLeave(bool nextPage) {
        }
        
        public Common.IWizardPage Prev {
            get;
            set;
        }
        
        private void ConvertAudioButton_Click(object sender, System.EventArgs e) {
            AppInfo.Project = new MusicStudio.Classes.Projects.ConvertAudioProject();
            Common.IWizardPage page2 = new SelectFilesPage(true, true, false);
            Common.IWizardPage page3 = new CodecPage(null);
            Common.IWizardPage page4 = new OutputFormatPage();
            Common.IWizardPage page5 = new ProgressPage();
            Common.IWizardPage page6 = new ResultPage();
            
            this.Prev = AppInfo.MainPage;
            this.Next = page2;
            page2.Prev = this;
            page2.Next = page3;
            page3.Prev = page2;
            page3.Next = page4;
            page4.Prev = page3;
            page4.Next = page5;
            page5.Prev = null;   // Set this here, so that back button will try to exit this page
            page5.Next = page6;
            page6.Prev = null;
            page6.Next = AppInfo.MainPage;
            AppInfo.Wizard.NextPage();
        }
        
        private void EditFileTagsButton_Click(object sender, System.EventArgs e) {
            AppInfo.Project = new MusicStudio.Classes.Projects.EditFileTagsProject();
            Common.IWizardPage page2 = new SelectFilesPage(false, true, false);
            Common.IWizardPage page3 = new ProgressPage();
            Common.IWizardPage page4 = new ResultPage();
            
            this.Prev = AppInfo.MainPage;
            this.Next = page2;
            page2.Prev = this;
            page2.Next = page3;
            page3.Prev = null;   // Set this here, so that back button will try to exit this page
            page3.Next = page4;
            page4.Prev = null;
            page4.Next = AppInfo.MainPage;
            AppInfo.Wizard.NextPage();
        }
        

        public void OnEntered(bool nextPage) {
        }
        
        private void EditFilesButton_Click(object sender, System.EventArgs e) {
            AppInfo.Project = new MusicStudio.Classes.Projects.EditTracksProject();
            Common.IWizardPage page2 = new MusicStudio.Pages.Editor.EditTracksPage(MusicStudio.Pages.Editor.EditTracksPage.DialogModeEnum.NormalEditorMode);
            Common.IWizardPage page3 = new CodecPage(null);
            Common.IWizardPage page4 = new OutputPage();
            Common.IWizardPage page5 = new ProgressPage();
            Common.IWizardPage page6 = new ResultPage();
            
            this.Prev = AppInfo.MainPage;
            this.Next = page2;
            page2.Prev = this;
            page2.Next = page3;
            page3.Prev = page2;
            page3.Next = page4;
            page4.Prev = page3;
            page4.Next = page5;
            page5.Prev = null;   // Set this here, so that back button will try to exit this page
            page5.Next = page6;
            page6.Prev = null;
            page6.Next = AppInfo.MainPage;
            AppInfo.Wizard.NextPage();
        }
        
        /// <summary>
        /// Returns the topic ID from the CHM help file, which be shown
        /// if help is requested. Can return an empty string
        /// </summary>
        public string HelpTopic {
            get {
                return Constants.HelpTopic_ModifyPage;
            }
        }
        [Common.Wizard.PageButtonEnableOverride(Common.Wizard.PageButtonEnableOverride.PageButtonTypeEnum.ButtonNext)]
        public bool NextButtonEnabled {
            get {
                return false;
            }
        }
        
        private void NormalizeButton_Click(object sender, System.EventArgs e) {
            AppInfo.Project = new MusicStudio.Classes.Projects.NormalizeProject();
            Common.IWizardPage page2 = new SelectFilesPage(false, true, false);
            Common.IWizardPage page3 = new CodecPage(null);
            Common.IWizardPage page4 = new OutputFormatPage();
            Common.IWizardPage page5 = new ProgressPage();
            Common.IWizardPage page6 = new ResultPage();
            
            this.Prev = AppInfo.MainPage;
            this.Next = page2;
            page2.Prev = this;
            page2.Next = page3;
            page3.Prev = page2;
            page3.Next = page4;
            page4.Prev = page3;
            page4.Next = page5;
            page5.Prev = null;   // Set this here, so that back button will try to exit this page
            page5.Next = page6;
            page6.Prev = null;
            page6.Next = AppInfo.MainPage;
            AppInfo.Wizard.NextPage();
        }
    }
}
