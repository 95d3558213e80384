/*
 * Implements a wizard page in a WPF user control that lists an audio CD's tracks and lets the user
 * check tracks and edit album and track tags before ripping. OnEnter reads the disc checksum and
 * starts a CdInfoBackgroundWorker only when the disc differs from the last one loaded. While the
 * worker runs, a blocking progress window is shown. The worker reports back through
 * OnCdInfoFinished, which may ask the user to pick one of several albums, hides the progress
 * window and updates the track list on the dispatcher. On leaving forward, OnLeave copies the
 * album fields onto every checked track, and CanLeave gates navigation on the worker, the year and
 * the checked tracks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ash_Lang2.Interop;

using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using MusicStudio.Classes;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;

using LogLevel = Peru.Log.LogLevel;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Zeigt den Inhalt einer Audio CD an.
    /// </summary>
    public partial class RipAudioCDControl : ShortcutUserControl, ICoverSearchDataProvider, ICdInfoBackgroundWorkerListener
    {
        #region static

        /// <summary>
        /// Shared class logger; OnCdInfoLogEntry also forwards the background worker's messages to
        /// it.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #endregion

        #region private members

        // hält das Objekt, welches auf der CD-Information im Hintergrund sucht.
        private CdInfoBackgroundWorker m_CdInfoRetrieveWorker = null;

        // hält die letzte gültige, geladene CD-Prüfsumme. Ist diese identisch mit einer neu geladenen, so muss die Information nicht noch einmal geladen werden.
        private long m_lastValidDiscChecksum = 0;

        // hält die CD-Information von der silbernen Seite --> hiermit lassen sich einzelne Tags (siehe AudioCdInfo.SetupCdTextInfo()) des manuell ausgewählten AlbumEntries wieder überschreiben.
        private CdInfoBackgroundWorker.AudioCdInfo m_CdInfoFromDisc = null;

        // hält den Fortschrittsdialog
        private ProgressWindow m_progressWindow = null;

        #endregion

        #region c'tor

        /// <summary>
        /// The project object serves as the binding source, so the album fields shown on the page
        /// read and write the same IAlbumInformation that the other methods query through AppInfo.
        /// </summary>
        public RipAudioCDControl()
        {
            InitializeComponent();

            // Controls bound to project properties update AppInfo.Project directly, and the
            // album-to-track copy in OnLeave and the reset dialog rely on those values.
            DataContext = AppInfo.Project;

            // Option: Play only checked tracks
            player.DoPlayCheckedTracksOnly = false;

            // Connect Track Events
            player.PlayerChangedProjectTrack += TrackListView.OnPlayerChangedTrack;

            // Project-dependent setup waits for Loaded, because AppInfo lists and the project's
            // track collection are wired to controls only there.
            Loaded += RipAudioCDControl_Loaded;
        }

        #endregion

        #region Contol events

        /// <summary>
        /// Attaches the genre list, registers this control as the cover search data provider, and
        /// hands the project's tracks to the player. The selection-to-player link is made only when
        /// the project implements IMusicTracks; otherwise the list is emptied.
        /// </summary>
        private void RipAudioCDControl_Loaded(object sender, RoutedEventArgs e)
        {
            GenreBox.ItemsSource = AppInfo.GenreList;
            coverImage.CoverSearchDataProvider = this;

            IMusicTracks tracks = AppInfo.GetProjectAs<IMusicTracks>();
            if (tracks != null)
            {
                player.Project = tracks;
                TrackListView.SelectionChanged += TrackListView_SelectionChanged;
            }
            else
                TrackListView.ItemsSource = null;
        }
        #endregion

        #region public properties

        /// <summary>
        /// Backing field for RipAlbumGenre; it holds the trimmed value, or null.
        /// </summary>
        private string sRipAlbumGenre = null;
        /// <summary>
        /// Ruft das vom Ripper ausgelesene Genre (z.B. 'Trance/Dance') der CD ab oder legt dieses fest.
        /// </summary>
        public string RipAlbumGenre
        {
            get
            {
                return sRipAlbumGenre;
            }

            set
            {
                // The comparison uses the incoming untrimmed value, so " Rock" is stored as "Rock"
                // and a later " Rock" differs again and is applied once more.
                if (sRipAlbumGenre == value)
                    return;

                sRipAlbumGenre = value;

                if (sRipAlbumGenre != null)
                    sRipAlbumGenre = sRipAlbumGenre.Trim();

                // Dispatcher.Invoke runs the lambda synchronously on the UI thread, so the setter
                // may be called from the worker's thread. The trimmed value is passed in as _val
                // and goes into the genre list, the project's album info (if any) and the combo
                // box selection.
                Dispatcher.Invoke(new Action<string>((_val) =>
                {
                    GenreListHelper.AddGenreIfNotInList(_val);

                    IAlbumInformation albuminfo = AppInfo.GetProjectAs<IAlbumInformation>();
                    if (albuminfo != null)
                        albuminfo.Genre = _val;

                    GenreBox.SelectedItem = _val;
                }), sRipAlbumGenre);
            }
        }

        #endregion

        #region TrackListView events

        /// <summary>
        /// Opens the tag editor for the track at itemIndex and, if the dialog leaves
        /// bCanEditNextTrack true, chains to the following track. Out-of-range indexes, a project
        /// without tracks, and null entries end the chain silently. The item argument is not read,
        /// so callers pass null.
        /// </summary>
        private void TrackListView_OnItemEdit(TrackListView list, int itemIndex, TrackListViewItem item)
        {
            IMusicTracks tracks = AppInfo.GetProjectAs<IMusicTracks>();
            if (tracks == null || itemIndex < 0 || itemIndex >= tracks.Tracks.Count)
                return;

            MusicTrack track = tracks.Tracks[itemIndex];
            if (track == null)
                return;

            // Ermittle, ob der Song eventuell noch in einer Datei ist
            EditFileTagsDialog.EditableTagsEnum tagEnum = EditFileTagsDialog.EditableTagsEnum.FLAG_TrackNumber | EditFileTagsDialog.EditableTagsEnum.FLAG_TrackTitle | EditFileTagsDialog.EditableTagsEnum.FLAG_TrackArtist;
            // Initially true for every track except the last. Example: with 12 tracks, index 10
            // gives true and index 11 gives false. The dialog receives it by ref and may clear it.
            bool bCanEditNextTrack = (itemIndex < tracks.Tracks.Count - 1);
            // The track is passed by ref, so the dialog may replace the local reference. Only
            // number, title and artist are offered for editing; the last flag argument is a
            // separate set holding just the cover.
            EditFileTagsDialog.UpdateTrack(AppInfo.MainWindow, ref track, ref bCanEditNextTrack, tagEnum, EditFileTagsDialog.EditableTagsEnum.FLAG_TrackCover);

            // Forces a full garbage collection and blocks until pending finalizers have run,
            // before any next edit is queued.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Bearbeite den Folgetrack....
            if (bCanEditNextTrack)
            {
                // BeginInvoke queues the next edit, so this call returns first and the next dialog
                // opens from a fresh dispatcher turn instead of nesting. ++itemIndex is evaluated
                // as the argument, so editing index 3 queues index 4.
                Dispatcher.BeginInvoke(new Action<int>((_index) =>
                {
                    TrackListView_OnItemEdit(TrackListView, _index, null);
                }), ++itemIndex);
            }
        }

        private void TrackListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the player's current track in step with the list selection; -1 (no selection)
            // is ignored.
            int itemIndex = TrackListView.SelectedIndex;
            if (itemIndex >= 0 && player != null)
                player.SetProjectTrack(itemIndex);
        }

        private void TrackListView_OnItemChecked(int trackListCount)
        {
            updateCheckedTrackOption(trackListCount);
        }

        /// <summary>
        /// Sets the Select all and Deselect all buttons from the number of checked project tracks
        /// compared with trackListCount. Example with 10 items: 3 checked enables both buttons, 0
        /// checked disables only Deselect, and 10 checked disables only Select. With an empty list,
        /// the zero branch runs first and then the equality branch overrides it, leaving Deselect
        /// enabled and Select disabled. A checked count above trackListCount matches no branch, and
        /// both buttons keep their state.
        /// </summary>
        private void updateCheckedTrackOption(int trackListCount)
        {
            // count checked tracks
            int countChecked = 0;
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (project != null)
                foreach (MusicTrack track in project.Tracks)
                    if (track.IsChecked)
                        ++countChecked;

            // Setze Buttons de/aktiv
            if (countChecked > 0 && countChecked < trackListCount)
            {
                // activate both buttons
                DeselectAllButton.IsEnabled = true;
                SelectAllButton.IsEnabled = true;
            }
            else if (countChecked == 0)
            {
                // no track checked
                DeselectAllButton.IsEnabled = false;
                SelectAllButton.IsEnabled = true;
            }

            // Checked separately from the chain above, so it also runs after the zero branch when
            // both counts are 0.
            if (countChecked == trackListCount)
            {
                // all tracks checked
                DeselectAllButton.IsEnabled = true;
                SelectAllButton.IsEnabled = false;
            }
        }

        private void TrackListView_OnItemDoubleClick(TrackListView list, int itemIndex)
        {
            // Plays only for an index inside the list. The player is already on the clicked track,
            // because the selection handler moved it there.
            if (player != null && itemIndex >= 0 && itemIndex < list.Items.Count)
                player.Play();
        }
        #endregion

        #region IPage Members

        /// <summary>
        /// Prüft, ob die Seite verlassen werden darf.
        /// </summary>
        /// <param name="next">true: Wechsel zur nächsten Seite; false: Wechsel zur vorherigen Seite.</param>
        /// <returns>true, wenn die Seite verlassen werden darf.</returns>
        public bool CanLeave(bool next)
        {
            // A page that is not visible never blocks navigation.
            if (!IsVisible)
                return true;

            // progress dialog still shown
            if (m_progressWindow != null)
                return false;

            // background worker still running
            if (m_CdInfoRetrieveWorker != null && !m_CdInfoRetrieveWorker.HasFinished(0))
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                    Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang.@_("MusicStudio.Message.WaitUntilProcessFinished.Text", "A background process needs to be completed first. Please wait a few seconds and try again."),
                    false);
                // Both a shown progress window and an unfinished worker block navigation in either
                // direction; HasFinished(0) is passed 0 before the check.
                return false;
            }

            // Going back skips the year and checked-track checks.
            if (!next)
                return true;

            // check year
            IAlbumInformation albumInfo = AppInfo.GetProjectAs<IAlbumInformation>();
            if (albumInfo != null && !string.IsNullOrEmpty(albumInfo.Year))
            {
                int year = 0;
                // An empty year passes. A year is accepted only if it parses as a positive
                // integer: "1999" passes, while "19a9", "0" and "-5" show the message and block.
                if (!int.TryParse(albumInfo.Year, out year) || year <= 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                        Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang.@_("MusicStudio.Message.InvalidTags.Year.Text", "The year contains invalid characters."),
                        false);
                    return false;
                }
            }

            // at least one track has to be checked
            IMusicTracks tracks = AppInfo.GetProjectAs<IMusicTracks>();
            // Returns as soon as the first checked track is found. A project without tracks, or
            // with no checked track, falls through to the message.
            if (tracks != null)
                foreach (MusicTrack track in tracks.Tracks)
                    if (track.IsChecked)
                        return true;

            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
                Lang.@_("MusicStudio.Pages.RipAudioCDPage.Message.NoTrackSelected.Text", "There are no tracks selected."),
                false);
            return false;
        }

        /// <summary>
        /// Wird aufgerufen, wenn die Seite den Fokus erhalten hat. In dieser Methode wird
        /// die CD-Information der eingelegten CD ausgelesen.
        /// </summary>
        public void OnEnter()
        {
            // Each entry requires a selected drive with a disc inserted; otherwise an exception
            // leaves the method before shortcuts or the worker are set up.
            AdavDrive sourceDrive = (AppInfo.Project as ISelectedSourceDrive).SelectedSourceDrive;
            if (sourceDrive == null)
                throw new Exception("Missing source drive");

            if (!sourceDrive.HasDisc)
                throw new Exception("Missing source disc");

            InitShortCuts();

            // Cancels any worker left from a previous entry before replacing the field.
            if (m_CdInfoRetrieveWorker != null)
                m_CdInfoRetrieveWorker.Cancel(true);

            // A new worker is always created and stored, even when the checksum check below
            // returns before it is started.
            m_CdInfoRetrieveWorker = new CdInfoBackgroundWorker(sourceDrive, this);

            // do not try to load information from Internet in the case the disc has not been changed
            long checksum = m_CdInfoRetrieveWorker.GetDiscChecksum();
            // Same checksum as the last loaded disc: tracks, tags and cover from the previous
            // visit are kept, and no lookup runs.
            if (m_lastValidDiscChecksum == checksum)
            {
                log.Info("Skip loading CD information");
                return;
            }

            // The checksum is recorded before the lookup starts. The abort handler and OnLeave set
            // it back to 0, so the next entry compares against 0 instead of this disc.
            m_lastValidDiscChecksum = checksum;

            // clear cover
            coverImage.CoverArt = null;

            // Prevent question to close application (before disc information initialization is complete)
            IProject project = AppInfo.GetProjectAs<IProject>();
            // The flag is cleared while the disc information is being loaded.
            if (project != null)
                if (project.CloseAppWithoutMessage == true)
                    project.CloseAppWithoutMessage = false;

            // Delete old album info values
            IAlbumInformation albuminfo = AppInfo.Project as IAlbumInformation;
            // Old album values are cleared before the worker runs, so results from the new disc do
            // not mix with the previous album's tags.
            if (albuminfo != null)
                albuminfo.Reset();

            // Start thread
            if (m_CdInfoRetrieveWorker.Start())
                ShowProgress(
                    Lang.@_("MusicStudio.Pages.RipAudioCDPage.ProgressText.LoadDiscInfo", "Loading CD information...")
                );
        }

        /// <summary>
        /// Wird aufgerufen, wenn die Seite den Fokus verliert.
        /// </summary>
        /// <param name="nextPage">
        /// true: Die Seite verschwindet zugunsten der nächsten;
        /// false: Die Seite verschwindet wegen einer vorherigen Seite.
        /// </param>
        public void OnLeave(bool nextPage)
        {
            // Releases the player and shortcuts on every exit, in either direction.
            player.ReleasePlayer();

            RemoveShortCuts();

            // stop new disc information thread
            if (m_CdInfoRetrieveWorker != null)
                m_CdInfoRetrieveWorker.Cancel(true);

            // The copy job's rip pass points the tracks at its buffer files, which are deleted when
            // the user comes back, so the next OnEnter must read the disc again.
            if (AppInfo.Project is Classes.Projects.CopyAudioCDProject)
                m_lastValidDiscChecksum = 0;

            // Leaving backward discards the tracks and cover. Leaving forward keeps them and
            // stamps the album-level fields onto each checked track; unchecked tracks stay as they
            // are.
            IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
            if (nextPage == false)
            {
                // clear project tracks
                if (project != null)
                    project.Tracks.Clear();

                // clear cover
                coverImage.CoverArt = null;
            }

            // fill track tags with album information
            if (nextPage == true)
            {
                IAlbumInformation albumInfo = AppInfo.GetProjectAs<IAlbumInformation>();
                if (project != null && albumInfo != null)
                {
                    foreach (MusicTrack track in project.Tracks)
                        if (track.IsChecked)
                        {
                            track.Year = albumInfo.Year;
                            track.Album = albumInfo.AlbumName;
                            track.AlbumArtist = albumInfo.Artist;
                            track.Genre = albumInfo.Genre;

                            // The comment tag is overwritten on every checked track with this
                            // fixed text plus the application name.
                            track.Comment = "Ripped by " + Codeman.ApplicationName;

                            track.DiscNumber = albumInfo.DiscNumber;
                            track.IsCompilation = albumInfo.IsCompilation;
                        }
                }
            }
        }
        #endregion

        #region keyboard shortcuts

        /// <summary>
        /// Registers F2 for editing the selected track and Ctrl+A for checking all tracks. The
        /// command strings must match the cases in doExecuteShortCut.
        /// </summary>
        protected override void doInitShortCuts()
        {
            // Edit Track
            AddShortCut(new KeyGesture(Key.F2),
                "EditCurrent",
                Lang.@_("MusicStudio.Shortcut.EditCurrentTrack", "Edit the currently selected track."));

            // Select all
            AddShortCut(new KeyGesture(Key.A, ModifierKeys.Control, Lang.@_("MusicStudio.Shortcut.Key.Ctrl+A", "Ctrl+A")),
                "SelectAll",
                Lang.@_("MusicStudio.Shortcut.SelectAll", "Select all."));
        }
        protected override bool doExecuteShortCut(string sCommand)
        {
            switch (sCommand)
            {
                case "EditCurrent":
                    // SelectedIndex can be -1 while SelectedItems is not empty. In that case the
                    // index of the first selected item is looked up in Items.
                    int itemIndex = TrackListView.SelectedIndex;
                    if (itemIndex < 0 && TrackListView.SelectedItems.Count > 0)
                        itemIndex = TrackListView.Items.IndexOf(TrackListView.SelectedItems[0]);

                    if (itemIndex >= 0)
                    {
                        // The edit is queued rather than run inline, so the dialog opens after the
                        // shortcut handling has returned.
                        Dispatcher.BeginInvoke(new Action<int>((_index) =>
                        {
                            TrackListView_OnItemEdit(TrackListView, _index, null);
                        }), itemIndex);
                    }
                    // The shortcut counts as handled even when no track was selected and nothing
                    // opened.
                    return true;

                case "SelectAll":
                    // Passing null is fine here, because the click handler does not read its
                    // arguments.
                    SelectAllButton_Click(null, null);
                    return true;
            }
   
            // Unknown command strings report false.
            return false;
        }

        #endregion

        #region ICdInfoBackgroundWorkerListener Members

        /// <summary>
        /// Wird empfangen, wenn das im Hintergrund laufende Objekt, welches für das Auslesen der CD-Information zuständig ist,
        /// einen Log-Eintrag erstellen möchte.
        /// </summary>
        /// <param name="nLogLevel"></param>
        /// <param name="sComponent"></param>
        /// <param name="sText"></param>
        public void OnCdInfoLogEntry(LogLevel nLogLevel, string sComponent, string sText)
        {
            // A null or empty component falls back to a default prefix. Example: (INFO, "",
            // "done") logs "CdInfoRetriever: done".
            string sMessage = (sComponent != null && sComponent.Length > 0 ? sComponent : "CdInfoRetriever") + ": " + sText;
            switch (nLogLevel)
            {
                case LogLevel.DEBUG: log.Debug(sMessage); break;
                case LogLevel.INFO: log.Info(sMessage); break;
                case LogLevel.WARNING: log.Warning(sMessage); break;
                // Every level other than DEBUG, INFO and WARNING, including any error level, is
                // logged as an error.
                default: log.Error(sMessage); break;
            }
        }

        /// <summary>
        /// Wird empfangen, wenn das im Hintergrund laufende Objekt, welches für das Auslesen der CD-Information zuständig ist,
        /// fertig ist und das Ergebnis liefert.
        /// Eventuell muss das Ergebnis dem Benutzer auch noch zur Auswahl angeboten werden, falls mehrere Alben gefunden wurden.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="worker"></param>
        public void OnCdInfoFinished(Exception error, CdInfoBackgroundWorker worker)
        {
            // Logs the error as received from the worker, before the method may replace it with
            // its own "no results" or "canceled" exception.
            OnCdInfoLogEntry(LogLevel.DEBUG, "CdInfo", "Updating UI (" + ((error != null) ? error.ToString() : "no errors") + ")...");

            // Nothing from the worker is applied when it reported an error or when it is null; the
            // method then goes on to error-code handling, hiding progress and the UI update.
            if (worker != null && error == null)
            {
                // AudioCdInfo-Objekt holen
                m_CdInfoFromDisc = worker.getCdTextInfo();

                // we need to ask user which album he will rip to his hard disc...
                List<CdInfoBackgroundWorker.AudioCdInfo> foundDiscs = worker.ResultList;
                // With no result, the worker's updateUnknownTracks is called and a synthetic error
                // is set, which later suppresses the cover search but shows no message, because
                // the code stays 200.
                if (foundDiscs == null || foundDiscs.Count == 0)
                {
                    worker.updateUnknownTracks();
                    error = new Exception("No results found");
                }
                else
                {
                    CdInfoBackgroundWorker.AudioCdInfo info = null;

                    if (foundDiscs.Count == 1)
                    {
                        info = foundDiscs[0]; // we didn't need to ask user again...
                    }
                    else
                    {
                        // With several matches, the choice is made in a modal DiscSelectionDialog
                        // run synchronously on the UI thread. The selected id is used as an index
                        // into the same list. A dialog closed without confirmation yields null,
                        // and Invoke's object result is cast back with as.
                        info = Dispatcher.Invoke(new Func<List<CdInfoBackgroundWorker.AudioCdInfo>, CdInfoBackgroundWorker.AudioCdInfo>((_foundDiscs) =>
                        {
                            CdInfoBackgroundWorker.AudioCdInfo returnValue = null;

                            DiscSelectionDialog selectAlbumDialog = new DiscSelectionDialog(AppInfo.MainWindow, _foundDiscs);
                            if (selectAlbumDialog.HandleShowModal())
                                returnValue = _foundDiscs[selectAlbumDialog.SelectedAlbumId];

                            return returnValue;
                        }), foundDiscs) as CdInfoBackgroundWorker.AudioCdInfo;
                    }

                    if (info != null)
                    {
                        // The chosen album is applied through the worker. The genre is copied only
                        // when the project already has tracks, and setting RipAlbumGenre updates
                        // the genre list, the album info and the combo box.
                        worker.addAlbumInfo(info);

                        IMusicTracks tracklist = AppInfo.Project as IMusicTracks;
                        if (tracklist != null && tracklist.Tracks != null && tracklist.Tracks.Count > 0)
                            RipAlbumGenre = worker.RipAlbumGenre;
                    }
                    else
                    {
                        // Canceling the album choice is handled like an empty result:
                        // unknown-track handling plus a synthetic error.
                        worker.updateUnknownTracks();
                        error = new Exception("User canceled DiscSelectionDialog");
                    }
                }
            }

            // 200 means no server error to report; only values of 300 or more produce a message
            // below.
            int httpResponseCode = 200; // success

            // Prüfe auf HTTP-Fehler
            if (error != null)
            {
                // Accepts a Win32Exception either as the error itself or as its direct inner
                // exception.
                Win32Exception internetException = error as Win32Exception;

                // Try get inner exception
                if (internetException == null)
                    internetException = error.InnerException as Win32Exception;

                // The native error code is used as the HTTP status only when the message contains
                // "http" and the code is positive. Example: code 503 shows "Code: 503". Other
                // errors, including the synthetic ones above, keep 200 and show no message.
                if (internetException != null && internetException.Message.Contains("http") && internetException.NativeErrorCode > 0)
                    httpResponseCode = internetException.NativeErrorCode;
            }

            // Hide progress...
            HideProgress();

            // set track list player enabled/disabled
            Dispatcher.BeginInvoke(new Action<bool, int>((bool bSucceeded, int nHttpResponseCode) =>
            {
                // start drag and drop cover search
                if (bSucceeded)
                    startDragDropCoverSearch();

                // update checked track buttons
                updateCheckedTrackOption(TrackListView.Items.Count);

                // set first track active
                if (TrackListView.Items.Count > 0 && TrackListView.SelectedIndex < 0)
                {
                    // Runs inside the queued UI update. error == null was captured as bSucceeded,
                    // so the cover search starts only when an album was chosen. The track buttons
                    // are then refreshed, and the first track is selected and handed to the player
                    // if nothing is selected yet.
                    TrackListView.SelectedIndex = 0;

                    int itemIndex = TrackListView.SelectedIndex;
                    if (itemIndex >= 0 && player != null)
                        player.SetProjectTrack(itemIndex);
                }

                // show error...
                if (nHttpResponseCode >= 300)
                {
                    string sErrorMessage = Lang.@_("MusicStudio.Message.CddbRequestError.Text", "Could not search the disc information due to a temporary problem with the online database (Code: %ERROR_CODE%). Please try again later.");
                    // The placeholder in the localized text is replaced with the numeric code, so
                    // translations must keep %ERROR_CODE% for the code to appear.
                    sErrorMessage = sErrorMessage.Replace("%ERROR_CODE%", nHttpResponseCode.ToString());

                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                        Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
                        sErrorMessage,
                        false);
                }
            }), error == null, httpResponseCode);

            // cleanup
            m_CdInfoRetrieveWorker = null;
        }

        #endregion

        #region drag and drop cover search

        /// <summary>
        /// Offers a modal cover search after a successful lookup, if the application's features
        /// enable it and the project has both album info and tracks. A confirmed dialog without a
        /// chosen file shows a message; a chosen URI is passed on to updateTrackCoverArtwork.
        /// </summary>
        private void startDragDropCoverSearch()
        {
            // check features - the application may not support this feature
            if (!AppInfo.Features.HasDragAndDropCoverSearch)
                return;

            // build search term
            IAlbumInformation albuminfo = AppInfo.GetProjectAs<IAlbumInformation>();
            IMusicTracks tracklist = AppInfo.Project as IMusicTracks;
            if (albuminfo == null || tracklist == null)
                // no album information found!
                return;

            // show window
            AppInfo.MainWindow.Activate();
            AppInfo.MainWindow.Focus();

            // The search term is built as artist, a space, then album name, and trimmed. Example:
            // a null artist with album "Live" gives " Live" and then "Live"; both null gives "".
            string searchTerm = "";

            if (albuminfo.Artist != null)
                searchTerm += albuminfo.Artist;

            if (albuminfo.AlbumName != null)
                searchTerm += (" " + albuminfo.AlbumName);

            searchTerm = searchTerm.Trim();

            DragDropCoverSearchDialog dlg = new DragDropCoverSearchDialog(AppInfo.MainWindow, searchTerm);
            if (dlg.HandleShowModal())
            {
                string coverUri = dlg.CoverUriString;
                if (coverUri == null)
                {
                    // no file found...
                    MusicStudioMessagebox.ShowMessage(Utils.FindAnchestor<Window>(this, false),
                        Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang.@_("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.NoFileSelected", "Could not set cover artwork. Please try again and select a valid image file."),
                        false
                    );
                    return;
                }

                updateTrackCoverArtwork(coverUri);
            }

        }

        /// <summary>
        /// Converts the URI string, builds a front-cover artwork from it, and assigns it to the
        /// cover control only if IsOk. The assignment is direct on the UI thread and queued through
        /// BeginInvoke from any other thread. Any exception is logged at info level and leaves the
        /// cover unchanged.
        /// </summary>
        private void updateTrackCoverArtwork(string coverUri)
        {
            //Convert URI
            Peru.Uri coverUriObj = null;
            try
            {
                coverUriObj = Utils.PeruUriFromString(coverUri, false);

                if (coverUriObj != null)
                {
                    TrackCoverArtWork coverArtWork = new TrackCoverArtWork(coverUriObj, CoverArtWork.Types.COVERARTTYPE_FRONTCOVER);
                    // The URI object is disposed right after the artwork is constructed from it;
                    // the finally block disposes it again if it is still set.
                    coverUriObj.Dispose();

                    if (coverArtWork != null && coverArtWork.IsOk)
                    {
                        if (Dispatcher.CheckAccess())
                        {
                            coverImage.CoverArt = coverArtWork;
                        }
                        else
                        {
                            // important: thread safe access, because we are not in the same thread
                            Dispatcher.BeginInvoke(new Action<TrackCoverArtWork>((cover) =>
                            {
                                coverImage.CoverArt = cover;
                            }), coverArtWork);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Error on setting cover image from album info:");
                log.Exception(ex);
            }
            finally
            {
                if (coverUriObj != null)
                    coverUriObj.Dispose();
                coverUriObj = null;
            }
        }

        #endregion

        #region Button events

        /// <summary>
        /// Checks every list item and sets the two buttons directly instead of calling
        /// updateCheckedTrackOption. Each item is cast with as MusicTrack.
        /// </summary>
        private void SelectAllButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < TrackListView.Items.Count; ++i)
                (TrackListView.Items[i] as MusicTrack).IsChecked = true;

            // update checked track buttons
            DeselectAllButton.IsEnabled = true;
            SelectAllButton.IsEnabled = false;
        }

        /// <summary>
        /// Mirror of SelectAllButton_Click: unchecks every item and sets the buttons for the "none
        /// checked" state.
        /// </summary>
        private void DeselectAllButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < TrackListView.Items.Count; ++i)
                (TrackListView.Items[i] as MusicTrack).IsChecked = false;

            // update checked track buttons
            DeselectAllButton.IsEnabled = false;
            SelectAllButton.IsEnabled = true;
        }
        #endregion

        #region Show/Hide Progress

        /// <summary>
        /// Zeigt den Fortschrittsdialog an.
        /// </summary>
        /// <param name="text"></param>
        private void ShowProgress(string text)
        {
            // Dialog schon vorhanden? Das passiert, wenn die Methode zu schnell hintereinander aufgerufen wird, 
            // aber der Fortschrittsdialog aus irgendeinem Grund nicht sofort erstellt werden kann...
            if (m_progressWindow != null)
                return;

            // Buttons sperren
            AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
            // While the worker runs, the wizard's Next and Previous buttons and the help and home
            // buttons are disabled. HideProgress is the only place here that enables them again.
            AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
            AppInfo.IsHelpButtonEnabled = false;
            AppInfo.IsHomeButtonEnabled = false;

            // Dialog erstellen
            m_progressWindow = new ProgressWindow(AppInfo.MainWindow);
            // The window shows no percentage. Its abort link is routed to
            // m_progressWindow_AbortClick, and it stays registered in m_progressWindow until
            // HideProgress clears it.
            m_progressWindow.IsIndeterminate = true;
            m_progressWindow.Text = text;
            m_progressWindow.AbortClick += new EventHandler(m_progressWindow_AbortClick);
            m_progressWindow.CenterOnParent(AppInfo.MainWindow);
            m_progressWindow.ShowWindow();

            // Hintergrund verschwommen setzen
            AppInfo.MainWindow.BlurBackground();
        }

        /// <summary>
        /// Wird aufgerufen, wenn der Benutzer auf den Abbruch-Link im Fortschrittsdialog klickt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_progressWindow_AbortClick(object sender, EventArgs e)
        {
            // Ignores clicks when no worker exists or a cancellation is already pending, so
            // repeated clicks issue a single Cancel.
            if (m_CdInfoRetrieveWorker == null || m_CdInfoRetrieveWorker.CancellationPending)
                return;

            if (m_progressWindow != null)
            {
                m_progressWindow.HasHoverEffect = false;
                m_progressWindow.Text = Lang.@_("MusicStudio.Pages.RipAudioCDPage.ProgressText.AbortingPleaseWait", "Aborting. Please wait...");
            }

            // Cancel(false) here, while OnEnter and OnLeave pass true. The checksum is reset so
            // that re-entering the page starts a fresh lookup instead of keeping partial results.
            m_CdInfoRetrieveWorker.Cancel(false);
            m_lastValidDiscChecksum = 0;
        }

        /// <summary>
        /// Versteckt den Fortschrittsdialog.
        /// </summary>
        private void HideProgress()
        {
            // Returns early when no window is shown. Otherwise the teardown runs synchronously on
            // the UI thread, so m_progressWindow is already null, and CanLeave no longer blocks,
            // when this method returns to OnCdInfoFinished.
            if (m_progressWindow == null)
                return;

            Dispatcher.Invoke(new Action(() =>
            {
                m_progressWindow.HideWindow();

                // Hintergrund wieder entblurren
                AppInfo.MainWindow.RevertBackground();

                // Buttons freigeben
                AppInfo.Wizard.NavigationControl.NextButtonEnabled = true;
                AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = true;
                AppInfo.IsHelpButtonEnabled = true;
                AppInfo.IsHomeButtonEnabled = true;

                m_progressWindow = null;
            }));
        }

        #endregion

        /// <summary>
        /// Copies the cover control's current artwork to every project track, checked or not. An
        /// artwork whose IsOk is false is stored as null, so no track keeps an unusable cover.
        /// </summary>
        private void coverImage_CoverChanged(object sender, EventArgs e)
        {
            CoverImageControl coverControl = sender as CoverImageControl;
            if (coverControl == null)
                return;

            // Cover empfangen
            TrackCoverArtWork _Cover = coverControl.CoverArt;

            // ungültiges Cover entfernen
            if (_Cover != null && _Cover.IsOk == false)
                _Cover = null;

            // Cover dem Ripjob zuweisen
            IMusicTracks mtrack = AppInfo.GetProjectAs<IMusicTracks>();
            if (mtrack == null)
                return;

            foreach (MusicTrack track in mtrack.Tracks)
                track.FrontCover = _Cover;
        }

        /// <summary>
        /// Reads the artist back from the project's album info (via the Artist property) and writes
        /// it as album artist to all tracks. FireItSelfChanged then raises each track's change
        /// notification.
        /// </summary>
        private void ArtistTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            IMusicTracks tracks = AppInfo.GetProjectAs<IMusicTracks>();
            if (tracks == null)
                return;

            string artist = Artist;
            foreach (MusicTrack track in tracks.Tracks)
            {
                track.AlbumArtist = artist;
                track.FireItSelfChanged();
            }
        }

        /// <summary>
        /// Same as the artist handler, for the album name; every track is updated, not only the
        /// checked ones.
        /// </summary>
        private void AlbumNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            IMusicTracks tracks = AppInfo.GetProjectAs<IMusicTracks>();
            if (tracks == null)
                return;

            string album = AlbumName;
            foreach (MusicTrack track in tracks.Tracks)
            {
                track.Album = album;
                track.FireItSelfChanged();
            }
        }

        #region ICoverSearchDataProvider Members

        /// <summary>
        /// Returns "" when the project has no album info; otherwise it returns the stored artist,
        /// which may itself be null.
        /// </summary>
        public string Artist
        {
            get
            {
                IAlbumInformation albuminfo = AppInfo.GetProjectAs<IAlbumInformation>();
                if (albuminfo == null)
                    return "";
                return albuminfo.Artist;
            }
        }

        /// <summary>
        /// Same as Artist, for the album name.
        /// </summary>
        public string AlbumName
        {
            get
            {
                IAlbumInformation albuminfo = AppInfo.GetProjectAs<IAlbumInformation>();
                if (albuminfo == null)
                    return "";
                return albuminfo.AlbumName;
            }
        }
        #endregion

        private void GenreBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With Delete pressed, each highlighted item in the open list is passed to
            // GenreListHelper.DeleteGenreIfUserDefined, which decides whether to delete it. The
            // event is not marked handled, so the key also reaches the combo box.
            if (e.Key == Key.Delete)
            {
                // user want to delete selected items. Remove them if possible...
                foreach (string item in GenreBox.Items)
                {
                    ComboBoxItem comboboxitem = GenreBox.ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem;
                    if (comboboxitem != null && comboboxitem.IsHighlighted == true)
                        GenreListHelper.DeleteGenreIfUserDefined(item);
                }
            }
        }

        /// <summary>
        /// Öffnet den Einstellungsdialog des Files- und Foldername Generators sowie der Titelnummern.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExtendedSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            IExtendedProjectSettings extendedProject = AppInfo.GetProjectAs<IExtendedProjectSettings>();
            // Does nothing for projects without the interface or without extended settings.
            if (extendedProject == null || extendedProject.HasExtendedSettings == false)
                return;

            extendedProject.ShowExtendedSettingsDialog();
        }

        /// <summary>
        /// Startet den Dialog, der die Rücksetzung der Tags steuert.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetInformationButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog returns three independent choices, each applied only when set: restore
            // album fields, clear the cover, and restore the checked tracks.
            RipAudioCdResetInfoDialog dlg = new RipAudioCdResetInfoDialog(AppInfo.MainWindow);
            if (dlg.HandleShowModal())
            {
                if (dlg.ResetCdInformation)
                {
                    IAlbumInformation albumInfo = AppInfo.GetProjectAs<IAlbumInformation>();
                    // Without album info the method returns here, so a cover or track reset chosen
                    // in the same dialog is not applied either.
                    if (albumInfo == null)
                    {
                        log.Warning("Cannot reset disc information, because of an invalid project type.");
                        return;
                    }

                    // copy disc informations to the project
                    if (m_CdInfoFromDisc != null)
                    {
                        // Restores the album fields from the CD-Text read off the disc, not from
                        // the online result. Without it every field becomes "". Compilation is
                        // reset to false in both cases.
                        albumInfo.Artist = m_CdInfoFromDisc.Artist;
                        albumInfo.AlbumName = m_CdInfoFromDisc.AlbumName;
                        albumInfo.Genre = m_CdInfoFromDisc.Genre;
                        albumInfo.Year = m_CdInfoFromDisc.Year;
                        albumInfo.DiscNumber = m_CdInfoFromDisc.DiscNumber;
                        albumInfo.IsCompilation = false;
                    }
                    else
                    {
                        // insert dummy values
                        albumInfo.Artist = "";
                        albumInfo.AlbumName = "";
                        albumInfo.Genre = "";
                        albumInfo.Year = "";
                        albumInfo.DiscNumber = "";
                        albumInfo.IsCompilation = false;
                    }
                }

                // clear cover image
                if (dlg.ResetCoverImage)
                {
                    coverImage.CoverArt = null;
                }

                // copy album informations to selected tracks
                if (dlg.ResetSelectedTracks)
                {
                    // Without the track interface the method returns here. The album and cover
                    // resets above have already been applied by then.
                    IMusicTracks tracks = AppInfo.GetProjectAs<IMusicTracks>();
                    if (tracks == null)
                    {
                        log.Warning("Cannot reset track information, because of an invalid project type.");
                        return;
                    }

                    // Only checked tracks are reset. Numbers come from list position, so index 0
                    // becomes track 1 whatever number the track had before.
                    for (int i = 0; i < tracks.Tracks.Count; i++)
                    {
                        MusicTrack track = tracks.Tracks[i];
                        if (track == null || !track.IsChecked) // only selected tracks allowed
                            continue;

                        // update title information
                        track.SetTrackNumber(i + 1);

                        // Null-conditional access makes the comparison false when either value is
                        // null, so the else branch runs. Disc data is used only when the CD-Text
                        // has a track at this index.
                        if (m_CdInfoFromDisc?.Tracks?.Count > i)
                        {
                            TrackBase discTrackInfo = m_CdInfoFromDisc.Tracks[i];
                            track.Title = discTrackInfo.Title;
                            track.Album = discTrackInfo.Album;
                            track.Artist = discTrackInfo.Artist;
                            track.Lyricist = discTrackInfo.Lyricist;
                            track.Composer = discTrackInfo.Composer;
                        }
                        else
                        {
                            // no information available...
                            track.Title = Lang.@_("MusicStudio.RipAudioCDPage.Title", "Title %TRACKNUMBER%").Replace("%TRACKNUMBER%", track.TrackNumber ?? "");
                            // The default title inserts the track number just set. Example: index
                            // 4 gives track 5 and a title of "Title 5" in the default text. The
                            // other per-track fields are emptied.
                            track.Album = "";
                            track.Artist = "";
                            track.Lyricist = "";
                            track.Composer = "";
                        }

                        // update disc information
                        if (dlg.ResetCdInformation)
                        {
                            // Album-level tags are written to the track only when the album reset
                            // was also chosen, using the same CD-Text source as above or empty
                            // strings without one.
                            if (m_CdInfoFromDisc != null)
                            {
                                track.Genre = m_CdInfoFromDisc.Genre;
                                track.Year = m_CdInfoFromDisc.Year;
                                track.DiscNumber = m_CdInfoFromDisc.DiscNumber;
                            }
                            else
                            {
                                // no information available...
                                track.Genre = "";
                                track.Year = "";
                                track.DiscNumber = "";
                            }

                            track.IsCompilation = false;
                        }

                        // Raises the track's change notification once, after all its fields are
                        // set.
                        track.FireItSelfChanged();
                    }
                }
            }
        }
    }
}
