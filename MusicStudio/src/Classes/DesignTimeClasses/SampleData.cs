/*
 * Supplies sample objects for the visual designer: a MusicTrack with most tag fields filled, an
 * IMusicTracks list with three tracks, and a CD-ripping variant that adds album fields and drives.
 * MusicTracksSampleData fills its collection only when IsInDesignMode is true, and
 * RipAudioCDSampleData inherits that list through its base constructor. Most interface members
 * return fixed values or do nothing. The drive getters build new objects on every read, so two
 * reads never return the same instance.
 */
#region util
using Adav2.Interop;
using MusicStudio.Interfaces;
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MusicStudio.Interop.Classes;
using Ash_Lang2.Interop;

#endregion
namespace MusicStudio.Classes.DesignTimeClasses
{
    #region MusicTrack
    /// <summary>
    /// Sets tag fields in the constructor, with TrackNumber and DiscNumber in number/total form.
    /// Lyrics and Comment mix \r\n and \n breaks, which gives a layout multi-line and
    /// slash-separated values to render.
    /// </summary>
    internal class MusicTrackFullSampleData : MusicTrack
    {
        public MusicTrackFullSampleData()
        {
            Title = "Track Title 1";
            Album = "Album 1";
            AlbumArtist = "AlbumArtist 1";
            Artist = "Artist 1";
            Filename = "Filename 1";
            Year = "1999";
            // Shown through BytesToSizeStringConverter, this gives 117 MB: 123456789 / 1024 =
            // 120563, then / 1024 = 117.
            FileSize = 123456789;
            TrackNumber = "21/22";
            DiscNumber = "2/3";
            Genre = "Genre 1";
            IsChecked = true;
            // Read as seconds by SecondsToTimeConverter with its default format, 4470 shows as
            // 01:14:30.
            Length = 4470;
            Composer = "Composer 1";
            Conductor = "Conductor 1";      //Dirigent
            IsCompilation = true;            //Sampler-Album
            OriginalArtist = "Original Artist 1";     //org. Künstler
            OriginalAlbum = "Original Album 1";      //org CD-Title
            OriginalLyricist = "Original Lyricist 1";  //org. Texter
            OriginalYear = "1867";          //orginal VÖ
            Lyricist = "Lyricist 1";
            Lyrics = "We want to test test\r\nWe want to test.\n\nWurstwasser";
            Comment = "We want to test test\r\nWe want to test.\n\nWurstwasser";


            FrontCover = new TrackCoverArtWork(CoverArtWork.Types.COVERARTTYPE_ERROR, false);
            CurrentCoverType = CoverArtWork.Types.COVERARTTYPE_FRONTCOVER;

            // FileDateTime holds Unix milliseconds. The DateTime has unspecified kind, so
            // DateTimeOffset applies the local offset and the stored number depends on the
            // machine's time zone.
            FileDateTime = new DateTimeOffset(new DateTime(2094, 12, 01)).ToUnixTimeMilliseconds();

        }

    }
    #endregion
    #region MusicTrack list
    /// <summary>
    /// Design-time IMusicTracks whose collection is its only changeable state. Adding files,
    /// cancelling and size updates are empty methods, and the remaining members return constants
    /// that do not follow Tracks.
    /// </summary>
    internal class MusicTracksSampleData : BaseBindingItem, IMusicTracks
    {
        /// <summary>
        /// Protected so that RipAudioCDSampleData works on the same collection; the Tracks setter
        /// replaces it.
        /// </summary>
        protected ObservableCollection<MusicTrack> tracks = new ObservableCollection<MusicTrack>();

        public MusicTracksSampleData()
        {
            // Outside design mode the collection stays empty, so creating this object at runtime
            // shows no tracks.
            if (IsInDesignMode)
            {
                //add sample data here
                MusicTrack t;

                t = new MusicTrack
                {
                    Title = "Track Title 1",
                    Album = "Album 1",
                    AlbumArtist = "AlbumArtist 1",
                    Artist = "Artist 1",
                    Filename = "Filename 1",
                    Year = "1999",
                    FileSize = 123456789,
                    TrackNumber = "23",
                    Genre = "Genre 1",
                    IsChecked = true,
                    Length = 4470,
                    FileDateTime = new DateTimeOffset(new DateTime(2094, 12, 01)).ToUnixTimeMilliseconds()
                };
                tracks.Add(t);

                // Only the first track is checked, and this second one has the longest album text.
                t = new MusicTrack
                {
                    Title = "Track Title 2",
                    Album = "long Album 2 abc xyz 123",
                    AlbumArtist = "AlbumArtist 2",
                    Artist = "Artist 2",
                    Filename = "Filename 2",
                    Year = "2013",
                    FileSize = 23456789,
                    TrackNumber = "14",
                    Genre = "Genre 2",
                    IsChecked = false,
                    Length = 234,
                    FileDateTime = new DateTimeOffset(new DateTime(2026, 10, 01)).ToUnixTimeMilliseconds()
                };
                tracks.Add(t);

                t = new MusicTrack
                {
                    Title = "Track Title 3",
                    Album = "Album 3",
                    AlbumArtist = "AlbumArtist 3",
                    Artist = "Artist 3",
                    Filename = "Filename 3",
                    Year = "1987",
                    FileSize = 34567890,
                    TrackNumber = "06",
                    Genre = "Genre 3",
                    IsChecked = false,
                    Length = 456,
                    FileDateTime = new DateTimeOffset(new DateTime(2054, 2, 28)).ToUnixTimeMilliseconds()
                };
                tracks.Add(t);

            }
        }
        /// <summary>
        /// One lock object per instance, fixed after construction because the setter is private.
        /// </summary>
        public object TracksLock { get; private set; } = new object();
        #region IMusicTracks Members
        public event Types.TrackLoaded TrackLoaded;

        /// <summary>
        /// IsAddingFiles is always false and the AddFiles overloads ignore their input, so Tracks
        /// changes only through the Tracks property.
        /// </summary>
        public bool IsAddingFiles { get { return false; } }

        public void AddFiles(System.String rootURI, params String[] aFiles)
        {
        }

        public void AddFiles(System.String rootURI, params Peru.Uri[] aFiles)
        {
        }

        public void AddFiles(System.String rootURI, System.Collections.Generic.List<AddFileInfo> aFiles)
        {
        }


        public void CancelAddFilesProgress()
        {
        }

        /// <summary>
        /// The setter swaps the field directly and raises no change notification in this code.
        /// </summary>
        public ObservableCollection<MusicTrack> Tracks
        {
            get { return this.tracks; }
            set { this.tracks = value; }
        }
        /// <summary>
        /// should shuffle function be available
        /// </summary>
        public bool AllowShuffleTracks { get { return true; } }

        public event EventHandler<AddFilesFinishedEventArgs> AddFilesFinished;

        /// <summary>
        /// can edit file tags
        /// </summary>
        public bool CanEditFileTags { get { return true; } }

        /// <summary>
        /// Fixed totals that ignore Tracks: 1234 seconds reads as 00:20:34 under
        /// SecondsToTimeConverter's default, and 23456789 bytes reads as 22 MB under
        /// BytesToSizeStringConverter.
        /// </summary>
        public double CompleteDuration { get { return 1234; } }

        /// <summary>
        /// total space of all mp3 tracks
        /// </summary>
        public Int64 EstimatedSize { get { return 23456789; } }

        public EstimateType EstimateType { get { return EstimateType.FILE; } }
        public bool CanReorderTracks { get { return true; } }

        public Style TrackListViewItemStyle { get { return null; } }

        public object TracklistDescription { get { return "This is a TracklistDescription."; } }
        
        /// <summary>
        /// Does nothing, so EstimatedSize keeps its constant.
        /// </summary>
        public void updateEstimatedSize()
        {
        }


        public bool CanChangeTrackList => true;

        public bool DoAddAllFiles => false;

        public bool HasExtendedSettings => true;

        public PlaylistHandling HandlePlaylists => PlaylistHandling.LoadTracks;
        /// <summary>
        /// Every message type is reported as shown, and the setter discards the value.
        /// </summary>
        public bool ShowMessageDialogForProject(string sMessageTypRegistryName) { return true; }
        public void SetShowMessageDialogForProject(string sMessageTypRegistryName, bool bValue) { }
        #endregion
    }
    #endregion

    #region RipAudioCD
    /// <summary>
    /// Adds fixed album details and drive lists to the sample track list. The explicit base() call
    /// is where the three sample tracks are added in design mode.
    /// </summary>
    internal class RipAudioCDSampleData : MusicTracksSampleData, IAlbumInformation, ISelectedSourceDrive, ISelectedDrive
    {

        public RipAudioCDSampleData()
            : base()
        {
        }
        public void Reset() { }

        /// <summary>
        /// The album setters are empty, so edits bound two-way are dropped and the next read
        /// returns the same constant.
        /// </summary>
        public string AlbumName { get { return "Album name"; } set { } }
        public string Artist { get { return "Artist name"; } set { } }
        public string Genre { get { return "Genre name"; } set { } }
        public string Year { get { return "2014"; } set { } }
        public string DiscNumber { get { return "1/2"; } set { } }

        public bool IsCompilation { get { return true; } set { } }

        /// <summary>
        /// Each read builds a new F: drive that holds three tracks and is marked as having a disc;
        /// setting the property is ignored.
        /// </summary>
        public AdavDrive SelectedSourceDrive { get { AdavDrive s = new AdavDrive("F:", "Dummy Device", -1, "Audio");
                List<MusicTrack> ls = new List<MusicTrack>(); MusicTrack t;
                // These tracks differ from the list's sample tracks in track 1's length, track 2's
                // album and the FileDateTime of tracks 2 and 3.
                t = new MusicTrack
                {
                    Title = "Track Title 1",
                    Album = "Album 1",
                    AlbumArtist = "AlbumArtist 1",
                    Artist = "Artist 1",
                    Filename = "Filename 1",
                    Year = "1999",
                    FileSize = 123456789,
                    TrackNumber = "23",
                    Genre = "Genre 1",
                    IsChecked = true,
                    Length = 123,
                    FileDateTime = new DateTimeOffset(new DateTime(2094, 12, 01)).ToUnixTimeMilliseconds()

                };
                ls.Add(t);

                t = new MusicTrack
                {
                    Title = "Track Title 2",
                    Album = "Album 2",
                    AlbumArtist = "AlbumArtist 2",
                    Artist = "Artist 2",
                    Filename = "Filename 2",
                    Year = "2013",
                    FileSize = 23456789,
                    TrackNumber = "14",
                    Genre = "Genre 2",
                    IsChecked = false,
                    Length = 234,
                    FileDateTime = new DateTimeOffset(new DateTime(2094, 12, 01)).ToUnixTimeMilliseconds()

                };
                ls.Add(t);

                t = new MusicTrack
                {
                    Title = "Track Title 3",
                    Album = "Album 3",
                    AlbumArtist = "AlbumArtist 3",
                    Artist = "Artist 3",
                    Filename = "Filename 3",
                    Year = "1987",
                    FileSize = 34567890,
                    TrackNumber = "06",
                    Genre = "Genre 3",
                    IsChecked = false,
                    Length = 456,
                    FileDateTime = new DateTimeOffset(new DateTime(2094, 12, 01)).ToUnixTimeMilliseconds()

                };
                ls.Add(t);
                s.TrackList = ls;
                s.HasDisc = true;
                return s; } set { } }
        public bool EjectSourceDiscAfterReading { get { throw new NotImplementedException(); } set { } }

        #pragma warning disable 0067
        public Adav2.Interop.ADAV.DriveChangedCallback DriveChangedCallback
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
            }
        }
        #pragma warning restore 0067
        /// <summary>
        /// Each read returns a new collection of four drives in the order D:, E:, F:, T:. Bindings
        /// that compare items by reference therefore see new instances every time.
        /// </summary>
        public ObservableCollection<AdavDrive> Drives
        {
            get
            {
                // E: is created with bIsLoading set to true, giving a drive in a loading state
                // beside the ready ones.
                ObservableCollection<AdavDrive> ds = new ObservableCollection<AdavDrive> { new AdavDrive("D:", "Bla Bla Bla", 1234567890, "Test-CD"), new AdavDrive("E:", "Bli Bli Bli", -1, "Unbekannt (loading)", bIsLoading: true),};
                AdavDrive d = new AdavDrive("F:", "Dummy Device", -1, "Audio");
                List<MusicTrack> ls = new List<MusicTrack>(); MusicTrack t;
                // These three tracks repeat those of SelectedSourceDrive through property
                // assignments but leave FileDateTime unset.
                t = new MusicTrack();
                t.Title = "Track Title 1";
                t.Album = "Album 1";
                t.AlbumArtist = "AlbumArtist 1";
                t.Artist = "Artist 1";
                t.Filename = "Filename 1";
                t.Year = "1999";
                t.FileSize = 123456789;
                t.TrackNumber = "23";
                t.Genre = "Genre 1";
                t.IsChecked = true;
                t.Length = 123;
                ls.Add(t);

                t = new MusicTrack();
                t.Title = "Track Title 2";
                t.Album = "Album 2";
                t.AlbumArtist = "AlbumArtist 2";
                t.Artist = "Artist 2";
                t.Filename = "Filename 2";
                t.Year = "2013";
                t.FileSize = 23456789;
                t.TrackNumber = "14";
                t.Genre = "Genre 2";
                t.IsChecked = false;
                t.Length = 234;
                ls.Add(t);

                t = new MusicTrack();
                t.Title = "Track Title 3";
                t.Album = "Album 3";
                t.AlbumArtist = "AlbumArtist 3";
                t.Artist = "Artist 3";
                t.Filename = "Filename 3";
                t.Year = "1987";
                t.FileSize = 34567890;
                t.TrackNumber = "06";
                t.Genre = "Genre 3";
                t.IsChecked = false;
                t.Length = 456;
                ls.Add(t);
                d.TrackList = ls;
                d.HasDisc = true;
                ds.Add(d);
                ds.Add(new AdavDrive("T:", "Any drive name", 234567890, "Test-DVD"));
                return ds;
            }
        }

        public bool IsDriveOk(object driveToCheck, Types.DriveType driveMode)
        {
            throw new NotImplementedException();
        }

    }
    #endregion
}
