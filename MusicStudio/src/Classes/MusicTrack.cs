using System.Collections.Generic;
using System.Linq;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    /// <summary>
    /// One track of a project: its source file or CD track, all tags and covers, and the state a
    /// job keeps on it (checked, target name, progress, beats). Setting a tag or a cover marks
    /// FileTagsChanged; TrackFileTag.Load clears it again.
    /// </summary>
    public class MusicTrack : TrackBase
    {
        private const CoverArtWork.Types NoCoverType = (CoverArtWork.Types)(-1);

        private string m_sAlbumArtist, m_sGenre, m_sYear, m_sDiscNumber, m_sComment, m_sConductor, m_sLyrics;
        private string m_sOriginalArtist, m_sOriginalAlbum, m_sOriginalLyricist, m_sOriginalYear;
        private bool m_bIsCompilation;
        private bool m_bIsChecked = true;
        private bool m_bIsLoadingBeats;
        private double m_fBeatsPerMinute;
        private double m_fProgress;
        private string m_sProgressText;
        private CoverArtWork.Types m_currentCoverType = CoverArtWork.Types.COVERARTTYPE_FRONTCOVER;
        private Dictionary<CoverArtWork.Types, TrackCoverArtWork> m_coverArts = new Dictionary<CoverArtWork.Types, TrackCoverArtWork>();

        public MusicTrack()
        {
        }

        public MusicTrack(AdavHelper.TrackOnCd track)
        {
            CopyTrackBase(track);
            Filename = track.SourceURI?.Filename;
            IsPlayable = true;
        }

        /// <summary>
        /// A copy that can be edited and dropped: covers are copied too, and CoverArts holds an
        /// entry (null where there is no cover) for every supported cover type.
        /// </summary>
        public MusicTrack(MusicTrack track)
        {
            CopyTrackBase(track);
            AlbumArtist = track.AlbumArtist; Genre = track.Genre; Year = track.Year; DiscNumber = track.DiscNumber;
            Comment = track.Comment; Conductor = track.Conductor; Lyrics = track.Lyrics; IsCompilation = track.IsCompilation;
            OriginalArtist = track.OriginalArtist; OriginalAlbum = track.OriginalAlbum;
            OriginalLyricist = track.OriginalLyricist; OriginalYear = track.OriginalYear;
            TempSourceURI = track.TempSourceURI; Filename = track.Filename; FileSize = track.FileSize; FileDateTime = track.FileDateTime;
            TargetFilename = track.TargetFilename; TargetPath = track.TargetPath; EstimatedFileSize = track.EstimatedFileSize;
            SourceStartTime = track.SourceStartTime; SourceDuration = track.SourceDuration; SpeedFactor = track.SpeedFactor;
            m_fBeatsPerMinute = track.BeatsPerMinute; RecommendedStartTime = track.RecommendedStartTime; RecommendedEndTime = track.RecommendedEndTime;
            IsPlayable = track.IsPlayable; m_bIsChecked = track.IsChecked;
            foreach (CoverArtWork.Types type in SupportedCoverTypes.Keys)
            {
                TrackCoverArtWork cover;
                m_coverArts[type] = (track.CoverArts.TryGetValue(type, out cover) && cover != null) ? new TrackCoverArtWork(cover) : null;
            }
            m_currentCoverType = track.CurrentCoverType;
            FileTagsChanged = track.FileTagsChanged;
        }

        private void CopyTrackBase(TrackBase track)
        {
            Title = track.Title; Artist = track.Artist; Album = track.Album; Composer = track.Composer;
            Lyricist = track.Lyricist; TrackNumber = track.TrackNumber; SourceURI = track.SourceURI; Length = track.Length;
        }

        protected override void OnTagChanged()
        {
            FileTagsChanged = true;
        }

        #region Tags
        public string AlbumArtist { get { return m_sAlbumArtist; } set { SetTag(ref m_sAlbumArtist, value, nameof(AlbumArtist)); } }
        public string Genre { get { return m_sGenre; } set { SetTag(ref m_sGenre, value, nameof(Genre)); } }
        public string Year { get { return m_sYear; } set { SetTag(ref m_sYear, value, nameof(Year)); } }
        public string DiscNumber { get { return m_sDiscNumber; } set { SetTag(ref m_sDiscNumber, value, nameof(DiscNumber)); } }
        public string Comment { get { return m_sComment; } set { SetTag(ref m_sComment, value, nameof(Comment)); } }
        public string Conductor { get { return m_sConductor; } set { SetTag(ref m_sConductor, value, nameof(Conductor)); } }
        public string Lyrics { get { return m_sLyrics; } set { SetTag(ref m_sLyrics, value, nameof(Lyrics)); } }
        public string OriginalArtist { get { return m_sOriginalArtist; } set { SetTag(ref m_sOriginalArtist, value, nameof(OriginalArtist)); } }
        public string OriginalAlbum { get { return m_sOriginalAlbum; } set { SetTag(ref m_sOriginalAlbum, value, nameof(OriginalAlbum)); } }
        public string OriginalLyricist { get { return m_sOriginalLyricist; } set { SetTag(ref m_sOriginalLyricist, value, nameof(OriginalLyricist)); } }
        public string OriginalYear { get { return m_sOriginalYear; } set { SetTag(ref m_sOriginalYear, value, nameof(OriginalYear)); } }

        public bool IsCompilation
        {
            get { return m_bIsCompilation; }
            set { if (m_bIsCompilation == value) return; m_bIsCompilation = value; OnPropertyChanged(nameof(IsCompilation)); OnTagChanged(); }
        }

        /// <summary>
        /// True when tags or covers were changed since they were loaded from the file.
        /// </summary>
        public bool FileTagsChanged { get; set; }

        public bool SupportsFileTags
        {
            get { return SourceURI != null && FileTag.AreSupported(SourceURI); }
        }
        #endregion

        #region File
        public Peru.Uri TempSourceURI { get; set; }
        public string Filename { get; set; }
        public long FileSize { get; set; }
        /// <summary>
        /// Milliseconds in Peru time (see LongDateToStringDateConverter).
        /// </summary>
        public long FileDateTime { get; set; }
        public string TargetFilename { get; set; }
        /// <summary>
        /// Folder of the source relative to the folder it was added from ("" or "sub/dir/").
        /// </summary>
        public string TargetPath { get; set; }
        public long EstimatedFileSize { get; set; }

        /// <summary>
        /// TargetFilename below TargetPath: "sub/dir/name.mp3".
        /// </summary>
        public string FullTargetFilename
        {
            get
            {
                string sPath = (TargetPath ?? "").Replace('\\', '/').TrimStart('.', '/');
                if (sPath.Length == 0)
                    return TargetFilename;
                return sPath.TrimEnd('/') + "/" + TargetFilename;
            }
        }
        #endregion

        #region Timing and beats
        /// <summary>
        /// Start and duration of the used part of the source in seconds; a duration of 0 means up
        /// to the end.
        /// </summary>
        public double SourceStartTime { get; set; }
        public double SourceDuration { get; set; }
        public double SpeedFactor { get; set; } = 1.0;

        /// <summary>
        /// The factor that brings this track's tempo to the list tempo; 1.0 while the track's own
        /// tempo is unknown.
        /// </summary>
        public void updateSpeedFactor(double fListBeatsPerMinute)
        {
            SpeedFactor = (BeatsPerMinute > 0.0 && fListBeatsPerMinute > 0.0) ? fListBeatsPerMinute / BeatsPerMinute : 1.0;
            OnPropertyChanged(nameof(SpeedFactor));
        }

        public double BeatsPerMinute
        {
            get { return m_fBeatsPerMinute; }
            set { m_fBeatsPerMinute = value; OnPropertyChanged(nameof(BeatsPerMinute)); }
        }
        public double RecommendedStartTime { get; set; }
        public double RecommendedEndTime { get; set; }

        public bool IsLoadingBeats
        {
            get { return m_bIsLoadingBeats; }
            set { m_bIsLoadingBeats = value; OnPropertyChanged(nameof(IsLoadingBeats)); }
        }
        #endregion

        #region State
        public bool IsPlayable { get; set; }

        public bool IsChecked
        {
            get { return m_bIsChecked; }
            set { m_bIsChecked = value; OnPropertyChanged(nameof(IsChecked)); }
        }

        public double Progress
        {
            get { return m_fProgress; }
            set { m_fProgress = value; OnPropertyChanged(nameof(Progress)); }
        }

        public string ProgressText
        {
            get { return m_sProgressText; }
            set { m_sProgressText = value; OnPropertyChanged(nameof(ProgressText)); }
        }

        /// <summary>
        /// Tells bound views that every value of the track may have changed.
        /// </summary>
        public void FireItSelfChanged()
        {
            OnPropertyChanged(string.Empty);
        }
        #endregion

        #region Covers
        public Dictionary<CoverArtWork.Types, TrackCoverArtWork> CoverArts
        {
            get { return m_coverArts; }
        }

        /// <summary>
        /// Every real cover type with its display name.
        /// </summary>
        public Dictionary<CoverArtWork.Types, string> SupportedCoverTypes
        {
            get
            {
                Dictionary<CoverArtWork.Types, string> types = new Dictionary<CoverArtWork.Types, string>();
                for (CoverArtWork.Types type = CoverArtWork.Types.COVERARTTYPE_FRONTCOVER; type < CoverArtWork.Types.COVERARTTYPE_MAX; type++)
                    types[type] = TrackCoverArtWork.GetCoverTypeDisplayName(type);
                return types;
            }
        }

        /// <summary>
        /// Setting null removes the front cover.
        /// </summary>
        public TrackCoverArtWork FrontCover
        {
            get { return GetCover(CoverArtWork.Types.COVERARTTYPE_FRONTCOVER); }
            set
            {
                if (value == null)
                    m_coverArts.Remove(CoverArtWork.Types.COVERARTTYPE_FRONTCOVER);
                else
                    m_coverArts[CoverArtWork.Types.COVERARTTYPE_FRONTCOVER] = value;
                FireCurrentCoverChanged(true);
            }
        }

        public System.Windows.Media.ImageSource FrontCoverArt
        {
            get
            {
                TrackCoverArtWork cover = FrontCover;
                return (cover != null && cover.IsOk) ? cover.CoverImage : null;
            }
        }

        public CoverArtWork.Types CurrentCoverType
        {
            get { return m_currentCoverType; }
            set { m_currentCoverType = value; FireCurrentCoverChanged(false); }
        }

        public TrackCoverArtWork CurrentCover
        {
            get { return GetCover(m_currentCoverType); }
            set
            {
                if (m_currentCoverType == NoCoverType)
                    return;
                m_coverArts[m_currentCoverType] = value;
                FireCurrentCoverChanged(true);
            }
        }

        /// <summary>
        /// The cover types before and after the current one among CoverArts' keys, going round;
        /// (Types)(-1) when there is no other.
        /// </summary>
        public CoverArtWork.Types PrevAvailableCoverType
        {
            get { return GetNeighbourCoverType(-1); }
        }

        public CoverArtWork.Types NextAvailableCoverType
        {
            get { return GetNeighbourCoverType(1); }
        }

        private CoverArtWork.Types GetNeighbourCoverType(int nDirection)
        {
            List<CoverArtWork.Types> types = m_coverArts.Keys.Where(t => t != NoCoverType).OrderBy(t => t).ToList();
            int nIndex = types.IndexOf(m_currentCoverType);
            if (types.Count == 0 || (nIndex >= 0 && types.Count == 1))
                return NoCoverType;
            if (nIndex < 0)
                return nDirection > 0 ? types[0] : types[types.Count - 1];
            return types[(nIndex + nDirection + types.Count) % types.Count];
        }

        private TrackCoverArtWork GetCover(CoverArtWork.Types type)
        {
            TrackCoverArtWork cover;
            return m_coverArts.TryGetValue(type, out cover) ? cover : null;
        }

        /// <summary>
        /// Tells bound views that the covers changed; bFileTagsChanged also marks the tags as
        /// changed so the covers get written.
        /// </summary>
        public void FireCurrentCoverChanged(bool bFileTagsChanged)
        {
            if (bFileTagsChanged)
                FileTagsChanged = true;
            OnPropertyChanged(nameof(CurrentCoverType));
            OnPropertyChanged(nameof(CurrentCover));
            OnPropertyChanged(nameof(FrontCover));
            OnPropertyChanged(nameof(FrontCoverArt));
        }
        #endregion
    }
}
