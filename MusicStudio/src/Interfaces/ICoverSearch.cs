/*
 * Declares the contracts shared by the wizard projects, their pages and workers: album data, audio
 * input and drive selection, codecs and extensions, output folder, filename and playlist choices,
 * track lists, and main and service menu buttons. ICodec, IOutputFormat, ISelectedFilename and
 * IProject each pair Load and Store methods keyed by a base ID. IProject gets page enter and leave
 * notifications, answers through CanLeavePage whether a page may be left, and creates an IWorker.
 * The IWorker's Execute runs the job and reports through its Progress event, and it exposes an
 * Aborted flag.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace MusicStudio.Interfaces
{
    /// <summary>
    /// Kind of estimate an IMusicTracks reports next to EstimatedSize; NONE is first, so it is the
    /// enum's default value.
    /// </summary>
    public enum EstimateType
    {
        NONE,
        CODEC,
        FILE
    }


    /// <summary>
    /// Year and DiscNumber are held as text, not numbers.
    /// </summary>
    public interface IAlbumInformation
    {
        void Reset();

        string AlbumName { get; set; }
        string Artist { get; set; }
        string Genre { get; set; }
        string Year { get; set; }
        string DiscNumber { get; set; }
        bool IsCompilation { get; set; }
    }


    /// <summary>
    /// Inherits INotifyPropertyChanged so bindings on AudioInDevice can be told when the selection
    /// changes.
    /// </summary>
    public interface IAudioInDevice : System.ComponentModel.INotifyPropertyChanged
    {
        System.Collections.IEnumerable Devices { get; }

        MusicStudio.Classes.AudioRecordingDevice AudioInDevice { get; set; }
    }


    public interface IBpmTrackList
    {
        bool DoDisplayTrackListBpms { get; }
        double ListSpeedBpm { get; }

        bool HasTrackListBpmWarning { get; }
        bool HasTrackListBpmError { get; }
        bool DoDisplayTrackListBpmWarning { get; }
        bool IsLoadingBeatValues { get; }

        void ShowTrackListBpmWarning();
    }


    /// <summary>
    /// Callback contract for CdInfoBackgroundWorker. Log lines arrive with level, component and
    /// text, and completion arrives with an Exception and the worker itself.
    /// </summary>
    public interface ICdInfoBackgroundWorkerListener
    {
        void OnCdInfoLogEntry( Peru.Log.LogLevel nLogLevel, string sComponent, string sText );

        void OnCdInfoFinished( Exception error, Classes.CdInfoBackgroundWorker worker );
    }


    /// <summary>
    /// A codec is also an equality comparer over ICodec, so an instance can be passed to
    /// collections or LINQ calls that take an IEqualityComparer&lt;ICodec&gt;.
    /// </summary>
    public interface ICodec : System.Collections.Generic.IEqualityComparer< MusicStudio.Interfaces.ICodec >
    {
        string Name{ get; }
        string ID{ get; }
        string[] FileExtension{ get; }

        string SettingsPage { get; }

        int SampleRate{ get; set; }
        int Channels{ get; set; }
        int BytesPerSample{ get; set; }
        double AudioQuality{ get; set; }
        int KBitRateNominal{ get; set; }
        int KBitRateMin{ get; set; }
        int KBitRateMax{ get; set; }
        int BitsPerSample{ get; set; }

        bool Dirty{ get; set; }


        /// <summary>
        /// The base ID names where this codec's settings are read and written.
        /// </summary>
        void Load( string baseID );
        void Store( string baseID );

        bool IsDeviceFormat { get; }


        string ToString( string sSeparator );

        /// <summary>
        /// Returns ICodec rather than object, giving callers a typed copy without a cast.
        /// </summary>
        ICodec Clone();
    }


    public interface IExtension
    {
        string Name { get; set; }
        string ID { get; set; }
        string FileExtension { get; set; }
        string ApplicationName { get; set; }
        string DisplayName { get; set; }
        BitmapSource ApplicationIcon { get; set; }
        bool IsRelativePath { get; set; }
    }


    public interface ICodecControl
    {
        string DisplayName { get; }
    }


    public interface IExtendedProjectSettings
    {
        bool HasExtendedSettings { get; }

        void ShowExtendedSettingsDialog();
    }


    public interface ICoverSearchDataProvider
    {
        string Artist { get; }
        string AlbumName { get; }
    }


    public interface ICoverSearchDialog
    {
        bool HandleShowModal();

        bool Result { get; }

        string CoverUriString { get; }

        bool? DialogResult { get; }
    }


    /// <summary>
    /// One value per main-menu entry. Related entries share a prefix, such as BURN with BURN_AUDIO,
    /// and UNDEFINED is first, so it is the default.
    /// </summary>
    public enum MainMenuPageButtonTypeEnum
    {
        UNDEFINED,
        RIP_DISC,
        QUICK_RIP_DISC,
        BURN,
        BURN_AUDIO,
        BURN_COPY_AUDIO,
        BURN_MP3,
        BURN_WMA,
        BURN_MIXED,
        ORGANIZE,
        MODIFY,
        MODIFY_FILE_TAGS,
             MODIFY_CONVERT,
        MODIFY_NORMALIZE,  
        MODIFY_ANALYZE,
        MODIFY_EDIT_FILES,
        RECORD,
        RECORD_LOOPBACK,
        RECORD_ALL,
        COVER_EDITOR,
        TRACK_MIXER,
        TRACK_MIXER_NORMAL,
        TRACK_MIXER_ADVANCED,
        VIDEO2MUSIC,
        PLAYLIST_GENERATOR,
        AUDIO_SPLITTER,
        CUT_START_END
    }


    public enum ServiceMenuPageButtonTypeEnum
    {
        AinetMenu,
        InAppMessage
    }

    
    public interface IMainMenuPageButton
    {
        MainMenuPageButtonTypeEnum ButtonType { get; set; }

        bool? IsChecked { get; set; }

        ImageSource MainWindowBackground { get; set; }

        ImageSource Icon { get; set; }

        object Content { get; set; }

        object ToolTip { get; set; }
    }


    public interface IMusicStudioWizardPage : Common.IWizardPage
    {
        string PageTitle { get; }
    }


    public interface IMusicTracks
    {
        bool IsAddingFiles { get; }

        /// <summary>
        /// Files can be given as strings, Peru.Uri values or AddFileInfo entries, each with a root
        /// URI. IsAddingFiles, CancelAddFilesProgress and AddFilesFinished track that operation.
        /// </summary>
        void AddFiles( string sRootURI, params string[] aFiles );
        void AddFiles( string sRootURI, params Peru.Uri[] aFiles );
        void AddFiles( string rootURI, System.Collections.Generic.List< MusicStudio.Classes.AddFileInfo > aFiles );

        void CancelAddFilesProgress();

        /// <summary>
        /// Lock object exposed together with the Tracks collection for callers that synchronise
        /// access to it.
        /// </summary>
        object TracksLock { get; }

        System.Collections.ObjectModel.ObservableCollection< Classes.MusicTrack > Tracks{ get;  }

        event Types.TrackLoaded TrackLoaded;

        bool CanEditFileTags{ get; }

        double CompleteDuration{ get; }

        long EstimatedSize { get; }

        EstimateType EstimateType { get; }

        bool CanReorderTracks{ get; }

        System.Windows.Style TrackListViewItemStyle{ get; }

        event System.EventHandler< Classes.AddFilesFinishedEventArgs > AddFilesFinished;


        bool CanChangeTrackList { get; }
               
        bool DoAddAllFiles { get; }

        bool AllowShuffleTracks { get; }


        /// <summary>
        /// Chooses between LoadTracks and LoadUniqueFiles when playlists are added.
        /// </summary>
        PlaylistHandling HandlePlaylists { get; }


        object TracklistDescription { get; }


        void updateEstimatedSize();


        /// <summary>
        /// Read and write a per-project show flag keyed by a message type name.
        /// </summary>
        bool ShowMessageDialogForProject( string sMessageTypRegistryName );


        void SetShowMessageDialogForProject( string sMessageTypRegistryName, bool bValue );
    }


    public enum PlaylistHandling
    {
        LoadTracks,
        LoadUniqueFiles
    }


    /// <summary>
    /// Bit flags: ChangeFolders is 1 and ChangeFilenames is 2, so both together give 3. KeepAll is
    /// zero and means no bit is set.
    /// </summary>
    [System.Flags]
    public enum OutputPagesChangeOptions
    {
        KeepAll         = 0x00,
        ChangeFolders   = 0x01 << 0,
        ChangeFilenames = 0x02 << 0,
    }


    public interface IOutputFormat
    {
        string OutputFormat { get; }

        string OutputFileFormat { get; set; }

        string CustomSubfolder { get; set; }

        bool CreateSubfolder { get; set; }

        bool HasOnlyOneCustomSubFolder { get; set; }

        Peru.Uri SelectedFolder { get; }

        bool SetSelectedFolder( string newFolderPathOrUri );


        void Load( string baseID );
        void Store( string baseID );


        bool DisplayOuputFolderOnResultPage { get; }


        void updateHasOnlyOneCustomSubFolder();
    }


    public interface IOutputPageSelection
    {
        OutputPagesChangeOptions OutputPageSelection { get; set; }
        bool AllowKeepAllOutputSettings { get; }
    }


    public interface IPlaylistSettings : ISelectedPlaylistExtension
    {
        Boolean DoCreatePlaylist { get; set; }

        string PlaylistFileName { get; set; }
    }


    /// <summary>
    /// Disposable project driven by the wizard. The four page methods receive the direction
    /// (nextPage) and the page. CreateWorker hands out the IWorker that does the work.
    /// </summary>
    public interface IProject : IDisposable
    {
        void CleanUp();

        bool CanLeavePage( bool nextPage, Common.IWizardPage page );

        void OnEnterPage(bool nextPage, Common.IWizardPage page);

        void OnEnteredPage(bool nextPage, Common.IWizardPage page);

        void OnLeavePage(bool nextPage, Common.IWizardPage page);


        string ID { get; }

        IWorker CreateWorker();


        void Load( string baseID );
        void Store( string baseID );


        bool CloseAppWithoutMessage { get; set; }
    }


    public interface ISelectedCodec
    {
        ICodec Codec { get; set; }
    }


    /// <summary>
    /// IsDriveOk takes the drive as object, so callers can pass a list item directly and check it
    /// against a DriveType mode.
    /// </summary>
    public interface ISelectedDrive
    {
        Adav2.Interop.ADAV.DriveChangedCallback DriveChangedCallback { get; set; }

        System.Collections.ObjectModel.ObservableCollection< Classes.AdavDrive > Drives { get; }

        bool IsDriveOk( object driveToCheck, Types.DriveType driveMode );
    }


    public interface ISelectedFilename
    {
        string Filename { get; set; }

        Peru.Uri SelectedFolder { get; }

        bool SetSelectedFolder( string newFolderPathOrUri );


        void Load(string baseID);
        void Store(string baseID);


        bool DisplayOuputFolderOnResultPage { get; }
    }


    public interface ISelectedPlaylistExtension
    {
        IExtension PlaylistExtension { get; set; }
    }


    public interface ISelectedSourceDrive : ISelectedDrive
    {
        MusicStudio.Classes.AdavDrive SelectedSourceDrive { get; set; }

        bool EjectSourceDiscAfterReading { get; set; }
    }


    /// <summary>
    /// Target drive selection for writing. It adds an Erase option, a disc title and the size the
    /// burn needs.
    /// </summary>
    public interface ISelectedTargetDrive : ISelectedDrive
    {
        MusicStudio.Classes.AdavDrive SelectedTargetDrive { get; set; }

        long DesiredSize { get; }

        bool Erase { get; set; }

        string DiscTitle { get; set; }

        bool ExcludeDrivesOfSourceTracks { get; }
    }


    public interface IServiceMenuPageButton
    {
        ServiceMenuPageButtonTypeEnum ButtonType { get; set; }

        ImageSource Icon { get; set; }

        object Content { get; set; }

        object ToolTip { get; set; }
    }


    /// <summary>
    /// Execute performs the work, and Progress reports on it. Aborted can be both read and set from
    /// outside.
    /// </summary>
    public interface IWorker
    {
        void Execute();


        bool Aborted { get; set; }

        event Types.ProgressHandler Progress;
    }
}
