/*
 * Analyzes queued music tracks on a background thread for beats per minute and recommended start
 * and end times, and writes the results back onto each track. Callers queue tracks with AddTrack
 * and can withdraw them with RemoveTrack, while the DoWork loop reads the head of the same list.
 * The list is locked only while it is read or changed, so analysis itself runs without holding the
 * lock. The loop ends when the list is empty or cancellation is requested, and the progress
 * callback lets a running analysis see a cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using Peru;

using Common;
using MusicStudio.Interop.Classes;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Peru.Collections;


namespace MusicStudio.Classes.Worker
{


	/// <summary>
	/// Contains a background thread that processes all track analyzings for beat.
	/// </summary>
	public class BeatFinderWorker : Common.BackgroundWorkerEx
	{

        #region Member variables
		//--------------------------------------------------------------------
        private DoWorkEventHandler doWorkHandler = null;
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Shared work queue and lock object for both threads; index 0 is the track being analyzed.
        /// </summary>
        private List<MusicTrack> aTracks = new List<MusicTrack>();
        #endregion





        


		#region Constructor / Destructor
		//--------------------------------------------------------------------
		public BeatFinderWorker()
		{
			WorkerSupportsCancellation = true;
			// Kept in a field so the destructor can detach the same delegate instance.
			doWorkHandler = new DoWorkEventHandler(  this.BeatFinderWorker_DoWork  );
			DoWork += doWorkHandler;
		}


		/// <summary>
		/// Destructor.
		/// </summary>
		~BeatFinderWorker()
		{
            if (doWorkHandler != null)
            {
                DoWork -= doWorkHandler;
                doWorkHandler = null;
            }
		}
		#endregion






		#region Public Methods
        /// <summary>
        /// Adds a track to the list.
        /// </summary>
        /// <param name="track"></param>
        public void AddTrack(MusicTrack track)
        {
            if (track == null)
                return;

            lock (aTracks)
            {
                // Duplicates are skipped, so a track already waiting is neither added twice nor
                // flagged again.
                if (!aTracks.Contains(track))
                {
                    track.IsLoadingBeats = true;
					aTracks.Add(track);
				}
            }
        }

        /// <summary>
        /// True while tracks wait in the list.
        /// </summary>
        public bool HasTracks
        {
            get { lock (aTracks) { return aTracks.Count > 0; } }
        }

        /// <summary>
        /// Removing the head during analysis makes the worker discard that result, because of the
        /// identity check before storing.
        /// </summary>
        public void RemoveTrack(MusicTrack track)
        {
            if (track == null)
                return;

            lock (aTracks)
            {
				aTracks.Remove(track);
			}
        }
        #endregion


        
		
        


		#region Event Handlers
        /// <summary>
        /// Does the beat finding work in background thread.
        /// </summary>
		private void BeatFinderWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Declared outside the try so the finally block can dispose the source.
			MusicTrack     track     = null;
			AudioSource    audiosource = null;


            while (true)
            {
                // Tell the background worker to stop working.
				if (CancellationPending)
				{
					e.Cancel = true;
					return;
                }

                // Set up variables for beat analyze result
                track = null;
                double bpm = 0.0;
                double startTime = 0.0;
                // These defaults are what a track gets when its audio source is missing or not OK.
                double stopTime = -1.0;


                // Get the next track to process
                lock (aTracks)
                {
                    // Breaking here ends DoWork, so tracks added afterwards wait until the worker
                    // is run again.
                    if (aTracks.Count <= 0)
                        break; // break out of while loop
                    
                    track = aTracks[0];
                }


                // The head track stays queued, so the loop polls every 10 ms until it becomes
                // playable, is removed, or the work is cancelled.
                if (track == null || !track.IsPlayable)
                {
                    Thread.Sleep(10);
                    continue;
                }


                // Analyze the track
                try
                {
                    audiosource = Utils.CreateAudioSourceFromMusicTrack(track, 44100, 2, 2, true);


					// Tell the background worker to stop working.
					if (CancellationPending)
					{
						e.Cancel = true;
						// Leaves the loop without storing a result; the finally block still
						// disposes the source.
						break;
                    }

                    if (audiosource != null && audiosource.IsOk)
                    {
                        // The source is disposed in the finally block, on success and on failure.
                        using (BeatFinder beatfinder = new MusicStudio.Interop.Classes.BeatFinder( audiosource, beatFinderProgressCallback, -1, -1, false))
                        {
                            bpm = beatfinder.BeatsPerMinute;
                            startTime = beatfinder.RecommendedStartTime;
                            stopTime = beatfinder.RecommendedEndTime;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The track cannot be null here because the playable check above skipped null
                    // tracks.
                    log.Info("BeatFinderWorkercksWorker - Error while analyzing file: " + track.SourceURI);
                    log.Exception(ex);

                    // Resets values that the analysis may have partly set before throwing, such as
                    // a bpm already read when the start time failed.
                    bpm = 0.0;
                    startTime = 0.0;
                    stopTime = -1.0;
                }
                finally
                {
                    if (audiosource != null)
                        audiosource.Dispose();

                    audiosource = null;
                }


                // Loops back to the cancellation check at the top, which sets e.Cancel and
                // returns, leaving the track queued.
                if (CancellationPending)
                    continue;


                // Remember the result in the track object
                lock (aTracks)
                {
                    // A failed analysis still dequeues the track with the default values, so it is
                    // not retried.
                    if (aTracks.Count > 0 && aTracks[0] == track)
                    {
                        aTracks.RemoveAt(0);
                        track.BeatsPerMinute = bpm;
                        track.RecommendedStartTime = startTime;
                        track.RecommendedEndTime = stopTime;
                    }
                }
                    
            } // while
        }


        /// <summary>
        /// fProgress is ignored; the callback returns false once cancellation has been requested.
        /// </summary>
        private bool beatFinderProgressCallback(double fProgress)
        {
            return !this.CancellationPending;
        }
		#endregion
	}
}
