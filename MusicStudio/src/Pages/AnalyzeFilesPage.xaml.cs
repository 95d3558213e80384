/*
 * Shows the analysis results of an AnalyzeAudioFilesProject and starts correction runs from them.
 * Each correction button sets the project's CurrentWorkerAction and builds a short chain of new
 * pages (a SelectFilesPage and/or a ProgressPage) whose last page leads back here. It stores the
 * head of that chain in m_currentNextPage and calls the wizard's NextPage, and Next returns that
 * head in place of the real next page. On coming back, OnEnter drops the chain, resets the worker
 * action to analysis and refreshes the results. Leaving backwards puts every track from the result
 * lists back into Tracks_ForAnalysis.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Common;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Common.Wizard;

using Ash_Lang2.Interop;

namespace MusicStudio.Pages
{
    public partial class AnalyzeFilesPage : Classes.WizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        #region Attributes
        /// <summary>
        /// Head of a temporary page chain started by a button; while it is non-null, it takes the
        /// place of the configured next page.
        /// </summary>
        private IWizardPage m_currentNextPage = null;
        /// <summary>
        /// The next page set by the wizard, used whenever no temporary chain is pending.
        /// </summary>
        private IWizardPage m_realNextPage = null;
        #endregion Attributes
        public AnalyzeFilesPage()
        {
            InitializeComponent();
            PageTitle = Lang._("MusicStudio.Pages.AnalyzeFilesPage.Title", "Analysis results");
            HelpTopic = Constants.HelpTopic_AnalyzeFilesPage;
            // Binds the page's properties to the application's current project.
            PageProperties.SetProject(AppInfo.Project);
        }

        #region Overrides
        public override IWizardPage Next
        {
            get
            {
                if (m_currentNextPage != null) return (m_currentNextPage);
                return (m_realNextPage);
            }

            // Setting a new real next page also cancels any pending temporary chain.
            set
            {
                m_realNextPage = value;
                m_currentNextPage = null;
            }
        }

        /// <summary>
        /// The wizard gives the Next button its default caption after OnEnter; this caption
        /// overrides it on this page.
        /// </summary>
        [PageButtonCaptionOverride(PageButtonCaptionOverride.PageButtonTypeEnum.ButtonNext)]
        public string NextButtonCaption
        {
            get { return Lang._("MusicStudio.Pages.AnalyzeFilesPage.Button.BackToMainPage", "Back to main page"); }
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // A non-null value means this entry returns from a chain, either through its final
            // ProgressPage or back from its first page. The chain is dropped, and a collection is
            // forced and finalizers are awaited before the worker action is set back to analysis.
            if (m_currentNextPage != null)
            {
                m_currentNextPage = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                PageProperties.Project.CurrentWorkerAction = Classes.Projects.AnalyzeAudioFilesProject.WorkerActions.ACTION_Analyze;
            }

            if (PageProperties.Project == null)
            {
                throw new ArgumentNullException("Project is not an AnalyzeFilesProject");
            }

            PageProperties.TriggerUpdate();


            // Sets the caption directly on entry; OnLeave clears it again.
            AppInfo.Wizard.NavigationControl.NextButtonText = Lang._("MusicStudio.Pages.AnalyzeFilesPage.Button.BackToMainPage", "Back to main page");
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // Extract the project tracks
            if (!nextPage)
            {
                // Runs only when leaving backwards. All tracks are first copied out of the six
                // result lists in a fixed order, because CleanUp resets the project's lists before
                // the tracks are added back.
                Classes.Projects.AnalyzeAudioFilesProject project = PageProperties.Project;

                // possible list of tracks which should contain anything ;-)
                List<Classes.MusicTrack> tracks = new List<Classes.MusicTrack>();

                // first we get every single file, including the erronous ones
                tracks.AddRange(project.Tracks_ForAnalysis);
                tracks.AddRange(project.Tracks_MissingTags);
                tracks.AddRange(project.Tracks_Ok);
                tracks.AddRange(project.Tracks_WrongExtension);
                tracks.AddRange(project.Tracks_TagsWithWrongSigns);
                tracks.AddRange(project.Tracks_TagsWithWrongCovers);

                // we now reset the project without disposing the tracks
                project.CleanUp();

                // now we add all tracks into the new project
                foreach (Classes.MusicTrack track in tracks)
                {
                    // Every collected track is queued for analysis again, with Tracks_ForAnalysis
                    // entries first and the Ok and faulty groups after them.
                    project.Tracks_ForAnalysis.Add(track);
                }
            }

            // Clears the caption set in OnEnter when leaving in either direction.
            AppInfo.Wizard.NavigationControl.NextButtonText = null;
        }
        #endregion Overrides

        #region EventHandler
        private void BackToMainPage_Button_Click(object sender, RoutedEventArgs e)
        {
            // Clears any pending chain so that Next returns the real next page.
            m_currentNextPage = null;
            AppInfo.Wizard.NextPage();
        }

        private void EditFileTags_Button_Click(object sender, RoutedEventArgs e)
        {
            // Each button does nothing unless the matching result group has tracks.
            if (!PageProperties.HasTracksWithMissingTags) return;

            log.Info("AnalyzeFilesPage -> Start edit file tags");
            PageProperties.Project.CurrentWorkerAction = Classes.Projects.AnalyzeAudioFilesProject.WorkerActions.ACTION_SaveUpdatedFileTags;

            IWizardPage next = new SelectFilesPage(false, false, false, Lang._("MusicStudio.Pages.SelectFilesPage.Title.AnalyzeFiles.EditFileTags", "Edit the file tags"));
            IWizardPage prog = new ProgressPage();

            // Builds the chain this → SelectFilesPage → ProgressPage → this; going back from
            // SelectFilesPage also returns here.
            next.Prev = this;
            next.Next = prog;
            prog.Prev = next;
            prog.Next = this;
            m_currentNextPage = next;
            AppInfo.Wizard.NextPage();
        }

        private void CorrectCovers_Button_Click(object sender, RoutedEventArgs e)
        {
            if (!PageProperties.HasTracksWithWrongCoversInTags) return;

            log.Info("AnalyzeFilesPage -> Start auto correct of covers");
            PageProperties.Project.CurrentWorkerAction = Classes.Projects.AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongCoverArts;

            StartAutoCorrect();
        }

        private void CorrectFileTags_Button_Click(object sender, RoutedEventArgs e)
        {
            if (!PageProperties.HasTracksWithControlCharactersInTags) return;

            log.Info("AnalyzeFilesPage -> Start auto correct of file tags");
            PageProperties.Project.CurrentWorkerAction = Classes.Projects.AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectWrongSignsInFileTags;

            StartAutoCorrect();
        }

        private void CorrectExtensions_Button_Click(object sender, RoutedEventArgs e)
        {
            if (!PageProperties.HasTracksWithWrongExtension) return;

            log.Info("AnalyzeFilesPage -> Start auto correct of file extensions");
            PageProperties.Project.CurrentWorkerAction = Classes.Projects.AnalyzeAudioFilesProject.WorkerActions.ACTION_CorrectFileExtension;

            StartAutoCorrect();
        }

        /// <summary>
        /// Builds the chain this → ProgressPage → this for the correction whose worker action the
        /// caller has just set.
        /// </summary>
        private void StartAutoCorrect()
        {
            IWizardPage prog = new ProgressPage();

            prog.Prev = this;
            prog.Next = this;
            m_currentNextPage = prog;
            AppInfo.Wizard.NextPage();
        }
        #endregion EventHandler

    }
}
