/*
 * Holds the state of the audio player control. This covers the project whose tracks can be stepped
 * through, the current track or a standalone AudioSource, and the display values for title, album,
 * duration and playback position. Selecting a track by index sets Track, which disposes any
 * previous audio source, resets time and duration, and fills title and album from the track. The
 * audio source itself is created later, and only on request, by InitTrackAudioSource.
 * Previous/next navigation walks the project's track list by index and skips unchecked tracks when
 * DoPlayCheckedProjectTracksOnly is set. Duration and CurrentTime are in seconds and are clamped
 * so the position stays between zero and the duration.
 */
using System;

using Peru;

using Ash_Lang2.Interop;

using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    class PlayerControlContext : BaseBindingItem
    {
        private MusicStudio.Interfaces.IMusicTracks m_project = null;
        private MusicTrack m_currentTrack = null;
        /// <summary>
        /// Owned here: it is disposed whenever the track or the source is replaced.
        /// </summary>
        private AudioSource m_currentAudioSource = null;
        private string m_sTitle = null;
        private string m_sAlbum = null;
        private double m_fDuration = 0.0;
        private double m_fCurrentTime = 0.0;

        /// <summary>
        /// -1 means no project track is selected.
        /// </summary>
        private int m_currentTrackIndex = -1;

        // ---------------------------------------------

        public PlayerControlContext()
        {
            if(IsInDesignMode)
            {
                MusicTrack track = new MusicTrack();
                track.Title = "Track Title 1";
                track.Album = "Album 1";
                track.AlbumArtist = "AlbumArtist 1";
                track.Artist = "Artist 1";
                track.Filename = "Filename 1";
                track.Year = "1999";
                track.FileSize = 123456789;
                track.TrackNumber = "23";
                track.Genre = "Genre 1";
                track.IsChecked = true;
                track.Length = 12345.0;
                this.m_currentTrack = track;
            }
        }

        // ---------------------------------------------

        protected void UpdateReadonlyProperties()
        {
            OnPropertyChanged(nameof(HasTrack));
            OnPropertyChanged(nameof(HasAudioSource));
            OnPropertyChanged("HasPlayableContent");
            OnPropertyChanged(nameof(CoverArt));
        }

        public MusicStudio.Interfaces.IMusicTracks Project
        {
            get
            {
                return m_project;
            }
            set
            {
                m_project = value;
                // Clearing Track first disposes any audio source from the old project's track;
                // setting the index to -1 then raises the navigation flags.
                Track = null;

                CurrentTrackIndex = -1;
            }
        }

        // ---------------------------------------------

        public int RealProjectTrackCount
        {
            get
            {
                if(m_project == null)
                    return 0;

                // Counts every track, checked or not, and reads without taking TracksLock.
                return m_project.Tracks.Count;
            }
        }

        public int ProjectCheckedTrackCount
        {
            get
            {
                if(m_project == null)
                    return 0;

                int iCount = 0;
                // Counts under TracksLock, the lock also held by OutputFilePageContext while it
                // regenerates filenames.
                lock(m_project.TracksLock)
                {
                    foreach(var track in m_project.Tracks)
                    {
                        if(track.IsChecked)
                            ++iCount;
                    }
                }

                return iCount;
            }
        }

        /// <summary>
        /// When false, checked and unchecked tracks are both playable.
        /// </summary>
        public bool DoPlayCheckedProjectTracksOnly
        {
            get;
            set;
        }

        // ---------------------------------------------

        private int GetPreviousProjectTrackIndex()
        {
            // With no checked track at all, navigation is disabled whatever
            // DoPlayCheckedProjectTracksOnly says.
            if(ProjectCheckedTrackCount <= 0)
                return -1;

            // At index 0, or with no selection (-1), there is nothing before.
            if(m_currentTrackIndex <= 0)
                return -1;

            // Example: current index 3, only track 1 checked. Checked-only mode returns 1;
            // otherwise it returns 2, the next lower index.
            for(int i = m_currentTrackIndex - 1; i >= 0; --i)
            {
                if(m_project.Tracks[i].IsChecked || !DoPlayCheckedProjectTracksOnly)
                    return i;
            }

            return -1;
        }

        private int GetNextProjectTrackIndex()
        {
            int iTrackCount = RealProjectTrackCount;
            if(ProjectCheckedTrackCount <= 0)
                return -1;

            // At the last index there is nothing after; from -1 the scan below starts at 0 and
            // finds the first eligible track.
            if(m_currentTrackIndex >= (iTrackCount - 1))
                return -1;

            // Example: five tracks, current index 1, only track 3 checked. Checked-only mode
            // returns 3; otherwise it returns 2.
            for(int i = m_currentTrackIndex + 1; i < iTrackCount; ++i)
            {
                if(m_project.Tracks[i].IsChecked || !DoPlayCheckedProjectTracksOnly)
                    return i;
            }

            return -1;
        }

        public bool HasPreviousTrack
        {
            get
            {
                return (GetPreviousProjectTrackIndex() != -1);
            }
        }

        public bool HasNextTrack
        {
            get
            {
                // Also requires a current track, so at index -1 this is false even though
                // GoToNextProjectTrack would move to the first eligible track.
                return ((GetNextProjectTrackIndex() != -1) && (m_currentTrackIndex >= 0));
            }
        }

        // ---------------------------------------------

        public int CurrentTrackIndex
        {
            get
            {
                return m_currentTrackIndex;
            }
            set
            {
                // Ignored entirely without a project.
                if(m_project == null)
                    return;

                m_currentTrackIndex = value;
                // Any out-of-range value, such as 7 with five tracks, becomes -1 and clears Track;
                // a valid index loads that track through the Track setter.
                if((m_currentTrackIndex < 0) || m_currentTrackIndex >= RealProjectTrackCount)
                {
                    m_currentTrackIndex = -1;
                    Track = null;
                }
                else
                {
                    Track = m_project.Tracks[m_currentTrackIndex];
                }

                OnPropertyChanged(nameof(CurrentTrackIndex));
                OnPropertyChanged(nameof(HasPreviousTrack));
                OnPropertyChanged(nameof(HasNextTrack));
            }
        }

        public bool GoToPreviousProjectTrack()
        {
            int oldIndex = m_currentTrackIndex;
            int newIndex = GetPreviousProjectTrackIndex();

            if(newIndex == -1)
                return false;

            this.CurrentTrackIndex = newIndex;
            // True only when the index actually moved.
            return (oldIndex != m_currentTrackIndex);
        }

        public bool GoToNextProjectTrack()
        {
            int oldIndex = m_currentTrackIndex;
            int newIndex = GetNextProjectTrackIndex();

            if(newIndex == -1)
                return false;

            this.CurrentTrackIndex = newIndex;
            return (oldIndex != m_currentTrackIndex);
        }

        // ---------------------------------------------
        
        public bool HasTrack
        {
            get
            {
                return (m_currentTrack != null);
            }
        }
        public MusicTrack Track
        {
            get
            {
                return m_currentTrack;
            }
            set
            {
                // Reassigning the current track keeps its audio source and only rewinds. Time goes
                // to 0 and duration back to the track's Length, even if InitTrackAudioSource had
                // set it from the source.
                if(m_currentTrack == value)
                {
                    this.CurrentTime = 0.0;
                    this.Duration = (m_currentTrack != null ? m_currentTrack.Length : 0.0);

                    return;
                }

                // The previous source is disposed before the track changes, so a new track starts
                // without an audio source until InitTrackAudioSource runs.
                if(m_currentAudioSource != null)
                    m_currentAudioSource.Dispose();
                m_currentAudioSource = null;

                m_currentTrack = value;
                UpdateReadonlyProperties();

                if(m_currentTrack != null)
                {
                    // Duration is set before CurrentTime below because the CurrentTime setter
                    // clamps against the current duration.
                    this.Duration = m_currentTrack.Length;

                    // Title and album come from FilenameGenerator's placeholders. The Title setter
                    // turns a blank result into null, which then shows the localized no-title
                    // text.
                    this.Title = FilenameGenerator.ReplaceTrackValuesInFormatString(m_currentTrack, "%TITLE_OR_FILENAME%", false);
                    this.Album = FilenameGenerator.ReplaceTrackValuesInFormatString(m_currentTrack, "%ALBUM%", false);
                }
                else
                {
                    this.Duration = 0.0;
                    this.Title = null;
                    this.Album = null;
                }

                this.CurrentTime = 0.0;
            }
        }

        public bool HasTrackAudioSource
        {
            get
            {
                return (m_currentTrack != null && m_currentAudioSource != null);
            }
        }
        public void InitTrackAudioSource()
        {
            // Creates the source lazily, once per track; nothing happens without a track or when a
            // source already exists.
            if(m_currentTrack == null || m_currentAudioSource != null)
                return;

            m_currentAudioSource = Utils.CreateAudioSourceFromMusicTrack(m_currentTrack, 44100, 2, 2, true);
            UpdateReadonlyProperties();
            // If creation returns null, Duration keeps the track's Length.
            if(m_currentAudioSource != null)
            {
                this.Duration = m_currentAudioSource.Duration;
            }
        }

        public bool HasAudioSource
        {
            get
            {
                return m_currentAudioSource != null;
            }
        }
        public AudioSource AudioSource
        {
            get
            {
                return m_currentAudioSource;
            }
            set
            {
                if(m_currentAudioSource == value)
                    return;

                // Plays a source that is not a project track. The track field is cleared directly,
                // bypassing the Track setter, so CurrentTrackIndex keeps its value.
                if(m_currentTrack != null)
                    m_currentTrack = null;

                // The replaced source is disposed; assigning the same instance again returns early
                // above and keeps it alive.
                if(m_currentAudioSource != null)
                    m_currentAudioSource.Dispose();
                m_currentAudioSource = value;
                UpdateReadonlyProperties();

                if(m_currentAudioSource == null)
                    this.Duration = 0.0;
                else
                    this.Duration = m_currentAudioSource.Duration;


                // Title and Album are cleared, so Title shows the localized no-title text.
                this.Title = null;
                this.Album = null;

                this.CurrentTime = 0.0;
            }
        }

        public string Title
        {
            get
            {
                // A null title is never returned; the localized text, with the given fallback, is
                // shown instead.
                if(m_sTitle == null)
                    return Lang._("MusicStudio.Player.NoTitle", "No track selected");

                return m_sTitle;
            }
            set
            {
                // Values are trimmed and whitespace-only input is stored as null, so '  ' and null
                // count as the same title; Album below follows the same rule.
                var sNewTitle = (value == null ? null : value.Trim());
                if(sNewTitle != null && sNewTitle.Length < 1)
                    sNewTitle = null;

                if(m_sTitle == sNewTitle)
                    return;

                m_sTitle = sNewTitle;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Album
        {
            get
            {
                return m_sAlbum;
            }
            set
            {
                var sNewAlbum = (value == null ? null : value.Trim());
                if(sNewAlbum != null && sNewAlbum.Length < 1)
                    sNewAlbum = null;

                if(m_sAlbum == sNewAlbum)
                    return;

                m_sAlbum = sNewAlbum;
                OnPropertyChanged(nameof(Album));
            }
        }

        public System.Windows.Media.ImageSource CoverArt
        {
            get
            {
                // Falls back to a shared image resource when there is no track or no front cover,
                // and always in design mode.
                if(IsInDesignMode || m_currentTrack == null || m_currentTrack.FrontCoverArt == null)
                    return (System.Windows.Application.Current.Resources["MusicStudio.Style.AudioTrackCoverImage"] as System.Windows.Media.ImageSource);

                return m_currentTrack.FrontCoverArt;
            }
        }

        public double Duration
        /**
         * in seconds
         */
        {
            get
            {
                return m_fDuration;
            }
            set
            {
                // Equality uses Utils.IsDoubleEqual with a tolerance of double.Epsilon. NaN and
                // negative values are stored as 0, so -3 becomes 0. CurrentTime is not re-clamped
                // here.
                if(Utils.IsDoubleEqual(m_fDuration, value, double.Epsilon))
                    return;

                m_fDuration = value;
                if(double.IsNaN(m_fDuration))
                    m_fDuration = 0;
                else if(m_fDuration < 0)
                    m_fDuration = 0;

                OnPropertyChanged(nameof(Duration));
            }
        }
        public double CurrentTime
        /**
         * in seconds
         */
        {
            get
            {
                return m_fCurrentTime;
            }
            set
            {
                if(Utils.IsDoubleEqual(m_fCurrentTime, value, double.Epsilon))
                    return;

                // Clamped to the range 0 to Duration: with Duration 120, setting 130 stores 120,
                // and NaN or -5 store 0.
                m_fCurrentTime = value;
                if(double.IsNaN(m_fCurrentTime))
                    m_fCurrentTime = 0;
                else if(m_fCurrentTime < 0)
                    m_fCurrentTime = 0;
                else if(m_fCurrentTime > m_fDuration)
                    m_fCurrentTime = m_fDuration;

                OnPropertyChanged(nameof(CurrentTime));
            }
        }

        // ---------------------------------------------
    }
}
