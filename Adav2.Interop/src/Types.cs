namespace Adav2.Interop.Types
{
    /// <summary>
    /// Progress of an erase or write; returning false asks the library to abort.
    /// </summary>
    public delegate bool ProgressCallbackHandler(Actions action, double progress);

    /// <summary>
    /// What the library is doing when it reports progress (erasing is reported as writing).
    /// </summary>
    public enum Actions
    {
        Idle = 0,
        A_WRITING = 1,
        A_WRITING_BUFFERING = 2
    }

    public enum DriveSpeedUnits
    {
        /// <summary>
        /// Multiple of the medium's single speed, e.g. 48x.
        /// </summary>
        X = 0,
        KBS = 1
    }

    /// <summary>
    /// Whether a drive is used to read from or to write to.
    /// </summary>
    public enum DriveType
    {
        READ,
        WRITE
    }

    public enum MediumType
    {
        NoMedium = 0,
        CdR = 1,
        CdRw = 2,
        DVD_RAM = 3
    }

    /// <summary>
    /// Error codes of the library, carried by ADAVException.ErrorCode.
    /// </summary>
    public enum Results
    {
        AdavErrorDevice = 1,
        AdavErrorDeviceCannotWrite = 2,
        AdavErrorDiscContentsInUse = 3,
        AdavErrorDiscEmpty = 4,
        AdavErrorDiscNotEmpty = 5,
        AdavErrorDiscNotErasable = 6,
        AdavErrorDiscNotWritable = 7,
        AdavErrorNoDiscInDrive = 8,
        AdavErrorNotEnoughSpaceOnDestDisc = 9,
        AdavErrorNotPrepared = 10,
        AdavErrorNotSupported = 11,
        AdavErrorProjectNotWritten = 12,
        AdavErrorUnsupportedDiscType = 13,
        AdavErrorDiscLost = 14,
        AdavErrorSourceDiscLost = 15,
        AdavErrorDestDiscLost = 16,
        AdavErrorBufferunderrun = 17,
        /// <summary>
        /// The operation was aborted because a progress callback returned false.
        /// </summary>
        E_ABORTED = 18
    }

    /// <summary>
    /// NOT_SET leaves the choice to the library; the settings dialog lists the modes at
    /// value + 1.
    /// </summary>
    public enum WriteModes
    {
        NOT_SET = -1,
        ADAV_WM_WriteModeDiskAtOnce_CDROM = 0,
        /// <summary>
        /// Track at once: the drive sets the gap between the audio tracks.
        /// </summary>
        WRITEMODE_CDDA = 1
    }
}
