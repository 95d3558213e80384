/*
 * Builds a preview tree of the subfolders that a subfolder pattern would create for a project's
 * checked tracks. It then uses that tree to decide whether no folder branches into more than one
 * child. CreateOutputFolderTree expands the pattern for each track with FilenameGenerator, splits
 * the result on slashes and merges equal names level by level. It runs either inline or inside
 * OutputFolderTreeWorker, a BackgroundWorker that passes the result to subscribers through an
 * event. updateHasOnlyOneCustomSubFolder calls the builder on the calling thread and writes the
 * outcome to the project's HasOnlyOneCustomSubFolder.
 */
using System;
using System.Collections.Generic;
using MusicStudio.Interfaces;
using Common;
using System.ComponentModel;

namespace MusicStudio.Classes.Projects
{
    public static class OutputFormatProjectHelper
    {
        /// <summary>
        /// Runs CreateOutputFolderTree with the arguments captured by the constructor. Start it
        /// with RunWorkerAsync and stop it with CancelAsync, which this worker supports.
        /// </summary>
        public class OutputFolderTreeWorker : BackgroundWorker
		{
            private bool bDoCreateSubFolder;
            private IMusicTracks project;
            private string sSubFolderFormat;
            private bool bIsInDesignMode;
			/// <summary>
			/// Caller-supplied value that is handed back unchanged with the result event.
			/// </summary>
			private Object UserData;

			public delegate void OnNewOutputFolderTreeHandler(OutputFolderTreeWorker worker, List<TreeFolderItem> result, Object userData);
			public event OnNewOutputFolderTreeHandler OnNewOutputFolderTree;
			/// <summary>
			/// Set false when the work starts and true only after the event handlers have returned,
			/// so it stays false if building the tree or a handler throws.
			/// </summary>
			public bool HasFinished { get; protected set; }
            
            public OutputFolderTreeWorker( bool bDoCreateSubFolder, IMusicTracks project, string sSubFolderFormat, bool bIsInDesignMode, Object userData )
            {
                this.bDoCreateSubFolder = bDoCreateSubFolder;
                this.project = project;
                this.sSubFolderFormat = sSubFolderFormat;
                this.bIsInDesignMode = bIsInDesignMode;
				this.UserData = userData;
				this.HasFinished = false;

                WorkerSupportsCancellation = true;
                // Only DoWork is wired here. The result is delivered both through the event below
                // and through e.Result for RunWorkerCompleted.
                DoWork += new DoWorkEventHandler(OutputFolderTreeWorker_DoWork);
            }

            protected void OutputFolderTreeWorker_DoWork(object sender, DoWorkEventArgs e)
            {
				this.HasFinished = false;
                // create name
                OutputFolderTreeWorker worker = sender as OutputFolderTreeWorker;
                List<TreeFolderItem> result = CreateOutputFolderTree(bDoCreateSubFolder, project, sSubFolderFormat, bIsInDesignMode, worker);
                e.Result = result;
                // Marks the run as cancelled if a cancel request arrived at any point before this
                // line, even after a complete tree was built.
                e.Cancel = CancellationPending;
				
				// fire event
				if (OnNewOutputFolderTree != null)
				{
					// Raised from inside DoWork, so handlers run on the background thread. They
					// receive the tree, or null after cancellation, and must marshal any UI
					// updates themselves.
					OnNewOutputFolderTree(worker, result, worker.UserData);
				}

				this.HasFinished = true;
            }
        }

        /// <summary>
        /// Returns the top-level folder items. The list is empty when subfolders are off or nothing
        /// can be expanded, and null when the worker was cancelled.
        /// </summary>
        public static List<TreeFolderItem> CreateOutputFolderTree(bool bDoCreateSubFolder, IMusicTracks project, string sSubFolderFormat, bool bIsInDesignMode, BackgroundWorker worker = null)
        {
            List<TreeFolderItem> result = new List<TreeFolderItem>();

            // Design mode returns fixed sample data before any other check, so a designer shows a
            // filled tree without real tracks.
            if (bIsInDesignMode)
            {
                result.Add(new TreeFolderItem("Artist", new TreeFolderItem("Year", "Album")));
                result.Add(new TreeFolderItem("Artist1", new TreeFolderItem("Year", "Album")));
                result.Add(new TreeFolderItem("Artist2", new TreeFolderItem("Year", "Album")));
                result.Add(new TreeFolderItem("Artist3", new TreeFolderItem("Year", "Album")));
                result.Add(new TreeFolderItem("Artist4", new TreeFolderItem("Year", "Album")));
                result.Add(new TreeFolderItem("Artist5", new TreeFolderItem("Year", "Album")));
                return result;
            }

            // A cancel requested before the work starts yields null, the same as a cancel found
            // later.
            if (worker != null && worker.CancellationPending) return null;

            // Subfolders turned off, a missing or empty pattern, or no tracks all yield an empty
            // list, not null.
            if (!bDoCreateSubFolder || project == null || sSubFolderFormat == null || sSubFolderFormat.Length < 1 || project.Tracks == null || project.Tracks.Count < 1) return result;

            foreach (MusicTrack track in project.Tracks)
            {
                if (worker != null && worker.CancellationPending) break;

                // Null and unchecked tracks add nothing to the tree.
                if (track == null || !track.IsChecked) continue;
                string filename = FilenameGenerator.Generate(track, sSubFolderFormat);
                if (filename == null || filename.Length < 1) continue;
                // Normalizes separators: backslashes become slashes, each pair of slashes becomes
                // one, and outer slashes are trimmed. For example, \Artist\\Album\ becomes
                // /Artist//Album/, then /Artist/Album/, then Artist/Album.
                string projectOutputPath = filename.Replace("\\", "/").Replace("//", "/").Trim(new char[] { '/' });
                if (projectOutputPath == null || projectOutputPath.Length < 1) continue;
                // Three slashes in a row still leave one pair after the single Replace pass. The
                // empty segment that results is skipped in the loop below.
                string[] folders = projectOutputPath.Split('/');

                // The walk starts at the top level. Each matched or newly added folder's children
                // become the level searched for the next segment.
                List<TreeFolderItem> parentFolders = result;

                for (int i = 0, ii = (folders.Length - 1); i <= ii; i++)
                {
                    string folder = folders[i];
                    if (folder == null || folder.Length < 1) continue;
                    if (parentFolders == null) break;

                    TreeFolderItem treeItem = null;
                    // Linear, case-sensitive match on the folder name. Tracks sharing a path
                    // prefix therefore share one node instead of adding duplicates.
                    foreach (TreeFolderItem test in parentFolders)
                    {
                        if (test != null && test.Text.Equals(folder))
                        {
                            treeItem = test;
                            break;
                        }

                        if (worker != null && worker.CancellationPending) break;
                    }

                    // Ends this track's walk. The outer loop then sees the cancel and stops, and
                    // the partial tree is discarded below.
                    if (worker != null && worker.CancellationPending) break;

                    if (treeItem == null)
                    {
                        treeItem = new TreeFolderItem(folder);
                        parentFolders.Add(treeItem);
                    }
                    // Descends into the children of the item just found or added. A null Folders
                    // list would end this track's walk through the check above.
                    parentFolders = treeItem.Folders;
                }
            }

            // A cancel seen during the loop leaves a partial tree, which is discarded here by
            // returning null.
            if (worker != null && worker.CancellationPending) return null;

            return result;
        }

        /// <summary>
        /// Acts only on projects that implement IOutputFormat; any other project is left untouched.
        /// Design mode, subfolders turned off, an empty pattern, no tracks or an empty tree all
        /// count as a single folder.
        /// </summary>
        public static void updateHasOnlyOneCustomSubFolder(IProject project, bool bDoCreateSubFolder, string sSubFolderFormat, bool bIsInDesignMode)
        {
            IOutputFormat outputFormat = project as IOutputFormat;
            if (outputFormat == null) return;

            if (bIsInDesignMode || !bDoCreateSubFolder || sSubFolderFormat == null || sSubFolderFormat.Length < 1)
            {
                outputFormat.HasOnlyOneCustomSubFolder = true;
                return;
            }

            IMusicTracks tracks = project as IMusicTracks;
            if (tracks == null || tracks.Tracks == null || tracks.Tracks.Count < 1)
            {
                outputFormat.HasOnlyOneCustomSubFolder = true;
                return;
            }

            List<TreeFolderItem> folders = CreateOutputFolderTree(bDoCreateSubFolder, project as IMusicTracks, sSubFolderFormat, bIsInDesignMode);
            if (folders == null || folders.Count < 1)
            {
                outputFormat.HasOnlyOneCustomSubFolder = true;
                return;
            }

            bool hasOnlyOneCustomSubFolder = true;
            for (int i = 0; i < folders.Count && hasOnlyOneCustomSubFolder; i++)
            {
                // Example: one artist with two albums gives an Artist node with two children, so
                // the result is false. Two artists with one album each stays true, because the
                // number of top-level folders is not checked.
                hasOnlyOneCustomSubFolder = hasMaxOneSubFolder(folders[i]);
                if (!hasOnlyOneCustomSubFolder) break;
            }

            outputFormat.HasOnlyOneCustomSubFolder = hasOnlyOneCustomSubFolder;
        }

        /// <summary>
        /// True when the item and every descendant have at most one child folder. A null item or a
        /// leaf ends the recursion.
        /// </summary>
        private static bool hasMaxOneSubFolder(TreeFolderItem item)
        {
            if (item == null || item.Folders.Count < 1) return true;
            if (item.Folders.Count > 1) return false;
            for (int i=0; i<item.Folders.Count; i++ )
            {
                if (!hasMaxOneSubFolder(item.Folders[i])) return false;
            }

            return true;
        }
    }
}
