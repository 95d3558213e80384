/*
 * Reads the drive's track layout once at construction. Start then fills the project's track list
 * and runs a BackgroundWorker that builds a FreeDB disc description, polls the retriever and
 * writes album and track metadata into the project. A manual-reset event is cleared while the
 * worker runs and set on completion, so HasFinished and Cancel(true) can block on it. Cancellation
 * is checked between steps. The completed handler reports to the listener and turns a cancel or a
 * false result into an OperationCanceledException. When no match comes back, track artists and
 * placeholder titles are filled in locally instead.
 */
using Adav2.Interop;
using Ash_Lang2.Interop;
using FreeDB.Interop;
using MusicStudio.Interfaces;
using Peru;
using static Peru.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;


namespace MusicStudio.Classes
{
    public class FreeDBBackgroundWorker
    {
        /// <summary>
        /// Snapshot of the disc layout that is handed to the worker as its argument: the audio
        /// tracks, the data track of a mixed-mode disc if there is one, and the hidden-pregap flag.
        /// </summary>
        private class TrackData
        {
            public List<AdavHelper.TrackOnCd> TrackList = null;
            public AdavHelper.TrackOnCd DataTrack = null;
            public bool HasHiddenAudioTrackInPregap
            {
                get;
                set;
            }

            /// <summary>
            /// Order-dependent hash with seed 17 and multiplier 31 over the flag, then each track's
            /// start, length and pregap, then the data track. Example: flag set and one track with
            /// start 150, length 1000, pregap 0 gives 17*31+1=528, then 16518, then 513058, then
            /// 15904798.
            /// </summary>
            public long calcCheckSum()
            {
                long result = 17;

                if (HasHiddenAudioTrackInPregap)
                {
                    result = result * 31 + 1;
                }

                foreach (var track in TrackList)
                {
                    result = result * 31 + track.StartBlock;
                    result = result * 31 + track.LengthBlocks;
                    result = result * 31 + track.Pregap;
                }

                if (DataTrack != null)
                {
                    result = result * 31 + DataTrack.StartBlock;
                    result = result * 31 + DataTrack.LengthBlocks;
                    result = result * 31 + DataTrack.Pregap;
                }

                return result;
            }

            public TrackData(AdavDrive drive)
            {
                TrackList = AdavHelper.GetTrackListFromDrive(drive);

                // The null-conditional chain makes a missing drive, base drive or disc read as no
                // hidden track.
                HasHiddenAudioTrackInPregap = drive?.BaseDrive?.Disc?.HasHiddenAudioTrackInPregap == true;

                // Only mixed-mode discs get a DataTrack; otherwise it stays null, and both the
                // checksum and createFreeDBCDInfo skip it.
                if (drive != null && drive.HasDisc && drive.Disc is MixedModeDisc) 
                {
                    var mixedModeDisc = drive.Disc as MixedModeDisc;

                    DataTrack = new AdavHelper.TrackOnCd
                    {
                        StartBlock = mixedModeDisc.GetStartBlockData(),
                        LengthBlocks = mixedModeDisc.GetLengthBlocksData(),
                        Pregap = mixedModeDisc.GetPregapData()
                    };
                }
            }
        }

        private System.ComponentModel.BackgroundWorker m_CdInfoWorker = null;
        /// <summary>
        /// Manual reset keeps the event signaled until Start resets it, so waits return at once
        /// while no search is running.
        /// </summary>
        private EventWaitHandle m_CdInfoWorkerFinishedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
        private TrackData m_trackData;
        private IFreeDBBackgroundWorkerListener m_listener;

        public string RipAlbumGenre { get; private set; } = string.Empty;

        public FreeDBBackgroundWorker(AdavDrive srcDrive, IFreeDBBackgroundWorkerListener listener)
        {
            m_CdInfoWorker = null;
            // Signaled from the start so HasFinished and Cancel(true) return immediately before
            // any Start.
            m_CdInfoWorkerFinishedEvent.Set();

            m_trackData = new TrackData(srcDrive);
            m_listener = listener;
        }

        /// <summary>
        /// Returns true if no search is running or the current one completes within the timeout,
        /// and false on timeout.
        /// </summary>
        public bool HasFinished(int nMaxWaitMillis)
        {
            return m_CdInfoWorkerFinishedEvent.WaitOne(nMaxWaitMillis);
        }

        public bool CancellationPending
        {
            get
            {
                // Reports true when no worker exists, so an idle instance reads as stopping.
                return ((m_CdInfoWorker == null) || m_CdInfoWorker.CancellationPending);
            }
        }

        /// <summary>
        /// CancelAsync only requests a stop; with bDoWait the call blocks until
        /// LoadCdInfo_WorkerCompleted sets the event.
        /// </summary>
        public void Cancel(bool bDoWait)
        {
            if (m_CdInfoWorker != null)
            {
                m_CdInfoWorker?.CancelAsync();
                if (bDoWait)
                {
                    m_CdInfoWorkerFinishedEvent.WaitOne();
                }
            }
        }

        public long GetDiscChecksum()
        {
            return m_trackData.calcCheckSum();
        }

        public bool Start()
        {
            // Stops any earlier search first, so two workers never write to the project at once.
            Cancel(true);

            // With an empty or missing layout the project is left untouched, no worker starts, and
            // the method returns false.
            if ((m_trackData.TrackList == null) || (m_trackData.TrackList.Count <= 0))
            {
                return false;
            }

            var project = AppInfo.GetProjectAs<IMusicTracks>();

            if (project != null)
            {
                // Rebuilds the project's tracks in disc order; addAlbumInfo later addresses
                // project.Tracks by the same index as trackList.
                project.Tracks.Clear();

                m_trackData.TrackList.ForEach(track => 
                {
                    if (track != null)
                    {
                        project.Tracks.Add(new MusicTrack(track));
                    }
                });
            }

            // Reset before RunWorkerAsync so waiters block until the completed handler sets the
            // event again.
            m_CdInfoWorkerFinishedEvent.Reset();

            m_CdInfoWorker = new BackgroundWorker();
            m_CdInfoWorker.WorkerSupportsCancellation = true;
            m_CdInfoWorker.RunWorkerCompleted += LoadCdInfo_WorkerCompleted;
            m_CdInfoWorker.DoWork += LoadCdInfo_DoWork;
            m_CdInfoWorker.RunWorkerAsync(m_trackData);

            return true;
        }

        /// <summary>
        /// Adds each audio track in list order, then appends the data track last, then sets the
        /// pregap flag and the new query format. Returns null for a null or empty list.
        /// </summary>
        public static FreeDBDiscInfo createFreeDBCDInfo(List<AdavHelper.TrackOnCd> trackList, bool hasHiddenTrackInPregap, AdavHelper.TrackOnCd dataTrack = null)
        {
            if ((trackList == null) || (trackList.Count <= 0))
            {
                return null;
            }

            var result = new FreeDBDiscInfo("", "");

            var trackCount = trackList.Count;
            for (int i = 0; i < trackCount; i++)
            {
                var startBlock = trackList[i].StartBlock;
                var lengthInBlocks = trackList[i].LengthBlocks;
                var pregap = trackList[i].Pregap;
                result.AddTrack(startBlock, pregap, lengthInBlocks);
            }

            if (dataTrack != null)
            {
                var startBlock = dataTrack.StartBlock;
                var lengthInBlocks = dataTrack.LengthBlocks;
                var pregap = dataTrack.Pregap;
                result.AddTrack(startBlock, pregap, lengthInBlocks);
            }

            result.HasHiddenTrackInPreGap = hasHiddenTrackInPregap;
            result.UseOldQueryFormat = false;

            return result;
        }

        /// <summary>
        /// Runs on the worker thread. e.Result stays false on every early return; it becomes true
        /// only when the retriever finishes and returns disc info. The completed handler reports
        /// any false result as a cancellation.
        /// </summary>
        private void LoadCdInfo_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            var trackData = (TrackData)e.Argument;
            List<AdavHelper.TrackOnCd> trackList = trackData.TrackList;
            AdavHelper.TrackOnCd dataTrack = trackData.DataTrack;
            bool hasHiddenTrackInPregap = trackData.HasHiddenAudioTrackInPregap;

            e.Result = false; // default

            System.Threading.Thread.Sleep(250);

            using (var cdInfo = createFreeDBCDInfo(trackList, hasHiddenTrackInPregap, dataTrack))
            {
                if (worker.CancellationPending)
                {
                    return;
                }

                using (var retriever = new FreeDBInfoRetriever(cdInfo, Codeman.ApplicationNameNoSpace, Codeman.VersionShort))
                {
                    retriever.OnLogEntry += Retriever_OnLogEntry;
                    retriever.OnFoundSeveralDiscs += Retriever_OnFoundSeveralDiscs;

                    // Calls Work() repeatedly until it returns true or IsFinished becomes true,
                    // and leaves early on a cancel request.
                    while (!retriever.Work())
                    {
                        if (worker.CancellationPending)
                        {
                            return;
                        }

                        if (retriever.IsFinished)
                        {
                            break;
                        }
                    }

                    // Reached when Work() returned true without finishing. The error is logged to
                    // the listener and the result stays false.
                    if (!retriever.IsFinished)
                    {
                        if (m_listener != null)
                        {
                            if (retriever.HasError)
                            {
                                m_listener.OnFreeDBLogEntry(LogLevel.ERROR, "FreeDBBackgroundWorker", "Error while searching in FreeDB.\nMessage: " + retriever.ErrorDescription);
                            }
                            else
                            {
                                m_listener.OnFreeDBLogEntry(LogLevel.ERROR, "FreeDBBackgroundWorker", "Error: Searching in FreeDB failed.");
                            }
                        }
                        return;
                    }

                    using (var audioCDInfo = retriever.GetAudioCDInfo())
                    {
                        if (worker.CancellationPending)
                        {
                            return;
                        }

                        // A match copies metadata into the project; no match fills in placeholder
                        // artists and titles instead.
                        if (((BaseObject)audioCDInfo) != null)
                        {
                            addAlbumInfo(audioCDInfo, trackList, worker);
                        }
                        else
                        {
                            updateUnknownTracks(worker);
                        }
                        if (worker.CancellationPending)
                        {
                            return;
                        }

                        // The no-match path also yields false, so the listener then receives an
                        // OperationCanceledException.
                        e.Result = ((BaseObject)audioCDInfo) != null;
                    }
                }
            }

            // Runs only when no early return happened, after the using blocks have disposed the
            // retriever and disc info.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Chooses among several matching discs: the listener decides if one is set, otherwise the
        /// first entry is used, or null when the list is null or empty.
        /// </summary>
        private FreeDBDiscDesc Retriever_OnFoundSeveralDiscs(List<FreeDBDiscDesc> foundDiscs)
        {
            if (m_listener != null)
            {
                return m_listener.OnFreeDBFoundSeveralDiscs(foundDiscs);
            }

            if (foundDiscs != null && foundDiscs.Count > 0)
            {
                return foundDiscs.First();
            }

            return null;
        }

        private void Retriever_OnLogEntry(LogLevel nLogLevel, string sComponent, string sText)
        {
            m_listener?.OnFreeDBLogEntry(nLogLevel, sComponent, sText);
        }

        private void LoadCdInfo_WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared before signaling, so CancellationPending reads true and a later Start or
            // Cancel sees no running worker.
            m_CdInfoWorker = null;
            m_CdInfoWorkerFinishedEvent.Set();

            var error = e.Error;
            // Example: a DoWork that returned on cancellation leaves Result false and Error null,
            // which becomes an OperationCanceledException. An exception thrown in DoWork passes
            // through unchanged, because the short-circuit then skips reading e.Result.
            if (e.Cancelled || (error == null && (bool)e.Result == false))
            {
                error = new OperationCanceledException("User cancelled FreeDB search.", error);
            }

            m_listener?.OnFreeDBFinished(error);
        }

        /// <summary>
        /// Copies album fields to the project, then per-track fields for min(cdInfo.TrackCount,
        /// trackList.Count) tracks, for example 11 when FreeDB lists 12 and the disc has 11.
        /// </summary>
        private void addAlbumInfo(AudioCDInfo cdInfo, List<AdavHelper.TrackOnCd> trackList, BackgroundWorker worker)
        {
            if (((BaseObject)cdInfo) == null)
            {
                return;
            }

            var projAlbumInfo = AppInfo.GetProjectAs<IAlbumInformation>();

            if (projAlbumInfo == null)
            {
                return;
            }

            RipAlbumGenre = cdInfo.Genre;
            projAlbumInfo.AlbumName = cdInfo.Title;
            projAlbumInfo.Artist = cdInfo.Artist;
            projAlbumInfo.Year = cdInfo.Date;

            var project = AppInfo.GetProjectAs<IMusicTracks>();

            if (project == null)
            {
                return;
            }

            bool bPossiblyCompilation = false;

            int nCount = Math.Min(cdInfo.TrackCount, trackList.Count);

            for (int i = 0; i < nCount; i++)
            {
                AudioTrackInfo track = cdInfo.GetTrack(i);

                var musicTrack = project.Tracks[i];

                if ((worker != null) && (worker.CancellationPending))
                {
                    return;
                }

                musicTrack.Artist = track.Artist;

                if (string.IsNullOrEmpty(musicTrack.Artist))
                {
                    // An empty track artist falls back to the album artist when that artist is
                    // non-empty.
                    if (projAlbumInfo.Artist.Length > 0)
                    {
                        musicTrack.Artist = projAlbumInfo.Artist;
                    }
                }

                musicTrack.Title = track.Title;
                musicTrack.Genre = cdInfo.Genre;
                musicTrack.Album = cdInfo.Title;
                musicTrack.Year = cdInfo.Date;
                musicTrack.FireItSelfChanged();

                // Compilation detection starts at track 0 and stays true only while each title
                // begins with its artist; once it turns false it is not checked again.
                if ((i == 0) || bPossiblyCompilation)
                {
                    bPossiblyCompilation = musicTrack.Title.StartsWith(musicTrack.Artist);
                }
            }

            if (bPossiblyCompilation)
            {
                for (int i = 0; i < nCount; i++)
                {
                    var musicTrack = project.Tracks[i];

                    // Strips the artist prefix plus leading spaces and hyphens, so "Artist - Song"
                    // becomes "Song".
                    musicTrack.Title = musicTrack.Title.Substring(musicTrack.Artist.Length).TrimStart(new char[] { ' ', '-' });
                }
                // The album name loses the album-artist prefix in the same way.
                if (projAlbumInfo.AlbumName.StartsWith(projAlbumInfo.Artist))
                {
                    projAlbumInfo.AlbumName = projAlbumInfo.AlbumName.Substring(projAlbumInfo.Artist.Length).TrimStart(new char[] { ' ', '-' });
                }
            }

            if ((worker != null) && (worker.CancellationPending))
            {
                return;
            }
        }

        /// <summary>
        /// Fallback used when there is no match. It derives one artist from the tracks, or the
        /// "&lt;VARIOUS&gt;" marker when non-empty artists differ, and gives empty titles a
        /// localized numbered placeholder.
        /// </summary>
        private void updateUnknownTracks(BackgroundWorker worker)
        {
            var project = AppInfo.GetProjectAs<IMusicTracks>();

            if ((project == null) || (project.Tracks == null) || (project.Tracks.Count <= 0))
            {
                return;
            }

            // get artist for album from tracks

            string sArtist = "";

            foreach (var track in project.Tracks)
            {
                var musicTrack = track;

                if ((worker != null) && (worker.CancellationPending))
                {
                    return;
                }

                if ((musicTrack.Artist != null) && (musicTrack.Artist.Length > 0))
                {
                    if (sArtist.Length <= 0)
                    {
                        sArtist = musicTrack.Artist;
                    }
                    else
                        if (sArtist != musicTrack.Artist)
                    {
                        // Once the marker is set, any later differing artist keeps it, because the
                        // marker never equals a real artist.
                        sArtist = "<VARIOUS>";
                    }
                }

                if ((musicTrack.Title == null) || (musicTrack.Title.Length < 1))
                {
                    // The %TRACKNUMBER% token becomes the track number, or an empty string when
                    // that number is null.
                    musicTrack.Title = Lang._("MusicStudio.RipAudioCDPage.Title", "Title %TRACKNUMBER%").Replace("%TRACKNUMBER%", musicTrack.TrackNumber ?? "");
                    musicTrack.FireItSelfChanged();
                }
            }

            if (sArtist.Length > 0)
            {
                var projAlbumInfo = AppInfo.GetProjectAs<IAlbumInformation>();

                // For mixed artists the album is only marked as a compilation, and the track
                // artists are left as they are.
                if (sArtist == "<VARIOUS>")
                {
                    if (projAlbumInfo != null)
                    {
                        projAlbumInfo.IsCompilation = true;
                    }
                    return;
                }

                // assign track artist to all tracks, that have no artist

                if (projAlbumInfo != null)
                {
                    projAlbumInfo.Artist = sArtist;
                    projAlbumInfo.IsCompilation = false;
                }

                foreach (var track in project.Tracks)
                {
                    var musicTrack = track;

                    // A null or empty Artist counts as no artist here.
                    if (string.IsNullOrEmpty(musicTrack.Artist))
                    {
                        musicTrack.Artist = sArtist;
                        musicTrack.FireItSelfChanged();
                    }
                }
            }
        }
    }
}
