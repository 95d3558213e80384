/*
 * Runs the application's main menu as a wizard page: toggle buttons open animated submenus, and
 * function buttons start a task by storing a project in AppInfo.Project, linking a fresh chain of
 * wizard pages through their Next and Prev properties, and calling AppInfo.Wizard.NextPage. Every
 * click and toggle runs through storyboards cloned from the page resources, chained through their
 * Completed events, so the work happens once the animation ends. The shared flag m_bBlockEvents
 * makes input wait while an animation runs; storyboard Completed and RemoveRequested handlers,
 * exception handlers, a 300 ms reset timer and OnEnter all clear it. m_currentlyCheckedButton
 * records which submenu is open and decides which hide animation runs next. Feature flags collapse
 * or disable buttons in the constructor and in the Loaded handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using System.Timers;
using MusicStudio.Pages.Editor;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MusicStudio.Interfaces;
using static MusicStudio.Types;
using Common.Wizard;
using IWizardPage = Common.IWizardPage;

using Ash_Lang2.Interop;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for MainMenuPage
    /// </summary>
    public partial class MainMenuPage : WizardPage
    {
        /// <summary>
        /// Shared class logger; here it records an auto-open request whose file name does not end
        /// in the project extension.
        /// </summary>
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Cover editor page created on the first cover-editor click and reused afterwards; later
        /// clicks reset its project through the interop layer instead of building a new page.
        /// </summary>
        CoverEditorPage m_coverEditorPage;
        /// <summary>
        /// True while a click or toggle animation is in progress. While set, OnButtonClick returns
        /// at once and a newly checked toggle unchecks itself. Completed and RemoveRequested
        /// handlers, catch blocks, the block reset timer and OnEnter clear it.
        /// </summary>
        bool m_bBlockEvents;
        /// <summary>
        /// Fallback timer that clears m_bBlockEvents 300 ms after an animation starts, whether or
        /// not its storyboard events fire.
        /// </summary>
        private Timer m_blockResetTimer;
        /// <summary>
        /// True until the first toggle is handled. On that first toggle the toggled button is
        /// stored as current before the hide storyboard is chosen, so the first hide animation is
        /// the one for that button's own submenu rather than the 1 ms dummy.
        /// </summary>
        private bool bFirstToggleMove = true;
        /// <summary>
        /// Toggle button whose submenu is open, or null when none is.
        /// GetStoryBoardToHideCurrentSubMenu reads it to pick the hide animation, and each path
        /// unchecks it before replacing or clearing it.
        /// </summary>
        private IMainMenuPageButton m_currentlyCheckedButton;
        /// <summary>
        /// Project path passed in by AutoOpenFile. The editor pages built by EditFilesButton_Click
        /// and Video2MusicButton_Click receive it, and OnButtonClick clears it after each dispatch
        /// so only the flow started by that click sees it.
        /// </summary>
        private string m_sAutoOpenFile;

        public MainMenuPage()
        {
            // Sets the title and help topic, then hides or disables buttons according to the
            // feature flags. The Loaded handler does the same for the MP3 and WMA burn buttons.
            InitializeComponent();
            PageTitle = Lang._("MusicStudio.Pages.MainWindow.Title", "What would you like to do?");
            HelpTopic = Constants.HelpTopic_MainMenuPage;

            // Other flows link their first and last pages back to AppInfo.MainPage, so this
            // assignment is what makes those links return to this page.
            AppInfo.MainPage = this;

            if (!AppInfo.Features.ModuleAudioSplitter)
            {
                BtnAudioSplitter.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!AppInfo.Features.ModuleCutAudioStartEnd)
            {
                BtnCutAudioStartEnd.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!AppInfo.Features.ModulePlaylistGenerator)
            {
                BtnPlaylistGenerator.Visibility = System.Windows.Visibility.Collapsed;
            }

            // With the advanced track mixer off, the submenu would hold only one entry.
            // BtnTrackmixerAdv.IsEnabled = false is the condition MainMenuPageToggleButton_Checked
            // tests to treat BtnTrackmixer as a direct action that starts the normal mix instead
            // of opening a submenu.
            if (AppInfo.Features.ModuleAdvTrackmixerDisabled)
            {
                // Gives the parent button the hover-close behaviour of
                // MainMenuPageButton_MouseEnter, so hovering it closes any other open submenu
                // after the delay.
                BtnTrackmixer.OnToggleButtonEntered += MainMenuPageButton_MouseEnter;
                BtnTrackmixerAdv.Visibility = System.Windows.Visibility.Collapsed;
                BtnTrackmixerAdv.IsEnabled = false;
                TrackmixerDescription.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Same arrangement for recording: with loopback recording off, the disabled
            // BtnRecordLoopback makes BtnRecord start a normal recording directly.
            if (AppInfo.Features.ModuleLoopbackRecordingDisabled)
            {
                BtnRecord.OnToggleButtonEntered += MainMenuPageButton_MouseEnter;
                BtnRecordLoopback.Visibility = System.Windows.Visibility.Collapsed;
                BtnRecordLoopback.IsEnabled = false;
            }

            // Only the quick-rip button is affected here; normal ripping stays available.
            if (AppInfo.Features.ModuleQuickRipDisabled)
            {
                BtnQuickRip.Visibility = System.Windows.Visibility.Collapsed;
                BtnQuickRip.IsEnabled = false;
            }

            BtnVideo2Music.Content = Lang._("MusicStudio.MainWindow.Button.Video2Music", "Video-2-Music");
        }

        /// <summary>
        /// Runs on the finalizer thread when the page is collected. It stops any pending block
        /// reset timer and drops the cached cover editor page.
        /// </summary>
        ~MainMenuPage()
        {
            StopBlockResetTimer();
            m_coverEditorPage = null;
        }

        public override void OnEnter(bool nextPage)
        {
            // Each return to the menu clears the state left by the previous flow: the block flag,
            // this page's Next and Prev links, and AppInfo's project data. It also resets the
            // navigation bar and header buttons to their menu state.
            base.OnEnter(nextPage);

            // Cleared here so a flow started while the flag was still set cannot leave the menu
            // unable to take clicks when the user comes back.
            m_bBlockEvents = false;
            // Each function handler assigns Next and Prev again before navigating, so clearing
            // them here leaves no link to the previous flow's pages.
            this.Next = null;
            this.Prev = null;
            AppInfo.Clear();
            AppInfo.Wizard.HideNavigationControl(false);

            AppInfo.IsServiceButtonEnabled = true;
            AppInfo.IsHomeButtonEnabled = false;
            AppInfo.IsFeedbackButtonEnabled = true;

            AppInfo.MainWindow.setFunctionBackground(null, true);
            AppInfo.MainWindowTitleControl.WizardTitle = null;

            // Forces a full collection and waits for pending finalizers, so objects left
            // unreachable by the clearing above are collected and finalized before the menu is
            // used again.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public override void OnLeave(bool nextPage)
        {
            // Mirrors OnEnter: it stops the reset timer so it cannot fire after the page is left,
            // shows the navigation bar again, and swaps which header buttons are enabled.
            base.OnLeave(nextPage);
            StopBlockResetTimer();
            AppInfo.Wizard.ShowNavigationControl(true);

            AppInfo.IsServiceButtonEnabled = false;
            AppInfo.IsHomeButtonEnabled = true;
            AppInfo.IsFeedbackButtonEnabled = false;
        }

        public override void OnEntered(bool nextPage)
        {
            // The button bar slides in every time the page is entered; OnButtonClick plays the
            // matching hideButtonBar before it leaves.
            base.OnEntered(nextPage);
            BeginStoryboard((Storyboard)Resources["showButtonBar"]);
        }

        /// <summary>
        /// Read by the wizard through its attribute to override the abort/home button state; it
        /// always reports false on this page.
        /// </summary>
        [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.ButtonAbort)]
        public bool HomeButtonEnabled { get { return false; } }

        /// <summary>
        /// Allow parent wizard page to tell this page to auto open a file
        /// </summary>
        public void AutoOpenFile(String sOpenFile)
        {
            if (sOpenFile != null && sOpenFile.Length > 0)
            {
                // Automatically open the sOpenFile
                if (sOpenFile.ToLower().EndsWith("amsproj"))
                {
                    // Stored before the event is raised, because the click path reads the field
                    // when it builds the editor page.
                    m_sAutoOpenFile = sOpenFile;
                    // Simulates a click on the edit-files button, so the auto-open follows the
                    // same animated path as a user click and ends in EditFilesButton_Click.
                    BtnModifyEditFiles.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
                else
                {
                    // Other file types are ignored and only logged.
                    log.Warning("MainMenuPage: Unknown Auto open file: " + sOpenFile);
                }
            }
        }

        /// <summary>
        /// Helper metho to only allow one button click event to execute
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Marked handled first so the routed event stops here even when the click is ignored
            // below.
            e.Handled = true;
            if (m_bBlockEvents)
            {
                return;
            }
            // Set before the type check so that a second click arriving during this one is
            // rejected.
            m_bBlockEvents = true;

            IMainMenuPageButton button = sender as IMainMenuPageButton;
            if (button == null)
            {
                return;
            }

            // Changes the window background right away, before the animations start.
            AppInfo.MainWindow.setFunctionBackground(button.MainWindowBackground, true);

            try
            {
                // Cloned so the Completed and RemoveRequested handlers are attached to a per-click
                // copy and do not build up on the shared resource storyboard.
                Storyboard animation = ((Storyboard)Resources["hideButtonBar"]).Clone();
                animation.Completed += (object s2, EventArgs e2) =>
                {
                    try
                    {
                        // Starts the animation that closes whatever submenu is open, or the 1 ms
                        // dummy if none is.
                        BeginStoryboard(GetStoryBoardToHideCurrentSubMenu());
                        // Queued on the dispatcher, so it runs after this Completed handler
                        // returns and after the submenu hide animation has started. It does not
                        // wait for that animation to finish.
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            AppInfo.MainWindowTitleControl.WizardTitle = button.Content.ToString();

                            // Unchecks the open submenu's toggle and clears it, so the menu shows
                            // no open submenu when the user returns.
                            if (m_currentlyCheckedButton != null)
                            {
                                m_currentlyCheckedButton.IsChecked = false;
                            }
                            m_currentlyCheckedButton = null;

                            // Picks the flow from ButtonType. Submenu parent types such as BURN,
                            // MODIFY, RECORD and TRACK_MIXER match no branch here and start
                            // nothing. Some types share a handler and differ only by the flag
                            // passed, for example RIP_DISC and QUICK_RIP_DISC.
                            if (button.ButtonType == MainMenuPageButtonTypeEnum.RIP_DISC)
                            {
                                RipAudioCDButton_Click(false);
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.QUICK_RIP_DISC)
                            {
                                RipAudioCDButton_Click(true);
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.BURN_AUDIO)
                            {
                                BurnAudioCDButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.BURN_COPY_AUDIO)
                            {
                                CopyAudioCdButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.BURN_MP3)
                            {
                                BurnMP3DiscButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.BURN_WMA)
                            {
                                BurnWMADiscButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.BURN_MIXED)
                            {
                                BurnMixedFormatDiscButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.ORGANIZE)
                            {
                                Organize_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.RECORD_LOOPBACK)
                            {
                                RecordLoopBackButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.RECORD_ALL)
                            {
                                RecordButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.COVER_EDITOR)
                            {
                                RunCoverstudioButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.TRACK_MIXER_NORMAL)
                            {
                                TrackMixerButton_Click(false);
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.TRACK_MIXER_ADVANCED)
                            {
                                TrackMixerButton_Click(true);
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.VIDEO2MUSIC)
                            {
                                Video2MusicButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY_ANALYZE)
                            {
                                AnalyzeFiles_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY_CONVERT)
                            {
                                ConvertAudioButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY_FILE_TAGS)
                            {
                                EditFileTagsButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY_EDIT_FILES)
                            {
                                EditFilesButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY_NORMALIZE)
                            {
                                NormalizeButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.PLAYLIST_GENERATOR)
                            {
                                PlaylistGeneratorButton_Click();
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.AUDIO_SPLITTER)
                            {
                                CutRoomButton_Click(false);
                            }
                            else if (button.ButtonType == MainMenuPageButtonTypeEnum.CUT_START_END)
                            {
                                CutRoomButton_Click(true);
                            }

                            // Cleared after whichever handler ran, even when no branch matched.
                            m_sAutoOpenFile = null;
                        }));
                        // Cleared as soon as the dispatch is queued, not when it runs.
                        m_bBlockEvents = false;
                    }
                    catch (Exception ex)
                    {
                        // An exception while starting the submenu animation still releases the
                        // block, so the menu does not stop taking clicks.
                        m_bBlockEvents = false;
                    }
                };
                // RemoveRequested fires if the storyboard is removed before it completes; the flag
                // is cleared there because Completed may never fire.
                animation.RemoveRequested += (object s3, EventArgs e3) =>
                {
                    m_bBlockEvents = false;
                };
                // Started just before the storyboard, so the flag is cleared 300 ms later even if
                // neither storyboard event fires.
                StartBlockResetTimer();
                BeginStoryboard(animation);
            }
            catch (Exception ex)
            {
                m_bBlockEvents = false;
            }
        }

        /// <summary>
        /// Create a Cover Image.
        /// </summary>
        private void RunCoverstudioButton_Click()
        {
            bool bNewPage = false;
            if (m_coverEditorPage == null)
            {
                bNewPage = true;
                m_coverEditorPage = new CoverEditorPage(AppInfo.MainWindow, this);
            }
            else
            {
                Interop.CoverEditor.NewProject(true);
            }
            Next = m_coverEditorPage;
            AppInfo.Wizard.NextPage();

            // ResizeContent runs only for a reused page, and only after the wizard has navigated
            // to it.
            if (!bNewPage)
            {
                m_coverEditorPage.ResizeContent();
            }
        }

        /// <summary>
        /// Builds the rip flow. A quick rip whose project reports IsQuickRipReady goes rip,
        /// progress, result. Otherwise it goes rip, codec, output folder, output file, progress,
        /// result.
        /// </summary>
        private void RipAudioCDButton_Click(Boolean bDoQuickRip)
        {
            updateBurnMenuMarker();
            RipAudioCDProject project = new RipAudioCDProject(bDoQuickRip);
            AppInfo.Project = project;

            IWizardPage ripPage = new RipAudioCDPage();
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            Next = ripPage;
            ripPage.Prev = this;

            // Quick-rip readiness is checked on the project just created. When it fails, quick rip
            // falls back to the full page chain.
            if (bDoQuickRip && project.IsQuickRipReady())
            {
                ripPage.Next = progressPage;
            }
            else
            {
                IWizardPage codecPage = new CodecPage(null, true);
                IWizardPage outputPage = new OutputFolderPage();
                IWizardPage outputFilePage = new OutputFilePage();

                ripPage.Next = codecPage;
                codecPage.Prev = ripPage;
                codecPage.Next = outputPage;
                outputPage.Prev = codecPage;
                outputPage.Next = outputFilePage;
                outputFilePage.Prev = outputPage;

                outputFilePage.Next = progressPage;
            }

            // Prev is null on the progress and result pages, so the user cannot go back into a
            // task once it has started. The result page's Next returns to this menu.
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = this;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Video-to-music flow: editor in Video2AudioMode with any pending auto-open path, then
        /// codec, output, progress and result, ending back on this page.
        /// </summary>
        private void Video2MusicButton_Click()
        {
            AppInfo.Project = new Video2MusicProject();

            IWizardPage editPage = new MusicStudio.Pages.Editor.EditTracksPage(EditTracksPage.DialogModeEnum.Video2AudioMode, m_sAutoOpenFile);
            IWizardPage codecPage = new CodecPage(null, true);
            IWizardPage outputPage = new OutputPage(false, true);
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            // Setting this page's own Prev to itself keeps Prev from being null while the flow is
            // built.
            this.Prev = this;
            Next = editPage;
            editPage.Prev = this;
            editPage.Next = codecPage;
            codecPage.Prev = editPage;
            codecPage.Next = outputPage;
            outputPage.Prev = codecPage;
            outputPage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = this;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// A true flag selects the intelligent mix. It is passed to TrackMixerProject and also
        /// gives the file selection page a tempo-analysis title; with false the label stays null.
        /// </summary>
        private void TrackMixerButton_Click(bool bDoIntelligentMix)
        {
            updateTrackmixerMenuMarker();
            AppInfo.Project = new TrackMixerProject(bDoIntelligentMix);

            string sActionLabel = null;
            if (bDoIntelligentMix)
            {
                sActionLabel = Lang._("MusicStudio.Classes.TrackMixerProject.SelectFilesPage.Title", "Select audio files and analyze tempo");
            }
            IWizardPage selectPage = new SelectFilesPage(true, true, false, sActionLabel);
            IWizardPage codecPage = new CodecPage(null, true);
            IWizardPage outputPage = new OutputPage(false, true);
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            this.Prev = this;
            Next = selectPage;
            selectPage.Prev = this;
            selectPage.Next = codecPage;
            codecPage.Prev = selectPage;
            codecPage.Next = outputPage;
            outputPage.Prev = codecPage;
            outputPage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = this;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Recording has no separate progress page: the record page leads straight to the result
        /// page, which returns to this menu.
        /// </summary>
        private void RecordButton_Click()
        {
            updateRecordMenuMarker();
            AppInfo.Project = new RecordProject(false);

            IWizardPage recordPage = new RecordPage();
            IWizardPage resultPage = new ResultPage();

            this.Prev = this;
            Next = recordPage;
            recordPage.Prev = this;
            recordPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = this;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Identical to RecordButton_Click except that RecordProject receives true for loopback
        /// capture.
        /// </summary>
        private void RecordLoopBackButton_Click()
        {
            updateRecordMenuMarker();
            AppInfo.Project = new RecordProject(true);

            IWizardPage recordPage = new RecordPage();
            IWizardPage resultPage = new ResultPage();

            this.Prev = this;
            Next = recordPage;
            recordPage.Prev = this;
            recordPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = this;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Copy flow: rip the source disc, show progress, choose a write drive, show progress again
        /// for the burn, then show the result.
        /// </summary>
        private void CopyAudioCdButton_Click()
        {
            updateBurnMenuMarker();
            AppInfo.Project = new CopyAudioCDProject();

            IWizardPage ripPage = new RipAudioCDPage();
            IWizardPage progressPage = new ProgressPage();
            IWizardPage driverPage = new DriveSelectionPage(DriveType.WRITE);
            IWizardPage progressPage2 = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            this.Prev = this;
            Next = ripPage;
            ripPage.Prev = this;
            ripPage.Next = progressPage;
            progressPage.Prev = ripPage;
            progressPage.Next = driverPage;
            // Going back from drive selection skips the first progress page and returns to the rip
            // page.
            driverPage.Prev = ripPage;
            driverPage.Next = progressPage2;
            progressPage2.Prev = null;
            progressPage2.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = this;


            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// All four transition overrides return the 1 ms dummy storyboard through
        /// NextOutStoryboard, so leaving or entering this page in either direction uses no visible
        /// fade.
        /// </summary>
        [Common.Wizard.PageTransitionOverride(Common.Wizard.PageTransitionOverride.TransitionTypeEnum.FadeOutPrevPage)]
        public Storyboard PrevOutStoryboard { get { return NextOutStoryboard; } }

        [Common.Wizard.PageTransitionOverride(Common.Wizard.PageTransitionOverride.TransitionTypeEnum.FadeInPrevPage)]
        public Storyboard PrevInStoryboard { get { return NextOutStoryboard; } }

        [Common.Wizard.PageTransitionOverride(Common.Wizard.PageTransitionOverride.TransitionTypeEnum.FadeInNextPage)]
        public Storyboard NextInStoryboard { get { return NextOutStoryboard; } }

        /// <summary>
        /// Each read builds a new storyboard.
        /// </summary>
        [Common.Wizard.PageTransitionOverride(Common.Wizard.PageTransitionOverride.TransitionTypeEnum.FadeOutNextPage)]
        public Storyboard NextOutStoryboard { get { return GetDummyAnimation(); } }

        /// <summary>
        /// Dummy storyboard only used for animation blocking when there is no animation that is going to be run, but the block reset animation is still required.
        /// </summary>
        private Storyboard GetDummyAnimation()
        {
            // Has no child timelines, so it ends after 1 ms and still raises Completed. Handlers
            // chained on it therefore run almost at once when there is no real submenu to hide.
            return new Storyboard() { Duration = TimeSpan.FromMilliseconds(1) };
        }

        /// <summary>
        /// Organize flow: file selection, output type choice, output folder, output file, progress,
        /// result. Unlike most flows it updates no "new" marker.
        /// </summary>
        private void Organize_Click()
        {
            AppInfo.Project = new OrganizeProject();

            IWizardPage selectPage = new SelectFilesPage(false, true, false, null);
            IWizardPage outputPage = new OutputSelectionPage(true);
            IWizardPage outputFolderPage = new OutputFolderPage();
            IWizardPage outputFilePage = new OutputFilePage();
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            Next = selectPage;
            selectPage.Prev = this;
            selectPage.Next = outputPage;
            outputPage.Prev = selectPage;
            outputPage.Next = outputFolderPage;
            outputFolderPage.Prev = outputPage;
            outputFolderPage.Next = outputFilePage;
            outputFilePage.Prev = outputFolderPage;
            outputFilePage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = this;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Analyze flow ends on AnalyzeFilesPage instead of ResultPage.
        /// </summary>
        private void AnalyzeFiles_Click()
        {
            updateModifyMenuMarker();
            AppInfo.Project = new AnalyzeAudioFilesProject();

            IWizardPage selectPage = new SelectFilesPage(true, true, false, Lang._("MusicStudio.Pages.SelectFilesPage.Title.AnalyzeFiles.AddFiles", "Select files to be analyzed"));
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new AnalyzeFilesPage();

            Next = selectPage;
            selectPage.Prev = this;
            selectPage.Next = progressPage;
            // Here the progress and result pages point back to file selection, unlike the other
            // flows, so the user can return from the analysis results and change the selection.
            progressPage.Prev = selectPage;
            progressPage.Next = resultPage;
            resultPage.Prev = selectPage;
            resultPage.Next = this;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Convert flow: select files, codec, output type, output folder, output file, progress,
        /// result.
        /// </summary>
        private void ConvertAudioButton_Click()
        {
            updateModifyMenuMarker();
            AppInfo.Project = new ConvertAudioProject();

            IWizardPage selectPage = new SelectFilesPage(true, true, false, null);
            IWizardPage codecPage = new CodecPage(null, true);
            IWizardPage outputTypePage = new OutputSelectionPage(false);
            IWizardPage outputPage = new OutputFolderPage();
            IWizardPage outputFilePage = new OutputFilePage();
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            // AppInfo.MainPage was set to this page in the constructor, so this is the same
            // self-link the earlier handlers make with this.Prev = this.
            Prev = AppInfo.MainPage;
            Next = selectPage;
            selectPage.Prev = this;
            selectPage.Next = codecPage;
            codecPage.Prev = selectPage;
            codecPage.Next = outputTypePage;
            outputTypePage.Prev = codecPage;
            outputTypePage.Next = outputPage;
            outputPage.Prev = outputTypePage;
            outputPage.Next = outputFilePage;
            outputFilePage.Prev = outputPage;
            outputFilePage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Tag editing needs no codec or output pages, so file selection leads straight to
        /// progress.
        /// </summary>
        private void EditFileTagsButton_Click()
        {
            updateModifyMenuMarker();
            AppInfo.Project = new EditFileTagsProject();

            IWizardPage selectPage = new SelectFilesPage(false, true, false, Lang._("MusicStudio.Pages.SelectFilesPage.Title.EditFileTags", "Select audio files and edit the file tags"));
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = selectPage;
            selectPage.Prev = this;
            selectPage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();

        }

        /// <summary>
        /// Same chain as the video-to-music flow, but with the editor in NormalEditorMode. This is
        /// the path an AutoOpenFile request reaches, and it hands over m_sAutoOpenFile.
        /// </summary>
        private void EditFilesButton_Click()
        {
            updateModifyMenuMarker();
            AppInfo.Project = new EditTracksProject();

            IWizardPage editPage = new MusicStudio.Pages.Editor.EditTracksPage(EditTracksPage.DialogModeEnum.NormalEditorMode, m_sAutoOpenFile);
            IWizardPage codecPage = new CodecPage(null, true);
            IWizardPage outputPage = new OutputPage(false, true);
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = editPage;
            editPage.Prev = this;
            editPage.Next = codecPage;
            codecPage.Prev = editPage;
            codecPage.Next = outputPage;
            outputPage.Prev = codecPage;
            outputPage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Normalize flow: select files, codec, output folder, output file, progress, result.
        /// </summary>
        private void NormalizeButton_Click()
        {
            updateModifyMenuMarker();
            AppInfo.Project = new NormalizeProject();

            IWizardPage selectPage = new SelectFilesPage(true, true, false, null);
            IWizardPage codecPage = new CodecPage(null, true);
            IWizardPage outputPage = new OutputFolderPage();
            IWizardPage outputFilePage = new OutputFilePage();
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = selectPage;
            selectPage.Prev = this;
            selectPage.Next = codecPage;
            codecPage.Prev = selectPage;
            codecPage.Next = outputPage;
            outputPage.Prev = codecPage;
            outputPage.Next = outputFilePage;
            outputFilePage.Prev = outputPage;
            outputFilePage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Audio-CD burn flow: select files, choose a write drive, progress, result.
        /// </summary>
        private void BurnAudioCDButton_Click()
        {
            updateBurnMenuMarker();
            AppInfo.Project = new BurnAudioCDProject();

            IWizardPage selectPage = new SelectFilesPage(true, true, false, null);
            IWizardPage drivePage = new DriveSelectionPage(DriveType.WRITE);
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = selectPage;
            selectPage.Prev = this;
            selectPage.Next = drivePage;
            drivePage.Prev = selectPage;
            drivePage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Playlist flow: select files, choose the playlist format, choose the output, progress,
        /// result. It updates no "new" marker.
        /// </summary>
        private void PlaylistGeneratorButton_Click()
        {
            AppInfo.Project = new PlaylistGeneratorProject();

            IWizardPage selectPage = new SelectFilesPage(true, true, false, null);
            IWizardPage formatPage = new PlaylistFormatPage();
            IWizardPage outputPage = new OutputPage(true, true);
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = selectPage;
            selectPage.Prev = this;
            selectPage.Next = formatPage;
            formatPage.Prev = selectPage;
            formatPage.Next = outputPage;
            outputPage.Prev = formatPage;
            outputPage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// The flag picks both the editor page and the mode passed to CutRoomProject: true gives
        /// the start/end cutter, false the full audio splitter. The rest of the chain is the same
        /// in both cases.
        /// </summary>
        private void CutRoomButton_Click(bool bIsCutStartEnd)
        {
            updateModifyMenuMarker();
            AppInfo.Project = new CutRoomProject(bIsCutStartEnd);

            IWizardPage editPage;
            if (bIsCutStartEnd)
            {
                editPage = new CutStartEndEditorPage();
            }
            else
            {
                editPage = new CutRoomEditorPage();
            }
            IWizardPage codecPage = new CodecPage(null, true);
            IWizardPage outputPage = new OutputPage(false, true);
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = editPage;
            editPage.Prev = this;
            editPage.Next = codecPage;
            codecPage.Prev = editPage;
            codecPage.Next = outputPage;
            outputPage.Prev = codecPage;
            outputPage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        private void BurnMP3DiscButton_Click()
        {
            // Looks the codec up by name and builds the shared format-disc flow for it.
            BurnFormatXDisc(CodecFactory.FindCodecByName("mp3"));
        }

        private void BurnWMADiscButton_Click()
        {
            BurnFormatXDisc(CodecFactory.FindCodecByName("wma"));
        }

        /// <summary>
        /// Builds a flow that starts on a codec page preset to the given codec, then moves to file
        /// selection, drive selection, progress and result.
        /// </summary>
        private void BurnFormatXDisc(ICodec codec)
        {
            updateBurnMenuMarker();
            AppInfo.Project = new BurnFormatProject(codec);

            IWizardPage codecPage = new CodecPage(codec, true);
            // The third argument is true only in this flow; every other file selection page in
            // this class passes false.
            IWizardPage selectPage = new SelectFilesPage(true, true, true, null);
            IWizardPage drivePage = new DriveSelectionPage(DriveType.WRITE);
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = codecPage;
            codecPage.Prev = this;
            codecPage.Next = selectPage;
            selectPage.Prev = codecPage;
            selectPage.Next = drivePage;
            drivePage.Prev = selectPage;
            drivePage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Mixed-format burns pass a null codec and skip the codec page, going straight from file
        /// selection to the drive choice.
        /// </summary>
        private void BurnMixedFormatDiscButton_Click()
        {
            updateBurnMenuMarker();
            AppInfo.Project = new BurnFormatProject(null);

            IWizardPage selectPage = new SelectFilesPage(true, true, false, null);
            IWizardPage drivePage = new DriveSelectionPage(DriveType.WRITE);
            IWizardPage progressPage = new ProgressPage();
            IWizardPage resultPage = new ResultPage();

            Prev = AppInfo.MainPage;
            Next = selectPage;
            selectPage.Prev = this;
            selectPage.Next = drivePage;
            drivePage.Prev = selectPage;
            drivePage.Next = progressPage;
            progressPage.Prev = null;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = AppInfo.MainPage;

            AppInfo.Wizard.NextPage();
        }

        /// <summary>
        /// Animation to hide current mainmenu submenu
        /// </summary>
        private Storyboard GetStoryBoardToHideCurrentSubMenu()
        {
            if (m_currentlyCheckedButton == null)
            {
                return GetDummyAnimation();
            }
            else
            {
                if (m_currentlyCheckedButton.ButtonType == MainMenuPageButtonTypeEnum.BURN)
                {
                    return ((Storyboard)Resources["hideBurnSelectionSubMenu"]).Clone();
                }
                else if (m_currentlyCheckedButton.ButtonType == MainMenuPageButtonTypeEnum.MODIFY)
                {
                    return ((Storyboard)Resources["hideModifySubMenu"]).Clone();
                }
                else if (m_currentlyCheckedButton.ButtonType == MainMenuPageButtonTypeEnum.RECORD)
                {
                    return ((Storyboard)Resources["hideRecordSubMenu"]).Clone();
                }
                else if (m_currentlyCheckedButton.ButtonType == MainMenuPageButtonTypeEnum.TRACK_MIXER)
                {
                    return ((Storyboard)Resources["hideTrackmixerSubMenu"]).Clone();
                }
                else
                {
                    return GetDummyAnimation();
                }
            }
        }

        /// <summary>
        /// Create submenu animation for togglebutton checked event
        /// </summary>
        private void MainMenuPageToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            IMainMenuPageButton button = sender as IMainMenuPageButton;

            if ((button == null) || button == m_currentlyCheckedButton)
            {
                return;
            }
            // Any check cancels a pending hover close, so the close timer cannot run alongside
            // this animation.
            StopCloseSubMenuTimer();

            // The toggle is unchecked again so its visual state matches the ignored input.
            if (m_bBlockEvents)
            {
                if (button != null)
                {
                    button.IsChecked = false;
                }
                return;
            }

            m_bBlockEvents = true;

            // A track mixer or record toggle whose second submenu entry is disabled has no submenu
            // to show, so it launches its normal flow once the open submenu has closed.
            if (((sender == BtnTrackmixer && !BtnTrackmixerAdv.IsEnabled) ||
                  (sender == BtnRecord && !BtnRecordLoopback.IsEnabled))
                )
            {
                // The toggle is unchecked at once, so it never looks selected as a submenu parent.
                if (sender == BtnTrackmixer)
                {
                    BtnTrackmixer.IsChecked = false;
                }

                if (sender == BtnRecord)
                {
                    BtnRecord.IsChecked = false;
                }

                try
                {
                    if (bFirstToggleMove)
                    {
                        if (m_currentlyCheckedButton != null)
                        {
                            m_currentlyCheckedButton.IsChecked = false;
                        }
                        m_currentlyCheckedButton = button;
                        bFirstToggleMove = false;
                    }

                    // Chosen before m_currentlyCheckedButton is replaced below, so it hides the
                    // submenu that is open now.
                    Storyboard storyboard = GetStoryBoardToHideCurrentSubMenu();
                    storyboard.Completed += (s1, e1) =>
                    {
                        // After the hide animation ends, this sets the title, clears the current
                        // toggle, and starts the normal mix or normal recording according to the
                        // sender.
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            AppInfo.MainWindowTitleControl.WizardTitle = button.Content.ToString();

                            if (m_currentlyCheckedButton != null)
                            {
                                m_currentlyCheckedButton.IsChecked = false;
                            }
                            m_currentlyCheckedButton = null;

                            if (sender == BtnTrackmixer)
                            {
                                TrackMixerButton_Click(false);
                            }

                            if (sender == BtnRecord)
                            {
                                RecordButton_Click();
                            }

                            m_sAutoOpenFile = null;
                        }));
                        // Released once the dispatch is queued, before the flow starts.
                        m_bBlockEvents = false;
                    };
                    storyboard.RemoveRequested += (s4, e4) =>
                    {
                        m_bBlockEvents = false;
                    };

                    // Records the toggle as current before the animation starts. The queued action
                    // unchecks it and sets the field to null again.
                    if (m_currentlyCheckedButton != null)
                    {
                        m_currentlyCheckedButton.IsChecked = false;
                    }
                    m_currentlyCheckedButton = button;

                    StartBlockResetTimer();
                    BeginStoryboard(storyboard);
                }
                catch (Exception ex)
                {
                    m_bBlockEvents = false;
                }
                return;
            }

            // The show animation is picked from the ButtonType; types with no submenu get the
            // dummy.
            Storyboard showStoryboard = null;
            if (button.ButtonType == MainMenuPageButtonTypeEnum.BURN)
            {
                showStoryboard = ((Storyboard)Resources["showBurnSelectionSubMenu"]).Clone();
            }
            else if (button.ButtonType == MainMenuPageButtonTypeEnum.MODIFY)
            {
                showStoryboard = ((Storyboard)Resources["showModifySubMenu"]).Clone();
            }
            else if (button.ButtonType == MainMenuPageButtonTypeEnum.RECORD)
            {
                showStoryboard = ((Storyboard)Resources["showRecordSubMenu"]).Clone();
            }
            else if (button.ButtonType == MainMenuPageButtonTypeEnum.TRACK_MIXER)
            {
                showStoryboard = ((Storyboard)Resources["showTrackmixerSubMenu"]).Clone();
            }
            else
            {
                showStoryboard = GetDummyAnimation();
            }

            // The flag is released only when the show animation ends, so input waits for both the
            // hide and the show animation.
            showStoryboard.Completed += (s2, e2) =>
            {
                m_bBlockEvents = false;
            };
            showStoryboard.RemoveRequested += (s3, e3) =>
            {
                m_bBlockEvents = false;
            };

            try
            {
                if (bFirstToggleMove)
                {
                    if (m_currentlyCheckedButton != null)
                    {
                        m_currentlyCheckedButton.IsChecked = false;
                    }
                    m_currentlyCheckedButton = button;
                    bFirstToggleMove = false;
                }

                // Hide-then-show sequence. For example, with the burn submenu open and the modify
                // toggle checked, the hide storyboard is hideBurnSelectionSubMenu, the current
                // toggle becomes the modify toggle, and showModifySubMenu starts when the hide
                // completes.
                Storyboard storyboard = GetStoryBoardToHideCurrentSubMenu();
                storyboard.Completed += (s1, e1) =>
                {
                    BeginStoryboard(showStoryboard);
                };
                // The hide storyboard's own Completed starts the show storyboard, so only removal
                // releases the flag at this stage.
                storyboard.RemoveRequested += (s4, e4) =>
                {
                    m_bBlockEvents = false;
                };

                if (m_currentlyCheckedButton != null)
                {
                    m_currentlyCheckedButton.IsChecked = false;
                }
                // Updated before the storyboard starts, so a later hide targets the submenu that
                // is about to open.
                m_currentlyCheckedButton = button;

                StartBlockResetTimer();
                BeginStoryboard(storyboard);
            }
            catch (Exception ex)
            {
                m_bBlockEvents = false;
            }
        }

        /// <summary>
        /// Skipped in the designer. Otherwise it collapses the MP3 and WMA burn entries when those
        /// formats are not enabled.
        /// </summary>
        private void MainMenuPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (AppInfo.IsDesignMode)
            {
                return;
            }

            if (!AppInfo.Features.EnableMp3Support)
            {
                BtnBurnMP3Disc.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (!AppInfo.Features.EnableWmaSupport)
            {
                BtnBurnWMADisc.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replaces any running reset timer with a new one set to 300 ms. System.Timers.Timer
        /// raises Elapsed on a thread-pool thread and repeats by default, so the handler stops it
        /// itself.
        /// </summary>
        private void StartBlockResetTimer()
        {
            StopBlockResetTimer();
            m_blockResetTimer = new System.Timers.Timer(300);
            m_blockResetTimer.Elapsed += blockResetTimer_Elapsed;
            m_blockResetTimer.Start();
        }

        private void StopBlockResetTimer()
        {
            // The timer is stopped only if it is still running, but the field is always cleared.
            if (m_blockResetTimer != null && m_blockResetTimer.Enabled)
            {
                m_blockResetTimer.Stop();
            }
            m_blockResetTimer = null;
        }

        /// <summary>
        /// Stops the timer that fired, clears the block flag and drops the field. It touches only
        /// fields, so it does not need the dispatcher.
        /// </summary>
        private void blockResetTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ((System.Timers.Timer)sender).Stop();
            m_bBlockEvents = false;
            StopBlockResetTimer();
        }

        /// <summary>
        /// Opens the service menu as the next page. Its Next is null, so it does not link onward,
        /// and its Prev returns to this menu.
        /// </summary>
        public void ServiceMenuPageShow()
        {
            IWizardPage servicePage = new ServiceMenuPage();
            Next = servicePage;
            servicePage.Prev = this;
            servicePage.Next = null;
            AppInfo.Wizard.NextPage();
        }

        #region Submenu Open/Close Timer

        /// <summary>
        /// Close the current submenu after a short delay of hovering over a mainmenu-button
        /// </summary>
        private void MainMenuPageButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_currentlyCheckedButton == null)
            {
                return;
            }

            StopCloseSubMenuTimer();
            // Any earlier close timer is dropped first, so moving between buttons restarts the 300
            // ms wait instead of stacking timers.
            m_closeSubMenuTimer = new System.Timers.Timer(300);
            m_closeSubMenuTimer.Elapsed += closeSubMenuTimer_Elapsed;
            m_closeSubMenuTimer.Start();
        }

        private void StopCloseSubMenuTimer()
        {
            if (m_closeSubMenuTimer != null && m_closeSubMenuTimer.Enabled)
            {
                m_closeSubMenuTimer.Stop();
            }
            m_closeSubMenuTimer = null;
        }

        /// <summary>
        /// Pending hover-close timer, or null when none is scheduled.
        /// </summary>
        private System.Timers.Timer m_closeSubMenuTimer;
        /// <summary>
        /// Runs on a thread-pool thread. If an animation already holds the block, the close is
        /// abandoned. Otherwise it takes the block and runs the hide animation on the UI thread
        /// through Dispatcher.Invoke, which waits for that work.
        /// </summary>
        private void closeSubMenuTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ((System.Timers.Timer)sender).Stop();
            if (m_bBlockEvents)
            {
                StopCloseSubMenuTimer();
                return;
            }

            // Taken before the UI work is queued, so a click arriving meanwhile is rejected.
            m_bBlockEvents = true;
            StopCloseSubMenuTimer();
            Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    Storyboard storyboard = GetStoryBoardToHideCurrentSubMenu();
                    // The block is released when the hide animation finishes; the catch block
                    // releases it if starting the animation throws.
                    storyboard.Completed += (s4, e4) =>
                    {
                        m_bBlockEvents = false;
                    };

                    if (m_currentlyCheckedButton != null)
                    {
                        m_currentlyCheckedButton.IsChecked = false;
                    }
                    // With the current toggle cleared, the next hover does not schedule another
                    // close.
                    m_currentlyCheckedButton = null;

                    BeginStoryboard(storyboard);
                }
                catch (Exception ex)
                {
                    m_bBlockEvents = false;
                }
            }));
        }

        /// <summary>
        /// Disable the timer that closes the submenu after x sec. of not hovering over a mainmenu-button or the submenu.
        /// </summary>
        private void SubMenuContent_MouseEnter(object sender, MouseEventArgs e)
        {
            StopCloseSubMenuTimer();
        }

        #endregion

        #region Menu "new items" markers

        /// <summary>
        /// Each update method shows the "new" marker on a submenu parent when any of its child
        /// buttons still shows one. Flows call these when they start. Ripping also uses this burn
        /// group's update, since its parent is BtnRipAndBurn.
        /// </summary>
        private void updateBurnMenuMarker()
        {
            BtnRipAndBurn.UpdateNewMarkerVisibility(BtnRip.DisplayNewMarker
                || BtnBurnAudioCd.DisplayNewMarker
                || BtnBurnMixedCd.DisplayNewMarker
                || BtnBurnMP3Disc.DisplayNewMarker
                || BtnBurnWMADisc.DisplayNewMarker);
        }

        /// <summary>
        /// Covers every entry under the modify button, including the splitter and start/end cutter,
        /// even when feature flags have collapsed them.
        /// </summary>
        private void updateModifyMenuMarker()
        {
            BtnModify.UpdateNewMarkerVisibility(BtnModifyEditFiles.DisplayNewMarker
                || BtnAudioSplitter.DisplayNewMarker
                || BtnCutAudioStartEnd.DisplayNewMarker
                || BtnModifyAnalyze.DisplayNewMarker
                || BtnModifyConvert.DisplayNewMarker
                || BtnModifyEditTags.DisplayNewMarker
                || BtnModifyNormalize.DisplayNewMarker);
        }

        /// <summary>
        /// Called by both the normal and the loopback recording flows.
        /// </summary>
        private void updateRecordMenuMarker()
        {
            BtnRecord.UpdateNewMarkerVisibility(BtnRecordNormal.DisplayNewMarker
                || BtnRecordLoopback.DisplayNewMarker);
        }

        /// <summary>
        /// Called by TrackMixerButton_Click for both the normal and the intelligent mix.
        /// </summary>
        private void updateTrackmixerMenuMarker()
        {
            BtnTrackmixer.UpdateNewMarkerVisibility(BtnTrackmixerNormal.DisplayNewMarker
                || BtnTrackmixerAdv.DisplayNewMarker);
        }
        #endregion
        
    }
}
