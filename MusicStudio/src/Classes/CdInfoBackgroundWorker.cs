/*
 * Reads the track layout and any CD-TEXT of the disc in a drive, runs a disc lookup on a
 * BackgroundWorker, and turns the returned album matches into AudioCdInfo objects that can be
 * applied to the open project. The constructor takes a one-time DiscData snapshot. Start copies
 * its tracks into the project's track list, resets a manual-reset event and launches the worker.
 * DoWork queries the lookup, retries once on a timeout code, merges CD-TEXT, filters and converts
 * the results. The completion handler publishes ResultList, sets the event and reports to the
 * listener, after which addAlbumInfo and updateUnknownTracks write a chosen result and fallback
 * names into the project.
 */
using Adav2.Interop;
using static MusicStudio.Classes.AdavHelper;
using Ash_Lang2.Interop;
using CdInfo.Interop;
using static MusicStudio.Classes.DiscInfoHelper;
using MusicStudio.Interfaces;
using Peru;
using String = System.String;
using static Peru.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Holds one disc snapshot for its whole lifetime: m_trackData is assigned only in the
    /// constructor, so Start can rerun the lookup on the same snapshot but never rereads the drive.
    /// </summary>
    public class CdInfoBackgroundWorker
    {
        /// <summary>
        /// Signalled while no lookup is running. It is a manual-reset event, so every waiter in
        /// HasFinished or Cancel is released together, and it stays signalled until the next Start
        /// resets it.
        /// </summary>
        private EventWaitHandle m_CdInfoWorkerFinishedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// Null when idle. Start sets it and the completion handler clears it, so a non-null value
        /// means a run whose completion has not yet been handled.
        /// </summary>
        private BackgroundWorker m_CdInfoWorker;
        private DiscData m_trackData;
        private ICdInfoBackgroundWorkerListener m_listener;

        /// <summary>
        /// Start sets this to null, and the completion handler assigns it only when the worker
        /// produced a list, so it is null after any run that found nothing.
        /// </summary>
        public List<AudioCdInfo> ResultList { get; private set; }

        public int ResultHttpCode { get; private set; }

        /// <summary>
        /// Genre of the last result applied by addAlbumInfo; empty until one is applied.
        /// </summary>
        public string RipAlbumGenre { get; private set; } = string.Empty;

        /** ctor */
        public CdInfoBackgroundWorker(AdavDrive srcDrive, ICdInfoBackgroundWorkerListener listener)
        {
            m_CdInfoWorker = null;
            // Starts signalled, so HasFinished returns true at once before any run has been
            // started.
            m_CdInfoWorkerFinishedEvent.Set();
            // Reads the disc layout and CD-TEXT here, on the constructing thread; every later
            // lookup works from this snapshot rather than the live drive.
            m_trackData = new DiscData(srcDrive);
            m_listener = listener;
        }

        public bool HasFinished(int nMaxWaitMillis)
        {
            // The event is set before ResultList is assigned and before OnCdInfoFinished is
            // called, so a caller woken here may not yet see the new results.
            return this.m_CdInfoWorkerFinishedEvent.WaitOne(nMaxWaitMillis);
        }

        /// <summary>
        /// Also reports true when no worker exists, so code polling this treats an idle instance
        /// like a cancelled one.
        /// </summary>
        public bool CancellationPending => m_CdInfoWorker == null || m_CdInfoWorker.CancellationPending;

        public void Cancel(bool bDoWait)
        {
            // Only requests cancellation. DoWork stops at its next CancellationPending check,
            // which can come after a whole blocking retriever call.
            if (m_CdInfoWorker != null)
            {
                m_CdInfoWorker?.CancelAsync();
                if (bDoWait)
                {
                    // Blocks with no timeout until the completion handler of the current worker
                    // has set the event.
                    m_CdInfoWorkerFinishedEvent.WaitOne();
                }
            }
        }

        public long GetDiscChecksum()
        {
            // Depends only on the snapshot taken in the constructor, so repeated calls return the
            // same value.
            return m_trackData.calcCheckSum();
        }

        public bool Start()
        {
            // Waits for a previous run to end first; otherwise its completion handler would later
            // null m_CdInfoWorker and set the event while the new run is still going.
            Cancel(true);

            // A disc without audio tracks returns false and leaves both the project tracks and the
            // previous ResultList untouched.
            if (m_trackData.TrackList == null || m_trackData.TrackList.Count <= 0)
            {
                return false;
            }

            // Update Music Tracks with data from disc
            IMusicTracks musicTracks = AppInfo.GetProjectAs<IMusicTracks>();
            // Replaces the project's tracks with one MusicTrack per non-null disc track. When
            // nothing is skipped, index i in the project matches index i in TrackList, which
            // addAlbumInfo relies on.
            if (musicTracks != null)
            {
                musicTracks.Tracks.Clear();
                m_trackData.TrackList.ForEach(track =>
                {
                    if (track != null)
                    {
                        musicTracks.Tracks.Add(new MusicTrack(track));
                    }
                });
            }

            // restart worker
            ResultList = null;
            // Reset before the worker starts, so HasFinished and Cancel(true) block until this
            // run's completion handler sets it again.
            m_CdInfoWorkerFinishedEvent.Reset();
            // A fresh BackgroundWorker is created for each run, so handlers are attached once per
            // instance and never pile up.
            m_CdInfoWorker = new BackgroundWorker();
            m_CdInfoWorker.WorkerSupportsCancellation = true;
            m_CdInfoWorker.RunWorkerCompleted += LoadCdInfo_WorkerCompleted;
            m_CdInfoWorker.DoWork += LoadCdInfo_DoWork;
            // The snapshot is passed by reference as e.Argument; DoWork reads its tracks and
            // CD-TEXT on the worker thread.
            m_CdInfoWorker.RunWorkerAsync(m_trackData);

            return true;
        }

        // Converts list of AdavHelper.TrackOnCd into an CDInfo.DiscInfo object
        public static DiscInfo? createCDInfo(List<TrackOnCd> trackList, bool hasHiddenTrackInPregap, bool hasAppendedHiddenDataTrack, TrackOnCd? dataTrack = null)
        {
            // Start already refuses an empty track list, so DoWork does not reach this null return
            // through Start.
            if (trackList == null || trackList.Count <= 0)
            {
                return null;
            }

            DiscInfo discInfo = new DiscInfo();
            int trackCount = trackList.Count;
            // AddTrack takes start, pregap, then length, and the data track below uses the same
            // order.
            for (int i = 0; i < trackCount; i++)
            {
                long tstart = trackList[i].StartBlock;
                long tlen = trackList[i].LengthBlocks;
                long tpregap = trackList[i].Pregap;
                discInfo.AddTrack(tstart, tpregap, tlen);
            }
            // On a mixed mode disc the data track is added after all audio tracks, so it is the
            // last entry in the DiscInfo.
            if (dataTrack != null)
            {
                long tstart = dataTrack.StartBlock;
                long tlen = dataTrack.LengthBlocks;
                long tpregap = dataTrack.Pregap;
                discInfo.AddTrack(tstart, tpregap, tlen);
            }
            // Both hidden-track flags are copied unchanged from what DiscData read off the disc.
            discInfo.HasHiddenTrackInPreGap = hasHiddenTrackInPregap;
            discInfo.HasAppendedHiddenDataTrack = hasAppendedHiddenDataTrack;
            return discInfo;
        }

        private void LoadCdInfo_DoWork(object? sender, DoWorkEventArgs e)
        {
            // Worker loads header information of CD from CDDB (using free DB)

            BackgroundWorker? worker = sender as BackgroundWorker;
            // Runs on a thread-pool thread. It reports back only through e.Result, e.Cancel or a
            // thrown exception, and the worker hands a thrown exception to the completion handler
            // as e.Error.
            DiscData trackData = (DiscData)e.Argument;

            List<TrackOnCd> trackList = trackData.TrackList;
            TrackOnCd? dataTrack = trackData.DataTrack;

            // Stays null unless a non-empty result list is built; the completion handler treats
            // null as a failed search.
            e.Result = null;

            Thread.Sleep(50);

            // Create DiscInfo from parameters
            DiscInfo? discInfo = createCDInfo(trackList, trackData.HasHiddenAudioTrackInPregap, trackData.HasHiddenDataTrackAfterAudio, dataTrack);
            // Each cancellation check sets e.Cancel and returns, and the completion handler then
            // reports an OperationCanceledException instead of results.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // Create DiscInfoRetriever for request against databases of FreeDB or Musicbrainz
            using (DiscInfoRetriever cdInfoRetriever = new DiscInfoRetriever(discInfo, Codeman.ApplicationNameNoSpace, Codeman.VersionShort))
            {
                // Run blocks until the lookup finishes. When a listener is set, its log lines are
                // forwarded from this worker thread.
                bool res = cdInfoRetriever.Run(m_listener != null ? new OnLogEntryHandler(m_listener.OnCdInfoLogEntry) : null);
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                if (!res) // Error or no result, try again?
                {
                    m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "No Retriever results. Checking for errors...");
                    int httpCode = cdInfoRetriever.HttpCode;
                    // Only these two codes trigger a single retry. For example, a 504 causes a 500
                    // ms pause and a second Run on the same retriever, while a 404 goes straight
                    // to the error check below.
                    if (httpCode == 408 || httpCode == 504)
                    {
                        m_listener?.OnCdInfoLogEntry(LogLevel.WARNING, "CdInfo", "DiscInfoRetriever returned error " + httpCode + ". Retry after 500ms...");

                        // It's a timeout, try once more.
                        Thread.Sleep(500);
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        res = cdInfoRetriever.Run(m_listener != null ? new OnLogEntryHandler(m_listener.OnCdInfoLogEntry) : null);
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }

                    if (!res)
                    {
                        httpCode = cdInfoRetriever.HttpCode;
                        // A failed run that still reports HTTP 200 counts as no match and
                        // continues with whatever GetResults returns. Any other code is thrown,
                        // which ends the run with e.Error set.
                        if (httpCode != 200)
                        {
                            m_listener?.OnCdInfoLogEntry(LogLevel.ERROR, "CdInfo", "DiscInfoRetriever returned error " + httpCode + ". Abort...");
                            throw new Win32Exception(httpCode, "DiscInfoRetriever returned http error");
                        }
                    }
                }

                // Get results if any
                m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "DiscInfoRetriever finished (" + res + "). GetResults...");
#pragma warning disable CS8600 // Converting null literal or possible null value to non-nullable type.
                // Results may be null or empty; each later use checks with ?. or a count, so both
                // cases end with e.Result still null.
                AudioCDInfoList? results = cdInfoRetriever.GetResults();
                AudioCDTrackMetaData? cdText = trackData?.DiscMetaData;
#pragma warning restore CS8600 // Converting null literal or possible null value to non-nullable type.

                // If we have CD-TEXT information, put that first
                if (results?.IsValid == true && cdText != null)
                {
                    // CD-TEXT is added only when the lookup returned a valid list, so a disc with
                    // CD-TEXT but no online match ends with no results.
                    m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Building AudioCDInfo for CD-TEXT data...");
                    AudioCDInfo? cdTextInfoItem = null;

                    // Maps each titled track to its artist, or to an empty string. Tracks with the
                    // same title collapse into one entry that holds the last such track's artist.
                    Dictionary<string, string> songArtistMapping = new Dictionary<string, string>();
                    foreach (TrackOnCd track in trackData.TrackList)
                    {
                        if (!string.IsNullOrEmpty(track?.Title))
                        {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                            songArtistMapping[track.Title] = track?.Artist ?? string.Empty;
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                        }
                    }

                    // Builds a result from the CD-TEXT album title and performer with an empty
                    // genre; the remaining arguments are passed as given.
                    cdTextInfoItem = AudioCDInfo.Create(
                        cdText?.Title?.Trim() ?? string.Empty,      // Album name
                        cdText?.Performer?.Trim() ?? string.Empty,  // Album artist
                        "",                                         // Genre
                        songArtistMapping,
                        "XW",
                        AudioCDInfo.Source.Unknown
                    );
                    if (cdTextInfoItem != null)
                    {
#pragma warning disable CS8604 // Possible null reference argument.
                        cdTextInfoItem.AddBarcode(cdText?.EANorISRC?.Trim() ?? string.Empty);
#pragma warning restore CS8604 // Possible null reference argument.
                    }

                    if (cdTextInfoItem != null)
                    {
                        m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Adding CD-TEXT data to result list...");
                        // Put at index 0 so the disc's own CD-TEXT leads the list given to the
                        // filter, and stays first when the list is too short to be filtered.
                        if (results.Count > 0)
                        {
                            results.InsertAt(0, cdTextInfoItem);
                        }
                        else
                        {
                            results.Add(cdTextInfoItem);
                        }
                        cdTextInfoItem.Dispose();
                    }
                }
                // else if we got some results we're not broken. Filter is only needed if we have more than one result
                if (results?.Count > 1)
                {
                    // Filtering runs only with two or more entries; a single entry, including a
                    // lone CD-TEXT item, is used as it is.
                    m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Starting AudioCDInfoListFilter...");
                    // Run result cleanup (remove doubles, prune junk, sort results)
                    using (AudioCDInfoListFilter filter = AudioCDInfoListFilter.CreateCombining())
                    {
                        // res now holds the filter outcome; the retriever's result is no longer
                        // needed at this point.
                        res = filter.Run(results, m_listener != null ? new OnLogEntryHandler(m_listener.OnCdInfoLogEntry) : null);
                        m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Finished AudioCDInfoListFilter...");
                        if (worker.CancellationPending)
                        {
                            // On cancel the unfiltered list is disposed before returning, because
                            // no result will be handed back.
                            results?.Dispose();
                            e.Cancel = true;
                            return;
                        }

                        // if filtering succeeded, use the results
                        if (res)
                        {
                            m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Updating result list...");
                            // On success the unfiltered native list is disposed and replaced by
                            // the filter's own list; on failure the unfiltered list is kept.
                            results?.Dispose();
                            results = filter.GetResults();
                        }
                        else
                        {
                            m_listener?.OnCdInfoLogEntry(LogLevel.WARNING, "CdInfo", "Filtering audio cd results failed. Using retrieved results...");
                        }
                    }
                }

                // if we have an result, fill result list with it
                if (results?.Count > 0)
                {
                    m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Building final result list...");
                    // Each native AudioCDInfo is copied into a managed AudioCdInfo, so the native
                    // list can be disposed before the results leave the worker.
                    List<AudioCdInfo> results2 = new List<AudioCdInfo>();

                    List<AudioCDInfo> resultInfos = results.toList();
                    for (int rp = 0; rp < resultInfos.Count; rp++)
                    {
                        results2.Add(new AudioCdInfo(resultInfos[rp]));
                    }
                    results?.Dispose();

                    // apply additional cd text information
                    if (cdText != null)
                    {
                        m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Updating CD-TEXT information in result list...");
                        // The extra CD-TEXT credits go only onto the first entry in the final
                        // order, whichever source that entry came from.
                        AudioCdInfo firstInfo = results2[0];
                        // Songwriters/Lyicist, Composer, Arranger, Barcodes?
                        string tstr = cdText?.Songwriter?.Trim() ?? string.Empty;
                        if (!string.IsNullOrEmpty(tstr))
                        {
                            firstInfo.Tags[AudioCdInfo.TagKeys.Lyricist] = tstr;
                        }
                        tstr = cdText?.Composer?.Trim() ?? string.Empty;
                        if (!string.IsNullOrEmpty(tstr))
                        {
                            firstInfo.Tags[AudioCdInfo.TagKeys.Composer] = tstr;
                        }
                        tstr = cdText?.Arranger?.Trim() ?? string.Empty;
                        if (!string.IsNullOrEmpty(tstr))
                        {
                            firstInfo.Tags[AudioCdInfo.TagKeys.Arranger] = tstr;
                        }
                        tstr = cdText?.Message?.Trim() ?? string.Empty;
                        if (!string.IsNullOrEmpty(tstr))
                        {
                            firstInfo.Tags[AudioCdInfo.TagKeys.Message] = tstr;
                        }
                    }
                    // Assigned only when at least one entry exists, so an empty lookup leaves
                    // e.Result null.
                    e.Result = results2;
                }
            }
            // Releases the DiscInfo after the retriever that used it has been disposed at the end
            // of the using block.
            discInfo.Dispose();
            discInfo = null;
            m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Finished LoadCdInfo...");
            // Forces a collection and waits for finalizers, so objects left over from the lookup
            // are finalized before the worker completes.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void LoadCdInfo_WorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork has returned or thrown. It clears the worker and sets the event
            // before telling the listener, so a Start called from inside OnCdInfoFinished does not
            // wait on this run.
            m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Finalizing LoadCdInfo...");
            m_CdInfoWorker = null;
            m_CdInfoWorkerFinishedEvent?.Set();

            m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Checking for errors...");
            Exception? exp = e.Error;
            // Cancellation takes precedence: a cancelled run always reports
            // OperationCanceledException, wrapping e.Error when one is set.
            if (e.Cancelled)
            {
                exp = new OperationCanceledException("User cancelled CdInfo search.", exp);
            }
            else if (exp != null)
            {
                // Any exception from DoWork, such as the Win32Exception carrying the HTTP code, is
                // wrapped so the listener gets one outer message with the cause inside.
                exp = new Exception("CdInfo search failed.", exp);
            }

            if (exp == null)
            {
                m_listener?.OnCdInfoLogEntry(LogLevel.INFO, "CdInfo", "Loading results...");
                // e.Result is read only when there was neither an error nor a cancellation,
                // because RunWorkerCompletedEventArgs.Result throws in those cases.
                List<AudioCdInfo> loadedResults = e.Result as List<AudioCdInfo>;
                if (loadedResults != null)
                {
                    ResultList = loadedResults;
                }
                // No list from DoWork means no match. The listener then gets an exception with no
                // inner exception, and ResultList stays null from Start.
                if (ResultList == null)
                {
                    exp = new Exception("CdInfo search failed.", exp);
                }
            }
            // exp is null exactly when ResultList holds the new results of this run.
            m_listener?.OnCdInfoFinished(exp, this);
        }

        /* Update current content based on cdInfo parameter */
        public void addAlbumInfo(AudioCdInfo cdInfo)
        {
            // Null input, or a project without album information, changes nothing. A project
            // without a track list still gets the album fields and RipAlbumGenre.
            if (cdInfo == null)
            {
                return;
            }

            // Update metatags
            IAlbumInformation albumInfo = AppInfo.GetProjectAs<IAlbumInformation>();
            if (albumInfo == null)
            {
                return;
            }

            // Year of recording
            string recordingYear = cdInfo.Year;

            // If we got something but it's invalid, don't use
            int tmpYear = 0;
            // Keeps the year text only if it parses as a positive integer. For example, "1999"
            // stays, while "0", "-5" and "1999-03-01" all become empty.
            if (int.TryParse(recordingYear, out tmpYear))
            {
                if (tmpYear <= 0)
                {
                    recordingYear = "";
                }
            }
            else
            {
                recordingYear = "";
            }

            // The genre is stored on this instance and on each track below, but not on the album
            // object.
            RipAlbumGenre = cdInfo.Genre;
            albumInfo.AlbumName = cdInfo.AlbumName;
            albumInfo.Artist = cdInfo.Artist;
            albumInfo.Year = recordingYear;
            albumInfo.DiscNumber = cdInfo.DiscNumber;

            // Track list
            IMusicTracks musicTracks = AppInfo.GetProjectAs<IMusicTracks>();
            if (musicTracks == null)
            {
                return;
            }

            // Stops at the shorter of the result tracks and the disc tracks. For example, 12
            // result tracks on a 10-track disc update only tracks 1 to 10, addressed by the
            // position Start gave them.
            int nMax = Math.Min(cdInfo.Tracks.Count, m_trackData.TrackList.Count);
            for (int i = 0; i < nMax; ++i)
            {
                TrackBase src = cdInfo.Tracks[i];

                MusicTrack dst = musicTracks.Tracks[i];

                // Set values
                dst.Artist = src.Artist;
                // A track without its own artist takes the album artist when that artist is
                // non-empty.
                if (string.IsNullOrEmpty(dst.Artist) && albumInfo.Artist.Length > 0)
                {
                    dst.Artist = albumInfo.Artist;
                }
                dst.Title = src.Title;

                // An empty result genre keeps each track's existing genre instead of clearing it.
                if (cdInfo.Genre.Length > 0)
                {
                    dst.Genre = cdInfo.Genre;
                }
                dst.Album = cdInfo.AlbumName;
                dst.AlbumArtist = cdInfo.Artist;
                dst.Year = recordingYear;
                dst.DiscNumber = cdInfo.DiscNumber;
                // Only the Lyricist and Composer tags reach the tracks; Arranger, Message,
                // Barcodes and Publisher are ignored here.
                foreach (KeyValuePair<CdInfoBackgroundWorker.AudioCdInfo.TagKeys, string> pair in cdInfo.Tags)
                {
                    switch (pair.Key)
                    {
                        case AudioCdInfo.TagKeys.Lyricist:
                            dst.Lyricist = pair.Value;
                            break;

                        case AudioCdInfo.TagKeys.Composer:
                            dst.Composer = pair.Value;
                            break;
                    }
                }

                // Raises the track's change notification once, after all of its fields are set.
                dst.FireItSelfChanged();
            }
        }

        public void updateUnknownTracks()
        {
            // Update all tracks
            IMusicTracks musicTracks = AppInfo.GetProjectAs<IMusicTracks>();
            if (musicTracks != null && musicTracks.Tracks != null && musicTracks.Tracks.Count > 0)
            {
                // Finds a common artist in one pass. The first non-empty artist is kept, any
                // different one turns it into "<VARIOUS>", and tracks without an artist do not
                // count. For example, A, empty, A gives A, while A, B gives "<VARIOUS>".
                string theArtist = "";
                foreach (MusicTrack trk in musicTracks.Tracks)
                {
                    if (trk.Artist != null && trk.Artist.Length > 0) // only works if all tracks have the same artist
                    {
                        if (theArtist.Length <= 0)
                        {
                            theArtist = trk.Artist;
                        }
                        else if (theArtist != trk.Artist)
                        {
                            theArtist = "<VARIOUS>";
                        }
                    }
                    // An empty title gets a localized placeholder, with %TRACKNUMBER% replaced by
                    // the track number, or removed when the number is null.
                    if (trk.Title == null || trk.Title.Length < 1)
                    {
                        trk.Title = Lang.
                            @_("MusicStudio.RipAudioCDPage.Title", "Title %TRACKNUMBER%").
                            Replace("%TRACKNUMBER%", trk.TrackNumber ?? "");
                        trk.FireItSelfChanged();
                    }
                }

                // When no track has an artist, the album is left unchanged.
                if (theArtist.Length > 0)
                {
                    IAlbumInformation albmInfo = AppInfo.GetProjectAs<IAlbumInformation>();
                    // Several artists mark the album as a compilation but leave the album artist
                    // and the track artists as they are.
                    if (theArtist == "<VARIOUS>")
                    {
                        if (albmInfo != null)
                        {
                            albmInfo.IsCompilation = true;
                        }
                    }
                    else
                    {
                        // A single shared artist becomes the album artist, clears the compilation
                        // flag and fills in every track that still has no artist.
                        if (albmInfo != null)
                        {
                            albmInfo.Artist = theArtist;
                            albmInfo.IsCompilation = false;
                        }
                        foreach (MusicTrack trk in musicTracks.Tracks)
                        {
                            if (string.IsNullOrEmpty(trk.Artist))
                            {
                                trk.Artist = theArtist;
                                trk.FireItSelfChanged();
                            }
                        }
                    }
                }
            }
        }

        public AudioCdInfo? getCdTextInfo()
        {
            // Builds a result from the disc's CD-TEXT alone, without any lookup. It returns null
            // when the disc had no CD-TEXT with a title.
            if (m_trackData != null)
            {
                if (m_trackData.DiscMetaData != null)
                {
                    return new AudioCdInfo(m_trackData);
                }
            }
            return null;
        }

        // Internal data structure
        internal class DiscData
        {
            /// <summary>
            /// Audio tracks as read from the drive in the constructor; every method here relies on
            /// this list order.
            /// </summary>
            public List<TrackOnCd> TrackList;
            /// <summary>
            /// Set only by the constructor for a MixedModeDisc. It is added after the audio tracks
            /// in both the checksum and the DiscInfo.
            /// </summary>
            public TrackOnCd? DataTrack = null; // only for mixed mode disc

            /// <summary>
            /// Set only when the disc's CD-TEXT has a non-empty title; otherwise null, which the
            /// rest of the code reads as no CD-TEXT.
            /// </summary>
            public AudioCDTrackMetaData? DiscMetaData { get; protected set; }

            public bool HasHiddenAudioTrackInPregap { get; set; }

            public bool HasHiddenDataTrackAfterAudio { get; set; }

            /* calculate checksum based on current config (only used for caching at the moment  */
            public long calcCheckSum()
            {
                // A 17/31 multiply-add hash over the pregap flag and the track geometry. For
                // example, with the flag set and one track of start 150, length 1000 and pregap
                // 150, it runs 17, 528, 16518, 513058, 15904948.
                long tmp = 17;

                if (HasHiddenAudioTrackInPregap)
                {
                    tmp = tmp * 31 + 1;
                }
                // Include Audio tracks
                foreach (TrackOnCd track in TrackList)
                {
                    tmp = tmp * 31 + track.StartBlock;
                    tmp = tmp * 31 + track.LengthBlocks;
                    tmp = tmp * 31 + track.Pregap;
                }
                // Include DataTrack (only for CD XA)
                if (DataTrack != null)
                {
                    // The data track is hashed only when present, so a mixed mode disc gives a
                    // different value than the same audio tracks alone.
                    tmp = tmp * 31 + DataTrack.StartBlock;
                    tmp = tmp * 31 + DataTrack.LengthBlocks;
                    tmp = tmp * 31 + DataTrack.Pregap;
                }

                return tmp;
            }

            public DiscData(AdavDrive drive)
            {
                // TrackList is read even when no disc is present; in that case the disc-specific
                // fields below keep their defaults.
                TrackList = AdavHelper.GetTrackListFromDrive(drive);

                if (drive != null && drive.BaseDrive != null && drive.BaseDrive.HasDisc)
                {
                    /* test for XA disc to allow skipping bonus tracks (e.g. Linkin Park - Hybrid Theory)*/
                    Disc disc = drive.BaseDrive.Disc;
                    HasHiddenAudioTrackInPregap = disc.HasHiddenAudioTrackInPregap;
                    HasHiddenDataTrackAfterAudio = disc.HasAppendedHiddenDataTrack;

                    /* check for CD-TEXT */
                    if (disc is MixedModeDisc)
                    {
                        // Besides CD-TEXT, mixed mode discs record the data track's start, length
                        // and pregap, so both the lookup and the checksum include it.
                        MixedModeDisc tmpDisc = disc as MixedModeDisc;

                        // Get CD-Text metadata of first audio track on MixedModeDisc,
                        // as GetMetaData would fail with MixedModeDisc if MetaDataDisc is present
                        AudioCDTrackMetaData? cdTextData = tmpDisc.GetMetaDataAudio();
                        if (cdTextData != null && !String.IsNullOrEmpty(cdTextData.Title))
                        {
                            DiscMetaData = cdTextData;
                        }

                        TrackOnCd dataTrackOnCd = new TrackOnCd();
                        dataTrackOnCd.StartBlock = tmpDisc.GetStartBlockData();
                        dataTrackOnCd.LengthBlocks = tmpDisc.GetLengthBlocksData();
                        dataTrackOnCd.Pregap = tmpDisc.GetPregapData();
                        DataTrack = dataTrackOnCd;
                    }
                    else if (disc is AudioCDDisc)
                    {
                        // A plain audio CD reads disc-level CD-TEXT. Any other disc type leaves
                        // DiscMetaData and DataTrack null.
                        AudioCDTrackMetaData? discMetaData = ((disc as AudioCDDisc)).GetMetaData();
                        if (discMetaData != null && !String.IsNullOrEmpty(discMetaData.Title))
                        {
                            /* use CD-Text information if it contains something */
                            DiscMetaData = discMetaData;
                        }
                    }
                }
            }
        };

        // Contains Info for one CD found on CDDB
        public class AudioCdInfo : CdInfoAlbumResult
        {
            /** Additional Tag keys for CD-Text meta data */
            public enum TagKeys : int
            {
                /// <summary>
                /// Values run from 0 upward in declaration order and are used as keys of Tags.
                /// </summary>
                Lyricist = 0,
                Composer,
                Arranger,
                Message,
                Barcodes,
                Publisher
            }

            /// <summary>
            /// A bare result with only a title; all other properties keep their defaults.
            /// </summary>
            public AudioCdInfo(string sTitle)
                : base(sTitle)
            { }

            /// <summary>
            /// A CD-TEXT based result: the title comes from CD-TEXT, the source is Unknown, there
            /// is one WorldWide country, and the disc's track objects are added to Tracks.
            /// </summary>
            internal AudioCdInfo(DiscData discData)
                : base(discData?.DiscMetaData?.Title?.Trim() ?? string.Empty)
            {
                Source = AudioCDInfo.Source.Unknown;
                Countries.Add((AudioCdCountry)Country.WorldWide);

                AudioCDTrackMetaData? cdText = discData?.DiscMetaData;
                if (cdText != null)
                {
                    Artist = cdText?.Performer?.Trim() ?? string.Empty;
                    // Removes a performer name repeated at either end of the title; for example,
                    // "Artist - Album" with performer "Artist" becomes "Album". An empty performer
                    // always matches StartsWith, so the title is then only stripped of separator
                    // characters at its ends.
                    if (AlbumName.StartsWith(Artist, StringComparison.InvariantCultureIgnoreCase))
                    {
                        AlbumName = AlbumName.Substring(Artist.Length).Trim(new char[] { ' ', '/', '-', '|', '\\', '\t' });
                    }
                    else if (AlbumName.EndsWith(Artist, StringComparison.InvariantCultureIgnoreCase))
                    {
                        AlbumName = AlbumName.Substring(0, AlbumName.Length - Artist.Length).Trim(new char[] { ' ', '/', '-', '|', '\\', '\t' });
                    }

                    // Unlike the lookup path, every CD-TEXT tag is stored here, even when it is
                    // empty.
                    Tags[TagKeys.Lyricist] = cdText?.Songwriter?.Trim() ?? string.Empty;
                    Tags[TagKeys.Composer] = cdText?.Composer?.Trim() ?? string.Empty;
                    Tags[TagKeys.Arranger] = cdText?.Arranger?.Trim() ?? string.Empty;
                    Tags[TagKeys.Message] = cdText?.Message?.Trim() ?? string.Empty;
                    Tags[TagKeys.Barcodes] = cdText?.EANorISRC?.Trim() ?? string.Empty;
                }

                // Add track data
                if (discData?.TrackList?.Count > 0)
                {
                    Tracks.AddRange(discData.TrackList);
                }
            }

            /// <summary>
            /// Copies one native lookup result into managed fields so the native object can be
            /// disposed afterwards. A null input gives an empty title, no countries and no tracks.
            /// </summary>
            public AudioCdInfo(AudioCDInfo cd)
                : base(cd?.Title ?? string.Empty)
            {
                if (cd != null)
                {
                    this.Artist = cd.Artist?.Trim() ?? string.Empty;
                    this.Source = cd.SourceID;
                    this.Relevance = cd.Relevance;
                    this.DiscNumber = cd.DiscNumberString ?? string.Empty;
                    this.Genre = cd.Genre?.Trim() ?? string.Empty;
                    this.Year = cd.Date?.Trim() ?? string.Empty;

                    if ((cd.BarCodes?.Count ?? 0) > 0)
                    {
                        // Several barcodes, or several label names, are joined into one
                        // comma-separated tag value.
                        this.Tags[TagKeys.Barcodes] = string.Join(", ", cd.BarCodes);
                    }

                    if ((cd.LabelNames?.Count ?? 0) > 0)
                    {
                        this.Tags[TagKeys.Publisher] = string.Join(", ", cd.LabelNames);
                    }

                    // A result without countries gets WorldWide, so Countries is never empty for a
                    // non-null input.
                    if ((cd.Countries?.Count ?? 0) > 0)
                    {
                        this.Countries.AddRange(cd.Countries);
                    }
                    else
                    {
                        this.Countries.Add((AudioCdCountry)Country.WorldWide);
                    }

                    if ((cd.Tracks?.Count ?? 0) > 0)
                    {
                        // Track numbers are assigned by position starting at 1, not taken from the
                        // source, and every track gets the AlbumName as it stands at this point.
                        for (int tcnt = 0; tcnt < cd.Tracks.Count; tcnt++)
                        {
                            AudioTrackInfo src = cd.Tracks[tcnt];

                            TrackBase dst = new TrackBase();

                            dst.Title = src.Title;
                            dst.Artist = src.Artist;
                            dst.SetTrackNumber(tcnt + 1);
                            dst.Album = this.AlbumName;

                            this.Tracks.Add(dst);
                        }
                    }
                }
            }

            /** CD-Info source */
            public AudioCDInfo.Source Source { get; protected set; }

            /* Musicbrainz search return a "relevance" value for each result, from 0-100 (disc just returns 100) */
            public int Relevance { get; protected set; } = 100;

            /* Discnumber of CD if multi-disc set */
            public string DiscNumber { get; protected set; } = string.Empty;

            /** Release country of the album */
            public List<AudioCdCountry> Countries { get; protected set; } = new List<AudioCdCountry>();

            /** Tracks meta data */
            public List<TrackBase> Tracks { get; protected set; } = new List<TrackBase>();

            /** CD text tags */
            public Dictionary<TagKeys, string> Tags { get; protected set; } = new Dictionary<TagKeys, string>();
        };
    }
}
