/*
 * A cancellable background worker that carries the results of adding files: the tracks added, the
 * files that failed and the files refused, plus a root URI set by the caller. The lists start
 * empty and are filled elsewhere. The added and failed lists can be replaced with new lists; the
 * refused list can only be read.
 */
using System;
using System.Collections.Generic;
using Common;

namespace MusicStudio.Classes
{
    public class AddFilesWorker : BackgroundWorkerEx
    {
        List<String> failedFiles = new List<String>();
        List<MusicTrack> addedFiles = new List<MusicTrack>();
        List<String> refusedFiles = new List<String>();

        public AddFilesWorker()
        {
            WorkerSupportsCancellation = true;
        }

        public Peru.Uri RootURI { get; set; }

        public List<string> FailedFiles
        {
            get
            {
                return failedFiles;
            }
            set
            {
                failedFiles = value;
            }
        }

        /// <summary>
        /// Files that loaded but were turned down by the project.
        /// </summary>
        public List<string> RefusedFiles
        {
            get
            {
                return refusedFiles;
            }
        }

        public List<MusicTrack> AddedFiles
        {
            get
            {
                return addedFiles;
            }
            set
            {
                addedFiles = value;
            }
        }
    }
}
