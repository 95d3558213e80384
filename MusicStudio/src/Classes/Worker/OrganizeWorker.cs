/*
 * Moves each track file of an OrganizeProject to a path generated from the track and the project's
 * output format, reporting byte-level progress along the way. DoExecute walks the tracks in order
 * and handles each one in turn: it picks the source, optionally loads file tags, builds the target
 * path, asks before overwriting, then moves the file and records it in DoneFiles or FailedFiles.
 * trackIndex and currentProgressURI are shared with CopyFileProgressCallback, which MoveFile calls
 * back into, so both must be set before each move starts.
 */
using System;
using System.IO;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using Ash_Lang2.Interop;
using CueSheet.Interop.Classes;
using Peru;
using String = System.String;
using Peru.Classes;
using CueSheet.Interop;
using MusicStudio.Classes;
using MusicStudio.Interop;

namespace MusicStudio.Classes.Worker
{
	using Uri = Peru.Uri;

	class OrganizeWorker : WorkerBase
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Progress text template; %FILE% is replaced on every callback with currentProgressURI.
		/// </summary>
		private readonly String m_sProgressBaseText = Lang._("MusicStudio.OrganizeWorker.Organizing",
			"Organizing: %FILE%");
		private OrganizeProject project;
		/// <summary>
		/// trackIndex starts at -1 because DoExecute increments it before anything else, so the
		/// first track is 0. trackCount counts every entry in project.Tracks, including null and
		/// skipped tracks, and trackIndex advances for those too, so the two stay aligned.
		/// </summary>
		private int trackIndex = -1, trackCount;
		/// <summary>
		/// One delegate instance is created here and reused for every MoveFile call.
		/// </summary>
		private Peru.System.CopyFileProgressCallback copyFileCallback;
		private String currentProgressURI;

		public OrganizeWorker(OrganizeProject project)
		{
			this.DoThrowExceptionsOnExecute = false;
			this.project = project;
			copyFileCallback = new Peru.System.CopyFileProgressCallback(CopyFileProgressCallback);

			// With a null project trackCount stays 0, and DoExecute throws before touching any
			// track.
			if (project != null)
				trackCount = project.Tracks.Count;
		}

		/// <summary>
		/// Callback function which is called while moving a file
		/// </summary>
		/// <param name="position">byte position</param>
		/// <param name="maxBytes">total bytes to transfer</param>
		/// <returns>true to continue or false to abort</returns>
		private bool CopyFileProgressCallback(long position, long maxBytes)
		{
			// Reports at position 0 are dropped, so no progress event fires before any bytes have
			// moved.
			if (HasProgressListener() && position != 0L)
			{
				double dProgress = 0.0;
				// For example, position 512 and maxBytes 2048 give 0.25. When maxBytes is 0, the
				// fraction stays 0.0 instead of dividing by zero.
				if (maxBytes > 0L)
					dProgress = position / (double)maxBytes;
				if (double.IsNaN(dProgress))
				{
					log.Warning("CopyFileProgressCallback: parameter 'progress' of type double is 'NaN'");
					dProgress = 0.0;
				}
				fireProgress(Types.ProgressType.COPYFILE, m_sProgressBaseText.Replace("%FILE%", currentProgressURI),
					Utils.calculateAllProgress(dProgress, trackIndex, trackCount));
			}
			// Per the callback contract, false asks the move to abort, so an abort request stops
			// the copy mid-file.
			return !Aborted;
		}


		protected override void DoExecute()
		{
			if (project == null)
				throw new ArgumentNullException("OrganizeWorker - project = null");

			foreach (MusicTrack track in project.Tracks)
			{
				// The index advances before the abort and skip checks, so every entry consumes one
				// slot of trackCount.
				trackIndex++;
				if (Aborted)
					return;
				if (track == null)
				{
					log.Info("OrganizeWorker - Skip no track");
					continue;
				}

				Uri source = track.SourceURI;
				// A non-empty TempSourceURI takes precedence over SourceURI, and that file is the
				// one moved.
				if (track.TempSourceURI != null && !track.TempSourceURI.IsEmpty)
				{
					source = track.TempSourceURI;
				}
				// Entries with no usable source, or whose source is a folder, are skipped without
				// being added to DoneFiles or FailedFiles.
				if (source == null || source.IsEmpty || source.IsFolder)
				{
					log.Info("OrganizeWorker - Skip track without source uri");
					continue;
				}
				// Tag loading runs before the target name is generated. If it fails, the message
				// goes to LogFileContent and the move still proceeds.
				if (MusicStudio.Interop.Classes.FileTag.AreSupported(source))
				{
					TrackFileTag tt = null;
					try
					{
						tt = new TrackFileTag(track, source);
						if (tt != null)
							tt.Load(project.CanEditFileTags);
					}
					catch (Exception ex)
					{
						log.Info("OrganizeWorker - Error on loading file tags for: " + source.ToString());
						log.Exception(ex);

						LogFileContent += "Could not load file tags: " + ex.Message + Environment.NewLine;
					}
					finally
					{
						if (tt != null)
							tt.Dispose();
						tt = null;
						GC.Collect();
					}
				}

				// The source's own extension is appended, so the extension is kept whatever the
				// output format is.
				String targetFilename = FilenameGenerator.Generate(track, project.OutputFormat)
					+ Peru.Pathes.GetFileExtension(source);
				Uri targetUri = null;

				try
				{
					Uri targetFolder = Utils.ClonePeruUri(project.SelectedFolder);
					// With no selected folder, the file stays in its current folder and is only
					// renamed. A generated name equal to track.Filename means nothing to do, so
					// the track counts as done.
					if (targetFolder == null || targetFolder.IsEmpty)
					{
						if (targetFilename == track.Filename)
						{
							log.Info("OrganizeWorker - Skip track with identical source and target uri");
							this.DoneFiles.Add(source.ToString());
							continue;
						}
						targetFolder = source.ParentFolderURI;
					}
					targetUri = FilenameGenerator.GenerateTargetUri(targetFolder, targetFilename, true);
					// targetFolder is a clone, so it is disposed as soon as the target Uri has
					// been built.
					targetFolder.TryDispose();
					targetFolder = null;
					// This throw lands in the catch below, which reports it with the general-error
					// message.
					if (targetUri == null)
						throw new Exception("Missing target file path for '" + targetFilename 
							+ "' (" + Utils.PeruUriToString(source) + ").");

					// Create target folder if not existing
					Uri parentFolderUri = targetUri.FolderURI;
					if (!Peru.System.FolderExists(parentFolderUri))
						Peru.System.CreateFolder(parentFolderUri, false);
					parentFolderUri.Dispose();
					// - move the file to the target
					this.currentProgressURI = Common.Util.GetFilenameFromUriWithoutQuotes(source);
					if (Peru.System.FileExists(targetUri))
					{
						String sMsg = Lang._("MusicStudio.OrganizeWorker.OverwriteFileQuestion", 
							"The file '%FILE%' does already exist.\nOverwrite this file?");
						sMsg = sMsg.Replace("%FILE%", Utils.PeruUriToDisplayPath(targetUri, true, true));
						// Declining the overwrite records the source as failed and skips it.
						// Accepting falls through to MoveFile.
						if (DoAskForContinue(sMsg, 30, true))
						{
							// Continue with the file => overwrite it
						}
						else
						{
							this.FailedFiles.Add(source.ToString());
							continue;
						}
					}
					Peru.System.MoveFile(source, targetUri, true, copyFileCallback);
					// An abort returns here, before the existence check, the source cleanup and
					// the DoneFiles entry.
					if (Aborted)
						return;
					// A missing target is raised as UnauthorizedAccessException so that the catch
					// below shows the access-denied question.
					if (!Peru.System.FileExists(targetUri))
					{
						throw new System.UnauthorizedAccessException("Could not move file '" + source.Filename
							+ "' to: " + Utils.PeruUriToString(targetUri) + ". Maybe the access to the target path is denied.");
					}
					// The file still exists. It seems that the operation 'Move' caused a 'Copy+Delete'. So
					//we have to delete the 'previous file' here
					if (Peru.System.FileExists(source))
					{
						Peru.System.DeleteFile(source);
					}
					this.DoneFiles.Add(source.ToString());
				}
				catch (Exception ex)
				{
					log.Info("OrganizeWorker - Error on moving: " + source.ToString() + "\nTarget: "
						+ (targetUri != null ? targetUri.ToString() : ""));
					log.Exception(ex);
					
					// Every failure path records the source in FailedFiles and sets LastError and
					// the user message before asking whether to continue.
					FailedFiles.Add(source.ToString());
					this.LastError = ex;
					LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.OrganizeWorker",
							"Could not organize all files. Please check the Log for details.");
					String sMsg = "";
					if (ex is System.UnauthorizedAccessException)
						sMsg = Lang._("MusicStudio.ContinueOnErrorQuestion.OrganizeWorker.UnauthorizedAccessException", 
							"Could not organize the file '%FILENAME%', because the access was denied.\nContinue with the remaining files?");
					else if (ex is System.IO.FileNotFoundException)
						sMsg = Lang._("MusicStudio.ContinueOnErrorQuestion.OrganizeWorker.FileNotFoundException", 
							"Could not organize the file '%FILENAME%', because it is missing.\nContinue with the remaining files?");					
					else
					{
						sMsg = Lang._("MusicStudio.ContinueOnErrorQuestion.OrganizeWorker.GeneralException", 
							"Could not organize the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
						sMsg = sMsg.Replace("%ERROR%", ex.Message);
					}
					sMsg = sMsg.Replace("%FILENAME%", source.Filename);

					// Declining rethrows, which ends the whole loop; the finally block still
					// disposes targetUri first.
					if (DoAskForContinue(sMsg + "\n", 30, true))
					{
						// Continue with the next files
					}
					else
						throw;
				}
				finally
				{
					// This also runs on the continue paths inside the try, so targetUri is
					// released for skipped tracks too.
					if (targetUri != null) targetUri.Dispose();
					targetUri = null;
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
		}
	}
}
