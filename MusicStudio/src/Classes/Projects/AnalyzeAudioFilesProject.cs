using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Projects
{
	/// <summary>
	/// Represents an "Analyze and repair files" project. The analysis sorts the added tracks into
	/// one result list each; the repair actions work on one list and sort its tracks anew.
	/// </summary>
	public class AnalyzeAudioFilesProject : MusicTracksProject
	{
		public enum WorkerActions
		{
			ACTION_Analyze,
			ACTION_SaveUpdatedFileTags,
			ACTION_CorrectWrongCoverArts,
			ACTION_CorrectWrongSignsInFileTags,
			ACTION_CorrectFileExtension
		}

		private WorkerActions m_currentWorkerAction = WorkerActions.ACTION_Analyze;

		public AnalyzeAudioFilesProject() : base()
		{
			editFileTags = true;
			HandlePlaylists = PlaylistHandling.LoadUniqueFiles;
			Tracks_ForAnalysis = tracks;
			foreach (ObservableCollection<MusicTrack> list in new[] { Tracks_Ok, Tracks_MissingTags, Tracks_TagsWithWrongCovers, Tracks_TagsWithWrongSigns, Tracks_WrongExtension })
			{
				BindingOperations.EnableCollectionSynchronization(list, TracksLock);
			}
		}

		public override string ID
		{
			get { return "analyzeaudiofiles"; }
		}

		/// <summary>
		/// What the next worker does. Saving edited tags shows the tracks with missing tags as the
		/// track list; every other action shows the tracks to analyze.
		/// </summary>
		public WorkerActions CurrentWorkerAction
		{
			get { return m_currentWorkerAction; }
			set
			{
				m_currentWorkerAction = value;
				Tracks = (value == WorkerActions.ACTION_SaveUpdatedFileTags) ? Tracks_MissingTags : Tracks_ForAnalysis;
				OnPropertyChanged("Tracks");
			}
		}

		public ObservableCollection<MusicTrack> Tracks_ForAnalysis { get; private set; }
		public ObservableCollection<MusicTrack> Tracks_Ok { get; } = new ObservableCollection<MusicTrack>();
		public ObservableCollection<MusicTrack> Tracks_MissingTags { get; } = new ObservableCollection<MusicTrack>();
		public ObservableCollection<MusicTrack> Tracks_TagsWithWrongCovers { get; } = new ObservableCollection<MusicTrack>();
		public ObservableCollection<MusicTrack> Tracks_TagsWithWrongSigns { get; } = new ObservableCollection<MusicTrack>();
		public ObservableCollection<MusicTrack> Tracks_WrongExtension { get; } = new ObservableCollection<MusicTrack>();

		/// <summary>
		/// Files that are missing, cannot be read or cannot hold tags.
		/// </summary>
		public List<string> UnsupportedFiles { get; } = new List<string>();

		/// <summary>
		/// Empties every list; the tracks themselves are kept for the caller.
		/// </summary>
		public override void CleanUp()
		{
			CurrentWorkerAction = WorkerActions.ACTION_Analyze;
			base.CleanUp();
			lock (TracksLock)
			{
				Tracks_Ok.Clear();
				Tracks_MissingTags.Clear();
				Tracks_TagsWithWrongCovers.Clear();
				Tracks_TagsWithWrongSigns.Clear();
				Tracks_WrongExtension.Clear();
			}
			UnsupportedFiles.Clear();
		}

		/// <summary>
		/// Back on the file page after an aborted analysis, the tracks already sorted into a result
		/// list are given back to the analysis list, which is analysed anew. The tag edit's own file
		/// page (SaveUpdatedFileTags) keeps its list.
		/// </summary>
		public override void OnEnterPage(bool nextPage, Common.IWizardPage page)
		{
			base.OnEnterPage(nextPage, page);
			if (nextPage || m_currentWorkerAction != WorkerActions.ACTION_Analyze || !(page is Pages.SelectFilesPage))
				return;
			lock (TracksLock)
			{
				foreach (ObservableCollection<MusicTrack> list in new[] { Tracks_Ok, Tracks_MissingTags, Tracks_TagsWithWrongCovers, Tracks_TagsWithWrongSigns, Tracks_WrongExtension })
				{
					foreach (MusicTrack track in list)
						Tracks_ForAnalysis.Add(track);
					list.Clear();
				}
			}
			UnsupportedFiles.Clear();
		}

		public override IWorker CreateWorker()
		{
			return new AnalyzeAudioFilesWorker(this, CurrentWorkerAction);
		}

		public override object TracklistDescription
		{
			get { return Lang._("MusicStudio.classes.AnalyzeAudioFilesProject.TracklistDescription", "Please add the files you want to analyze."); }
		}

		public override void Load(string baseID)
		{
		}

		public override void Store(string baseID)
		{
		}
	}
}
