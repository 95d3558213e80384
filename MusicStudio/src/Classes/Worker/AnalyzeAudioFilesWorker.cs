using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;
using MusicStudio.Interop.Classes;
using WorkerActions = MusicStudio.Classes.Projects.AnalyzeAudioFilesProject.WorkerActions;

namespace MusicStudio.Classes.Worker
{
	/// <summary>
	/// Runs one action of an AnalyzeAudioFilesProject. Analyzing sorts every track of the analysis
	/// list into the first result list it belongs to, in this order: unsupported, wrong extension,
	/// damaged covers, hidden signs in tags, missing tags, ok. A repair works on its list and then
	/// sorts the repaired tracks anew.
	/// </summary>
	public class AnalyzeAudioFilesWorker : WorkerBase
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Start bytes of the audio formats and the file extensions that fit them; the first
		/// extension is the one a repair gives.
		/// </summary>
		private static readonly List<Tuple<Func<byte[], bool>, string[]>> s_formats = new List<Tuple<Func<byte[], bool>, string[]>>
		{
			Tuple.Create<Func<byte[], bool>, string[]>(b => text(b, 0, "RIFF") && text(b, 8, "WAVE"), new[] { ".wav" }),
			Tuple.Create<Func<byte[], bool>, string[]>(b => text(b, 0, "fLaC"), new[] { ".flac" }),
			Tuple.Create<Func<byte[], bool>, string[]>(b => text(b, 0, "OggS") && text(b, 28, "OpusHead"), new[] { ".opus", ".ogg" }),
			Tuple.Create<Func<byte[], bool>, string[]>(b => text(b, 0, "OggS"), new[] { ".ogg", ".oga" }),
			Tuple.Create<Func<byte[], bool>, string[]>(b => text(b, 4, "ftyp"), new[] { ".m4a", ".mp4", ".m4b", ".aac" }),
			Tuple.Create<Func<byte[], bool>, string[]>(b => text(b, 0, "MAC "), new[] { ".ape" }),
			Tuple.Create<Func<byte[], bool>, string[]>(b => b.Length > 3 && b[0] == 0x30 && b[1] == 0x26 && b[2] == 0xB2 && b[3] == 0x75, new[] { ".wma", ".asf" }),
			// An MPEG audio frame (layer I to III) or an ID3v2 tag in front of one.
			Tuple.Create<Func<byte[], bool>, string[]>(b => text(b, 0, "ID3") || (b.Length > 1 && b[0] == 0xFF && (b[1] & 0xE0) == 0xE0 && (b[1] & 0x06) != 0), new[] { ".mp3" }),
		};

		private readonly AnalyzeAudioFilesProject m_project;
		private readonly WorkerActions m_action;

		public AnalyzeAudioFilesWorker(AnalyzeAudioFilesProject project, WorkerActions action)
		{
			m_project = project;
			m_action = action;
		}

		protected override void DoExecute()
		{
			if (m_project == null)
				throw new ArgumentNullException("AnalyzeAudioFilesWorker - project = null");

			ObservableCollection<MusicTrack> source;
			switch (m_action)
			{
				case WorkerActions.ACTION_SaveUpdatedFileTags: source = m_project.Tracks_MissingTags; break;
				case WorkerActions.ACTION_CorrectWrongCoverArts: source = m_project.Tracks_TagsWithWrongCovers; break;
				case WorkerActions.ACTION_CorrectWrongSignsInFileTags: source = m_project.Tracks_TagsWithWrongSigns; break;
				case WorkerActions.ACTION_CorrectFileExtension: source = m_project.Tracks_WrongExtension; break;
				default: source = m_project.Tracks_ForAnalysis; break;
			}

			List<MusicTrack> tracks;
			lock (m_project.TracksLock)
			{
				tracks = source.ToList();
			}

			for (int i = 0; i < tracks.Count && !Aborted; i++)
			{
				MusicTrack track = tracks[i];
				fireProgress(Types.ProgressType.ANALYZING, track.Filename, Utils.calculateAllProgress(0, i, tracks.Count));
				try
				{
					if (!repair(track))
						continue;
				}
				catch (Exception ex)
				{
					log.Info("AnalyzeAudioFilesWorker - could not repair " + track.SourceURI);
					log.Exception(ex);
					FailedFiles.Add(track.SourceURI.ToString());
					LastError = ex;
					LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.AnalyzeAudioFilesWorker", "Could not repair all files. Please check the Log for details.");
					continue;
				}

				ObservableCollection<MusicTrack> target = analyze(track);
				// The lists are shown on the pages, so they change on the UI thread.
				System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					lock (m_project.TracksLock)
					{
						source.Remove(track);
						// An unsupported track stays in the analysis list, which the results page
						// hands back whole to the file selection.
						(target ?? m_project.Tracks_ForAnalysis).Add(track);
						if (target == null)
							m_project.UnsupportedFiles.Add(track.SourceURI?.ToString() ?? track.Filename);
					}
				}));
				DoneFiles.Add(track.SourceURI?.ToString() ?? track.Filename);
			}
		}

		/// <summary>
		/// Does the action's repair on the track; false leaves the track where it is.
		/// </summary>
		private bool repair(MusicTrack track)
		{
			switch (m_action)
			{
				case WorkerActions.ACTION_SaveUpdatedFileTags:
					if (!track.FileTagsChanged)
						return false;
					using (TrackFileTag tag = new TrackFileTag(track, track.SourceURI))
						tag.Store(false);
					return true;
				case WorkerActions.ACTION_CorrectWrongCoverArts:
				case WorkerActions.ACTION_CorrectWrongSignsInFileTags:
					// Storing with auto repair writes the corrected cover types and strips the
					// hidden signs from the tags.
					using (TrackFileTag tag = new TrackFileTag(track, track.SourceURI))
						tag.Store(true);
					return true;
				case WorkerActions.ACTION_CorrectFileExtension:
					string[] extensions = GetFittingFileExtensions(Peru.Pathes.UriToNativePath(track.SourceURI));
					if (extensions == null)
						return false;
					using (Peru.Uri folder = track.SourceURI.ParentFolderURI)
					{
						Peru.Uri target = FilenameGenerator.GenerateTargetUri(folder, Peru.Pathes.GetFileNameWithoutExtension(track.SourceURI) + extensions[0]);
						Peru.System.MoveFile(track.SourceURI, target, false);
						track.SourceURI = target;
						track.Filename = target.Filename;
					}
					return true;
				default:
					return true;
			}
		}

		/// <summary>
		/// The result list the track belongs to, or null when it is unsupported. Tags and covers
		/// are read anew from the file.
		/// </summary>
		private ObservableCollection<MusicTrack> analyze(MusicTrack track)
		{
			try
			{
				if (track.SourceURI == null || !Peru.System.FileExists(track.SourceURI) || !track.SupportsFileTags)
					return null;

				string[] extensions = GetFittingFileExtensions(Peru.Pathes.UriToNativePath(track.SourceURI));
				string sExtension = "." + track.SourceURI.FileExtension.Trim('.', ' ').ToLowerInvariant();
				if (extensions != null && !extensions.Contains(sExtension))
					return m_project.Tracks_WrongExtension;

				foreach (TrackCoverArtWork cover in track.CoverArts.Values)
					cover?.Dispose();
				track.CoverArts.Clear();
				using (TrackFileTag tag = new TrackFileTag(track, track.SourceURI))
					tag.Load(true);

				if (track.CoverArts.Values.Any(cover => cover != null && cover.WasCorrected))
					return m_project.Tracks_TagsWithWrongCovers;

				string[] singleLineTags = { track.Title, track.Artist, track.Album, track.AlbumArtist, track.Genre, track.Year, track.TrackNumber,
					track.DiscNumber, track.Composer, track.Conductor, track.Lyricist, track.OriginalArtist, track.OriginalAlbum, track.OriginalYear, track.OriginalLyricist };
				if (singleLineTags.Any(s => Utils.StringContainsControlCharacters(s))
					|| Utils.StringContainsControlCharacters(track.Comment, true) || Utils.StringContainsControlCharacters(track.Lyrics, true))
					return m_project.Tracks_TagsWithWrongSigns;

				if (string.IsNullOrWhiteSpace(track.Title) || string.IsNullOrWhiteSpace(track.Artist) || string.IsNullOrWhiteSpace(track.Album))
					return m_project.Tracks_MissingTags;

				return m_project.Tracks_Ok;
			}
			catch (Exception ex)
			{
				log.Info("AnalyzeAudioFilesWorker - could not analyze " + track.SourceURI);
				log.Exception(ex);
				return null;
			}
		}

		/// <summary>
		/// The file extensions that fit the audio format the file starts with (".wav" for a RIFF
		/// WAVE file), or null when the format is not known.
		/// </summary>
		public static string[] GetFittingFileExtensions(string sPath)
		{
			byte[] head = new byte[36];
			int nRead;
			using (FileStream stream = File.OpenRead(sPath))
				nRead = stream.Read(head, 0, head.Length);
			Array.Resize(ref head, nRead);
			return s_formats.FirstOrDefault(format => format.Item1(head))?.Item2;
		}

		private static bool text(byte[] data, int nOffset, string sText)
		{
			return data.Length >= nOffset + sText.Length && Encoding.ASCII.GetString(data, nOffset, sText.Length) == sText;
		}
	}
}
