/*
 * Captures the outcome of an AddFilesWorker run as three string lists (added, failed, refused)
 * plus a cancellation flag, and passes them to event handlers through read-only properties.
 */
using System;
using System.Collections.Generic;
using MusicStudio.Classes.Worker;

namespace MusicStudio.Classes
{
    public class AddFilesFinishedEventArgs : EventArgs
    {
        private List<string> aAddedFiles;
        private List<string> aFailedFiles;
        private List<string> aRefusedFiles;

        public AddFilesFinishedEventArgs(AddFilesWorker worker, bool bWasCancelled)
        {
            this.aAddedFiles = new List<string>();
            this.aFailedFiles = new List<string>();
            this.aRefusedFiles = new List<string>();
            // Cancelled when the caller says so or the worker still has a cancellation pending. A
            // null worker leaves all three lists empty.
            this.WasCancelled = bWasCancelled || (worker?.CancellationPending ?? false);
            if (worker == null)
                return;

            // Added tracks become the text of their SourceURI, with a null entry where a track has
            // none. All three lists are copied, so later changes to the worker's lists do not show
            // here.
            this.aAddedFiles.AddRange(worker.AddedFiles.ConvertAll(track => track.SourceURI?.ToString()));
            this.aFailedFiles.AddRange(worker.FailedFiles);
            this.aRefusedFiles.AddRange(worker.RefusedFiles);
        }

        ~AddFilesFinishedEventArgs()
        {
            this.aAddedFiles = null;
            this.aFailedFiles = null;
            this.aRefusedFiles = null;
        }

        public List<string> AddedFiles
        {
            get { return this.aAddedFiles; }
        }

        public List<string> FailedFiles
        {
            get { return this.aFailedFiles; }
        }

        public List<string> RefusedFiles
        {
            get { return this.aRefusedFiles; }
        }

        public bool WasCancelled { get; protected set; }
    }
}
