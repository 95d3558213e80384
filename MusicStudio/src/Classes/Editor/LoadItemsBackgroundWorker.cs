/*
 * Loads a list of track URIs on a background thread and collects the resulting tracks together
 * with the URIs that failed. startAsync packs the URIs, insert position and fade durations into a
 * WorkerInput and starts the worker; worker_loadItemsBackground converts each URI, builds a Track
 * through TrackUtils.createTrackFromUri and fills a WorkerResult that carries the insert and fade
 * values through unchanged. Progress from each track creation goes through
 * worker_loadItemsBackgroundProgress to the OnReportProgress event, and a false return from that
 * event stops the load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Classes.Editor
{
    public class LoadItemsBackgroundWorker : Common.BackgroundWorkerEx
    {
        /// <summary>
        /// Set when a progress listener asks to stop; reset at the start of every run by OnDoWork.
        /// </summary>
        private bool m_bAborted;
        public event TrackUtils.CreateTrackFromUriHandler OnReportProgress;

        public class WorkerResult
        {
            public WorkerResult(WorkerInput input)
            {
                InsertPosition = input.InsertPosition;
                FadeInDuration = input.FadeInDuration;
                FadeOutDuration = input.FadeOutDuration;

                ErrorUris = new List<string>();
                Tracks = new List<Track>();
            }

            public List<string> ErrorUris { get; set; }

            public List<Track> Tracks { get; set; }

            public double InsertPosition { get; set; }

            public double FadeInDuration { get; set; }

            public double FadeOutDuration { get; set; }
        }

        public class WorkerInput
        {
            public List<string> InputUris { get; set; }

            public double InsertPosition { get; set; }

            public double FadeOutDuration { get; set; }

            public double FadeInDuration { get; set; }
        }


        public void startAsync(List<string> tracks, double fInsertPosition, double fFadeInDuration, double fFadeOutDuration)
        {
            WorkerInput input = new WorkerInput();

            input.InputUris = tracks;
            input.InsertPosition = fInsertPosition;
            input.FadeInDuration = fFadeInDuration;
            input.FadeOutDuration = fFadeOutDuration;
            RunWorkerAsync(input);
        }

        public LoadItemsBackgroundWorker()
        {
            m_bAborted = false;
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;

            DoWork += new DoWorkEventHandler(worker_loadItemsBackground);
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            m_bAborted = false;
            base.OnDoWork(e);
        }


        /// <summary>
        /// Returns whether loading should go on; once the listener returns false, the worker is
        /// cancelled and every later call in this run also returns false.
        /// </summary>
        public bool worker_loadItemsBackgroundProgress(Peru.Uri uri, double fProgress)
        {
            if (OnReportProgress != null)
            {
                if (!OnReportProgress(uri, fProgress))
                {
                    CancelAsync();
                    m_bAborted = true;
                }
            }
            return !m_bAborted && !CancellationPending;
        }


        private void worker_loadItemsBackground(object sender, DoWorkEventArgs e)
        {
            Common.BackgroundWorkerEx worker = (Common.BackgroundWorkerEx)sender;

            // Get the WorkerInput from the background worker.
            WorkerInput workerInput = e.Argument as WorkerInput;
            if (workerInput == null)
                throw new ArgumentException("Input argument is not of type WorkerInput");

            WorkerResult result = new WorkerResult(workerInput);

            foreach (string sUri in workerInput.InputUris)
            {
                // Cancellation is checked before and after each track creation, so a run stopped
                // mid-track drops that track, sets e.Cancel and leaves the loop; e.Result is still
                // assigned with the tracks added so far.
                if (worker.CancellationPending || m_bAborted)
                {
                    e.Cancel = true;
                    break;
                }

                Peru.Uri uri = Utils.PeruUriFromString(sUri);
                var track = TrackUtils.createTrackFromUri(uri, true, worker_loadItemsBackgroundProgress);
                // The converted Peru.Uri is disposed as soon as the track has been created, before
                // the result is checked.
                uri.Dispose();

                if (worker.CancellationPending || m_bAborted)
                {
                    e.Cancel = true;
                    break;
                }

                // A null track is recorded by its original string in ErrorUris, and the loop goes
                // on with the next URI.
                if (track != null)
                {
                    result.Tracks.Add(track);
                }
                else
                {
                    result.ErrorUris.Add(sUri);
                }
            }

            e.Result = result;
        }
    }
}
