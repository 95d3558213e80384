/*
 * Collects audio files into the current project's track list: users add them with the file dialog,
 * the folder dialog or drag and drop, and remove them with the Delete button, the Delete shortcut
 * or a row's delete action. Added paths first go to a background worker, which expands folders and
 * playlists into per-folder file lists in pendingFolderFilesMap. When the worker completes, the UI
 * thread hands one folder at a time to the project's AddFiles, and each AddFilesFinished event
 * starts the next folder until the queue is empty or the user aborts. Loaded tracks come back
 * through the project's TrackLoaded callback, which does the list insert through the page's
 * Dispatcher. OnEnter subscribes to the project and main window events and OnLeave removes them,
 * so the handlers react only while the page is shown; while a progress window is open, wizard
 * navigation is disabled and CanLeavePage refuses.
 */
using Ash_Lang2.Interop;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using Peru;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Utils = MusicStudio.Classes.Utils;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for SelectFilesPage.xaml
    /// </summary>
    public partial class SelectFilesPage : WizardPage
    {
        /// <summary>
        /// One logger shared by every instance of the page.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Number of AddFiles calls handed to the project whose AddFilesFinished has not arrived
        /// yet. startNextPendingAddFilesProcess raises it and project_AddFilesFinished lowers it,
        /// and the run's summary message is built only when it drops back to zero.
        /// </summary>
        private int addFileThreadsOpen;
        /// <summary>
        /// Copied from project.CanEditFileTags in the constructor; when true, each loaded track's
        /// non-empty genre that is missing from AppInfo.GenreList gets appended to that list.
        /// </summary>
        private bool addUnknownGenresOnTrackLoad;
        /// <summary>
        /// Set from project.DoAddAllFiles on every OnEnter. When true, the file dialog gets no
        /// filter and scans accept any file that is not hidden or system, whatever its extension.
        /// </summary>
        private bool _addAllFiles;
        /// <summary>
        /// Set by the progress window's abort button. It keeps project_AddFilesFinished from
        /// starting the next queued folder, and it is reset once the queue has been dropped.
        /// </summary>
        private bool m_bIsAborted;
        /// <summary>
        /// Set only by the Delete shortcut so that DeleteButton_Click skips its confirmation;
        /// DeleteButton_Click clears it at its end and OnEnter clears it as well.
        /// </summary>
        private bool m_bDeleteWithoutMessage;
        /// <summary>
        /// Reference track for the playlist extension check in project_TrackLoaded: it is taken
        /// from the first track loaded into an empty list, and later tracks must match its source
        /// URI scheme and fragment.
        /// </summary>
        private MusicTrack firstMusicTrack;
        /// <summary>
        /// Playlist handling mode read once from the project in the constructor and passed to
        /// Utils.getPlaylistPathsForFile whenever a playlist file is expanded.
        /// </summary>
        private PlaylistHandling m_loadPlaylistsAs;
        /// <summary>
        /// Files waiting to be handed to the project, keyed by the folder path later given to
        /// AddFiles. The background worker fills it, and the UI thread drains it one key at a time.
        /// </summary>
        private Dictionary<string, List<AddFileInfo>> pendingFolderFilesMap;
        /// <summary>
        /// Non-null exactly while a progress window is shown; CanLeavePage refuses to leave while
        /// it is set.
        /// </summary>
        private ProgressWindow m_progressWindow;

        /// <summary>
        /// Set once the main window starts closing. The worker loop and the folder scan check it to
        /// stop early, and the scan uses it to suppress its error boxes.
        /// </summary>
        private bool m_bIsClosing;
        /// <summary>
        /// Created once in the constructor so that the same delegate instance can be added in
        /// OnEnter and removed in OnLeave.
        /// </summary>
        private CancelEventHandler m_mainWindowClosing;
        /// <summary>
        /// Non-null from the moment a scan worker is created until DoWork clears it.
        /// StartAddFilesAndFoldersWorker and MainWindow_Closing wait on this field.
        /// </summary>
        private BackgroundWorker m_startAddFilesAndFoldersWorker;

        /// <summary>
        /// Failed and refused paths gathered over every AddFilesFinished of one run. Only their
        /// counts go into the summary message, and both lists are cleared afterwards.
        /// </summary>
        private List<string> cachedFailedFilesList = new List<string>();
        private List<string> cachedRefusedFilesList = new List<string>();

        /// <summary>
        /// Passed to Utils to decide whether plugin-provided extensions count as supported, both
        /// for the dialog filter and for the worker's extension list.
        /// </summary>
        private bool withPluginExtensions = true;
        /// <summary>
        /// When true, going back from this page calls AppInfo.Project.CleanUp in OnLeave.
        /// </summary>
        private bool cleanProjectOnGoBack = true;
        /// <summary>
        /// Starts from the project's stored show-message setting for track deletion; it becomes
        /// false for this page once the user ticks the ignore box in a delete confirmation.
        /// </summary>
        private bool m_bDisplayDeleteMessage = true;

        /// <summary>
        /// Builds the page for the current project, which must implement IMusicTracks or the
        /// constructor throws at its end. A null sPageTitle falls back to the localized default
        /// title. Controls that the project does not support are collapsed. One of three list
        /// templates is chosen: the BPM view when IBpmTrackList asks for BPMs, the convert view for
        /// a ConvertAudioProject, otherwise the default view.
        /// </summary>
        public SelectFilesPage(bool withPluginExtensions, bool cleanProjectOnGoBack, bool preConvertAudio, string sPageTitle = null)
        {
            this.InitializeComponent();

            if (sPageTitle == null)
            {
                this.PageTitle = Lang._("MusicStudio.Pages.SelectFilesPage.Title.Common", "Select audio files");
            }
            else
            {
                this.PageTitle = sPageTitle;
            }
            this.HelpTopic = MusicStudio.Constants.HelpTopic_SelectFilesPage;
            this.TrackListView.DisplayAdornerOnReorder = false;

            m_bIsAborted = false;
            cachedFailedFilesList = new List<string>();
            cachedRefusedFilesList = new List<string>();
            pendingFolderFilesMap = new Dictionary<string, List<AddFileInfo>>();

            this.withPluginExtensions = withPluginExtensions;

            // The page starts with the description box hidden, and OnEnter decides whether to fade
            // it in.
            this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);

            this.cleanProjectOnGoBack = cleanProjectOnGoBack;

            // A single selection plays any track; TrackListView_SelectionChanged turns this on
            // while more than one item is selected.
            this.player.DoPlayCheckedTracksOnly = false;
            // Lets the list follow the player when the player moves to another project track.
            this.player.PlayerChangedProjectTrack += new RoutedPropertyChangedEventHandler<int>(this.TrackListView.OnPlayerChangedTrack);

            // The extended settings button only shows for projects that offer extended settings.
            IExtendedProjectSettings projExtSettings = AppInfo.GetProjectAs<IExtendedProjectSettings>();
            if (projExtSettings == null || !projExtSettings.HasExtendedSettings)
            {
                this.ExtendedSettingsButton.Visibility = Visibility.Collapsed;
            }

            m_mainWindowClosing = new CancelEventHandler(MainWindow_Closing);

            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                m_loadPlaylistsAs = project.HandlePlaylists;
                // With no size estimate there is nothing for the size control to show.
                if (project.EstimateType == EstimateType.NONE)
                {
                    this.sizeControl.Visibility = Visibility.Collapsed;
                }
                this.player.Project = project;
                this.DataContext = project;

                // Unknown genres are only collected when tags can be edited, so the genre list
                // grows only where it can be used.
                this.addUnknownGenresOnTrackLoad = project.CanEditFileTags;
                if (!project.CanEditFileTags)
                {
                    this.EditTracksButton.Visibility = Visibility.Collapsed;
                    // The rows offer no edit either, so a double click plays the track.
                    this.TrackListView.AllowEditTracks = false;
                }
                // The BPM control is hidden by default, and only the BPM branch below makes it
                // visible again.
                this.bpmControl.Visibility = Visibility.Collapsed;

                if (AppInfo.Features.DisableTracklistShuffle || !project.AllowShuffleTracks)
                {
                    this.ShuffleButton.Visibility = Visibility.Collapsed;
                }

                // A stored choice not to show the delete message carries over from earlier
                // sessions of this project type.
                m_bDisplayDeleteMessage = project.ShowMessageDialogForProject(MusicStudio.Constants.Registry_ShowMessage_DeleteTracks);

                IBpmTrackList projBpm = AppInfo.GetProjectAs<IBpmTrackList>();
                // The BPM view wins over the convert view when both could apply.
                if (projBpm != null && projBpm.DoDisplayTrackListBpms)
                {
                    this.bpmControl.Visibility = Visibility.Visible;

                    this.TrackListView.ItemContainerStyle = (Style)Application.Current.Resources["MusicStudio.Style.TrackListViewItem.BpmListView"];
                    this.TrackListView.Template = (ControlTemplate)this.Resources["MusicStudio.Style.BpmTrackListView.SortableTemplate"];
                }
                else if (AppInfo.Project is ConvertAudioProject)
                {
                    this.TrackListView.ItemContainerStyle = (Style)Application.Current.Resources["MusicStudio.Style.ConvertTrackListViewItem"];
                    this.TrackListView.Template = (ControlTemplate)this.Resources["MusicStudio.Style.ConvertTrackListView.SortableTemplate"];
                }
                else
                {
                    this.TrackListView.ItemContainerStyle = (Style)Application.Current.Resources["MusicStudio.Style.TrackListViewItem"];
                    this.TrackListView.Template = (ControlTemplate)this.Resources["MusicStudio.Style.TrackListView.SortableTemplate"];
                }
                // The early return leaves the throw below for projects that lack IMusicTracks.
                return;
            }
            throw new Exception("Interface missing in project: IMusicTracks");
        }

        /// <summary>
        /// The finalizer only drops the page's references to its lists and the first track; it
        /// releases nothing else.
        /// </summary>
        ~SelectFilesPage()
        {
            this.cachedFailedFilesList = null;
            this.cachedRefusedFilesList = null;
            this.pendingFolderFilesMap = null;
            this.firstMusicTrack = null;
        }

        /// <summary>
        /// Runs on MainWindowClosing while this page is shown. It first raises the closing flag so
        /// that the worker loop and the folder scan stop soon. It then blocks the calling thread in
        /// 50 ms steps until DoWork has set the worker field back to null.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_bIsClosing = true;
            while (m_startAddFilesAndFoldersWorker != null)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Called by the project each time one AddFiles call finishes. Failed and refused paths are
        /// collected for the whole run. When no call is left open, the handler either starts the
        /// next queued folder and returns, or ends the run: it drops the queue, frees the temporary
        /// data, closes the progress window and shows one combined message. For example, 3 failed
        /// files and 1 refused file over two folders give the failed line with 3, a newline, and
        /// the refused line with 1.
        /// </summary>
        private void project_AddFilesFinished(object sender, AddFilesFinishedEventArgs e)
        {
            IProject project = AppInfo.GetProjectAs<IProject>();
            // Once the list holds tracks, the app no longer closes without a message.
            if (project != null && TrackListView.Items.Count > 0 && project.CloseAppWithoutMessage)
            {
                project.CloseAppWithoutMessage = false;
            }

            log.Info("TrackListView.Items.Count: " + TrackListView.Items.Count);

            // This decrement must come before the zero test below, because this call is one of the
            // open ones.
            this.addFileThreadsOpen--;

            this.cachedFailedFilesList.AddRange(e.FailedFiles);
            this.cachedRefusedFilesList.AddRange(e.RefusedFiles);

            if (this.addFileThreadsOpen == 0)
            {
                // When startNextPendingAddFilesProcess returns true it has raised the open count
                // to one again, so the summary waits for that folder to finish.
                if (this.pendingFolderFilesMap.Count > 0 && !m_bIsAborted)
                {
                    if (startNextPendingAddFilesProcess())
                    {
                        // Wait for operation to finish
                        return;
                    }
                    else
                    {
                        log.Debug("Abort adding files. Cannot start next pending process.");

                        this.pendingFolderFilesMap.Clear();
                    }
                }
                else
                {
                    // This branch covers both an aborted run and an empty queue; resetting the
                    // abort flag lets the next run start its folders normally.
                    this.pendingFolderFilesMap.Clear();
                    m_bIsAborted = false;
                }

                // Force to remove temporary data memory manager and free contained data
                MusicStudio.Interop.MusicStudio.ClearTempDataMemoryManager();

                this.HideAddFilesProgress();

                // Each part has %NUM% replaced right after it is appended, so the second Replace
                // only finds the token in the refused text.
                string fileErrorMessage = "";
                if (this.cachedFailedFilesList.Count > 0)
                {
                    fileErrorMessage += Lang._("MusicStudio.Pages.SelectFilesPage.Message.FailedFilesInfo", "Could not add %NUM% files, because they has an error or unsupported format.");
                    fileErrorMessage = fileErrorMessage.Replace("%NUM%", this.cachedFailedFilesList.Count.ToString());
                }
                if (this.cachedRefusedFilesList.Count > 0)
                {
                    // The newline comes first; the Trim below removes it when there is no failed
                    // line before it.
                    fileErrorMessage += "\n";
                    fileErrorMessage += Lang._("MusicStudio.Pages.SelectFilesPage.Message.RefusedFilesInfo", "Could not add %NUM% files, because they are already in the list or does not support the function you want to perform.");
                    fileErrorMessage = fileErrorMessage.Replace("%NUM%", this.cachedRefusedFilesList.Count.ToString());
                }

                // Clearing both lists here makes the next run count from zero.
                this.cachedFailedFilesList.Clear();
                this.cachedRefusedFilesList.Clear();

                // An empty result after trimming means every file was added, and no box is shown.
                fileErrorMessage = fileErrorMessage.Trim();
                if (fileErrorMessage.Length > 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                                        Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                                        fileErrorMessage, false);
                }
            }

            // This runs after every finished AddFiles, not only the last one. When the player is
            // visible and nothing is selected yet, the first track gets selected and loaded into
            // the player.
            if (this.player.Visibility != Visibility.Collapsed
                && this.TrackListView.Items.Count > 0
                && this.TrackListView.SelectedIndex < 0)
            {
                // Select first item after all files are added.
                this.TrackListView.SelectedIndex = 0;

                int index = this.TrackListView.SelectedIndex;
                if (index >= 0 && this.player != null)
                {
                    this.player.SetProjectTrack(index);
                }
            }
        }

        /// <summary>
        /// Opens the tag editor for the track at itemIndex and returns silently for an index
        /// outside project.Tracks. handleMultipleTracks starts true unless the track is the last
        /// one and goes to the dialog by ref. If it is still true afterwards, the method queues
        /// itself for the next index, so the user steps through the following tracks one dialog at
        /// a time. For example, with 5 tracks and index 3 it starts true; if it stays true, index 4
        /// opens next with false, since 4 is last.
        /// </summary>
        private void TrackListView_OnItemEdit(TrackListView list, int itemIndex, TrackListViewItem item)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project == null || itemIndex < 0 || itemIndex >= project.Tracks.Count)
            {
                return;
            }

            MusicTrack track = project.Tracks[itemIndex];
            if (track == null)
            {
                return;
            }

            bool handleMultipleTracks = (itemIndex < project.Tracks.Count - 1);
            EditFileTagsDialog.UpdateTrack(AppInfo.MainWindow, ref track, ref handleMultipleTracks, EditFileTagsDialog.EditableTagsEnum.FLAG_ALL, EditFileTagsDialog.EditableTagsEnum.FLAG_None);

            // Remove unmanaged data out of memory (no garbage collection called automatically)
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (handleMultipleTracks)
            {
                // BeginInvoke lets this call return before the next dialog opens, so the dialogs
                // do not nest. The pre-increment passes the following index.
                this.Dispatcher.BeginInvoke(new Action<int>(_index => { TrackListView_OnItemEdit(TrackListView, _index, null); }), ++itemIndex);
            }
        }

        /// <summary>
        /// Double click starts playback only when track editing is off and the player is shown, and
        /// only for an index inside the list.
        /// </summary>
        private void TrackListView_OnItemDoubleClick(TrackListView list, int itemIndex)
        {
            if (TrackListView.AllowEditTracks)
            {
                return;
            }
            if (this.player.Visibility == Visibility.Collapsed)
            {
                return;
            }

            if (this.player != null
                && itemIndex >= 0 && itemIndex < list.Items.Count)
            {
                this.player.Play();
            }
        }

        /// <summary>
        /// Removes one row's track after the same confirmation that DeleteButton_Click uses. Rows
        /// whose content is not a MusicTrack, or a project without IMusicTracks, end the call with
        /// no change.
        /// </summary>
        private void TrackListView_OnItemDelete(TrackListViewItem item)
        {
            if (item == null)
            {
                return;
            }

            MusicTrack musicTrack = item.Content as MusicTrack;
            if (musicTrack == null)
            {
                return;
            }

            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project == null)
            {
                return;
            }

            // No dialog is shown when the delete message has been switched off.
            bool deleleTrack = !m_bDisplayDeleteMessage;
            if (!deleleTrack)
            {
                MusicStudioMessagebox dialog = new MusicStudioMessagebox(AppInfo.MainWindow, true, true, "");
                deleleTrack = dialog.HandleShowModal(Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTrack.Caption", "Delete track"),
                                                Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTrack.Text", "Remove the selected track from the list?"));
                if (dialog.IsIgnoredChecked)
                {
                    // User selected not to show the message again.
                    project.SetShowMessageDialogForProject(MusicStudio.Constants.Registry_ShowMessage_DeleteTracks, false);

                    // Also disable the dialog for this page.
                    m_bDisplayDeleteMessage = false;
                }
            }

            if (deleleTrack)
            {
                // The player is told first, while the track is still in the project list.
                this.player.DeselectTrackIfSelected(musicTrack);
                project.Tracks.Remove(musicTrack);

                // An emptied list shows the description box again.
                if (project.Tracks.Count == 0)
                {
                    this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
                }
            }
        }

        /// <summary>
        /// Keeps each track's IsChecked in step with the selection, so that on this page the
        /// checked tracks are the selected ones. While more than one item is selected the player
        /// plays the checked tracks only. Delete and Edit are enabled whenever something is
        /// selected, and the player is pointed at SelectedIndex.
        /// </summary>
        private void TrackListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (MusicTrack item in e.AddedItems)
            {
                item.IsChecked = true;
            }
            foreach (MusicTrack item in e.RemovedItems)
            {
                item.IsChecked = false;
            }

            this.player.DoPlayCheckedTracksOnly = (this.TrackListView.SelectedItems.Count > 1);

            DeleteButton.IsEnabled = (this.TrackListView.SelectedItems.Count > 0);
            EditTracksButton.IsEnabled = (this.TrackListView.SelectedItems.Count > 0);

            int index = this.TrackListView.SelectedIndex;
            if (index >= 0 && this.player != null)
            {
                this.player.SetProjectTrack(index);
            }
        }

        /// <summary>
        /// Called by the project for each loaded track; the return value says whether the track is
        /// accepted. While a playlist extension is active, the first track loaded into an empty
        /// list becomes the reference, and a later track is refused if its scheme differs from the
        /// reference's, unless the reference is file or shellid and the new scheme is neither wmd
        /// nor wpd. A matching scheme with a different fragment is refused too. For example,
        /// reference file with new wpd gives false, reference file with new shellid is accepted,
        /// and reference wpd with new file gives false.
        /// </summary>
        private bool project_TrackLoaded(MusicTrack newTrack)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                if (AppInfo.GetProjectAs<ISelectedPlaylistExtension>() != null)
                {
                    // Playlist extension is active.
                    // Therefore, only accept files from the same file source.
                    if (firstMusicTrack == null || project.Tracks.Count == 0)
                    {
                        firstMusicTrack = newTrack;
                    }
                    else
                    {
                        //get scheme from str. It is the part till: ':'
                        string curScheme = firstMusicTrack.SourceURI.Scheme;
                        string newScheme = newTrack.SourceURI.Scheme;

                        //get fragment from str.
                        string curFragment = firstMusicTrack.SourceURI.Fragment;
                        string newFragment = newTrack.SourceURI.Fragment;

                        if (!curScheme.Equals(newScheme))
                        {
                            if (curScheme == "file" || curScheme == "shellid")
                            {
                                if (newScheme == "wmd" || newScheme == "wpd")
                                {
                                    //Error.
                                    return false;
                                }
                            }
                            else
                            {
                                //Error.
                                return false;
                            }
                        }
                        else if (!curFragment.Equals(newFragment))
                        {
                            //Must have the same channel to play.

                            return false;
                        }
                    }
                }

                //ADD to project!

                return (bool)this.Dispatcher.Invoke(
                            new Func<IMusicTracks, MusicTrack, bool>((IMusicTracks prj, MusicTrack _newTrack) =>
                            {
                                //1. Add to project.
                                _newTrack.IsChecked = false;

                                // The track is added unchecked, because on this page IsChecked
                                // follows selection and OnLeave checks every track. The add
                                // happens while prj.TracksLock is held.
                                lock (prj.TracksLock)
                                {
                                    prj.Tracks.Add(_newTrack);
                                }

                                // Only non-empty genres that are not yet listed are added, so this
                                // path adds no duplicates.
                                if (this.addUnknownGenresOnTrackLoad
                                    && _newTrack.Genre != null
                                    && _newTrack.Genre.Length > 0
                                    && !AppInfo.GenreList.Contains(_newTrack.Genre))
                                {
                                    // Add unknown genres to our list
                                    AppInfo.GenreList.Add(_newTrack.Genre);
                                }

                                //2. GUI
                                this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);
                                // Every track that gets past the playlist checks is accepted.
                                return true;
                            }), project, newTrack);
            }
            // Reached only when the project does not implement IMusicTracks.
            throw new Exception("Interface missing in project: IMusicTracks");
        }

        /// <summary>
        /// Registers the Delete key under the command name "Delete", the one command that
        /// doExecuteShortCut acts on.
        /// </summary>
        protected override void doInitShortCuts()
        {
            this.AddShortCut(new KeyGesture(Key.Delete, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.Delete", "Delete")), "Delete", Lang._("MusicStudio.Shortcut.SelectFilesPage.Delete", "Deletes the selected files."));
        }

        /// <summary>
        /// For a registered "Delete" command it runs DeleteButton_Click with the confirmation
        /// skipped; it returns false on every path.
        /// </summary>
        protected override bool doExecuteShortCut(string sCommand)
        {
            if (!this.isRegisteredShortCutCommand(sCommand))
            {
                return false;
            }

            if (sCommand == "Delete")
            {
                m_bDeleteWithoutMessage = true;
                this.DeleteButton_Click(null, null);
            }
            return false;
        }

        /// <summary>
        /// Leaving is refused when the base refuses or while a progress window is open. Going back
        /// is otherwise allowed. Going forward also needs the project to have finished adding files
        /// and to hold at least one track, each refusal with its own message, and then the
        /// project's CanLeavePage has the final word.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }
            if (m_progressWindow != null)
            {
                return false;
            }
            if (!nextPage)
            {
                return true;
            }

            if (nextPage)
            {
                IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
                if (project != null)
                {
                    if (project.IsAddingFiles)
                    {
                        MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                    Lang._("MusicStudio.Pages.SelectFilesPage.Message.WaitForFiles.text", "Please wait while your files are being added."), false);

                        return false;
                    }
                    else if (project.Tracks.Count == 0)
                    {
                        MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                                            Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                                            Lang._("MusicStudio.Pages.SelectFilesPage.Message.NoFilesAdded.Text", "Please add files."), false);
                        return false;
                    }
                }
            }

            return AppInfo.Project.CanLeavePage(nextPage, this);
        }

        /// <summary>
        /// Each subscription made here is removed in OnLeave, so the two calls must stay paired.
        /// Add-all mode hides the player and list info, since any kind of file may be listed.
        /// Existing tracks keep the description box hidden; for a CODEC estimate their size is
        /// recomputed first. An empty list shows the project's description text, or nothing when
        /// that text is null.
        /// </summary>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            AppInfo.MainWindow.MainWindowClosing += m_mainWindowClosing;

            m_bDeleteWithoutMessage = false;

            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                project.TrackLoaded += new Types.TrackLoaded(this.project_TrackLoaded);
                project.AddFilesFinished += this.project_AddFilesFinished;

                if (project.DoAddAllFiles)
                {
                    this._addAllFiles = true;
                    this.player.Visibility = Visibility.Collapsed;
                    this.listInfoGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this._addAllFiles = false;
                    this.player.Visibility = Visibility.Visible;
                    this.listInfoGrid.Visibility = Visibility.Visible;
                }

                if (project.Tracks.Count > 0)
                {
                    // Calculate size of tracks first
                    if (project.EstimateType == EstimateType.CODEC)
                    {
                        project.updateEstimatedSize();
                    }
                    this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);
                    return;
                }

                if (project.TracklistDescription == null)
                {
                    this.BeginStoryboard((Storyboard)this.Resources["fadeOutDescriptionBox"]);
                    return;
                }

                this.DescriptionBoxLabel.Content = project.TracklistDescription;
                this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
            }
        }

        /// <summary>
        /// Removes the subscriptions made in OnEnter, cleans the project when going back if the
        /// page was built to do so, and releases the player. It then marks every track checked,
        /// undoing the selection-driven IsChecked used on this page.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            AppInfo.MainWindow.MainWindowClosing -= m_mainWindowClosing;

            if (!nextPage && this.cleanProjectOnGoBack)
            {
                AppInfo.Project.CleanUp();
            }

            this.player.ReleasePlayer();

            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                project.TrackLoaded -= project_TrackLoaded;
                project.AddFilesFinished -= this.project_AddFilesFinished;

                // Check all tracks.

                foreach (MusicTrack musicTrack in project.Tracks)
                {
                    musicTrack.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Shows a multi-select file dialog that opens in the folder remembered from the last add,
        /// if that folder still exists. The parent folder of the first picked file is stored for
        /// next time, and all picked paths go to the background worker. Without add-all mode the
        /// dialog is filtered to the supported codecs and playlists.
        /// </summary>
        private void AddFilesButton_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = Lang._("MusicStudio.pages.selectfiles.dialogs.addfiles.title", "Add Files");
            dialog.Multiselect = true;

            string lastFileDir = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_SelectFilesPage_OpenFilePath, string.Empty);
            if (!string.IsNullOrWhiteSpace(lastFileDir) && Peru.System.FolderExists(Utils.PeruUriFromString(lastFileDir)))
            {
                dialog.InitialDirectory = Peru.Pathes.UriToNativePath(new Peru.Uri(lastFileDir));
            }

            if (!this._addAllFiles)
            {
                dialog.Filter = Utils.makeFilterStringForDialog(CodecFactory.Codecs, true, withPluginExtensions, true);
            }
            dialog.RestoreDirectory = true;
            System.Windows.Forms.DialogResult res = dialog.ShowDialog();
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                // Only the first picked file's folder is remembered.
                string firstFile = dialog.FileNames[0];
                if (!string.IsNullOrWhiteSpace(firstFile))
                {
                    Peru.Uri firstFileUri = Peru.Pathes.NativePathToUri(firstFile);
                    if (firstFileUri.ParentFolderURI != null)
                    {
                        var firstFileDir = firstFileUri.ParentFolderURI.ToString();
                        AppInfo.ValueStore.StoreString(Constants.Registry_Pages_SelectFilesPage_OpenFilePath, firstFileDir);
                    }
                }

                List<string> paths = new List<string>(dialog.FileNames);
                StartAddFilesAndFoldersWorker(paths);
            }
            // The WinForms dialog is disposed here, whatever the user chose.
            dialog.Dispose();
            dialog = null;
        }

        /// <summary>
        /// Runs on the worker thread and scans folder with all its subfolders into one AddFileInfo
        /// per accepted file. Hidden and system files are always skipped, and a file whose
        /// attributes cannot be read is treated as normal. Unless add-all mode is on, a file is
        /// kept only if its lower-cased extension is in extensions or in the playlist list, and
        /// playlists are then replaced by their entries. The closing flag empties or cuts the
        /// result at three points. Each error is logged and shown unless closing, and the method
        /// returns what was collected, which is empty when the directory walk itself failed.
        /// </summary>
        private List<AddFileInfo> GetAllFilesInNativePath(string folder, List<string> extensions, List<string> allowedPlayListExtensions)
        {
            List<AddFileInfo> allFiles = new List<AddFileInfo>();
            if (m_bIsClosing)
            {
                return allFiles;
            }

            try
            {
                // EnumerateFiles is lazy, and ToList forces the whole walk here, so any access
                // error surfaces inside this try.
                List<string> filesInFolder = Directory.EnumerateFiles(folder, @"*.*", SearchOption.AllDirectories)
                    .Where(file =>
                    {
                        // Skip hidden or system files, they should not be added.
                        FileAttributes flags = FileAttributes.Normal;
                        try
                        {
                            flags = System.IO.File.GetAttributes(file);
                        }
                        catch (System.Exception)
                        {
                            // Ignore invalid file.
                            flags = FileAttributes.Normal;
                        }
                        if ((flags & FileAttributes.Hidden) == FileAttributes.Hidden
                            || (flags & FileAttributes.System) == FileAttributes.System)
                        {
                            return false;
                        }

                        // Add all files?
                        if (this._addAllFiles)
                        {
                            return true;
                        }

                        // Only accept files with supported file extensions.
                        string ext = Utils.getFileExtensionFromFilePath(file);
                        if (ext == null || ext.Length < 1)
                        {
                            // No extension means unsupported file.
                            return false;
                        }
                        ext = ext.ToLower();

                        return (extensions.Contains(ext) || allowedPlayListExtensions.Contains(ext));
                    })
                    .ToList<string>();

                // The walk can take long, so the closing flag is checked again before any work is
                // done on its result.
                if (this.m_bIsClosing)
                {
                    // Stop now.
                    return allFiles;
                }

                filesInFolder.ForEach(f =>
                {
                    allFiles.Add(new AddFileInfo(f, 0, 0, null, null, null));
                });

                // Playlist files found in the folder are swapped in place for the files they list.
                if (allowedPlayListExtensions != null && allowedPlayListExtensions.Count > 0)
                {
                    // Check if folder contains playlist files and add also all containing files.
                    replacePlaylistFilesInFileList(ref allFiles, extensions, allowedPlayListExtensions);
                }

                // If closing began while playlists were being expanded, the whole result is
                // discarded.
                if (this.m_bIsClosing)
                {
                    allFiles.Clear();
                }
            }
            catch (DirectoryNotFoundException e)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(e);

                string errorMessage = Lang._("MusicStudio.pages.selectfiles.dialogs.notfound.message", "The folder does not exist anymore or is not accessible.");
                string errorCaption = Lang._("MusicStudio.pages.selectfiles.dialogs.notfound.caption", "Could not add folder");

                if (!m_bIsClosing)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, errorCaption, errorMessage, false);
                }
            }
            catch (SecurityException e)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(e);

                string errorMessage = Lang._("MusicStudio.pages.selectfiles.dialogs.noaccess.message", "You don't have the permission to open that folder.");
                string errorCaption = Lang._("MusicStudio.pages.selectfiles.dialogs.noaccess.caption", "Could not add folder");

                if (!m_bIsClosing)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, errorCaption, errorMessage, false);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(e);

                string errorMessage = Lang._("MusicStudio.pages.selectfiles.dialogs.noaccess.message", "You don't have the permission to open that folder.");
                string errorCaption = Lang._("MusicStudio.pages.selectfiles.dialogs.noaccess.caption", "Could not add folder");
                if (!m_bIsClosing)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, errorCaption, errorMessage, false);
                }
            }
            catch (Exception e)
            {
                log.Error("failed to open folder: " + folder);
                log.Exception(e);

                string errorMessage = Lang._("MusicStudio.pages.selectfiles.dialogs.openfolderfailed.message", "An error occurred while opening the folder.");
                string errorCaption = Lang._("MusicStudio.pages.selectfiles.dialogs.openfolderfailed.caption", "Could not add folder");
                if (!m_bIsClosing)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, errorCaption, errorMessage, false);
                }
            }

            return allFiles;
        }

        /// <summary>
        /// The chosen folder goes to the same worker as picked files, and the worker expands it
        /// into files.
        /// </summary>
        private void AddFolderButton_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            
            dialog.ShowNewFolderButton = false;
            dialog.Description = Lang._("MusicStudio.pages.selectfiles.dialogs.addfolder.title", "Add Folder");

            System.Windows.Forms.DialogResult res = dialog.ShowDialog();
            if (res == System.Windows.Forms.DialogResult.OK)
            {
                // Select, add and fill folder with files later, after all files are found.
                List<string> paths = new List<string>();
                paths.Add(dialog.SelectedPath);
                this.StartAddFilesAndFoldersWorker(paths);
            }
            dialog.Dispose();
            dialog = null;
        }

        /// <summary>
        /// Removes every selected track. The confirmation is skipped when the Delete shortcut set
        /// m_bDeleteWithoutMessage or the user switched the message off. The selection is copied to
        /// a list first, because removing a track from project.Tracks also removes it from
        /// SelectedItems, which would otherwise be changing while it is enumerated.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (this.TrackListView.SelectedItems.Count > 0)
            {
                IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
                if (project != null)
                {
                    bool deleleTracks = (m_bDeleteWithoutMessage || !m_bDisplayDeleteMessage);
                    if (!deleleTracks)
                    {
                        MusicStudioMessagebox dialog = new MusicStudioMessagebox(AppInfo.MainWindow, true, true, "");
                        deleleTracks = dialog.HandleShowModal(Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTracks.Caption", "Delete tracks"),
                                                        Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DeleteTracks.Text", "Remove the selected tracks from the list?"));
                        if (dialog.IsIgnoredChecked)
                        {
                            // User selected not to show the message again.
                            project.SetShowMessageDialogForProject(MusicStudio.Constants.Registry_ShowMessage_DeleteTracks, false);

                            // Also disable the dialog for this page.
                            m_bDisplayDeleteMessage = false;
                        }
                    }

                    if (deleleTracks)
                    {
                        List<MusicTrack> items = new List<MusicTrack>();
                        foreach (MusicTrack mt in this.TrackListView.SelectedItems)
                        {
                            items.Add(mt);
                        }

                        foreach (MusicTrack mt in items)
                        {
                            this.player.DeselectTrackIfSelected(mt);

                            project.Tracks.Remove(mt);
                        }

                        // An emptied list shows the description box again.
                        if (project.Tracks.Count == 0)
                        {
                            this.BeginStoryboard((Storyboard)this.Resources["fadeInDescriptionBox"]);
                        }
                    }
                }
            }

            // Cleared on every path, so the shortcut's skip applies to this one call only.
            m_bDeleteWithoutMessage = false;
        }

        /// <summary>
        /// With one selected track, the method finds its position in project.Tracks by reference
        /// and queues the single-track editor, which can then step on through the following tracks.
        /// With several selected, they are edited together in the multi-track dialog. An empty
        /// selection does nothing.
        /// </summary>
        private void EditTracksButton_Click(object sender, EventArgs e)
        {
            List<MusicTrack> items = new List<MusicTrack>();
            foreach (MusicTrack mt in this.TrackListView.SelectedItems)
            {
                items.Add(mt);
            }
            if (items.Count <= 0)
            {
                return;
            }

            if (items.Count == 1)
            {
                MusicTrack track = items[0];
                if (track == null)
                {
                    log.Warning("EditTracksButton_Click: selected track is null.");
                    return;
                }

                IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
                if (project == null)
                {
                    return;
                }

                int itemIndex = -1;
                // This is a reference comparison, so the index found is that of this exact object.
                for (int nIndex = 0; nIndex < project.Tracks.Count; nIndex++)
                {
                    if (project.Tracks[nIndex] == track)
                    {
                        itemIndex = nIndex;
                        break;
                    }
                }

                if (itemIndex < 0)
                {
                    log.Warning("EditTracksButton_Click: Could not find track index for: " + track.Title);
                    return;
                }

                this.Dispatcher.BeginInvoke(new Action<int>(_index => { TrackListView_OnItemEdit(TrackListView, _index, null); }), itemIndex);
            }
            else
            {
                EditFileTagsDialog.UpdateMultipleTracks(AppInfo.MainWindow, ref items, EditFileTagsDialog.EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS);
            }
        }

        /// <summary>
        /// Dropped paths take the same route as paths picked in the dialogs.
        /// </summary>
        private void TrackListView_OnFileDrop(object sender, TrackListView.FileDropRoutedEventArgs e)
        {
            StartAddFilesAndFoldersWorker(e.DroppedPaths);
        }

        /// <summary>
        /// Starts the background scan of aPaths. If an earlier worker still exists, the calling
        /// thread waits in 50 ms steps until that worker's DoWork clears the field. A non-abortable
        /// "Preparing file list" window is shown before the start; RunWorkerCompleted later
        /// replaces it with the abortable one.
        /// </summary>
        private void StartAddFilesAndFoldersWorker(IEnumerable<string> aPaths)
        {
            while (m_startAddFilesAndFoldersWorker != null)
            {
                Thread.Sleep(50);
            }

            m_startAddFilesAndFoldersWorker = new BackgroundWorker();
            m_startAddFilesAndFoldersWorker.DoWork += m_startAddFilesAndFoldersWorker_DoWork;
            m_startAddFilesAndFoldersWorker.RunWorkerCompleted += m_startAddFilesAndFoldersWorker_RunWorkerCompleted;
            m_startAddFilesAndFoldersWorker.WorkerReportsProgress = false;
            m_startAddFilesAndFoldersWorker.WorkerSupportsCancellation = false;

            this.ShowAddFilesProgress(false);

            m_startAddFilesAndFoldersWorker.RunWorkerAsync(aPaths);
        }

        /// <summary>
        /// Runs on the worker thread and turns each path into a map key plus a list of AddFileInfo,
        /// merged into pendingFolderFilesMap. A folder uses its own path with a trailing backslash
        /// as key and its recursive scan as files. A supported file or a playlist uses its parent
        /// folder's native path as key. For example, two supported files dropped from the same
        /// folder end up under one shared key in one list, so the project gets them in one AddFiles
        /// call.
        /// </summary>
        private void m_startAddFilesAndFoldersWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            IEnumerable<string> aPaths = e.Argument as IEnumerable<string>;
            // With no paths the field is cleared at once, so any waiting caller is released.
            if (aPaths == null || aPaths.Count() < 1)
            {
                m_startAddFilesAndFoldersWorker.Dispose();
                m_startAddFilesAndFoldersWorker = null;
                return;
            }

            List<string> extensions = Utils.GetAllowedFileExtensions(withPluginExtensions);
            List<string> allowedPlayListExtensions = Utils.getSupportedPlaylistFileExtensions();

            log.Info("aPaths.Count(): " + aPaths.Count());

            foreach (string item in aPaths)
            {
                if (m_bIsClosing)
                {
                    break;
                }
                // Null or empty entries in the list are skipped.
                if (item == null || item.Length < 1) continue;

                log.Debug("Parse: " + item);

                string nextFilePath = item;
                List<AddFileInfo> allFiles = new List<AddFileInfo>();
                // Existing directories get a trailing backslash before they become a Peru.Uri and
                // a map key.
                if (System.IO.Directory.Exists(nextFilePath) && !nextFilePath.EndsWith("\\"))
                {
                    nextFilePath += "\\";
                }
                Peru.Uri uri = Utils.PeruUriFromString(nextFilePath, false);
                // Paths that give an empty URI are skipped after their URI is disposed.
                if (uri.IsEmpty)
                {
                    uri.Dispose();
                    continue;
                }

                if (uri.IsFolder)
                {
                    // Folder found.
                    List<AddFileInfo> folderFiles = GetAllFilesInNativePath(nextFilePath, extensions, allowedPlayListExtensions);

                    log.Info("allFiles.Count(): " + folderFiles.Count);

                    if (folderFiles != null && folderFiles.Count > 0)
                    {
                        foreach (AddFileInfo file in folderFiles)
                        {
                            log.Debug("Add file: " + file.ToString());
                            allFiles.Add(file);
                        }
                    }
                }
                else if (uri.HasFileExtension)
                {
                    // Single file found.
                    nextFilePath = Peru.Pathes.UriToNativePath(uri.ParentFolderURI);

                    // Check if file is supported.
                    string ext = uri.FileExtension.ToLower();
                    // The extension is tested against supported audio first, then playlists, then
                    // add-all mode. A playlist is expanded right away, so only its accepted
                    // entries reach the map.
                    if (extensions.Contains(ext))
                    {
                        // Add single file.
                        log.Debug("Add single file: " + item);
                        allFiles.Add(new AddFileInfo(item, 0, 0, null, null, null));
                    }
                    else if (allowedPlayListExtensions.Contains(ext))
                    {
                        // Add playlist file and all containing files.
                        log.Debug("Add playlist file: " + item);

                        allFiles.Add(new AddFileInfo(item, 0, 0, null, null, null));
                        this.replacePlaylistFilesInFileList(ref allFiles, extensions, allowedPlayListExtensions);
                    }
                    else if (_addAllFiles)
                    {
                        // Add all files.
                        log.Debug("Add all files: " + item);

                        allFiles.Add(new AddFileInfo(item, 0, 0, null, null, null));
                    }
                    else
                    {
                        log.Debug("Refuse file (invalid ext): " + item);
                    }
                }
                else
                {
                    // A non-folder path without an extension is only logged; it is not counted in
                    // the refused list.
                    log.Debug("Refuse file (no ext): " + uri.ToString());
                }

                uri.Dispose();
                uri = null;

                // Only non-empty lists are queued, and a key that already exists has the new files
                // appended, so repeated folders merge.
                if (nextFilePath != null && nextFilePath.Length >= 1 && allFiles.Count >= 1)
                {
                    log.Debug("Add pending folder with " + allFiles.Count + " files: " + nextFilePath);

                    if (this.pendingFolderFilesMap.ContainsKey(nextFilePath) == true)
                    {
                        this.pendingFolderFilesMap[nextFilePath].AddRange(allFiles);
                    }
                    else
                    {
                        this.pendingFolderFilesMap[nextFilePath] = allFiles;
                    }
                }
            }

            // Clearing the field here, on the worker thread, is what ends the waits in
            // StartAddFilesAndFoldersWorker and MainWindow_Closing.
            m_startAddFilesAndFoldersWorker.Dispose();
            m_startAddFilesAndFoldersWorker = null;
        }

        /// <summary>
        /// Runs after DoWork. When closing, it only closes the progress window. An empty queue,
        /// because every path was refused or the scan failed, gives the no-valid-files message.
        /// Otherwise the window switches to the abortable one and the first folder starts.
        /// </summary>
        private void m_startAddFilesAndFoldersWorker_RunWorkerCompleted(object sender,
                                                                        System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (m_bIsClosing)
            {
                this.HideAddFilesProgress();
                return;
            }

            // Remove unmanaged data out of memory (no garbage collection called automatically)
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (this.pendingFolderFilesMap.Count < 1)
            {
                this.HideAddFilesProgress();

                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Projects.SelectFilesPage.Message.NoTracks.Text", "The dropped paths does not contain any valid music files."), false);
                return;
            }

            // ShowAddFilesProgress hides the open preparing window itself and keeps the existing
            // background blur.
            this.ShowAddFilesProgress(true);

            // Add files from first folder to project.
            if (!this.startNextPendingAddFilesProcess() || this.addFileThreadsOpen <= 0)
            {
                // If no folder was started, no AddFilesFinished will arrive to close the window,
                // so it is closed here.
                this.HideAddFilesProgress();
            }
        }

        /// <summary>
        /// Takes the entry that First returns from the Dictionary, removes it from the queue,
        /// counts one open call and hands the files to the project's AddFiles. It returns false for
        /// an empty queue or an entry with an empty key or file list; such an entry stays in the
        /// map, and the callers then close the progress window.
        /// </summary>
        private bool startNextPendingAddFilesProcess()
        {
            if (this.pendingFolderFilesMap.Count <= 0)
            {
                return false;
            }

            // Select the first folder.
            string folderPath = null;
            List<AddFileInfo> filesInFolder = null;
            try
            {
                // First throws on an empty map; the count check above guards it, and the catch
                // resets both values.
                KeyValuePair<string, List<AddFileInfo>> firstFolder = this.pendingFolderFilesMap.First();
                folderPath = firstFolder.Key;
                filesInFolder = firstFolder.Value;
            }
            catch (System.Exception)
            {
                folderPath = null;
                filesInFolder = null;
            }
            if (folderPath == null || folderPath.Length < 1
                || filesInFolder == null || filesInFolder.Count < 1)
            {
                return false;
            }

            // Remove folder from list.
            this.pendingFolderFilesMap.Remove(folderPath);

            log.Debug("Start adding " + filesInFolder.Count + " files from folder: " + folderPath);

            // The call is counted before AddFiles, so an AddFilesFinished raised during or after
            // that call lowers a count that already includes it.
            this.addFileThreadsOpen++;
            (AppInfo.Project as IMusicTracks).AddFiles(folderPath, filesInFolder);

            return true;
        }

        private void ExtendedSettingsButton_Click(object sender, EventArgs e)
        {
            // Does nothing for projects without extended settings; the constructor also hides the
            // button for them.
            IExtendedProjectSettings project = AppInfo.GetProjectAs<IExtendedProjectSettings>();
            if (project == null || !project.HasExtendedSettings)
            {
                return;
            }

            project.ShowExtendedSettingsDialog();
        }

        /// <summary>
        /// Drops the current sort column, then for each position a moves the track at a to a random
        /// index b from 0 to Count-1; an empty list does nothing. The seed is the low 32 bits of
        /// the current ticks, cast to int. For example, with 3 tracks, a=0 and b=2 move the first
        /// track to the end before a=1 is handled.
        /// </summary>
        private void ShuffleButton_Click(object sender, EventArgs e)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project == null)
            {
                return;
            }

            this.TrackListView.UpdateSortColumn(null);

            Random random = new Random((int)(DateTime.Now.Ticks & 0x00000000ffffffff));
            for (int a = 0; a < project.Tracks.Count; a++)
            {
                int b = random.Next(0, project.Tracks.Count);
                project.Tracks.Move(a, b);
            }
        }

        /// <summary>
        /// Opens a new indeterminate progress window. If one is already open it is hidden first and
        /// the background is not blurred again. Next, Previous, Help and Home are disabled and the
        /// player is released until HideAddFilesProgress. An abortable window shows "Adding Files"
        /// and wires the abort click; otherwise it shows "Preparing file list" without the hover
        /// effect.
        /// </summary>
        private void ShowAddFilesProgress(bool bAbortable = true)
        {
            bool blurBackground = true;

            if (m_progressWindow != null)
            {
                blurBackground = false;
                m_progressWindow.HideWindow();
            }

            m_progressWindow = new ProgressWindow(AppInfo.MainWindow);

            AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
            AppInfo.IsHelpButtonEnabled = false;
            AppInfo.IsHomeButtonEnabled = false;

            this.player.ReleasePlayer();

            m_progressWindow.IsIndeterminate = true;
            if (bAbortable)
            {
                m_progressWindow.Text = Lang._("MusicStudio.Pages.SelectFilesPage.Test.AddingFiles", "Adding Files...");
                m_progressWindow.AbortClick += this.progressWindow_abortClick;
            }
            else
            {
                m_progressWindow.Text = Lang._("MusicStudio.Pages.SelectFilesPage.Test.PrepareFileList", "Preparing file list...");
                m_progressWindow.HasHoverEffect = false;
            }
            m_progressWindow.CenterOnParent(AppInfo.MainWindow);
            m_progressWindow.ShowWindow();
            
            if (blurBackground)
            {
                AppInfo.MainWindow.BlurBackground();
            }
        }

        /// <summary>
        /// Sets the abort flag, so that project_AddFilesFinished starts no further folder, and asks
        /// the project to cancel adding files. Without an IMusicTracks project nothing happens.
        /// </summary>
        private void progressWindow_abortClick(object sender, EventArgs e)
        {
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
            {
                m_bIsAborted = true;

                project.CancelAddFilesProgress();
            }
        }

        /// <summary>
        /// Counterpart of ShowAddFilesProgress and does nothing when no window is open. It restores
        /// the background and the navigation, help and home buttons. It clears the field, which
        /// lets CanLeavePage pass again, and brings focus back to the main window.
        /// </summary>
        private void HideAddFilesProgress()
        {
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

            // Set focus back to main window

            if (!AppInfo.MainWindow.IsFocused && AppInfo.MainWindow.Focusable)
            {
                AppInfo.MainWindow.Focus();
            }
            if (!AppInfo.MainWindow.IsActive)
            {
                AppInfo.MainWindow.Activate();
            }
        }

        /// <summary>
        /// A click on the empty list opens the add-files dialog; Handled stops the click from going
        /// further.
        /// </summary>
        private void TrackListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.TrackListView.HasItems)
            {
                e.Handled = true;
                this.AddFilesButton_Click(null, null);
            }
        }

        /// <summary>
        /// Works in place: each entry whose OriginalUri has a playlist extension is removed, and
        /// the playlist's entries are inserted at the same position. An entry is kept only if its
        /// lower-cased extension is in allowedExtensions, or any extension when that list is null.
        /// Inserting back to front at one index keeps playlist order. For example, if m3u is a
        /// playlist extension and only mp3 is allowed, [a.m3u, b.mp3] with a.m3u listing x.mp3 and
        /// y.wav becomes [x.mp3, b.mp3].
        /// </summary>
        private void replacePlaylistFilesInFileList(ref List<AddFileInfo> files, List<string> allowedExtensions, List<string> allowedPlayListExtensions)
        {
            if (allowedPlayListExtensions == null || allowedPlayListExtensions.Count <= 0)
            {
                // No playlists supported.
                return;
            }

            for (int nPartIndex = 0; nPartIndex < files.Count; nPartIndex++)
            {
                AddFileInfo file = files[nPartIndex];
                if (file != null)
                {
                    string orgUri = file.OriginalUri;
                    if (orgUri != null && orgUri.Length >= 1)
                    {
                        string ext = Utils.getFileExtensionFromFilePath(orgUri);
                        if (ext != null && ext.Length >= 1)
                        {
                            // Compared lower-cased, so an upper-case playlist extension is still
                            // matched.
                            if (allowedPlayListExtensions.Contains(ext.ToLower()))
                            {
                                // Remove playlist from current list and replace with files of playlist file.
                                files.RemoveAt(nPartIndex);

                                log.Debug("Replace playlist file: " + orgUri);

                                List<AddFileInfo> playListFiles = Utils.getPlaylistPathsForFile(orgUri,
                                                                                               this.m_loadPlaylistsAs);
                                // Entries without an extension are dropped without a log line.
                                for (int nFile = playListFiles.Count - 1; nFile >= 0; nFile--)
                                {
                                    AddFileInfo playListFile = playListFiles[nFile];
                                    string sTrackExtension = playListFile.Uri.FileExtension;
                                    if (sTrackExtension != null && sTrackExtension.Length >= 1)
                                    {
                                        if (allowedExtensions == null
                                            || allowedExtensions.Contains(sTrackExtension.ToLower()))
                                        {
                                            log.Debug("Add playlist file: " + playListFile.ToString());

                                            files.Insert(nPartIndex, playListFile);
                                        }
                                        else
                                        {
                                            log.Debug("Refuse playlist file: " + playListFile.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After a reorder with the player shown, the selected row may hold a new index, so the
        /// player is pointed at SelectedIndex again. Moves with no items or a zero offset, or made
        /// while reordering is off, are ignored.
        /// </summary>
        private void TrackListView_OnItemsMoved(TrackListView list, IList<MusicTrack> movedItems, int nMoveBy)
        {
            if (this.player.Visibility == System.Windows.Visibility.Collapsed
                || !TrackListView.AllowReorder
                || movedItems == null
                || movedItems.Count <= 0
                || nMoveBy == 0)
            {
                return;
            }

            if (TrackListView.SelectedIndex != -1)
            {
                this.player?.SetProjectTrack(TrackListView.SelectedIndex);
            }
        }
    }
}
