/*
 * The page places audio files on a multi-row timeline, lets the user edit them through
 * dialog-driven buttons and keyboard shortcuts, and passes the result on as track XML. Files come
 * from the Add button, drag and drop, or a project file opened by hand or automatically on entry.
 * A background worker loads them while a progress window blocks wizard navigation, and its
 * completion handler lays the new tracks end to end at the player marker. Each edit ends in
 * finishEdit, which records an undo point, redraws selections and calls
 * updateEditTracksPageDataContext; that call re-enables the buttons and rebuilds the player source
 * from the whole timeline. When the page is left forward, the same track XML goes to whichever
 * supported project type is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Pages.Editor.Dialogs;
using Peru;
using Range = MusicStudio.Classes.Editor.Range;
using Uri = Peru.Uri;
using Utils = MusicStudio.Classes.Utils;

namespace MusicStudio.Pages.Editor
{
	/// <summary>
	/// Multitrack editor page of "Edit audio files" and of Video-2-Music. The tracks are loaded into
	/// the editor rows, edited there, and handed to the project as track XML when the page is left
	/// forward.
	/// </summary>
	public partial class EditTracksPage : WizardPage
	{
		/// <summary>
		/// Picks which of two setups the constructor, openFile and the load completion handler
		/// apply. In Video2AudioMode the page holds a single row with one video and hides the
		/// project buttons.
		/// </summary>
		public enum DialogModeEnum
		{
			NormalEditorMode,
			Video2AudioMode
		}

		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Filter shared by the open and save project dialogs.
		/// </summary>
		private const string ProjectFileFilter = "MusicStudio project (*.amsproj)|*.amsproj";

		/// <summary>
		/// Fixed for the lifetime of the page.
		/// </summary>
		private readonly DialogModeEnum m_eDialogMode;
		/// <summary>
		/// A saved project (.amsproj) to open once the page is shown; cleared after use.
		/// </summary>
		private string m_sAutoOpenFile;
		/// <summary>
		/// The output name last taken from a loaded video; while the name is still this one, it
		/// follows the next video.
		/// </summary>
		private string m_sFilenameFromVideo;

		/// <summary>
		/// Non-null only while a load is shown as running. showProgress replaces it and
		/// hideProgress sets it back to null.
		/// </summary>
		private MusicStudio.Dialogs.ProgressWindow m_progressWindow;
		/// <summary>
		/// Set by the abort link or by closing the main window during a load. The progress callback
		/// returns its negation so the worker can stop, and showProgress resets it.
		/// </summary>
		private bool m_bAborted;
		/// <summary>
		/// Set when a close of the main window was cancelled because a load was running. The
		/// completion handler then calls Application.Current.Shutdown.
		/// </summary>
		private bool m_bShutDown;
		/// <summary>
		/// The running load worker, or null when none runs. MainWindow_Closing uses this to tell
		/// whether a load is in progress.
		/// </summary>
		private BackgroundWorkerEx m_loadItemsBackgroundWorker;
		/// <summary>
		/// One delegate instance is kept so that OnLeave removes exactly the handler that OnEntered
		/// added.
		/// </summary>
		private CancelEventHandler mainWindowClosing;
		/// <summary>
		/// Bound to the undo and redo buttons and to the cursor text box. Its CursorTimestamp is
		/// the value typed for the Enter shortcut.
		/// </summary>
		private EditTracksPageContextBase m_pDataContext;

		/// <summary>
		/// sAutoOpenFile is an optional saved project that OnEntered opens once, the first time the
		/// page is shown.
		/// </summary>
		public EditTracksPage(DialogModeEnum eDialogMode, string sAutoOpenFile = null)
		{
			InitializeComponent();

			m_eDialogMode = eDialogMode;
			m_sAutoOpenFile = sAutoOpenFile;
			HelpTopic = Constants.HelpTopic_EditTracksPage;

			if (m_eDialogMode == DialogModeEnum.Video2AudioMode)
			{
				PageTitle = Lang._("MusicStudio.Editor.EditTracksPage.Video2Audio.Title", "Select the video whose audio you want to save");
				// One video at a time: a new file replaces the loaded one.
				TracksEditor.Control.OnlySingleRow = true;
				ProjectButtonsPanel.Visibility = Visibility.Collapsed;
			}
			else
			{
				PageTitle = Lang._("MusicStudio.Editor.EditTracksPage.Title", "Edit your audio files");
			}

			TracksEditor.AllowDrop = true;
			TracksEditor.Drop += TracksEditor_Drop;

			// The player starts without a source. The updateEditTracksPageDataContext call at the
			// end of the constructor builds the first one, from an empty timeline.
			Player.AudioSource = null;
			Player.SetTitleAndAlbumVisibility(false);
			Player.DoAllowTracklistNavigation = false;
			Player.DoAllowRepeatSection = true;
			Player.SetTitleAndAlbum(null, null);
			Player.PlayerPosition += Player_PlayerPosition;
			Player.PlayButtonClick += Player_PlayButtonClick;
			Player.RepeatSectionButtonClick += Player_RepeatSectionButtonClick;

			TracksEditor.PropertyChanged += TracksEditor_PropertyChanged;

			mainWindowClosing = MainWindow_Closing;

			m_pDataContext = new EditTracksPageContextBase();
			UndoButton.DataContext = m_pDataContext;
			RedoButton.DataContext = m_pDataContext;
			SetCursorText.DataContext = m_pDataContext;

			// Sets the initial button states, which are all disabled while no track exists, and
			// builds the first player source.
			updateEditTracksPageDataContext();
		}

		#region player

		private bool Player_PlayButtonClick(MusicStudio.Controls.Player sender)
		{
			// Playback starts at the position the editor reports instead of where the player last
			// stood.
			Player.PlayStartOffset = TracksEditor.Control.GetPlaybackStartPosition();
			return true;
		}

		private bool Player_RepeatSectionButtonClick(MusicStudio.Controls.Player sender)
		{
			TracksEditor.Control.OnRepeatSectionButtonClick();
			return true;
		}

		/// <summary>
		/// Position callback from the player. It moves the editor's marker while playing, or when a
		/// seek changed the position while not playing. When the marker passes the loop end and the
		/// player is not paused, playback jumps back to the loop start; this is how section repeat
		/// works.
		/// </summary>
		private void Player_PlayerPosition(MusicStudio.Controls.Player sender, double fCurrentPosition, double fDuration)
		{
			Interop.Player.PlayerState eState = Player.LastEventPlayerState;
			// Outside playback, the marker is only written when the position really differs, so
			// repeated identical callbacks cause no redraw.
			if (eState == Interop.Player.PlayerState.PLAYING || !Utils.IsDoubleEqual(TracksEditor.Control.PlayerMarker, fCurrentPosition))
			{
				TracksEditor.Control.PlayerMarker = fCurrentPosition;
				if (eState != Interop.Player.PlayerState.PAUSED && TracksEditor.Control.PlayerMarkerReachedPlaybackLoopEnd())
				{
					Player.SkipToTime(TracksEditor.Control.GetPlaybackLoopStartPosition());
				}
			}
		}

		/// <summary>
		/// Rebuilds the player source from the whole timeline, which stops a running playback.
		/// </summary>
		private void updateAudioSource()
		{
			// The source always spans the whole timeline, not just the selection.
			string sXml = TrackXmlWriter.createXmlFromTracklist(TracksEditor.TrackManager.CreateTrackList(false));
			Interop.Classes.AudioSource oSrc = new Interop.Classes.AudioSource(sXml, 44100, 2, 2);
			// The shared player lock makes stopping and swapping the source one step for any other
			// code that uses the same lock.
			lock (AppInfo.PlayerLock)
			{
				Player.Stop();
				Player.AudioSource = oSrc;
			}
		}

		#endregion

		#region editing

		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			openFile();
		}

		private void TracksEditor_Drop(object sender, DragEventArgs e)
		{
			// Non-file drags are left unhandled so other handlers can still see them.
			if (!e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				return;
			}
			e.Handled = true;

			string[] aFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (aFiles != null && aFiles.Length > 0)
			{
				// Dropped files are inserted at the player marker with no fades, the same way as
				// files picked in openFile.
				loadTrack(new List<string>(aFiles), TracksEditor.Control.PlayerMarker, 0, 0);
			}
		}

		private void CutButton_Click(object sender, RoutedEventArgs e)
		{
			// Cut changes the timeline, so it gets an undo point. Copy below only refreshes the
			// page so that Paste becomes enabled.
			TracksEditor.Cut();
			finishEdit();
		}

		private void CopyButton_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.Copy();
			updateEditTracksPageDataContext();
		}

		private void PasteButton_Click(object sender, RoutedEventArgs e)
		{
			// Paste returns false when nothing was inserted, and then no undo point is made.
			if (TracksEditor.Paste())
			{
				finishEdit();
			}
		}

		/// <summary>
		/// Deletes the selected range from the selected tracks, or the selected tracks as a whole
		/// when no range is selected.
		/// </summary>
		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			List<Track> tracks = getSelectedTracks();
			// A null result means nothing is selected; getSelectedTracks has already told the
			// user.
			if (tracks == null)
			{
				return;
			}

			EditableRange range = TracksEditor.Control.GetSelectionRange();
			// A point selection deletes the selected tracks as a whole. A real range cuts only
			// that span out of them.
			if (range.IsPoint)
			{
				foreach (Track track in tracks)
				{
					TracksEditor.TrackManager.DeleteTrack(track);
				}
			}
			else
			{
				// Each affected row is passed once. For example, two tracks on row 1 and one on
				// row 3 give [1, 3].
				List<int> rows = tracks.Select(t => TracksEditor.TrackManager.GetRowOf(t)).Distinct().ToList();
				TracksEditor.TrackManager.DeleteSelection(tracks, new Range(range.From, range.To), rows, false);
			}
			finishEdit();
		}

		private void VolumeButton_Click(object sender, RoutedEventArgs e)
		{
			List<Track> tracks = getSelectedTracks();
			if (tracks == null)
			{
				return;
			}

			// 100 % keeps the volume; up to 200 % amplifies.
			ChangeVolumeDialog dlg = new ChangeVolumeDialog(200);
			dlg.VolumeFactor = 100;
			if (!dlg.HandleShowModal())
			{
				return;
			}

			foreach (Track track in tracks)
			{
				// The same factor at both ends gives a constant gain over the edit range. For
				// example, 150 % gives 1.5 at the start and 1.5 at the end.
				TracksEditor.TrackManager.FadeSelection(track, getEditRange(track), dlg.VolumeFactor / 100.0, dlg.VolumeFactor / 100.0);
			}
			finishEdit();
		}

		/// <summary>
		/// Fades the selected range from the start to the end volume (in percent).
		/// </summary>
		private void FadeButton_Click(object sender, RoutedEventArgs e)
		{
			List<Track> tracks = getSelectedTracks();
			if (tracks == null)
			{
				return;
			}

			FadeInOutFactorDialog dlg = new FadeInOutFactorDialog();
			// The defaults 0 and 100 describe a fade-in, from factor 0.0 to 1.0 across the
			// selected range of each track.
			dlg.FadeInFactor = 0;
			dlg.FadeOutFactor = 100;
			if (!dlg.HandleShowModal())
			{
				return;
			}

			foreach (Track track in tracks)
			{
				TracksEditor.TrackManager.FadeSelection(track, getEditRange(track), dlg.FadeInFactor / 100.0, dlg.FadeOutFactor / 100.0);
			}
			finishEdit();
		}

		/// <summary>
		/// Fades the selected tracks in at their start and out at their end.
		/// </summary>
		private void FadeInOutButton_Click(object sender, RoutedEventArgs e)
		{
			List<Track> tracks = getSelectedTracks();
			if (tracks == null)
			{
				return;
			}

			FadeInOutTimeDialog dlg = new FadeInOutTimeDialog();
			if (!dlg.HandleShowModal())
			{
				return;
			}

			foreach (Track track in tracks)
			{
				// addFades only adds modifiers; fade modifiers already on the track stay in place.
				addFades(track, dlg.FadeInDuration, dlg.FadeOutDuration);
			}
			finishEdit();
		}

		private void PitchButton_Click(object sender, RoutedEventArgs e)
		{
			List<Track> tracks = getSelectedTracks();
			if (tracks == null)
			{
				return;
			}

			// The dialog is initialised from the first selected track, and its result is applied
			// to every selected track.
			ChangePitchDialog dlg = new ChangePitchDialog(tracks[0]);
			if (!dlg.HandleShowModal())
			{
				return;
			}

			foreach (Track track in tracks)
			{
				// Any old pitch modifier is removed first, so a track keeps at most one. When
				// isChangedSpeedOrPitchFactor rejects the new factor, none is added, which resets
				// the pitch.
				track.RemoveAllModifierOfType(typeof(TrackModifierPitch));
				if (Track.isChangedSpeedOrPitchFactor(dlg.PitchFactor))
				{
					track.TrackModifier.Add(TrackModifierPitch.createPitchModifier(dlg.PitchFactor, track));
				}
			}
			finishEdit();
		}

		/// <summary>
		/// Speed changes speed and pitch together; Tempo keeps the pitch.
		/// </summary>
		private void SpeedButton_Click(object sender, RoutedEventArgs e)
		{
			List<Track> tracks = getSelectedTracks();
			if (tracks == null)
			{
				return;
			}

			// The Speed and Tempo buttons share this handler; the sender tells them apart.
			bool bTempo = (sender == TempoButton);
			ChangeSpeedDialog dlg = new ChangeSpeedDialog(tracks[0], bTempo);
			if (!dlg.HandleShowModal())
			{
				return;
			}

			foreach (Track track in tracks)
			{
				// The old factor is read before the change so that HandleTrackSpeedChanged can
				// adjust the track for the new length.
				double fOldSpeedFactor = track.SpeedFactor;
				ITrackModifierSpeed modifier = bTempo ? (ITrackModifierSpeed)track.GetFirstTrackModifierOfType<TrackModifierTempo>() : track.GetFirstTrackModifierOfType<TrackModifierSpeed>();
				// An existing Tempo or Speed modifier is reused. Otherwise a new one is created
				// with factor 1, added to the track, and then given the dialog's factor.
				if (modifier == null)
				{
					modifier = bTempo ? (ITrackModifierSpeed)TrackModifierTempo.createSpeedModifier(1, track) : TrackModifierSpeed.createSpeedModifier(1, track);
					track.TrackModifier.Add(modifier);
				}
				modifier.SpeedFactor = dlg.SpeedFactor;
				TracksEditor.TrackManager.HandleTrackSpeedChanged(track, fOldSpeedFactor);
				// The speed modifier keeps spanning the whole (now longer or shorter) track.
				modifier.Timestamp = track.SourceStartTime;
				modifier.Duration = track.Duration;
			}
			finishEdit();
		}

		private void EqualizerButton_Click(object sender, RoutedEventArgs e)
		{
			List<Track> tracks = getSelectedTracks();
			if (tracks == null)
			{
				return;
			}

			EqualizerDialog dlg = new EqualizerDialog(tracks[0], Constants.HelpTopic_EqualizerDialog);
			if (!dlg.HandleShowModal())
			{
				return;
			}

			foreach (Track track in tracks)
			{
				track.RemoveAllModifierOfType(typeof(TrackModifierEqualizer));
				// Each track gets its own clone, so the tracks never share one modifier instance.
				// The clone spans the whole track.
				ITrackModifier equalizer = (ITrackModifier)dlg.SelectedEqualizer.Clone();
				equalizer.Timestamp = track.SourceStartTime;
				equalizer.Duration = track.Duration;
				track.TrackModifier.Add(equalizer);
			}
			finishEdit();
		}

		/// <summary>
		/// Inserts silence at the player marker into the first selected track's row.
		/// </summary>
		private void SilenceButton_Click(object sender, RoutedEventArgs e)
		{
			List<Track> tracks = getSelectedTracks();
			if (tracks == null)
			{
				return;
			}

			SimpleSliderDialog dlg = new SimpleSliderDialog();
			// Cancel, or a duration of zero or less, leaves the timeline unchanged and makes no
			// undo point.
			if (!dlg.HandleShowModal() || dlg.Duration <= 0)
			{
				return;
			}

			// Silence goes only into the first selected track, even when several tracks are
			// selected.
			TracksEditor.TrackManager.InsertSilence(tracks[0], TracksEditor.Control.PlayerMarker, dlg.Duration);
			finishEdit();
		}

		/// <summary>
		/// The tracks an edit works on; null (after telling the user) when none is selected.
		/// </summary>
		private List<Track> getSelectedTracks()
		{
			// A copy of the selection, so later changes to the editor's selection do not alter the
			// list that is being edited.
			List<Track> tracks = new List<Track>(TracksEditor.Control.SelectedTracks);
			if (tracks.Count == 0)
			{
				MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.EditTracksPage.Message.NoTrackSelected.Text", "Please select a track first."));
				return null;
			}
			return tracks;
		}

		/// <summary>
		/// The selected range within the track, or the whole track when only a point is selected.
		/// </summary>
		private Range getEditRange(Track track)
		{
			EditableRange range = TracksEditor.Control.GetSelectionRange();
			if (range.IsPoint)
			{
				return new Range(track.TrackStart, track.TrackEnd);
			}
			// Clamps the selection to the track. For example, a selection of 5–20 s on a track
			// spanning 10–30 s gives 10–20 s.
			return new Range(Math.Max(range.From, track.TrackStart), Math.Min(range.To, track.TrackEnd));
		}

		private static void addFades(Track track, double fFadeInDuration, double fFadeOutDuration)
		{
			if (fFadeInDuration > 0)
			{
				// Fade lengths are capped at the track length; a 5 s fade on a 3 s track becomes 3
				// s. A duration of zero or less adds no fade.
				track.TrackModifier.Add(TrackModifierFade.createFadeInModifier(Math.Min(fFadeInDuration, track.Duration), track));
			}
			if (fFadeOutDuration > 0)
			{
				track.TrackModifier.Add(TrackModifierFade.createFadeOutModifier(Math.Min(fFadeOutDuration, track.Duration), track));
			}
		}

		/// <summary>
		/// Every change of the timeline becomes an undo point.
		/// </summary>
		private void finishEdit()
		{
			// The undo point is taken before the selection redraw and the page refresh. Undo and
			// Redo below skip this step so they do not add undo points of their own.
			TracksEditor.TrackManager.CreateUndoPoint();
			TracksEditor.Control.UpdateSelections();
			updateEditTracksPageDataContext();
		}

		private void editUndo_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.TrackManager.Undo();
			TracksEditor.Control.UpdateSelections();
			updateEditTracksPageDataContext();
		}

		private void editRedo_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.TrackManager.Redo();
			TracksEditor.Control.UpdateSelections();
			updateEditTracksPageDataContext();
		}

		private void ZoomInButton_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.Control.ZoomIn();
		}

		private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.Control.ZoomOut();
		}

		private void ZoomAllButton_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.Control.ZoomAll();
		}

		/// <summary>
		/// Used by the Enter shortcut. A time within the timeline moves both the selection point
		/// and the player marker there. A larger time moves the cursor to the end and writes the
		/// end position back into the text box.
		/// </summary>
		private void setCursorToEnteredTimeStamp()
		{
			if (m_pDataContext.CursorTimestamp <= TracksEditor.Control.GetMaxDuration())
			{
				EditableRange range = TracksEditor.Control.GetSelectionRange();
				TracksEditor.Control.SetSelectionRange(new EditableRange(m_pDataContext.CursorTimestamp, range.RestrictedToPoint));
				TracksEditor.Control.PlayerMarker = m_pDataContext.CursorTimestamp;
			}
			else
			{
				TracksEditor.Control.SetCursorToEnd();
				m_pDataContext.CursorTimestamp = TracksEditor.Control.GetSelectionRange().From;
			}
		}

		private void TracksEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only selection changes trigger a refresh here. Each refresh rebuilds the player
			// source, so it also stops a running playback.
			if (e.PropertyName.Equals(EditTracksEditor.SelectionRangePropertyName))
			{
				updateEditTracksPageDataContext();
			}
		}

		private void updateEditTracksPageDataContext()
		{
			// All edit buttons and the cursor box are enabled only while at least one track
			// exists. Paste instead follows whether the editor can paste.
			bool bHasTracks = TracksEditor.TrackManager.TrackCount() > 0;
			foreach (UIElement element in new UIElement[] { SaveProjectButton, CutButton, CopyButton, DeleteButton, ZoomInButton, ZoomOutButton, ZoomAllButton,
				VolumeButton, FadeButton, FadeInOutButton, PitchButton, SpeedButton, TempoButton, EqualizerButton, SilenceButton, SetCursorText })
			{
				element.IsEnabled = bHasTracks;
			}
			PasteButton.IsEnabled = TracksEditor.CanPaste;

			m_pDataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndo;
			m_pDataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedo;
			m_pDataContext.CursorTimestamp = TracksEditor.Control.GetSelectionRange().From;

			// Runs on every refresh, so the player always plays the current timeline.
			updateAudioSource();
		}

		#endregion

		#region files and projects

		private void openFile()
		{
			System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
			// Several files may be picked only in normal mode; Video2Audio takes one file.
			ofd.Multiselect = (m_eDialogMode == DialogModeEnum.NormalEditorMode);
			ofd.Filter = Utils.makeFilterStringForDialog(m_eDialogMode == DialogModeEnum.Video2AudioMode, m_eDialogMode == DialogModeEnum.NormalEditorMode, false);

			// The last used folder is remembered and offered again, but only while that folder
			// still exists.
			string sLastPath = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, string.Empty);
			if (!string.IsNullOrWhiteSpace(sLastPath) && Peru.System.FolderExists(Utils.PeruUriFromString(sLastPath)))
			{
				ofd.InitialDirectory = Pathes.UriToNativePath(Utils.PeruUriFromString(sLastPath));
			}

			if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK && ofd.FileNames.Length > 0)
			{
				// The stored folder is the parent of the first chosen file.
				Uri parentFolder = Pathes.NativePathToUri(ofd.FileNames[0]).ParentFolderURI;
				if (parentFolder != null)
				{
					AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, parentFolder.ToString());
				}

				loadTrack(new List<string>(ofd.FileNames), TracksEditor.Control.PlayerMarker, 0, 0);
			}
			ofd.Dispose();
		}

		private void OpenProjectButton_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
			ofd.Filter = ProjectFileFilter;
			if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				openProjectFile(ofd.FileName);
			}
			ofd.Dispose();
		}

		/// <summary>
		/// Writes the timeline (tracks, rows and modifiers) as a project file.
		/// </summary>
		private void SaveProjectButton_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
			sfd.Filter = ProjectFileFilter;
			if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					// A failed write is logged and reported to the user. The dialog is disposed in
					// either case.
					System.IO.File.WriteAllText(sfd.FileName, TrackXmlWriter.createXmlFromTrackManager(TracksEditor.TrackManager));
				}
				catch (Exception ex)
				{
					log.Exception(ex);
					MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.EditTracksPage.Message.ProjectNotSaved.Text", "The project could not be saved."));
				}
			}
			sfd.Dispose();
		}

		private void openProjectFile(string sFile)
		{
			System.Collections.ObjectModel.ObservableCollection<System.Collections.ObjectModel.ObservableCollection<Track>> rows = null;
			try
			{
				// A read or parse failure is logged, leaves rows null, and ends in the message
				// below, which shows the file path.
				rows = TrackXmlWriter.readTrackManagerFromXml(System.IO.File.ReadAllText(sFile));
			}
			catch (Exception ex)
			{
				log.Exception(ex);
			}

			if (rows == null)
			{
				MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Caption", "Could not open files"), sFile);
				return;
			}

			// An opened project replaces the whole timeline instead of being added to it.
			TracksEditor.TrackManager.ClearRows();
			TracksEditor.TrackManager.LoadManagerRowListFromSavedProject(rows);
			if (TracksEditor.TrackManager.TrackCount() > 0 && AppInfo.Project != null)
			{
				// The project's CloseAppWithoutMessage flag is cleared once the timeline holds
				// tracks. The load completion handler does the same.
				AppInfo.Project.CloseAppWithoutMessage = false;
			}
			TracksEditor.Control.ZoomAll();
			// Zooming to fit comes before finishEdit, so the loaded project becomes an undo point.
			finishEdit();
		}

		/// <summary>
		/// Loads the files on a background worker; they are placed at fInsertPosition.
		/// </summary>
		private void loadTrack(List<string> tracks, double fInsertPosition, double fFadeInDuration, double fFadeOutDuration)
		{
			// The progress window is shown, and navigation disabled, before the worker starts.
			// Storing the worker lets MainWindow_Closing cancel it.
			showProgress();

			LoadItemsBackgroundWorker worker = new LoadItemsBackgroundWorker();
			worker.OnReportProgress += worker_loadItemsBackgroundProgress;
			worker.RunWorkerCompleted += worker_loadItemsBackgroundCompleted;
			m_loadItemsBackgroundWorker = worker;
			worker.startAsync(tracks, fInsertPosition, fFadeInDuration, fFadeOutDuration);
		}

		private void worker_loadItemsBackgroundCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A close of the main window was held back during the load. Shutdown is requested now,
			// and the rest of this handler still runs.
			if (m_bShutDown)
			{
				Application.Current.Shutdown();
			}

			// A cancelled load adds no tracks, but the progress window is still hidden below.
			if (!e.Cancelled)
			{
				LoadItemsBackgroundWorker.WorkerResult oResult = (LoadItemsBackgroundWorker.WorkerResult)e.Result;
				if (oResult.ErrorUris != null && oResult.ErrorUris.Count > 0)
				{
					// At most six failed file names are listed in the message.
					string sFiles = string.Join("\n", oResult.ErrorUris.Take(6).Select(s => Util.GetFilenameFromUriWithoutQuotes(Utils.PeruUriFromString(s))));
					string sMessage = Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Message2", "Error loading:\n%FILES%\nPlease install a codec and restart the application.").Replace("%FILES%", sFiles);
					MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Caption", "Could not open files"), sMessage);
				}

				// Read before any track is added, so that the zoom below only happens on the first
				// load.
				bool bWasEmpty = (TracksEditor.TrackManager.TrackCount() == 0);
				if (m_eDialogMode == DialogModeEnum.Video2AudioMode && oResult.Tracks.Count > 0)
				{
					TracksEditor.TrackManager.ClearRows();
					// In Video2Audio mode the timeline is cleared and only the last loaded track
					// is kept, placed at 0. For example, 3 loaded tracks are reduced by
					// RemoveRange(0, 2) to the third one.
					oResult.Tracks.RemoveRange(0, oResult.Tracks.Count - 1);
					oResult.InsertPosition = 0;
				}

				// The files follow each other from the insert position on.
				double fPosition = oResult.InsertPosition;
				foreach (Track track in oResult.Tracks)
				{
					track.TrackStart = fPosition;
					addFades(track, oResult.FadeInDuration, oResult.FadeOutDuration);
					TracksEditor.TrackManager.AddTrack(track);
					// The first track starts at the insert position, and each next one starts at
					// the previous track's TrackEnd.
					fPosition = track.TrackEnd;
				}

				if (TracksEditor.TrackManager.TrackCount() > 0 && AppInfo.Project != null)
				{
					AppInfo.Project.CloseAppWithoutMessage = false;
				}

				// The audio of a video is saved under the video's name unless one was entered.
				ISelectedFilename pSelectedFilename = AppInfo.GetProjectAs<ISelectedFilename>();
				if (m_eDialogMode == DialogModeEnum.Video2AudioMode && oResult.Tracks.Count > 0 && pSelectedFilename != null
					&& (string.IsNullOrEmpty(pSelectedFilename.Filename) || pSelectedFilename.Filename == m_sFilenameFromVideo))
				{
					// The name is remembered so that a later video replaces it only while the user
					// has not typed a different one.
					m_sFilenameFromVideo = Pathes.GetFileNameWithoutExtension(oResult.Tracks[0].Uri);
					pSelectedFilename.Filename = m_sFilenameFromVideo;
				}

				// Zoom to fit happens on the first load and for every video, but not when files
				// are added to an existing timeline.
				if (bWasEmpty || m_eDialogMode == DialogModeEnum.Video2AudioMode)
				{
					TracksEditor.Control.ZoomAll();
				}
				finishEdit();
			}

			hideProgress();
			// Null tells MainWindow_Closing that no load is running any more.
			m_loadItemsBackgroundWorker = null;
		}

		/// <summary>
		/// Progress callback from the worker; the UI update is queued through
		/// Dispatcher.BeginInvoke. fProgress is scaled by the window's Maximum. A false return asks
		/// the worker to stop, which happens once m_bAborted is set.
		/// </summary>
		public bool worker_loadItemsBackgroundProgress(Uri uri, double fProgress)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (m_progressWindow != null)
				{
					m_progressWindow.Progress = m_progressWindow.Maximum * fProgress;
				}
			}));

			return !m_bAborted;
		}

		/// <summary>
		/// Closing the main window during a load is cancelled. The abort and shutdown flags are set
		/// and the worker is cancelled; the completion handler then calls Shutdown.
		/// </summary>
		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			if (m_loadItemsBackgroundWorker == null)
			{
				return;
			}

			e.Cancel = true;
			m_bShutDown = true;
			m_bAborted = true;
			m_loadItemsBackgroundWorker.CancelAsync();
		}

		private void showProgress()
		{
			// When a progress window is already shown, it is replaced without blurring the
			// background a second time.
			bool bBlurBackground = true;
			if (m_progressWindow != null)
			{
				bBlurBackground = false;
				m_progressWindow.HideWindow();
			}

			m_progressWindow = new MusicStudio.Dialogs.ProgressWindow(AppInfo.MainWindow);
			// Wizard navigation, help and home stay disabled until hideProgress.
			AppInfo.Wizard.NavigationControl.NextButtonEnabled = false;
			AppInfo.Wizard.NavigationControl.PreviousButtonEnabled = false;
			AppInfo.IsHelpButtonEnabled = false;
			AppInfo.IsHomeButtonEnabled = false;

			m_progressWindow.IsIndeterminate = false;
			m_progressWindow.Text = Lang._("MusicStudio.Pages.Editor.ProgressWindow.Abortlabel", "Click here to abort");
			// The abort link only sets the flag; the worker learns of it from the return value of
			// the progress callback.
			m_progressWindow.AbortClick += (s, e) => m_bAborted = true;
			m_progressWindow.CenterOnParent(AppInfo.MainWindow);
			m_progressWindow.ShowWindow();

			if (bBlurBackground)
			{
				AppInfo.MainWindow.BlurBackground();
			}
			// Reset after the window is set up, so a previous abort does not carry over into this
			// load.
			m_bAborted = false;
		}

		private void hideProgress()
		{
			// Returns early when no progress window is shown, so this may be called when nothing
			// was shown.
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
		/// The command names given here are the strings that doExecuteShortCut switches on.
		/// </summary>
		protected override void doInitShortCuts()
		{
			AddShortCut(new KeyGesture(Key.Home, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.Home", "Home")), "Home", Lang._("MusicStudio.Shortcut.Editor.Home", "Moves the selection marker to start."));
			AddShortCut(new KeyGesture(Key.End, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.End", "End")), "End", Lang._("MusicStudio.Shortcut.Editor.End", "Moves the selection marker to end."));
			AddShortCut(new KeyGesture(Key.Enter, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.Enter", "Enter")), "SetCursorTimestamp", Lang._("MusicStudio.Shortcut.Editor.SetCursorTimestamp", "Moves the selection marker to the time index you entered in the text box below the editor."));
			AddShortCut(new KeyGesture(Key.Z, ModifierKeys.Control, Lang._("MusicStudio.Shortcut.Key.Ctrl+Z", "Ctrl+Z")), "Undo", Lang._("MusicStudio.Shortcut.Undo", "Undo the last action."));
			AddShortCut(new KeyGesture(Key.Y, ModifierKeys.Control, Lang._("MusicStudio.Shortcut.Key.Ctrl+Y", "Ctrl+Y")), "Redo", Lang._("MusicStudio.Shortcut.Redo", "Repeat the last undone action."));
			AddShortCut(new KeyGesture(Key.X, ModifierKeys.Control, Lang._("MusicStudio.Shortcut.Key.Ctrl+X", "Ctrl+X")), "Cut", Lang._("MusicStudio.Shortcut.Editor.Cut", "Cuts the selection to the clipboard."));
			AddShortCut(new KeyGesture(Key.C, ModifierKeys.Control, Lang._("MusicStudio.Shortcut.Key.Ctrl+C", "Ctrl+C")), "Copy", Lang._("MusicStudio.Shortcut.Editor.Copy", "Copies the selection to the clipboard."));
			AddShortCut(new KeyGesture(Key.V, ModifierKeys.Control, Lang._("MusicStudio.Shortcut.Key.Ctrl+V", "Ctrl+V")), "Paste", Lang._("MusicStudio.Shortcut.Editor.Paste", "Inserts the clipboard at the player marker."));
			AddShortCut(new KeyGesture(Key.Delete, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.Delete", "Del")), "Delete", Lang._("MusicStudio.Shortcut.Editor.Delete", "Deletes the selection."));
		}

		protected override bool doExecuteShortCut(string sCommand)
		{
			// Commands that were not registered are reported as not handled.
			if (!isRegisteredShortCutCommand(sCommand))
			{
				return false;
			}

			bool bHasTracks = TracksEditor.TrackManager.TrackCount() > 0;
			switch (sCommand)
			{
				case "Home": TracksEditor.Control.SetCursortToHome(); break;
				case "End": TracksEditor.Control.SetCursorToEnd(); break;
				case "SetCursorTimestamp":
					// Focus is moved off the text box first, then the entered time is applied,
					// then focus is put back on the text box.
					InsertFileButton.Focus();
					setCursorToEnteredTimeStamp();
					SetCursorText.Focus();
					break;
				case "Undo": editUndo_Click(null, null); break;
				case "Redo": editRedo_Click(null, null); break;
				// Cut, Copy and Delete run only while tracks exist, the same condition that
				// enables their buttons.
				case "Cut": if (bHasTracks) CutButton_Click(null, null); break;
				case "Copy": if (bHasTracks) CopyButton_Click(null, null); break;
				case "Paste": PasteButton_Click(null, null); break;
				case "Delete": if (bHasTracks) DeleteButton_Click(null, null); break;
				default:
					return base.doExecuteShortCut(sCommand);
			}
			return true;
		}

		#endregion

		#region IWizardPage

		/// <summary>
		/// Leaving forward requires at least one track; leaving backward depends only on the base
		/// class.
		/// </summary>
		public override bool CanLeavePage(bool nextPage)
		{
			if (!base.CanLeavePage(nextPage))
			{
				return false;
			}

			if (nextPage && TracksEditor.TrackManager.TrackCount() == 0)
			{
				MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.EditTracksPage.Message.NoTracks.Text", "Please add the files you want to edit."));
				return false;
			}

			return true;
		}

		public override void OnEntered(bool nextPage)
		{
			base.OnEntered(nextPage);

			// The closing handler is added on each entry and removed in OnLeave, so it is active
			// only while the page is shown.
			AppInfo.MainWindow.MainWindowClosing += mainWindowClosing;

			if (!string.IsNullOrEmpty(m_sAutoOpenFile))
			{
				string sFile = m_sAutoOpenFile;
				// The field is cleared before opening, so the project is opened only on the first
				// entry.
				m_sAutoOpenFile = null;
				openProjectFile(sFile);
			}
		}

		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			// The player is released and its source cleared under the player lock. This happens on
			// both directions of leaving.
			Player.ReleasePlayer();
			lock (AppInfo.PlayerLock)
			{
				Player.AudioSource = null;
			}
			AppInfo.MainWindow.MainWindowClosing -= mainWindowClosing;

			if (!nextPage)
			{
				return;
			}

			// The same XML goes to whichever of the two project types is active; only
			// EditTracksProject also gets the file-tag source.
			string sTrackXml = TrackXmlWriter.createXmlFromTrackManager(TracksEditor.TrackManager);
			EditTracksProject editProject = AppInfo.GetProjectAs<EditTracksProject>();
			if (editProject != null)
			{
				editProject.TrackXml = sTrackXml;
				editProject.SourceUriForFileTags = TracksEditor.TrackManager.GetFileTagSourceUri();
			}

			Video2MusicProject videoProject = AppInfo.GetProjectAs<Video2MusicProject>();
			if (videoProject != null)
			{
				videoProject.TrackXml = sTrackXml;
			}

			log.Info("Edited tracks: " + TracksEditor.TrackManager.TrackCount());
		}

		#endregion
	}
}
