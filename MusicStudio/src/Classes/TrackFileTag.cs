/*
 * Copies tag metadata between a MusicTrack and the FileTag for one destination URI. Store pushes
 * the track's text fields and changed cover arts into the tag and then calls the base Store. Load
 * pulls text fields and cover arts from the tag into the track and clears the track's
 * FileTagsChanged flag. Both methods first call getInstance when the native handle is zero. When
 * auto-repair is enabled, control characters are stripped from the text fields. When KeepMetadata
 * is on and the source differs from the destination, tags from the source file are merged in
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Peru;
using Common.Logging;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    public class TrackFileTag : FileTag
    {
        /// <summary>
        /// Store reads its fields and covers from this track, and Load writes into it.
        /// </summary>
        private MusicTrack track;
        public TrackFileTag( MusicTrack track, Peru.Uri uri) : base(uri)
        {
            this.track = track;
        }

        /// <summary>
        /// Shared by all instances; it is used only to warn when a cover cannot be set or deleted.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Asks for auto-repair, but Store(bool) can still switch it off through the feature check.
        /// </summary>
        public override void Store()
        {
            Store( true);
        }

        /// <summary>
        /// The order matters: ensure the native instance, settle auto-repair, merge source tags,
        /// apply text fields, apply cover changes, then write with base.Store(). Changing the order
        /// would let later steps overwrite earlier ones.
        /// </summary>
        public void Store( bool bAutoRepair = true)
        {
            // A zero handle means the underlying tag object does not exist yet, so it must be
            // created before any property is touched.
            if (this.instance == System.IntPtr.Zero)
                this.getInstance();

            // The feature flag overrides the caller, so Store(true) runs without repair when the
            // feature is off.
            if (!AppInfo.Features.AnalyzeAutoRepairSupport)
                bAutoRepair = false;

            string sSourceFileName = track.SourceURI.ToString();

            {
                // Records whether source tags were merged; the cover step uses it to decide
                // whether covers still need loading from the source.
                bool b = false;
                // merge tags from source file with tags to be stored in destination file
                if (AppInfo.Features.KeepMetadata &&
                    ( sSourceFileName != uri.ToString()) )
                {
                    // Loads into this tag before the track's own values are applied, so changed
                    // track fields win over source values.
                    b = this.LoadFromFile(sSourceFileName);
                }

                // Changed track fields overwrite the tag values. Otherwise the tag keeps its
                // loaded or merged values and only has them cleaned when repairing.
                if (track.FileTagsChanged)
                {
                    if (bAutoRepair)
                    {
                        this.Album = Peru.Utils.StripControlCharacters(track.Album);
                        this.Artist = Peru.Utils.StripControlCharacters(track.Artist);
                        this.AlbumArtist = Peru.Utils.StripControlCharacters(track.AlbumArtist);
                        this.Genre = Peru.Utils.StripControlCharacters(track.Genre);
                        this.Title = Peru.Utils.StripControlCharacters(track.Title);
                        this.TrackNumber = Peru.Utils.StripControlCharacters(track.TrackNumber);
                        this.Year = Peru.Utils.StripControlCharacters(track.Year);
                        // Comment and Lyrics are the only fields passed the extra true argument,
                        // here and in the cleaning branch below.
                        this.Comment = Peru.Utils.StripControlCharacters(track.Comment, true);
                        this.DiscNumber = Peru.Utils.StripControlCharacters(track.DiscNumber);
                        this.Composer = Peru.Utils.StripControlCharacters(track.Composer);
                        this.Conductor = Peru.Utils.StripControlCharacters(track.Conductor);
                        this.Lyricist = Peru.Utils.StripControlCharacters(track.Lyricist);
                        this.Lyrics = Peru.Utils.StripControlCharacters(track.Lyrics, true);
                        this.OriginalArtist = Peru.Utils.StripControlCharacters(track.OriginalArtist);
                        this.OriginalAlbum = Peru.Utils.StripControlCharacters(track.OriginalAlbum);
                        this.OriginalYear = Peru.Utils.StripControlCharacters(track.OriginalYear);
                        this.OriginalLyricist = Peru.Utils.StripControlCharacters(track.OriginalLyricist);
                    }
                    else
                    {
                        this.Album = track.Album;
                        this.Artist = track.Artist;
                        this.AlbumArtist = track.AlbumArtist;
                        this.Genre = track.Genre;
                        this.Title = track.Title;
                        this.TrackNumber = track.TrackNumber;
                        this.Year = track.Year;
                        this.Comment = track.Comment;
                        this.DiscNumber = track.DiscNumber;
                        this.Composer = track.Composer;
                        this.Conductor = track.Conductor;
                        this.Lyricist = track.Lyricist;
                        this.Lyrics = track.Lyrics;
                        this.OriginalArtist = track.OriginalArtist;
                        this.OriginalAlbum = track.OriginalAlbum;
                        this.OriginalYear = track.OriginalYear;
                        this.OriginalLyricist = track.OriginalLyricist;
                    }

                    // Copied unchanged in both branches, so repair never affects it.
                    this.IsCompilation = track.IsCompilation;
                }
                else if (bAutoRepair)
                {
                    // Nothing changed on the track, so only the tag's existing values are cleaned
                    // in place.
                    this.Album = Peru.Utils.StripControlCharacters(this.Album);
                    this.Artist = Peru.Utils.StripControlCharacters(this.Artist);
                    this.AlbumArtist = Peru.Utils.StripControlCharacters(this.AlbumArtist);
                    this.Genre = Peru.Utils.StripControlCharacters(this.Genre);
                    this.Title = Peru.Utils.StripControlCharacters(this.Title);
                    this.TrackNumber = Peru.Utils.StripControlCharacters(this.TrackNumber);
                    this.Year = Peru.Utils.StripControlCharacters(this.Year);
                    this.Comment = Peru.Utils.StripControlCharacters(this.Comment, true);
                    this.DiscNumber = Peru.Utils.StripControlCharacters(this.DiscNumber);
                    this.Composer = Peru.Utils.StripControlCharacters(this.Composer);
                    this.Conductor = Peru.Utils.StripControlCharacters(this.Conductor);
                    this.Lyricist = Peru.Utils.StripControlCharacters(this.Lyricist);
                    this.Lyrics = Peru.Utils.StripControlCharacters(this.Lyrics, true);
                    this.OriginalArtist = Peru.Utils.StripControlCharacters(this.OriginalArtist);
                    this.OriginalAlbum = Peru.Utils.StripControlCharacters(this.OriginalAlbum);
                    this.OriginalYear = Peru.Utils.StripControlCharacters(this.OriginalYear);
                    this.OriginalLyricist = Peru.Utils.StripControlCharacters(this.OriginalLyricist);
                }

                // Covers are handled only when the tag format reports the Cover capability.
                if (this.canHave(MusicStudio.Interop.Classes.FileTag.Caps.Cover))
                {
                    // Covers come from the source when source tags were not merged (KeepMetadata
                    // off or LoadFromFile returned false) and the paths differ; the repair branch
                    // runs only when the merge succeeded or the source is the destination.
                    if (!b && sSourceFileName != uri.ToString())
                    {
                        // cover arts which are not to be stored may have been loaded tagwise
                        // load all tags from source now to have proper track covers
                        this.LoadAllCoverArtWorksFromFile(sSourceFileName);
                    }
                    else if (bAutoRepair)
                    {
                        // update all cover arts to be stored in destination file
                        this.RepairAutoCorrectedCoverArtWorks();
                    }

                    // Only covers marked HasChanged are applied. Valid ones are set and invalid
                    // ones are deleted from the tag.
                    foreach (System.Collections.Generic.KeyValuePair<CoverArtWork.Types, TrackCoverArtWork> pair in track.CoverArts)
                    {
                        // Entries that are not a TrackCoverArtWork are skipped.
                        TrackCoverArtWork trackCoverArtWork = pair.Value as TrackCoverArtWork;
                        if (null == trackCoverArtWork)
                            continue;

                        if (!trackCoverArtWork.HasChanged)
                            continue;

                        if (trackCoverArtWork.IsOk)
                        {
                            string sUri = trackCoverArtWork.Uri;
                            // A non-empty URI is tried first; raw data is the fallback.
                            bool bSuccess = ((null != sUri) && (sUri.Length > 0));
                            if (bSuccess)
                            {
                                bSuccess = this.setCoverArtWork(pair.Key, sUri);
                            }

                            if (!bSuccess)
                            {
                                byte[] data = trackCoverArtWork.Data;
                                // Reset to true, so a cover whose URI failed and whose Data is
                                // null or empty logs no warning. For example, a failed URI with
                                // zero-length data ends with bSuccess true.
                                bSuccess = true;
                                if ((null != data) && (data.Length > 0))
                                {
                                    bSuccess = this.setCoverArtWork(pair.Key, data, trackCoverArtWork.MimeTypeString);
                                }
                            }

                            if (!bSuccess)
                            {
                                log.Warning("TrackFileTag.Store -> Could not set cover (" + System.Enum.GetName(typeof(CoverArtWork.Types), pair.Key) + ")");
                            }
                        }
                        else
                        {
                            // An invalid changed cover means that cover type should be removed
                            // from the file.
                            if (!this.deleteCoverArtWork(pair.Key))
                            {
                                log.Warning("TrackFileTag.Store -> Could not delete cover (" + System.Enum.GetName(typeof(CoverArtWork.Types), pair.Key) + ")");
                            }
                        }
                    }
                }

                // Runs only after all field and cover changes are applied, so they all reach the
                // file.
                base.Store();
            }
        }

        /// <summary>
        /// Tag values replace the track's values with no stripping. With bLoadAllCoverArts false,
        /// at most one valid cover is taken, preferring the front cover.
        /// </summary>
        public void Load( bool bLoadAllCoverArts)
        {
            if (this.instance == System.IntPtr.Zero)
                this.getInstance();

            this.track.Album = this.Album;
            this.track.Artist = this.Artist;
            this.track.AlbumArtist = this.AlbumArtist;
            this.track.Genre = this.Genre;
            this.track.Title = this.Title;
            this.track.TrackNumber = this.TrackNumber;
            this.track.Year = this.Year;
            this.track.Comment = this.Comment;
            this.track.DiscNumber = this.DiscNumber;
            this.track.IsCompilation = this.IsCompilation;

            this.track.Composer = this.Composer;
            this.track.Conductor = this.Conductor;
            this.track.Lyricist = this.Lyricist;
            this.track.Lyrics = this.Lyrics;
            this.track.OriginalArtist = this.OriginalArtist;
            this.track.OriginalAlbum = this.OriginalAlbum;
            this.track.OriginalYear = this.OriginalYear;
            this.track.OriginalLyricist = this.OriginalLyricist;

            // The front cover is tried first so it wins over whichever cover appears first in the
            // file.
            if (!bLoadAllCoverArts)
            {
                // guarantee that at least one front cover for the track is loaded
                int nIndex = this.getCoverArtIndexForType(CoverArtWork.Types.COVERARTTYPE_FRONTCOVER);
                if (nIndex >= 0)
                {
                    TrackCoverArtWork trackCoverArtWork = this.getTrackCoverArtWork(nIndex);
                    {
                        // Covers that are not valid are disposed rather than kept.
                        if ((null != trackCoverArtWork) && trackCoverArtWork.IsOk)
                            track.CoverArts[trackCoverArtWork.CoverType] = trackCoverArtWork;
                        else if (null != trackCoverArtWork)
                            trackCoverArtWork.Dispose();
                    }
                }
            }

            // Runs only when the track has no covers yet. With bLoadAllCoverArts false and no
            // valid front cover among three covers, the first valid one is stored and the loop
            // breaks.
            if (track.CoverArts.Count <= 0)
            {
                int iNumCoverArts = this.NumCoverArts;
                for (int i = 0; i < iNumCoverArts; i++)
                {
                    TrackCoverArtWork trackCoverArtWork = this.getTrackCoverArtWork(i);
                    if ((null != trackCoverArtWork) && trackCoverArtWork.IsOk)
                    {
                        // Keyed by CoverType, so a later cover of the same type replaces an
                        // earlier one.
                        track.CoverArts[trackCoverArtWork.CoverType] = trackCoverArtWork;
                        if (bLoadAllCoverArts)
                            continue;
                        else break;
                    }
                    else if (null != trackCoverArtWork)
                        trackCoverArtWork.Dispose();
                }
            }

            // Cleared so the values just loaded are not treated as user changes by a following
            // Store.
            track.FileTagsChanged = false;
        }

        /// <summary>
        /// Returns null when there is no cover at the index or when any exception is thrown, so
        /// callers must check for null.
        /// </summary>
        private TrackCoverArtWork getTrackCoverArtWork(int nIndex)
        {
            TrackCoverArtWork trackCoverArtWork = null;

            try
            {
                CoverArtWork oCover = this.getCoverArtWork(nIndex);
                if (null != oCover)
                {
                    // The wrapper is built before oCover is disposed, so it is constructed while
                    // the source is still usable.
                    trackCoverArtWork = new TrackCoverArtWork(oCover);
                    oCover.Dispose();
                }
                oCover = null;
            }
            catch
            {
                trackCoverArtWork = null;
            }

            // Forces a full collection and finalizer run after every cover fetch, whether or not
            // it succeeded.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return trackCoverArtWork;
        }
    }

}
