/*
 * Rips the checked tracks of an audio-CD project to files using the project's codec, then writes
 * their tags, optionally builds a playlist and ejects the disc. DoExecute makes two passes over
 * the tracks. The first counts the checked tracks and appends the read speed to their source URIs.
 * The second converts each checked track, with progress reported through AudioConvertCallbackFunc,
 * which reads the shared trackIndex, trackCount and currentTargetFile fields. Files ripped
 * successfully are gathered in aTacksForPlaylist and written as a playlist after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using Ash_Lang2.Interop;

using Playlist.Interop;
using System.IO;
using Peru;
using String = System.String;
using MusicStudio.Interop;

namespace MusicStudio.Classes.Worker
{
	using ProgressType = Types.ProgressType;
	using Uri = Peru.Uri;

	public class RipAudioCDWorker : WorkerBase
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Both counters cover checked tracks only: trackCount is filled in the first pass of
		/// DoExecute and trackIndex advances in the second.
		/// </summary>
		private int trackIndex = -1, trackCount;
		private String currentTargetFile = "";
		private IProject project;
		private ICodec codec;
		/// <summary>
		/// True only for CopyAudioCDProject. Each ripped track's SourceURI is then repointed to its
		/// new file.
		/// </summary>
		private bool changeTrackSourceUriToTargetUri;
		private MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback progressCallback;
		// for the playlist-generation
		private Dictionary<Peru.Uri, String> aTacksForPlaylist;


		/// <summary>
		/// Unlike the CopyAudioCDProject constructor, this one leaves DoThrowExceptionsOnExecute at
		/// the base default.
		/// </summary>
		public RipAudioCDWorker(Projects.RipAudioCDProject project)
		{
			this.project = project;
			init(project.Codec, false);
		}

		public RipAudioCDWorker(Projects.CopyAudioCDProject project)
		{
			this.DoThrowExceptionsOnExecute = false;
			this.project = project;
			init(project.Codec, true);
		}

		private void init(ICodec codec, bool changeTrackSourceUriToTargetUri)
		{
			aTacksForPlaylist = new Dictionary<Peru.Uri, string>();
			this.codec = codec;
			this.changeTrackSourceUriToTargetUri = changeTrackSourceUriToTargetUri;
			progressCallback = new MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback(AudioConvertCallbackFunc);
		}

		/// <summary>
		/// Only drops the dictionary reference; it does not dispose the Uri keys.
		/// </summary>
		~RipAudioCDWorker()
		{
			aTacksForPlaylist = null;
		}
		
		public Boolean AudioConvertCallbackFunc(double progress, int streamIndex)
		{
			if (HasProgressListener())
			{
				String sOutputText = Lang._("MusicStudio.RipAudioCDWorker.progresstext.WritingTrack", "Writing track %NUM% to: %FILENAME%");
				// The index is zero-based, so the first checked track is shown as track 1.
				sOutputText = sOutputText.Replace("%NUM%", String.Format("{0}", trackIndex + 1));
				sOutputText = sOutputText.Replace("%FILENAME%", currentTargetFile);
				// NaN is only logged and is still passed on to the progress calculation.
				if (double.IsNaN(progress))
				{
					log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
				}

				fireProgress(ProgressType.RIPAUDIOCD,
					sOutputText,
					Utils.calculateAllProgress(progress, trackIndex, trackCount)
					);
			}
			// 'true' if to continue the process, 'false' to terminate the process
			return !Aborted;
		}
        
        protected override void DoExecute()
		{
			// Cleared so that entries from an earlier execution never reach this run's playlist.
			aTacksForPlaylist.Clear();
			IMusicTracks musicTracksProject = project as IMusicTracks;
			ISelectedSourceDrive projectSelectedSourceDrive = project as ISelectedSourceDrive;
			IOutputFormat outputProject = project as IOutputFormat;
			IPlaylistSettings playlistSettingsProject = project as IPlaylistSettings;
			// The source-drive and output interfaces are required; playlist settings are optional
			// and only turn playlist creation on.
			if (musicTracksProject == null)
				throw new ArgumentNullException("Project does not implement IMusicTracks");
			if (projectSelectedSourceDrive == null)
				throw new ArgumentNullException("Project does not implement ISelectedSourceDrive");
			if (outputProject == null)
				throw new ArgumentNullException("Project does not implement IOutputFormat");
			bool doCreatePlaylist = playlistSettingsProject != null && playlistSettingsProject.DoCreatePlaylist;
			DriveSpeed readDriveSpeed = null;
			if (projectSelectedSourceDrive.SelectedSourceDrive != null)
				if (projectSelectedSourceDrive.SelectedSourceDrive.SelectedDriveSpeed != null)
					readDriveSpeed = projectSelectedSourceDrive.SelectedSourceDrive.SelectedDriveSpeed;

			foreach (MusicTrack track in musicTracksProject.Tracks)
			{
				if (Aborted)
					return;
				if (track.IsChecked)
				{
					trackCount++;
					// The speed is added as a readspeed query on the track's SourceURI, changing
					// the track in place. Commas become dots, so a speed printed as 8,5 under a
					// comma-decimal culture becomes 8.5.
					if (readDriveSpeed != null)
						if (readDriveSpeed.Speed > 0)
							track.SourceURI = new Uri(track.SourceURI.ToString()
								+ "?readspeed=" + readDriveSpeed.Speed.ToString().Replace(",", "."));
				}
			}
			readDriveSpeed = null;
			// With no checked tracks the method returns before any output, playlist or eject.
			if (trackCount < 1)
				return;

			foreach (MusicTrack track in musicTracksProject.Tracks)
			{
				if (Aborted)
					return;

				if (!track.IsChecked)
					continue;
				trackIndex++;
				// The codec's first listed extension is used for the output file.
				currentTargetFile = FilenameGenerator.Generate(track, outputProject.OutputFormat)
					+ codec.FileExtension[0];

				log.Info("writing track " + trackIndex.ToString() + " content to folder: " + outputProject.SelectedFolder.ToString());
				log.Info("writing track " + trackIndex.ToString() + " content to filename: " + currentTargetFile);
				Uri targetFileUri = FilenameGenerator.GenerateTargetUri(outputProject.SelectedFolder,
					currentTargetFile);
				try
				{
					var converter = new TrackConverter(track, codec, targetFileUri, false);
					converter.ConvertCallback = this.progressCallback;
					converter.Execute();
				}
				catch (Exception ex)
				{
					// Shut down any opended 'ripper' driver, which may be a streamreader
					GC.Collect();
					GC.WaitForPendingFinalizers();

					log.Info("RipAudioCDWorker - Error while ripping");
					log.Exception(ex);

					// A failed rip records the source as failed and deletes any partial target
					// file before asking whether to continue.
					this.FailedFiles.Add(track.SourceURI.ToString());

					if (Peru.System.FileExists(targetFileUri))
						Peru.System.DeleteFile(targetFileUri);
					this.LastError = ex;
					LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.RipAudioCDWorker",
							"Could not rip all files from the disc. Please check the Log for details.");
					String sMsg = "";
					if (ex is System.UnauthorizedAccessException)
						sMsg = Lang._("MusicStudio.ContinueOnErrorQuestion.RipAudioCDWorker.UnauthorizedAccessException", 
							"Could not rip track %NUMBER% to file '%FILENAME%', because the access was denied.\nContinue with the remaining tracks?");					
					else if (ex is System.IO.FileNotFoundException)
						sMsg = Lang._("MusicStudio.ContinueOnErrorQuestion.RipAudioCDWorker.FileNotFoundException", 
							"Could not rip track %NUMBER% to file '%FILENAME%', because it's missing.\nContinue with the remaining tracks?");					
					else
					{
						sMsg = Lang._("MusicStudio.ContinueOnErrorQuestion.RipAudioCDWorker.GeneralException", 
							"Could not rip track %NUMBER% to file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining tracks?");
						sMsg = sMsg.Replace("%ERROR%", ex.Message);
					}
					sMsg = sMsg.Replace("%NUMBER%", track.TrackNumber);
					sMsg = sMsg.Replace("%FILENAME%", track.SourceURI.Filename);

					// Declining rethrows and ends the run. Accepting disposes the target Uri and
					// moves on to the next track.
					if (DoAskForContinue(sMsg + "\n", 30, true))
					{
						// Continue with the next tracks
					}
					else
						throw;

					targetFileUri.Dispose();
					continue;
				}
				finally
				{
					// Shut down any opended 'ripper' driver, which may be a streamreader
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}

				// An abort deletes the file just written, so no partially processed track is left
				// behind.
				if (Aborted)
				{
					if (Peru.System.FileExists(targetFileUri))
						Peru.System.DeleteFile(targetFileUri);
					return;
				}

				// Write the file tags to the target file
				if (MusicStudio.Interop.Classes.FileTag.AreSupported(currentTargetFile))
				{
					TrackFileTag tt = null;
					try
					{
						tt = new TrackFileTag(track, targetFileUri);
						tt.Store(true);
						tt.Dispose();
						tt = null;
					}
					catch (Exception ex)
					{
						log.Info("RipAudioCDWorker - Error while writing file tags");
						log.Exception(ex);

						// After a tag failure the ripped file stays on disk but counts as failed;
						// it is not added to DoneFiles or the playlist. LastErrorUserMessage is
						// not set, so the disc can still be ejected.
						this.FailedFiles.Add(track.SourceURI.ToString());
						LogFileContent += "Could not write file tags: " + ex.Message + Environment.NewLine;
						targetFileUri.Dispose();
						continue;
					}
					finally
					{
						if (tt != null)
							tt.Dispose();
						tt = null;
						GC.Collect();
						GC.WaitForPendingFinalizers();
					}
				}

				if (Aborted)
				{
					if (Peru.System.FileExists(targetFileUri))
						Peru.System.DeleteFile(targetFileUri);
					return;
				}

				this.DoneFiles.Add(track.SourceURI.ToString());
				// The key is a clone because targetFileUri is disposed a few lines below. The same
				// reason applies to the SourceURI clone.
				if (doCreatePlaylist)
					aTacksForPlaylist[Utils.ClonePeruUri(targetFileUri)] = track.Title;
				if (this.changeTrackSourceUriToTargetUri)
					track.SourceURI = Utils.ClonePeruUri(targetFileUri);
				targetFileUri.Dispose();
				targetFileUri = null;
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
			}

			if (!Aborted && doCreatePlaylist)
			{
				String sOutputText = Lang._("MusicStudio.RipAudioCDWorker.progresstext.CreatingPlaylistFile", "Creating playlist...");
				// Create the playlist
				PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist();
				String playlistPEruPath = playlistSettingsProject.PlaylistFileName + playlistSettingsProject.PlaylistExtension.FileExtension;
				// With a single custom subfolder, the playlist goes into the subfolder generated
				// for Tracks[0], whether or not that track was checked.
				if (outputProject.HasOnlyOneCustomSubFolder)
					playlistPEruPath = Utils.CombineSubFolderAndFileFormatToSubPath(FilenameGenerator.Generate(musicTracksProject.Tracks[0],
						outputProject.CustomSubfolder), playlistPEruPath);
				Uri playlistURI = FilenameGenerator.GenerateTargetUri(outputProject.SelectedFolder, playlistPEruPath);

				// Progress for the playlist step is calculated with a fraction of 1.0 at the last
				// track index.
				fireProgress(ProgressType.RIPAUDIOCD,
					sOutputText,
					Utils.calculateAllProgress(1.0, trackIndex, trackCount));

				if (playlist != null && playlistURI != null)
				{
					foreach (KeyValuePair<Peru.Uri, String> pair in aTacksForPlaylist)
						playlist.AddItem(pair.Key, pair.Value);

					// Save the playlist
					if (!PlaylistFactory.SavePlaylist(playlist, playlistURI))
					{
						playlist.Dispose();
						playlist = null;
					}
				}
				if (playlist == null || playlistURI == null)
				{
					this.LastError = new System.Exception("Could not create the playlist for the extracted tracks!");
					// A message already set by a rip failure is kept, so the earlier message is
					// not overwritten.
					if (LastErrorUserMessage == null)					
						LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotCreatePlaylist.RipAudioCDWorker",
							"Could not create the playlist for the ripped files.");
				}
				playlistURI.TryDispose();
				playlistURI = null;
				playlist.TryDispose();
				playlist = null;
			}

			// Open the Tray (Accessing the drive object of the project)
			if (LastErrorUserMessage == null && projectSelectedSourceDrive.EjectSourceDiscAfterReading)
			{
				try
				{
					projectSelectedSourceDrive.SelectedSourceDrive.OpenTray();
				}
				catch (System.Exception ex)
				{
					log.Info("RipAudioCDWorker - Error while open drive");
					log.Exception(ex);
				}
			}
		}
    }
}
