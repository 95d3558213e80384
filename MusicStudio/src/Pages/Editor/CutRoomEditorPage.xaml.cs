/*
 * Lets the user load one audio file into a single-row track editor, place cut markers by hand or
 * with a volume-based auto-cut, and hand the split result to the project when moving forward in
 * the wizard. Loading runs on a background worker behind a progress window. The completion handler
 * resets the editor to the last loaded track, keeps a clone of it in m_SourceTrackList and records
 * an undo point. Cut, auto-cut, undo, redo and selection changes each end in
 * updateCutRoomEditorPageDataContext, which refreshes button states and bound values and rebuilds
 * the player's audio source from the track list. On leaving forward, the markers are sorted, the
 * track is split and the settings are stored; coming back restores the source track and the saved
 * markers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ash_Lang2.Interop;
using Peru;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Interop.Classes;
using PlayerState = MusicStudio.Interop.Player.PlayerState;
using Utils = MusicStudio.Classes.Utils;

namespace MusicStudio.Pages.Editor
{
    /// <summary>
    /// Interaction logic for CutRoomEditorPage.xaml
    /// </summary>
    public partial class CutRoomEditorPage : Classes.WizardPage
    {
        #region instance data
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();


        /// <summary>
        /// Progress window for a running load; set by showProgress and cleared by hideProgress, and
        /// read on the dispatcher by the worker's progress callback.
        /// </summary>
        private MusicStudio.Dialogs.ProgressWindow m_progressWindow;
        /// <summary>
        /// Set by the abort button or by a vetoed window close; the progress callback returns its
        /// negation, so setting it asks the worker to stop. showProgress resets it for each new
        /// load.
        /// </summary>
        private bool m_bAborted;
        /// <summary>
        /// Set only when a main window close was cancelled during a load, so the completion handler
        /// knows to shut the application down once the worker ends.
        /// </summary>
        private bool m_bShutDown;

        /// <summary>
        /// Non-null only while a load runs; MainWindow_Closing uses this to decide whether closing
        /// must be postponed.
        /// </summary>
        private BackgroundWorkerEx m_loadItemsBackgroundWorker;


        /// <summary>
        /// The handler is held in a field so that the same delegate instance is added in OnEntered
        /// and removed in OnLeave.
        /// </summary>
        CancelEventHandler mainWindowClosing;
        CutRoomEditorPageDataContext m_pCutRoomDataContext;
        /// <summary>
        /// Clone of the loaded track, used by OnEnter to rebuild the editor when the user returns
        /// from the next page after the track was split.
        /// </summary>
        List<Track> m_SourceTrackList;
        /// <summary>
        /// Sorted cut markers saved in OnLeave when moving forward, restored by OnEnter when coming
        /// back.
        /// </summary>
        List<double> m_CutMarkerList;

        /// <summary>
        /// Adds the two auto-cut settings to the base context and raises change notifications for
        /// them, so the bound slider and length text follow programmatic changes.
        /// </summary>
        class CutRoomEditorPageDataContext : EditTracksPageContextBase
        {
            private double m_fCutVolumeLevel;
            private double m_fCutMinLengthOfPart;

            public double CutVolumeLevel
            {
                get { return m_fCutVolumeLevel; }
                set
                {
                    m_fCutVolumeLevel = value;
                    OnPropertyChanged("CutVolumeLevel");
                }
            }

            public double CutMinLengthOfPart
            {
                get { return m_fCutMinLengthOfPart; }
                set
                {
                    m_fCutMinLengthOfPart = value;
                    OnPropertyChanged("CutMinLengthOfPart");
                }
            }
        }

        #endregion


        #region construction / destruction

        /// <summary>
        /// Constructor
        /// </summary>
        public CutRoomEditorPage() : base()
        {
            InitializeComponent();

            HelpTopic = Constants.HelpTopic_CutRoomEditorPage;
            PageTitle = Lang._("MusicStudio.Editor.CutRoomEditorPage.Title", "Split your audio file");

            // init track editor drag drop
            TracksEditor.AllowDrop = true;
            TracksEditor.Drop += TracksEditor_Drop;

            // init whole edit track page
            Player.AudioSource = null;
            Player.SetTitleAndAlbumVisibility(false);
            Player.DoAllowTracklistNavigation = false;
            Player.DoAllowRepeatSection = true;
            // make sure we are flushed
            Player.SetTitleAndAlbum(null, null);


            // register events for time line
            Player.PlayerPosition += Player_PlayerPosition;
            Player.PlayButtonClick += Player_PlayButtonClick;
            Player.RepeatSectionButtonClick += Player_RepeatSectionButtonClick;
            TracksEditor.PropertyChanged += TracksEditor_PropertyChanged;

            // configure track editor
            TracksEditor.Control.OnlySingleRow = true;
            // The selection is read, marked as restricted to a single point and written back, so
            // the editor works with a cursor position rather than a range.
            EditableRange oRange = TracksEditor.Control.GetSelectionRange();
            oRange.RestrictedToPoint = true;
            TracksEditor.Control.SetSelectionRange(oRange);

            m_SourceTrackList = new List<Track>();
            m_CutMarkerList = new List<double>();

            mainWindowClosing = MainWindow_Closing;

            // One context instance is shared by the undo/redo buttons, the level slider, the part
            // length text and the cursor text, so a change made through any of them is seen by the
            // others.
            m_pCutRoomDataContext = new CutRoomEditorPageDataContext();
            UndoButton.DataContext = m_pCutRoomDataContext;
            RedoButton.DataContext = m_pCutRoomDataContext;

            CutVolLevelSlider.DataContext = m_pCutRoomDataContext;
            CutPartLengthText.DataContext = m_pCutRoomDataContext;

            SetCursorText.DataContext = m_pCutRoomDataContext;


            // Falls back to 1.0 for the level and 30 for the minimum part length when nothing is
            // stored; OnLeave writes the current values back only when moving forward.
            m_pCutRoomDataContext.CutVolumeLevel = AppInfo.ValueStore.LoadDouble(Constants.Registry_CutRoom_AutoCutVolLevel, 1.0);
            m_pCutRoomDataContext.CutMinLengthOfPart = AppInfo.ValueStore.LoadDouble(Constants.Registry_CutRoom_AutoCutLength, 30);

            // WPF raises Click only on user interaction, so restoring the stored state here does
            // not start an auto-cut.
            AutoCutCheckBox.IsChecked = AppInfo.ValueStore.LoadBool(Constants.Registry_Audio_Splitter_AutoCut, false);
            AutoCutCheckBox.Click += AutoCutCheckBox_Click;
            // update data
            updateCutRoomEditorPageDataContext();
        }

        private void AutoCutCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Only checking the box runs an auto-cut; unchecking it leaves existing markers in
            // place.
            if (AutoCutCheckBox.IsChecked.Value)
            {
                StartAutoCutMarker();
            }
        }

        private void TracksEditor_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Marked handled so the drop is not processed further once it carries files.
                e.Handled = true;

                string[] paFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
                if ((paFiles == null) || paFiles.Length == 0)
                {
                    return;
                }


                // load only the first dropped track into trackmanager
                string sParentFolder = string.Empty;
                List<string> oLoadTracks = new List<string>();
                // The loop breaks after its first pass, so only the first dropped path is queued
                // for loading.
                foreach (string sFile in paFiles)
                {
                    log.Info("CutRoomPage.openFile - Add to load: " + sFile);
                    oLoadTracks.Add(sFile);

                    if (string.IsNullOrWhiteSpace(sParentFolder))
                    {
                        Peru.Uri tmpUri = Pathes.NativePathToUri(sFile);
                        if (tmpUri.ParentFolderURI != null)
                        {
                            sParentFolder = tmpUri.ParentFolderURI.ToString();
                        }
                    }
                    break;
                }

                // Loads at timeline position 0 with no fade in or fade out.
                loadTrack(oLoadTracks, 0, 0, 0);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        /// <returns></returns>
        ~CutRoomEditorPage()
        {
        }

        #endregion


        /// <summary>
        /// called on main window closing
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing is only postponed while a load runs; otherwise the window closes normally.
            if (m_loadItemsBackgroundWorker == null)
            {
                return;
            }

            // The close is cancelled and both flags set: the progress callback then returns false
            // so the worker stops, and the completion handler calls Application.Shutdown.
            e.Cancel = true;
            m_bShutDown = true;
            m_bAborted = true;

            if (m_loadItemsBackgroundWorker != null)
            {
                m_loadItemsBackgroundWorker.CancelAsync();
            }
        }

        #region player handling

        /// <summary>
        /// Called on play start to setup correct playback start position
        /// </summary>
        private bool Player_PlayButtonClick(MusicStudio.Controls.Player sender)
        {
            // Playback starts from the editor's start position rather than from wherever the
            // player last stopped.
            Player.PlayStartOffset = TracksEditor.Control.GetPlaybackStartPosition();
            return true;
        }

        /// <summary>
        /// Called on click on "repeat section" button to setup looping points
        /// </summary>
        private bool Player_RepeatSectionButtonClick(MusicStudio.Controls.Player sender)
        {
            TracksEditor.Control.OnRepeatSectionButtonClick();
            return true;
        }

        /// <summary>
        /// Update player markers and skip if beyond looping point
        /// </summary>
        private void Player_PlayerPosition(MusicStudio.Controls.Player sender, double fCurrentPosition, double fDuration)
        {
            PlayerState eState = Player.LastEventPlayerState;
            // The marker is moved while playing, or when paused or stopped only if the reported
            // position differs from it by more than IsDoubleEqual allows.
            if ((eState == PlayerState.PLAYING) || !Utils.IsDoubleEqual(TracksEditor.Control.PlayerMarker, fCurrentPosition))
            {
                TracksEditor.Control.PlayerMarker = fCurrentPosition;
                // Once the marker passes the loop end (and playback is not paused), the player
                // jumps back to the loop start, which gives the repeat-section behaviour.
                if ((eState != PlayerState.PAUSED) && TracksEditor.Control.PlayerMarkerReachedPlaybackLoopEnd())
                {
                    Player.SkipToTime(TracksEditor.Control.GetPlaybackLoopStartPosition());
                }
            }
        }

        #endregion


        #region event handlers

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            openFile();
        }

        private void CutButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info("Action - setCutMark");
            // The marker is set before the undo point is created, so the undo point captures the
            // state that includes the new cut.
            TracksEditor.Control.SetCutMarker();
            TracksEditor.TrackManager.CreateUndoPointCut();
            updateCutRoomEditorPageDataContext();
        }

        private void AutoCutButton_Click(object sender, RoutedEventArgs e)
        {
            // With the auto-cut checkbox off, -1 is passed in place of the slider level while the
            // minimum part length is still used.
            double volLevel = -1;
            if (AutoCutCheckBox.IsChecked.Value)
            {
                volLevel = m_pCutRoomDataContext.CutVolumeLevel;
            }
            TracksEditor.Control.AutoCutMarker(volLevel, m_pCutRoomDataContext.CutMinLengthOfPart);

            TracksEditor.TrackManager.CreateUndoPointCut();
            updateCutRoomEditorPageDataContext();
        }

        private void VolumeLevelValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Every slider change reruns the auto-cut with the new level and adds an undo point,
            // whether or not the checkbox is checked.
            StartAutoCutMarker();
        }

        private void StartAutoCutMarker()
        {
            // Uses the slider level unconditionally, unlike AutoCutButton_Click which substitutes
            // -1 when the checkbox is off.
            TracksEditor.Control.AutoCutMarker(m_pCutRoomDataContext.CutVolumeLevel, m_pCutRoomDataContext.CutMinLengthOfPart);

            TracksEditor.TrackManager.CreateUndoPointCut();
            updateCutRoomEditorPageDataContext();
        }

        private void setCursorToEnteredTimeStamp()
        {
            double songLength = TracksEditor.Control.GetMaxDuration();
            // Example: for a 180 s track, entering 60 moves cursor and player marker to 60;
            // entering 200 moves the cursor to the end and rewrites the text with the new
            // selection start.
            if (m_pCutRoomDataContext.CursorTimestamp <= songLength)
            {
                // set cursor position
                EditableRange range = TracksEditor.Control.GetSelectionRange();
                // The new point keeps the current range's point restriction.
                TracksEditor.Control.SetSelectionRange(new EditableRange(m_pCutRoomDataContext.CursorTimestamp, range.RestrictedToPoint));
                TracksEditor.Control.PlayerMarker = m_pCutRoomDataContext.CursorTimestamp;
            }
            else
            {
                TracksEditor.Control.SetCursorToEnd();
                m_pCutRoomDataContext.CursorTimestamp = TracksEditor.Control.GetSelectionRange().From;
            }
        }

        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            // Each zoom is followed by a forced full garbage collection and a wait for pending
            // finalizers, as in the other zoom handlers.
            TracksEditor.Control.ZoomIn();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            TracksEditor.Control.ZoomOut();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void ZoomAllButton_Click(object sender, RoutedEventArgs e)
        {
            TracksEditor.Control.ZoomAll();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void editUndo_Click(object sender, RoutedEventArgs e)
        {
            // Undo and redo act on the track manager; UpdateSelections then brings the editor's
            // selection display in line with the restored state.
            TracksEditor.TrackManager.UndoCut();

            //keep selection
            TracksEditor.Control.UpdateSelections();

            updateCutRoomEditorPageDataContext();
        }

        private void editRedo_Click(object sender, RoutedEventArgs e)
        {
            TracksEditor.TrackManager.RedoCut();

            //keep selection
            TracksEditor.Control.UpdateSelections();

            updateCutRoomEditorPageDataContext();
        }

        private void TracksEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection range changes trigger the refresh; other editor property changes are
            // ignored here.
            if (e.PropertyName.Equals(EditTracksEditor.SelectionRangePropertyName))
            {
                updateCutRoomEditorPageDataContext();
            }
        }

        private void updateCutRoomEditorPageDataContext()
        {
            // All editing controls are enabled together, only when at least one track is loaded.
            bool hasTracks = (TracksEditor.TrackManager.TrackCount() > 0);
            CutButton.IsEnabled = hasTracks;
            AutoCutButton.IsEnabled = hasTracks;
            ZoomInButton.IsEnabled = hasTracks;
            ZoomOutButton.IsEnabled = hasTracks;
            ZoomAllButton.IsEnabled = hasTracks;
            SetCursorText.IsEnabled = hasTracks;

            m_pCutRoomDataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedoCut;
            m_pCutRoomDataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndoCut;
            // The cursor text always shows the start of the current selection.
            m_pCutRoomDataContext.CursorTimestamp = TracksEditor.Control.GetSelectionRange().From;

            // The audio source is rebuilt on every refresh, and updateAudioSource stops playback
            // each time.
            updateAudioSource();

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion


        /// <summary>
        /// Returns true when the dialog was confirmed and a load was started, false when it was
        /// cancelled.
        /// </summary>
        private bool openFile()
        {
            // init file dialog
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();

            // select start directory
            string sLastPath = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, string.Empty);
            // The stored folder is used as start directory only when it is non-blank and still
            // exists.
            if (!string.IsNullOrWhiteSpace(sLastPath))
            {
                if (Peru.System.FolderExists(Utils.PeruUriFromString(sLastPath)))
                {
                    ofd.InitialDirectory = Peru.Pathes.UriToNativePath(new Peru.Uri(sLastPath));
                }
            }

            bool bOK = false;
            ofd.FilterIndex = 0;
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // load all tracks into trackmanager
                string sParentFolder = string.Empty;
                List<string> oLoadTracks = new List<string>();
                // Every name in FileNames is queued; the completion handler keeps only the last
                // loaded track.
                foreach (string sFile in ofd.FileNames)
                {
                    log.Info("CutRoomPage.openFile - Add to load: " + sFile);
                    oLoadTracks.Add(sFile);

                    if (string.IsNullOrWhiteSpace(sParentFolder))
                    {
                        Peru.Uri tmpUri = Pathes.NativePathToUri(sFile);
                        if (tmpUri.ParentFolderURI != null)
                        {
                            sParentFolder = tmpUri.ParentFolderURI.ToString();
                        }
                    }
                }

                // The parent folder of the first file is stored, so the next dialog opens there.
                if (!string.IsNullOrWhiteSpace(sParentFolder))
                {
                    AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, sParentFolder);
                }

                loadTrack(oLoadTracks, 0, 0, 0);
                bOK = true;
            }

            ofd.Dispose();
            ofd = null;

            return bOK;
        }

        #region background worker

        /// <summary>
        /// start loading of track(s) on background worker
        /// </summary>
        private void loadTrack(List<string> tracks, double fInsertPosition, double fFadeInDuration, double fFadeOutDuration)
        {
            // The progress window is shown first, which also resets m_bAborted before the worker
            // can report progress.
            showProgress();

            LoadItemsBackgroundWorker loadItemsBackgroundWorker = new LoadItemsBackgroundWorker();
            loadItemsBackgroundWorker.OnReportProgress += worker_loadItemsBackgroundProgress;
            loadItemsBackgroundWorker.RunWorkerCompleted += worker_loadItemsBackgroundCompleted;
            // Kept so the closing handler can see that a load is running; the completion handler
            // clears it again.
            m_loadItemsBackgroundWorker = loadItemsBackgroundWorker;
            loadItemsBackgroundWorker.startAsync(tracks, fInsertPosition, fFadeInDuration, fFadeOutDuration);
        }

        /// <summary>
        /// load items background worker completed
        /// </summary>
        private void worker_loadItemsBackgroundCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_bShutDown)
            {
                // Shutdown is requested here, but the rest of the handler still runs; a cancelled
                // worker skips the result handling below.
                System.Windows.Application.Current.Shutdown();
            }

            log.Info("worker_loadItemsBackgroundCompleted");
            // A cancelled load leaves the editor, markers and undo history unchanged.
            if (!e.Cancelled)
            {
                LoadItemsBackgroundWorker.WorkerResult oResult = (LoadItemsBackgroundWorker.WorkerResult)e.Result;
                if ((oResult.ErrorUris != null) && (oResult.ErrorUris.Count > 0))
                {
                    // something went wrong
                    string sFilenames = string.Empty;

                    bool bShowRemaining = false;
                    // At most six failed names are listed before the loop breaks. Example: with
                    // ten failures, names one to six appear, then a "..." line, then the tenth
                    // name.
                    int iCount = 5;
                    foreach (string sUri in oResult.ErrorUris)
                    {
                        Peru.Uri oUri = Utils.PeruUriFromString(sUri);
                        string sFilename = Util.GetFilenameFromUriWithoutQuotes(oUri);
                        oUri.Dispose();
                        if (sFilenames != string.Empty)
                        {
                            sFilenames += "\n";
                        }
                        sFilenames += sFilename;

                        iCount--;
                        if (iCount < 0)
                        {
                            bShowRemaining = true;
                            break;
                        }
                    }

                    if (bShowRemaining)
                    {
                        // After an early break, the last failed file is appended below the
                        // ellipsis.
                        Peru.Uri oUri = Utils.PeruUriFromString(oResult.ErrorUris[oResult.ErrorUris.Count-1]);
                        string sFilename = Util.GetFilenameFromUriWithoutQuotes(oUri);
                        oUri.Dispose();
                        sFilenames += "\n";
                        sFilenames += "...\n";
                        sFilenames += sFilename;
                    }


                    string sMsgCaption = Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Caption", "Could not open files");
                    string sMsgMessage = Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Message2", "Error loading:\n%FILES%\nPlease install a codec and restart the application. For help, please contact our free customer service at support@audio-vendor.example");
                    // The %FILES% placeholder in the localized text is replaced with the collected
                    // file names.
                    sMsgMessage = sMsgMessage.Replace("%FILES%", sFilenames);

					MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sMsgCaption, sMsgMessage);
                }

                // Whether the editor was empty is captured before the clear below, which always
                // leaves it empty.
                bool bWasEmpty = (TracksEditor.TrackManager.TrackCount() == 0);
                // Markers and rows are cleared first, so a new load replaces the current track and
                // its cuts instead of adding to them.
                TracksEditor.Control.CutMarkers.Clear();
                TracksEditor.TrackManager.ClearRows();
                m_SourceTrackList.Clear();
                // we must add only a single track for cut room, so take the last loaded one
                if (oResult.Tracks.Count > 0)
                {
                    // Only the last loaded track is used, placed at the start of the timeline.
                    Track track = oResult.Tracks[oResult.Tracks.Count - 1];
                    track.TrackStart = 0;
                    TracksEditor.TrackManager.AddTrack(track);

                    // A clone is stored as the source for restoring the editor in OnEnter.
                    m_SourceTrackList.Add((Track)track.Clone());

                    TracksEditor.Control.ZoomAll();
                }

                // add success! So there is at least one track inside project...
                IProject project = AppInfo.GetProjectAs<IProject>();
                // Once the editor holds a track, the project's CloseAppWithoutMessage flag is
                // cleared.
                if (project != null)
                {
                    if (TracksEditor.TrackManager.TrackCount() > 0)
                    {
                        if (project.CloseAppWithoutMessage)
                        {
                            project.CloseAppWithoutMessage = false;
                        }
                    }
                }

                if (bWasEmpty)
                {
                    TracksEditor.Control.ZoomAll();
                }

                // With the checkbox checked, the new track is auto-cut right away with the saved
                // level and minimum length.
                if (AutoCutCheckBox.IsChecked.Value)
                {
                    TracksEditor.Control.AutoCutMarker(m_pCutRoomDataContext.CutVolumeLevel, m_pCutRoomDataContext.CutMinLengthOfPart);
                }

                // The undo point is created after the track and any auto-cut markers are in place,
                // so it describes the loaded state.
                TracksEditor.TrackManager.CreateUndoPointCut();
                updateCutRoomEditorPageDataContext();
            }

            // Progress is hidden and the worker reference cleared whether or not the load was
            // cancelled, which ends the closing veto.
            hideProgress();
            m_loadItemsBackgroundWorker = null;
        }

        /// <summary>
		/// load items background worker progress
		/// </summary>
		/// <param name="uri">currently loaded uri</param>
		/// <param name="fProgress">progress, 0.0-1.0</param>
		/// <returns>continue = true, abort = false</returns>
        public bool worker_loadItemsBackgroundProgress(Peru.Uri uri, double fProgress)
        {
            // Called from the worker; the progress bar is updated through the dispatcher, and
            // returning false tells the worker to abort.
            Action act = () =>
            {
                // fProgress runs from 0.0 to 1.0 and is scaled to the bar: 0.25 with a Maximum of
                // 100 gives 25.
                m_progressWindow.Progress = m_progressWindow.Maximum * fProgress;
            };
            Dispatcher.BeginInvoke(act);

            return (m_bAborted == false);
        }

        #endregion


        #region player link

        /// <summary>
        /// update player from timeline
        /// </summary>
        private bool updateAudioSource()
        {
            // The current track list is serialized to XML and wrapped in a new AudioSource for the
            // player.
            string sXml = Classes.Editor.TrackXmlWriter.createXmlFromTracklist(TracksEditor.TrackManager.CreateTrackList(false));
            AudioSource oSrc = new AudioSource(sXml, 44100, 2, 2);
            // Stop and swap happen under AppInfo.PlayerLock, the same lock OnLeave takes when
            // clearing the source.
            lock (AppInfo.PlayerLock)
            {
                Player.Stop();
                Player.AudioSource = oSrc;
            }

            return true;
        }

        


        #endregion


        #region search progress

        /// <summary>
        /// show the progress
        /// </summary>
        private void showProgress()
        {
            bool bBlurBackground = true;
            // If a progress window is still open it is hidden and replaced; the background is then
            // not blurred again, since it is still blurred.
            if (m_progressWindow != null)
            {
                bBlurBackground = false;
                m_progressWindow.HideWindow();
            }

            m_progressWindow = new MusicStudio.Dialogs.ProgressWindow(AppInfo.MainWindow);
			// Wizard navigation plus the help and home buttons stay disabled until hideProgress
			// re-enables them.
			AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
			AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
			AppInfo.IsHelpButtonEnabled = false;
			AppInfo.IsHomeButtonEnabled = false;

            EditableRange range = TracksEditor.Control.GetSelectionRange();
            // The selection is replaced by a new range that keeps only the point restriction of
            // the old one.
            TracksEditor.Control.SetSelectionRange(new EditableRange(range.RestrictedToPoint));

            m_progressWindow.IsIndeterminate = false;
            m_progressWindow.Text = Lang._("MusicStudio.Pages.Editor.ProgressWindow.Abortlabel", "Click here to abort");
            
            m_progressWindow.AbortClick += m_progressWindow_AbortClick;
            m_progressWindow.CenterOnParent(AppInfo.MainWindow);
            m_progressWindow.ShowWindow();

            if (bBlurBackground)
            {
                AppInfo.MainWindow.BlurBackground();
            }

            // reset
            m_bAborted = false;
        }

        /// <summary>
        /// abort clicked
        /// </summary>
        private void m_progressWindow_AbortClick(object sender, EventArgs e)
        {
            m_bAborted = true;
        }

        /// <summary>
        /// hide the progress
        /// </summary>
        private void hideProgress()
        {
            // Returning early makes hideProgress harmless when no progress window is open.
            if (m_progressWindow == null)
            {
                return;
            }

            m_progressWindow.HideWindow();
            AppInfo.MainWindow.RevertBackground();
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;
            AppInfo.IsHelpButtonEnabled = true;
            AppInfo.IsHomeButtonEnabled = true;
            m_progressWindow = null;
        }

        #endregion


        #region shortcuts

        /// <summary>
        /// called on page load to init shortcuts
        /// </summary>
        protected override void doInitShortCuts()
        {
            // The command strings given here must match the cases in doExecuteShortCut, which only
            // handles registered commands.
            AddShortCut(new KeyGesture(Key.Home, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.Home", "Home")), "Home", Lang._("MusicStudio.Shortcut.Editor.Home", "Moves the selection marker to start."));
            AddShortCut(new KeyGesture(Key.End, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.End", "End")), "End", Lang._("MusicStudio.Shortcut.Editor.End", "Moves the selection marker to end."));
            AddShortCut(new KeyGesture(Key.Enter, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.Enter", "Enter")), "SetCursorTimestamp", Lang._("MusicStudio.Shortcut.Editor.SetCursorTimestamp", "Moves the selection marker to the time index you entered in the text box below the editor."));

            AddShortCut(new KeyGesture(Key.Z, ModifierKeys.Control, Lang._("MusicStudio.Shortcut.Key.Ctrl+Z", "Ctrl+Z")), "Undo", Lang._("MusicStudio.Shortcut.Undo", "Undo the last action."));
            AddShortCut(new KeyGesture(Key.Y, ModifierKeys.Control, Lang._("MusicStudio.Shortcut.Key.Ctrl+Y", "Ctrl+Y")), "Redo", Lang._("MusicStudio.Shortcut.Redo", "Repeat the last undone action."));

            AddShortCut(new KeyGesture(Key.X, ModifierKeys.Control, Lang._("MusicStudio.Shortcut.Key.Ctrl+X", "Ctrl+X")), "Cut", Lang._("MusicStudio.Shortcut.Editor.SetCut", "Set a cut at the current position."));

            AddShortCut(new KeyGesture(Key.Right, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.RightArrow", "Right Arrow")), "Right", Lang._("MusicStudio.Shortcut.Editor.MoveRight", "Moves the selection marker 1 second ahead."));
            AddShortCut(new KeyGesture(Key.Left, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.LeftArrow", "Left Arrow")), "Left", Lang._("MusicStudio.Shortcut.Editor.MoveLeft", "Moves the selection marker 1 second backwards."));
        }

        /// <summary>
        /// a shortcut was found and should be executed
        /// </summary>
        /// <param name="sCommand">shortcut command</param>
        /// <returns>TRUE = command executed; FALSE = no command found for execution</returns>
        protected override bool doExecuteShortCut(string sCommand)
        {
            // Commands not registered through AddShortCut are reported as not executed.
            if (!isRegisteredShortCutCommand(sCommand))
            {
                return false;
            }

            switch (sCommand)
            {
                case "Home": TracksEditor.Control.SetCursortToHome(); break;
                case "End": TracksEditor.Control.SetCursorToEnd(); break;
                case "SetCursorTimestamp":
                {
                    // Focus is moved off the cursor text box before the entered timestamp is
                    // applied and returned to it afterwards.
                    InsertFileButton.Focus();
                    setCursorToEnteredTimeStamp();
                    SetCursorText.Focus();
                }
                break;

                // The click handlers are reused with null arguments; they do not read sender or
                // event args.
                case "Undo": editUndo_Click(null, null); break;
                case "Redo": editRedo_Click(null, null); break;

                case "Cut": CutButton_Click(null, null); break;

                case "Left":
                {
                    // Arrow keys move the selected marker by one step (one second per the shortcut
                    // text); only the undo and redo flags are refreshed afterwards, not the full
                    // page state.
                    TracksEditor.Control.MoveSelectedMarker(-1);

                    // refresh buttons
                    m_pCutRoomDataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedoCut;
                    m_pCutRoomDataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndoCut;
                }
                break;
                case "Right":
                {
                    TracksEditor.Control.MoveSelectedMarker(1);

                    // refresh buttons
                    m_pCutRoomDataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedoCut;
                    m_pCutRoomDataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndoCut;
                }
                break;

                default:
                    // Registered commands without a case here are handed to the base page.
                    return base.doExecuteShortCut(sCommand);
            }

            return true;
        }

        #endregion

        #region IPageInterface

        /// <summary>
        /// Called to check if we can leave this page
        /// </summary>
        /// <param name="nextPage">True if going to the next page, false if going to the previous page</param>
        /// <returns>True if changing the page is permitted, false if changing the page is to be canceled</returns>
        public override bool CanLeavePage(bool nextPage)
        {
            // The base page gets the first say; going back is then always allowed.
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }

            if (nextPage)
            {
                // Moving forward needs a loaded track and at least one cut marker in the track
                // manager; each failure shows a message and keeps the page.
                if (TracksEditor.TrackManager.TrackCount() == 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.CutRoomEditorPage.Message.NoTracks.Text", "Please add a file you want to split.") );
                    return false;
                }

                if (TracksEditor.TrackManager.CutMarkers.Count == 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.CutRoomEditorPage.Message.NoCuts.Text", "Please add at least one cut mark."));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called when the page is about to become visible
        /// The visibility state cannot be changed now!
        /// </summary>
        /// <param name="nextPage">True if going to the next page, false if going to the previous page</param>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // Only when returning from the next page with a source track is the editor rebuilt,
            // because OnLeave split the track when moving forward.
            if (!nextPage && m_SourceTrackList.Count > 0)
            {
                TracksEditor.Control.CutMarkers.Clear();
                TracksEditor.TrackManager.ClearRows();
                foreach (Track track in m_SourceTrackList)
                {
                    TracksEditor.TrackManager.AddTrack(track);
                }

                if (m_CutMarkerList.Count > 0)
                {
                    // A new list is handed to the control, so marker edits do not change the saved
                    // m_CutMarkerList.
                    TracksEditor.Control.CutMarkers = new List<double>(m_CutMarkerList);
                }

                TracksEditor.Control.ZoomAll();
            }
        }

        /// <summary>
        /// Called when the page is entered so you can initialize page elements to match they settings
        /// </summary>
        /// <param name="nextPage">True if going to the next page, false if going to the previous page</param>
        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);

            // The closing handler is attached only while the page is shown and removed again in
            // OnLeave.
            AppInfo.MainWindow.MainWindowClosing += mainWindowClosing;
        }

        /// <summary>
        /// Called when the page is being left, so you can free resources that are not required any longer
        /// </summary>
        /// <param name="nextPage">True if going to the next page, false if going to the previous page</param>
        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);
            // The player is released and its source cleared under AppInfo.PlayerLock before
            // leaving in either direction.
            Player.ReleasePlayer();
            lock (AppInfo.PlayerLock)
            {
                Player.AudioSource = null;
            }

            AppInfo.MainWindow.MainWindowClosing -= mainWindowClosing;

            if (nextPage)
            {
                m_CutMarkerList.Clear();
                List<double> markerList = TracksEditor.Control.CutMarkers;
                // Markers are sorted ascending before TrackSplitter splits the track at them, and
                // a copy of the sorted list is kept for OnEnter.
                markerList.Sort();
                TracksEditor.TrackManager.TrackSplitter(markerList);

                m_CutMarkerList = new List<double>(markerList);

                // Each resulting track's XML goes to the project, with the first source track's
                // Uri as source; CanLeavePage refuses forward navigation without a track.
                List<string> xmlList = Classes.Editor.TrackXmlWriter.createXmlListFromTrackManager(TracksEditor.TrackManager);
                (AppInfo.Project as CutRoomProject).TrackXmlList = xmlList;
                (AppInfo.Project as CutRoomProject).SourceUri = m_SourceTrackList[0].Uri;

                // The auto-cut level, minimum part length and checkbox state are persisted only
                // when moving forward.
                AppInfo.ValueStore.StoreDouble(Constants.Registry_CutRoom_AutoCutVolLevel, m_pCutRoomDataContext.CutVolumeLevel);
                AppInfo.ValueStore.StoreDouble(Constants.Registry_CutRoom_AutoCutLength, m_pCutRoomDataContext.CutMinLengthOfPart);
                AppInfo.ValueStore.StoreBool(Constants.Registry_Audio_Splitter_AutoCut, AutoCutCheckBox.IsChecked.Value);

                log.Info("Cut marks count: " + TracksEditor.Control.CutMarkers.Count);
            }
        }
        #endregion
    }
}
