/*
 * A wizard page where the user loads one audio file, sets a start and an end cut marker, previews
 * the result and passes the trimmed track on. Files come from an open dialog or a drag-drop and
 * are loaded by a background worker, while a progress window blocks wizard navigation. When the
 * load finishes, the last loaded track replaces the editor contents, the undo history is reset and
 * the player source is rebuilt. updateCutStartEndEditorPageDataContext is the shared refresh: it
 * sets button states, undo/redo flags and the cursor timestamp, and rebuilds the audio source.
 * Leaving forward saves the untrimmed tracks and markers, trims the tracks and writes them to the
 * project; coming back restores the saved state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using Track = MusicStudio.Classes.Editor.Track;
using MusicStudio.Classes.Projects;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using Peru;
using Uri = Peru.Uri;
using Utils = MusicStudio.Classes.Utils;
using String = System.String;
using Range = MusicStudio.Classes.Editor.Range;

namespace MusicStudio.Pages.Editor
{
	public partial class CutStartEndEditorPage : WizardPage
	{
		/// <summary>
		/// One logger shared by all instances of the page.
		/// </summary>
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Exists only between showProgress and hideProgress; showProgress checks it to tell
		/// whether the background is already blurred.
		/// </summary>
		private MusicStudio.Dialogs.ProgressWindow m_progressWindow;
		/// <summary>
		/// Set by the abort link or by a close request during a load; the progress callback returns
		/// its negation so the worker stops, and showProgress resets it.
		/// </summary>
		private bool m_bAborted;
		/// <summary>
		/// Set when the main window is closed during a load, so the completion handler shuts the
		/// application down once the worker ends.
		/// </summary>
		private bool m_bShutDown;
		/// <summary>
		/// Non-null only while a load runs; MainWindow_Closing uses this to decide whether the
		/// close must be held back.
		/// </summary>
		private BackgroundWorkerEx m_loadItemsBackgroundWorker;

		/// <summary>
		/// Kept as one delegate instance so OnLeave can remove exactly the handler that OnEntered
		/// added.
		/// </summary>
		private CancelEventHandler mainWindowClosing;

		/// <summary>
		/// Backs the undo, redo and timestamp controls through data binding.
		/// </summary>
		private EditTracksPageContextBase m_pCutStartEndDataContext;

		/// <summary>
		/// Untrimmed tracks saved by OnLeave when moving forward; OnEnter re-adds them on the way
		/// back and then sets this to null.
		/// </summary>
		private List<Track> m_SourceTrackList;
		/// <summary>
		/// Cut marker positions saved alongside m_SourceTrackList and restored with it.
		/// </summary>
		private List<double> m_CutMarkerList;

		public CutStartEndEditorPage()
		{
			InitializeComponent();

			HelpTopic = Constants.HelpTopic_CutStartEndEditorPage;

			PageTitle = Lang._("MusicStudio.Editor.CutStartEndEditorPage.Title", "Cut start and end of your audio file");

			TracksEditor.AllowDrop = true;
			TracksEditor.Drop += TracksEditor_Drop;

			Player.AudioSource = null;
			Player.SetTitleAndAlbumVisibility(false);
			Player.DoAllowTracklistNavigation = false;
			Player.DoAllowRepeatSection = true;
			Player.SetTitleAndAlbum(null, null);
			Player.PlayerPosition += Player_PlayerPosition;
			Player.PlayButtonClick += Player_PlayButtonClick;
			Player.PauseButtonClick += Player_PauseButtonClick;
			Player.PlayerStopped += Player_PlayerStopped;
			Player.RepeatSectionButtonClick += Player_RepeatSectionButtonClick;

			TracksEditor.PropertyChanged += TracksEditor_PropertyChanged;

			// Null means there is nothing to restore when the page is entered.
			m_SourceTrackList = null;
			m_CutMarkerList = null;

			mainWindowClosing = MainWindow_Closing;

			m_pCutStartEndDataContext = new EditTracksPageContextBase();
			UndoButton.DataContext = m_pCutStartEndDataContext;
			RedoButton.DataContext = m_pCutStartEndDataContext;
			SetCursorText.DataContext = m_pCutStartEndDataContext;
			// With no tracks yet, this disables the editing controls and gives the player a source
			// built from an empty track list.
			updateCutStartEndEditorPageDataContext();
		}

		/// <summary>
		/// Re-enables the mute checkbox just as a stop does, queued on the application dispatcher
		/// rather than set directly.
		/// </summary>
		private bool Player_PauseButtonClick(MusicStudio.Controls.Player sender)
		{
			// same as stop
			Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
			{
				MuteCutRegions.IsEnabled = true;
			}));

			return true;
		}

		private void Player_PlayerStopped(MusicStudio.Controls.Player sender)
		{
			// Skips the dispatcher round trip when the checkbox is already enabled; otherwise
			// Invoke waits until the UI thread has set it.
			if (!MuteCutRegions.IsEnabled)
			{
				Application.Current.Dispatcher.Invoke(new System.Action(() =>
				{
					MuteCutRegions.IsEnabled = true;
				}));
			}
		}

		private void TracksEditor_Drop(object sender, DragEventArgs e)
		{
			// Only file drops are handled; other drag data leaves the event unhandled.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Handled = true;

				String[] vFileList = e.Data.GetData(DataFormats.FileDrop) as String[];
				if (vFileList == null || vFileList.Length == 0)
				{
					return;
				}
				
				string sRegistryDirectory = string.Empty;
				List<string> vFilesToLoad = new List<string>();
				foreach (String sFile in vFileList)
				{
					log.Info("CutRoomPage.openFile - Add to load: " + sFile);
					vFilesToLoad.Add(sFile);

					if(string.IsNullOrWhiteSpace(sRegistryDirectory))
					{
						Uri uri = Pathes.NativePathToUri(sFile);
						if (uri.ParentFolderURI != null)
						{
							sRegistryDirectory = uri.ParentFolderURI.ToString();
						}
					}

					// This ends the loop after the first entry, so dropping three files loads only
					// the first one.
					break;
				}

				// Insert position and fade durations are all zero, which is the same call openFile
				// makes.
				loadTrack(vFilesToLoad, 0, 0, 0);
			}
		}

		~CutStartEndEditorPage()
		{
		}

		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			// With no load running, the window closes normally.
			if (m_loadItemsBackgroundWorker == null)
			{
				return;
			}

			// The close is held back and the abort flag stops the worker;
			// worker_loadItemsBackgroundCompleted then sees m_bShutDown and shuts the application
			// down.
			e.Cancel = true;
			m_bShutDown = true;
			m_bAborted = true;

			if (m_loadItemsBackgroundWorker != null)
			{
				m_loadItemsBackgroundWorker.CancelAsync();
			}
		}
		
		private bool Player_RepeatSectionButtonClick(MusicStudio.Controls.Player sender)
		{
			TracksEditor.Control.OnRepeatSectionButtonClick();

			return true;
		}

		private bool Player_PlayButtonClick(MusicStudio.Controls.Player sender)
		{
			// The mute checkbox is locked during playback because toggling it rebuilds the audio
			// source, and that stops the player.
			MuteCutRegions.IsEnabled = false;

			// Playback begins where the editor says it should, not at the player's last position.
			Player.PlayStartOffset = TracksEditor.Control.GetPlaybackStartPosition();
			
			return true;
		}

		private void Player_PlayerPosition(MusicStudio.Controls.Player sender, double fCurrentPosition, double fDuration)
		{
			// The marker follows the player while it plays, or when the reported position differs
			// from the marker, for example after a seek.
			Interop.Player.PlayerState eCurrentPlayerState = Player.LastEventPlayerState;

			// Move marker if Player is playing or marker moved externally
			if (eCurrentPlayerState == Interop.Player.PlayerState.PLAYING
			    || Utils.IsDoubleEqual(TracksEditor.Control.PlayerMarker, fCurrentPosition) == false)
			{
				TracksEditor.Control.PlayerMarker = fCurrentPosition;

				// if Player Position has Reached the End
				if (eCurrentPlayerState != Interop.Player.PlayerState.PAUSED
				    && TracksEditor.Control.PlayerMarkerReachedPlaybackLoopEnd())
				{
					Player.SkipToTime(TracksEditor.Control.GetPlaybackLoopStartPosition());
				}
			}
		}

		void AddButton_Click(object sender, RoutedEventArgs e)
		{
			openFile();
		}

		void CutButton_Click(object sender, RoutedEventArgs e)
		{
			// Marker index 0 is the start cut and index 1 is the end cut; the refresh then
			// rebuilds the audio so muted regions follow the moved marker.
			if (sender == CutStartButton)
			{
				TracksEditor.MoveCutMarkerToCurrentPosition(0);
			}
			else if (sender == CutEndButton)
			{
				TracksEditor.MoveCutMarkerToCurrentPosition(1);
			}
			updateCutStartEndEditorPageDataContext();
		}

		void setCursorToEnteredTimeStamp()
		{
			// A timestamp within the track moves the marker there, keeping the selection's
			// RestrictedToPoint flag.
			double fMaxDuration = TracksEditor.Control.GetMaxDuration();

			if (m_pCutStartEndDataContext.CursorTimestamp <= fMaxDuration)
			{
				var selectionRange = TracksEditor.Control.GetSelectionRange();
				TracksEditor.Control.SetSelectionRange(new EditableRange(m_pCutStartEndDataContext.CursorTimestamp, selectionRange.RestrictedToPoint));
				TracksEditor.Control.PlayerMarker = m_pCutStartEndDataContext.CursorTimestamp;
			}
			else
			{
				// A timestamp past the end puts the cursor at the end and writes the resulting
				// position back, so entering 500 on a 240-second track shows the end position
				// instead.
				TracksEditor.Control.SetCursorToEnd();
				m_pCutStartEndDataContext.CursorTimestamp = TracksEditor.GetSelectionRange().From;
			}
		}

		void ZoomInButton_Click(object sender, RoutedEventArgs e)
		{
			// Each zoom action is followed by a forced collection and a wait for finalizers, as
			// the inline comments state.
			TracksEditor.Control.ZoomIn();
			GC.Collect(); // to prevent unnecessary usage of RAM
			GC.WaitForPendingFinalizers();
		}

		void ZoomOutButton_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.Control.ZoomOut();
			GC.Collect(); // to prevent unnecessary usage of RAM
			GC.WaitForPendingFinalizers();
		}

		void ZoomAllButton_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.Control.ZoomAll();
			GC.Collect(); // to prevent unnecessary usage of RAM
			GC.WaitForPendingFinalizers();
		}

		void editUndo_Click(object sender, RoutedEventArgs e)
		{
			// Undo and redo act on the cut history only; UpdateSelections redraws the editor
			// before the page state is refreshed.
			TracksEditor.TrackManager.UndoCut();
			TracksEditor.Control.UpdateSelections();
			updateCutStartEndEditorPageDataContext();
		}

		void editRedo_Click(object sender, RoutedEventArgs e)
		{
			TracksEditor.TrackManager.RedoCut();
			TracksEditor.Control.UpdateSelections();
			updateCutStartEndEditorPageDataContext();
		}

		void TracksEditor_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only selection-range changes trigger a refresh; all other editor property changes
			// are ignored.
			if (e.PropertyName.Equals(EditTracksEditor.SelectionRangePropertyName))
			{
				updateCutStartEndEditorPageDataContext();
			}
		}

		void updateCutStartEndEditorPageDataContext()
		{
			// Every editing control depends on at least one track being loaded.
			bool bHasTracks = TracksEditor.TrackManager.TrackCount() > 0;
			CutStartButton.IsEnabled = bHasTracks;
			CutEndButton.IsEnabled = bHasTracks;
			// The mute checkbox also stays disabled while the global player is playing, matching
			// Player_PlayButtonClick.
			MuteCutRegions.IsEnabled = bHasTracks && (AppInfo.Player == null || AppInfo.Player.State != Interop.Player.PlayerState.PLAYING);
			ZoomInButton.IsEnabled = bHasTracks;
			ZoomOutButton.IsEnabled = bHasTracks;
			ZoomAllButton.IsEnabled = bHasTracks;
			SetCursorText.IsEnabled = bHasTracks;

			m_pCutStartEndDataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedoCut;
			m_pCutStartEndDataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndoCut;
			// The timestamp box shows the start of the current selection.
			m_pCutStartEndDataContext.CursorTimestamp = TracksEditor.GetSelectionRange().From;

			// Every refresh rebuilds the player source, so it also stops any running playback.
			updateAudioSource();
			
			GC.Collect(); // to prevent unnecessary usage of RAM
			GC.WaitForPendingFinalizers();
		}


		private bool openFile()
		{
			System.Windows.Forms.OpenFileDialog oFD = new System.Windows.Forms.OpenFileDialog();
			// The last-used folder is applied only when it is non-blank and still exists.
			string sRegistryDirectory = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, string.Empty);
			if(string.IsNullOrWhiteSpace(sRegistryDirectory) == false
				&& Peru.System.FolderExists(Utils.PeruUriFromString(sRegistryDirectory)))
			{
				oFD.InitialDirectory = Pathes.UriToNativePath(new Uri(sRegistryDirectory));
			}
			bool bFilesAdded = false;

			oFD.FilterIndex = 0;
			if (oFD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string sRegistryDirectory2 = string.Empty;
				List<string> vFilesToLoad = new List<string>();
				foreach (string sFile in oFD.FileNames)
				{
					log.Info("CutRoomPage.openFile - Add to load: " + sFile);
					vFilesToLoad.Add(sFile);

					// The parent folder of the first file that has one is stored for the next
					// dialog.
					if(string.IsNullOrWhiteSpace(sRegistryDirectory2))
					{
						Uri uri = Pathes.NativePathToUri(sFile);
						if (uri.ParentFolderURI != null)
						{
							sRegistryDirectory2 = uri.ParentFolderURI.ToString();
						}
					}
				}

				if(string.IsNullOrWhiteSpace(sRegistryDirectory2) == false)
				{
					AppInfo.ValueStore.StoreString(Constants.Registry_Pages_Editor_EditTracks_OpenFilePath, sRegistryDirectory2);
				}

				// The dialog result is returned; loading continues in the background after this
				// method returns.
				loadTrack(vFilesToLoad, 0, 0, 0);

				bFilesAdded = true;
			}

			oFD.Dispose();
			oFD = null;

			return bFilesAdded;
		}

		private void loadTrack(List<string> tracks, double fInsertPosition, double fFadeInDuration, double fFadeOutDuration)
		{
			// showProgress disables navigation and resets the abort flag before the worker starts.
			showProgress();

			LoadItemsBackgroundWorker asyncWorker = new LoadItemsBackgroundWorker();
			asyncWorker.OnReportProgress += worker_loadItemsBackgroundProgress;
			asyncWorker.RunWorkerCompleted += worker_loadItemsBackgroundCompleted;

			// The field is set before the start, so a close request that arrives during the load
			// is intercepted.
			m_loadItemsBackgroundWorker = asyncWorker;

			asyncWorker.startAsync(tracks, fInsertPosition, fFadeInDuration, fFadeOutDuration);
		}

		private void worker_loadItemsBackgroundCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Shutdown is requested first, and the rest of this handler still runs afterwards.
			if (m_bShutDown)
			{
				Application.Current.Shutdown();
			}

			log.Info("worker_loadItemsBackgroundCompleted");
			// A cancelled load skips all track handling, but the progress window is still hidden
			// and the worker field cleared below.
			if (!e.Cancelled)
			{
				var oResult = (LoadItemsBackgroundWorker.WorkerResult)e.Result;
				if (oResult.ErrorUris != null
				    && oResult.ErrorUris.Count > 0)
				{
					string sErrorFiles = string.Empty;
					bool bShortenList = false;
					// The counter starts at 5 and drops after each name, so the loop breaks after
					// the sixth name; with 10 failures the text lists names 1 to 6, then "...",
					// then name 10.
					int iFilesToDisplay = 5;
					foreach (string sUri in oResult.ErrorUris)
					{
						Uri uri = Utils.PeruUriFromString(sUri);
						string sFilename = Common.Util.GetFilenameFromUriWithoutQuotes(uri);
						uri.Dispose();

						if (sErrorFiles != string.Empty)
							sErrorFiles += "\n";

						sErrorFiles += sFilename;

						iFilesToDisplay--;
						if (iFilesToDisplay < 0)
						{
							bShortenList = true;
							break;
						}
					}

					if (bShortenList)
					{
						// The shortened list ends with the last failing file.
						Uri uri = Utils.PeruUriFromString(oResult.ErrorUris[oResult.ErrorUris.Count - 1]);
						string sLastFilename = Common.Util.GetFilenameFromUriWithoutQuotes(uri);
						uri.Dispose();

						sErrorFiles += "\n";
						sErrorFiles += "...\n";
						sErrorFiles += sLastFilename;
					}

					string sErrorTitle = Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Caption", "Could not open files");
					string sErrorMessage = Lang._("MusicStudio.EditTracksPage.CouldNotOpenFiles.Message2", "Error loading:\n%FILES%\nPlease install a codec and restart the application. For help, please contact our free customer service at support@vendor.example").Replace("%FILES%", sErrorFiles);
					MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sErrorTitle, sErrorMessage);
				}


				// Taken before the rows are cleared, so it tells whether the editor held anything
				// before this load.
				bool bWasEmpty = TracksEditor.TrackManager.TrackCount() == 0;

				// Existing tracks and cut history are discarded; only the last loaded track is
				// kept and placed at time 0.
				TracksEditor.TrackManager.ClearRows();
				TracksEditor.TrackManager.ClearUndoStackCut();

				if (oResult.Tracks.Count > 0)
				{
					var track = oResult.Tracks[oResult.Tracks.Count - 1];
					track.TrackStart = 0;
					TracksEditor.TrackManager.AddTrack(track);
					
					TracksEditor.Control.ZoomAll();
				}

				// Resets the start and end markers for the new contents, or for none.
				TracksEditor.ReInitStartEndCutMarkers();
				
				if (TracksEditor.TrackManager.TrackCount() > 0)
				{
					if (AppInfo.Project != null)
					{
						AppInfo.Project.CloseAppWithoutMessage = false;
					}

					// Suggests an output name from the first track's folder and file name plus "
					// (1)", so "song" becomes "song (1)".
					ISelectedFilename pSelectedFilename = AppInfo.GetProjectAs<ISelectedFilename>();
					Uri pFirstTrackUri = TracksEditor.TrackManager.GetFileTagSourceUri();
					if (pFirstTrackUri != null && pSelectedFilename != null)
					{
						pSelectedFilename.SetSelectedFolder(pFirstTrackUri.FolderURI.ToString());
						pSelectedFilename.Filename = Pathes.GetFileNameWithoutExtension(pFirstTrackUri);
						if (pSelectedFilename.Filename.Length > 0)
						{
							pSelectedFilename.Filename += " (1)";
						}
					}
				}

				// Zooms to fit again when the editor was empty before this load.
				if (bWasEmpty)
				{
					TracksEditor.Control.ZoomAll();
				}

				// The freshly loaded state becomes the first undo point.
				TracksEditor.TrackManager.CreateUndoPointCut();

				updateCutStartEndEditorPageDataContext();
			}

			hideProgress();
			m_loadItemsBackgroundWorker = null;
		}

		public bool worker_loadItemsBackgroundProgress(Uri uri, double fProgress)
		{
			// Scales the fraction onto the window's range, so a Maximum of 100 and 0.25 shows 25;
			// the update is queued on the page's dispatcher.
			this.Dispatcher.BeginInvoke(new System.Action(() =>
			{
				m_progressWindow.Progress = m_progressWindow.Maximum * fProgress;
			}));

			// Returning false once aborted tells the worker to stop.
			return !m_bAborted;
		}

		private bool updateAudioSource()
		{
			bool isMuteCutRegions = MuteCutRegions.IsChecked.GetValueOrDefault();
			
			// The checkbox state is passed on when the track list is built.
			var list = TracksEditor.TrackManager.CreateTrackList(isMuteCutRegions);
			// When muting, zero-level fades silence everything outside the markers: with markers
			// at 10 and 50 on a 60-second source, 0–10 and 50–60 are silenced.
			if (isMuteCutRegions && list.Count > 0 && TracksEditor.Control.CutMarkers.Count > 0)
			{
				var fadeOutToCut = new TrackModifierFade();
				fadeOutToCut.StartValue = 0;
				fadeOutToCut.EndValue = 0;

				var cuts = TracksEditor.Control.CutMarkers;

				double fFirstMin = cuts.Min();
				// No leading fade is added when the earliest marker is at 0.
				if (fFirstMin > 0)
				{
					fadeOutToCut.Timestamp = 0;
					fadeOutToCut.Duration = fFirstMin;
					list[0].TrackModifier.Add(fadeOutToCut);
				}

				double fSecondMax = cuts.Max();
				if (fSecondMax < list[0].SourceEndTime)
				{
					// A clone is used so that the second fade is a separate object from the first
					// one already added.
					fadeOutToCut = (TrackModifierFade)fadeOutToCut.Clone();
					fadeOutToCut.Timestamp = fSecondMax;
					fadeOutToCut.Duration = list[0].SourceEndTime - fSecondMax;
					list[0].TrackModifier.Add(fadeOutToCut);
				}
			}

			// The track list is serialized to XML and wrapped in an audio source with fixed format
			// arguments.
			var oAudioSource = new Interop.Classes.AudioSource(TrackXmlWriter.createXmlFromTracklist(list), 44100, 2, 2);

			// The player is stopped and its source replaced under the shared player lock.
			lock (AppInfo.PlayerLock)
			{
				Player.Stop();
				Player.AudioSource = oAudioSource;
			}

			return true;
		}

		private void showProgress()
		{
			bool bBlurBackground = true;
			// A window left over from an earlier load is hidden and reused as the blurred state,
			// so the background is not blurred twice.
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

			var selectionRange = TracksEditor.Control.GetSelectionRange();
			// Collapses the selection to a point before loading.
			TracksEditor.SetSelectionRange(new EditableRange(selectionRange.RestrictedToPoint));
			
			m_progressWindow.IsIndeterminate = false;
			m_progressWindow.Text = Lang._("MusicStudio.Pages.Editor.ProgressWindow.Abortlabel", "Click here to abort");
			m_progressWindow.AbortClick += m_progressWindow_AbortClick;

			m_progressWindow.CenterOnParent(AppInfo.MainWindow);
			m_progressWindow.ShowWindow();

			if (bBlurBackground)
			{
				AppInfo.MainWindow.BlurBackground();
			}

			// Reset last, so every load starts out not aborted.
			m_bAborted = false;
		}

		private void m_progressWindow_AbortClick(object sender, EventArgs e)
		{
			m_bAborted = true;
		}

		private void hideProgress()
		{
			// Safe to call twice; the second call does nothing.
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

		protected override void doInitShortCuts()
		{
			// Each command name registered here is handled in doExecuteShortCut.
			AddShortCut(new KeyGesture(Key.Home, ModifierKeys.None,
					Lang._("MusicStudio.Shortcut.Key.Home", "Home")), "Home",
				Lang._("MusicStudio.Shortcut.Editor.Home", "Moves the selection marker to start."));

			AddShortCut(new KeyGesture(Key.End, ModifierKeys.None,
					Lang._("MusicStudio.Shortcut.Key.End", "End")), "End",
				Lang._("MusicStudio.Shortcut.Editor.End", "Moves the selection marker to end."));

			AddShortCut(new KeyGesture(Key.Return, ModifierKeys.None,
					Lang._("MusicStudio.Shortcut.Key.Enter", "Enter")), "SetCursorTimestamp",
				Lang._("MusicStudio.Shortcut.Editor.SetCursorTimestamp", "Moves the selection marker to the time index you entered in the text box below the editor."));


			AddShortCut(new KeyGesture(Key.Z, ModifierKeys.Control,
					Lang._("MusicStudio.Shortcut.Key.Ctrl+Z", "Ctrl+Z")), "Undo",
				Lang._("MusicStudio.Shortcut.Undo", "Undo the last action."));

			AddShortCut(new KeyGesture(Key.Y, ModifierKeys.Control,
					Lang._("MusicStudio.Shortcut.Key.Ctrl+Y", "Ctrl+Y")), "Redo",
				Lang._("MusicStudio.Shortcut.Redo", "Repeat the last undone action."));


			AddShortCut(new KeyGesture(Key.S, ModifierKeys.Control,
					Lang._("MusicStudio.Shortcut.Key.Ctrl+S", "Ctrl+S")), "MoveStartCut",
				Lang._("MusicStudio.Shortcut.CutStartEnd.MoveStartCut", "Moves the start of the cutting area to the current position."));

			AddShortCut(new KeyGesture(Key.E, ModifierKeys.Control,
					Lang._("MusicStudio.Shortcut.Key.Ctrl+E", "Ctrl+E")), "MoveEndCut",
				Lang._("MusicStudio.Shortcut.CutStartEnd.MoveEndCut", "Moves the end of the cutting area to the current position."));
			

			AddShortCut(new KeyGesture(Key.Right, ModifierKeys.None,
					Lang._("MusicStudio.Shortcut.Key.RightArrow", "Right Arrow")), "Right",
				Lang._("MusicStudio.Shortcut.Editor.MoveRight", "Moves the selection marker 1 second ahead."));

			AddShortCut(new KeyGesture(Key.Left, ModifierKeys.None,
					Lang._("MusicStudio.Shortcut.Key.LeftArrow", "Left Arrow")), "Left",
				Lang._("MusicStudio.Shortcut.Editor.MoveLeft", "Moves the selection marker 1 second backwards."));
		}

		protected override bool doExecuteShortCut(string sCommand)
		{
			// Commands that were never registered are refused.
			if (isRegisteredShortCutCommand(sCommand) == false)
			{
				return false;
			}

			switch (sCommand)
			{
				case "Home":
					TracksEditor.Control.SetCursortToHome();
					break;
				case "End":
					TracksEditor.Control.SetCursorToEnd();
					break;

				case "SetCursorTimestamp":
					// Focus moves away from the timestamp box before the value is read, and
					// returns to it afterwards.
					InsertFileButton.Focus(); // remove focus of Timestamp TextBox
					setCursorToEnteredTimeStamp();
					SetCursorText.Focus(); // back to text box
					break;

				case "Undo":
					editUndo_Click(null, null);
					break;

				case "Redo":
					editRedo_Click(null, null);
					break;
					
				case "MoveStartCut":
					CutButton_Click(CutStartButton, null);
					break;
					
				case "MoveEndCut":
					CutButton_Click(CutEndButton, null);
					break;
					
				case "Left":
					// Arrow keys move the selected marker one step and refresh only the undo and
					// redo flags, not the whole page.
					TracksEditor.Control.MoveSelectedMarker(-1);
					m_pCutStartEndDataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedoCut;
					m_pCutStartEndDataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndoCut;
					break;
				case "Right":
					TracksEditor.Control.MoveSelectedMarker(1);
					m_pCutStartEndDataContext.IsRedoEnabled = TracksEditor.TrackManager.CanDoRedoCut;
					m_pCutStartEndDataContext.IsUndoEnabled = TracksEditor.TrackManager.CanDoUndoCut;
					break;

				default:
					// Registered commands not handled here go to the base page.
					return base.doExecuteShortCut(sCommand);
			}

			return true;
		}


		public override bool CanLeavePage(bool nextPage)
		{
			if (!base.CanLeavePage(nextPage))
			{
				return false;
			}

			// Moving forward requires a loaded track and exactly two cut markers; moving back is
			// always allowed.
			if (nextPage)
			{
				if (TracksEditor.TrackManager.TrackCount() == 0)
				{
					MusicStudioMessagebox.ShowMessage(
						AppInfo.MainWindow, 
						Lang._("MusicStudio.Messages.Information.Caption", "Information"),
						Lang._("MusicStudio.CutStartEndEditorPage.Message.NoTracks.Text", "Please add the file you want to cut."));
					return false;
				}

				if (TracksEditor.TrackManager.CutMarkers.Count != 2)
				{
					MusicStudioMessagebox.ShowMessage(
						AppInfo.MainWindow, 
						Lang._("MusicStudio.Messages.Information.Caption", "Information"),
						Lang._("MusicStudio.CutStartEndEditorPage.Message.NoCuts.Text", "Please set a cut mark at the beginning and end."));

					return false;
				}
			}

			return true;
		}

		public override void OnEnter(bool nextPage)
		{
			base.OnEnter(nextPage);

			// Coming back restores the untrimmed tracks saved by OnLeave, then drops the saved
			// list.
			if (!nextPage && m_SourceTrackList != null && m_SourceTrackList.Count > 0)
			{
				TracksEditor.TrackManager.ClearRows();
				foreach (Track track in m_SourceTrackList)
				{
					TracksEditor.TrackManager.AddTrack(track);
				}
				m_SourceTrackList.Clear();
				m_SourceTrackList = null;

				// Markers are restored only when tracks are present.
				if (m_CutMarkerList != null && m_CutMarkerList.Count > 0 && TracksEditor.TrackManager.HasTracks())
				{
					TracksEditor.Control.CutMarkers.Clear();
					TracksEditor.Control.CutMarkers = new List<double>(m_CutMarkerList);
				}
				TracksEditor.Control.ZoomAll();
			}
		}

		public override void OnEntered(bool nextPage)
		{
			base.OnEntered(nextPage);

			// Close requests are watched only while this page is shown.
			AppInfo.MainWindow.MainWindowClosing += mainWindowClosing;
		}

		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			// The player is released and its source cleared on every exit, in either direction.
			Player.ReleasePlayer();
			lock (AppInfo.PlayerLock)
			{
				Player.AudioSource = null;
			}
			AppInfo.MainWindow.MainWindowClosing -= mainWindowClosing;

			if (nextPage)
			{
				// The markers and clones of the uncut tracks are saved before CopySelectionDeleteRest
				// trims the live tracks, so OnEnter can restore them.
				m_CutMarkerList = new List<double>(TracksEditor.Control.CutMarkers);

				m_SourceTrackList = TracksEditor.TrackManager.CreateTrackList(true);

				// Each track is trimmed to the span between the cut markers, and the resulting
				// pieces start at time 0.
				var markers = new Range(TracksEditor.Control.CutMarkers);
				foreach (Track sourceTrack in TracksEditor.TrackManager.CreateTrackList(false))
				{
					foreach (Track track in TracksEditor.TrackManager.CopySelectionDeleteRest(sourceTrack, markers))
					{
						track.TrackStart = 0;
					}
				}

				// The trimmed tracks go to the project as XML, with the source taken from the
				// first saved untrimmed track.
				List<string> newTracklist = TrackXmlWriter.createXmlListFromTrackManager(TracksEditor.TrackManager);
				((CutRoomProject)AppInfo.Project).TrackXmlList = newTracklist;
				((CutRoomProject)AppInfo.Project).SourceUri = m_SourceTrackList[0].Uri;

				// Reads markers 0 and 1, the two that CanLeavePage requires before moving forward.
				log.Info("Start-End cut marks: " + TracksEditor.Control.CutMarkers[0] + " - " + TracksEditor.Control.CutMarkers[1]);
			}
		}

		private void MuteCutRegions_Click(object sender, RoutedEventArgs e)
		{
			// Toggling muting rebuilds the audio source at once, which also stops playback.
			updateAudioSource();
		}
	}
}
