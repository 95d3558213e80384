/*
 * Writes one playlist file listing every track of a PlaylistGeneratorProject into the project's
 * selected folder, optionally with paths relative to the playlist. Any failure is only logged.
 */
using System;

using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using Ash_Lang2.Interop;

using Playlist.Interop;
using Peru;
using MusicStudio.Interop;

namespace MusicStudio.Classes.Worker
{
	using ProgressType = Types.ProgressType;

	public class PlaylistGeneratorWorker : WorkerBase
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private PlaylistGeneratorProject project;

		public PlaylistGeneratorWorker(PlaylistGeneratorProject project)
		{
			this.DoThrowExceptionsOnExecute = false;
			this.project = project;
		}
     
        protected override void DoExecute()
		{
            try
            {
				// The path is built by plain string concatenation, so no separator is inserted
				// between the folder text and the file name.
				var targetUri = new Peru.Uri(project.SelectedFolder.ToString() + project.Filename
					+ project.PlaylistExtension.FileExtension);
				// If the playlist format is not supported, nothing is written and no error is
				// recorded.
				if (PlaylistFactory.IsPlaylistSupported(targetUri))
				{
					PlaylistFile playlist = PlaylistFactory.GetEmptyPlaylist();
					foreach (MusicTrack track in project.Tracks)
					{
						var src = new Peru.Uri(track.SourceURI.ToString());
						if (project.PlaylistExtension.IsRelativePath)
						{
							// The entry becomes relative to the folder that will hold the playlist
							// file.
							src.MakeRelative(targetUri.ParentFolderURI);
						}
						playlist.AddItem(src, track.Filename);
					}
					PlaylistFactory.SavePlaylist(playlist, targetUri);
				}
            }
            catch (Exception ex)
            {
				// Errors leave DoneFiles, FailedFiles and LastError unchanged.
				log.Exception(ex);
            }
        } 
    }
}
