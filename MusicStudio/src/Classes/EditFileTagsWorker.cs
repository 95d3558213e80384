/*
 * Writes each track's tag data back to its source file, one track at a time. Progress goes out
 * through an optional event, and the loop stops early when Aborted is set.
 */
using System;
using MusicStudio.Interop;
using MusicStudio.Interfaces;
using MusicStudio.Dialogs;
using Ash_Lang2.Interop;
using Ash_Debug;
using Codeman;
using MusicStudio.Projects.Cover;
using Common.DragAndDrop;
using MusicStudio.Classes.BurnAudioCD;
using MusicStudio.Projects.CoverDesigner;
using System.Windows.Controls;
using MusicStudio.Projects.CoverDesigner.Collection;
using MusicStudio.Projects.CoverDesigner.Properties;
using MusicStudio.Projects.Cover.Collection;
using MusicStudio.Projects.DataFiles;
using MusicStudio.Projects.DataFiles.Collections;
using Ash_System_Reflection.Interop;

namespace MusicStudio.Classes
{
    public class EditFileTagsWorker : IWorker
    {
        private EditFileTagsProject project;
        int trackIndex;
        /// <summary>
        /// Taken from the track count at construction and used as the denominator for overall
        /// progress.
        /// </summary>
        int trackCount;
        public EditFileTagsWorker(EditFileTagsProject project)
        {
            this.Aborted = false;
            this.project = project;
            this.trackCount = project.Tracks.Count;
        }
        /// <summary>
        /// Progress is reported before each track with its local path. Abort is checked only after
        /// the tag has been stored and disposed, so the current file is finished before stopping.
        /// </summary>
        public void Execute()
        {
            foreach (MusicTrack track in project.Tracks)
            {
                if (this.Progress != null)
                {
                    this.Progress.Invoke(Types.ProgressType.WRITEFILETAG, track.SourceURI.LocalPath, Utils.calculateAllProgress(1d, trackIndex, trackCount));
                }

                TrackFileTag fileTag = new TrackFileTag(track, track.SourceURI);
                fileTag.Store();
                fileTag.Dispose();

                ++this.trackIndex;

                if (Aborted)
                {
                    return;
                }
            }
        }

        public bool Aborted { get; set; }

        public event Types.ProgressHandler Progress;
    }
}
