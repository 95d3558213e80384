/*
 * Moves each track's file into the project's selected folder under a generated name and reports
 * overall progress. Execute walks project.Tracks in order and builds each destination name from
 * OutputFormat, the source extension and FilenameGenerator. It then calls copyFile, which copies
 * the file and deletes the source. Byte progress from the copy goes to CopyFileProgressCallback,
 * which uses trackIndex, trackCount and currentURI to raise Progress.
 */
using System;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
    class OrganizeWorker : IWorker
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private OrganizeProject project;
        private int trackCount;
        private int trackIndex;
        private Peru.System.CopyFileProgressCallback copyFileCallback;
        private System.Uri currentURI;

        public OrganizeWorker(OrganizeProject project)
        {
            this.project = project;
            // The count is taken once, so overall progress uses the track list as it was when the
            // worker was built.
            trackCount = project.Tracks.Count;

            copyFileCallback = new Peru.System.CopyFileProgressCallback(this.CopyFileProgressCallback);
        }

        private bool CopyFileProgressCallback(long position, long maxBytes)
        {
            if (Progress != null)
            {
                double progress = 0;
                // A zero or negative maxBytes leaves progress at 0 instead of dividing by it. For
                // example, position 512 of 2048 gives 0.25, which calculateAllProgress combines
                // with trackIndex and trackCount.
                if (maxBytes > 0)
                {
                    progress = (double)position / maxBytes;
                }
                
                if(progress == Double.NaN)
                { 
                    log.Warning("CopyFileProgressCallback: parameter 'progress' of type double is 'NaN'");
                }

                Progress(Types.ProgressType.COPYFILE, currentURI.LocalPath, Utils.calculateAllProgress(progress, trackIndex, trackCount));
            }

            return !Aborted;
        }

        public void Execute()
        {
            foreach (MusicTrack track in project.Tracks)
            {
                // Aborted is checked before each track, so a stop request leaves the later tracks
                // untouched.
                if (this.Aborted)
                {
                    return;
                }

                TrackFileTag tag = new TrackFileTag(track, track.SourceURI);
                tag.Load();
                tag.Dispose();

                Peru.Uri fileUri = Utils.SystemUriToPeruUri(track.SourceURI);
                string ext = Pathes.GetFileExtension(fileUri);
                fileUri.Dispose();

                //output filename
                string filename = project.OutputFormat + ext;
                // The pattern with the source extension is expanded first with the track's values,
                // then against the target folder.
                filename = FilenameGenerator.Generate(track, filename);
                filename = FilenameGenerator.Generate(project.SelectedFolder, filename);

                //destination file to write to
                System.Uri destUri = new System.Uri(project.SelectedFolder, filename);

                //source file to read from
                System.Uri sourceUri = track.SourceURI;
                // When a temporary copy exists, it is used as the source instead of the original
                // file.
                if (track.TempSourceURI != null)
                {
                    sourceUri = track.TempSourceURI;
                }

                copyFile(sourceUri, destUri);
                // Incremented only after a file is handled, so overall progress counts finished
                // tracks.
                trackIndex++;
            }
        }

        private void copyFile(System.Uri source, System.Uri target)
        {
            Peru.Uri sourceUri = Utils.SystemUriToPeruUri(source);
            Peru.Uri targetUri = Utils.SystemUriToPeruUri(target);

            Peru.Uri parentUri = targetUri.ParentFolderURI;
            if (!Peru.System.FolderExists(parentUri))
            {
                Peru.System.CreateFolder(parentUri, false);
            }

            currentURI = target;
            Peru.System.CopyFile(sourceUri, targetUri, true, copyFileCallback);
            // Deleting the source after the copy makes this a move; with a temporary source, only
            // the temporary file is removed.
            Peru.System.DeleteFile(sourceUri);

            parentUri.Dispose();
            targetUri.Dispose();
            sourceUri.Dispose();
        }

        public bool Aborted
        {
            get;
            set;
        }

        public event Types.ProgressHandler Progress;
    }
}
