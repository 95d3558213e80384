/*
 * Shared constants for interop: the native library name, the 1 and 0 integers that stand for true
 * and false across the native boundary, and two enums.
 */
using System;



namespace MusicStudio.Interop
{
    public class Types
    {
        /// <summary>
        /// Matches the library name written literally in each DllImport attribute; those attributes
        /// do not read this constant, so changing it alone changes none of them.
        /// </summary>
        public const String DllName = "musicstudio_shared.dll";
        public const int    BOOL_FALSE =   0;
        public const int    BOOL_TRUE =    1;

        public enum ErrorCodes
        {
            MUSICSTUDIO_NOERROR = 0,
            MUSICSTUDIO_APP_NOT_INITIALIZED = 1,
            MUSICSTUDIO_IXVENO_CHECK = 2,
            MUSICSTUDIO_E_AUDIOSOURCE = 3,
            MUSICSTUDIO_E_AUDIOCDPROJECT = 4,
            MUSICSTUDIO_E_AUDIOFORMAT = 5,
            MUSICSTUDIO_E_CONVERTAUDIO = 6,
            MUSICSTUDIO_E_DATADISCPROJECT = 7,
            MUSICSTUDIO_E_FILETAG = 8,
            MUSICSTUDIO_E_PLAYER = 9,
            MUSICSTUDIO_E_ENCODER = 10,
            MUSICSTUDIO_E_FILE_ACCESS_DENIED = 11,
            MUSICSTUDIO_E_FILETAG_COVERART   = 12,
            MUSICSTUDIO_E_FILE_NOT_FOUND     = 13
        }
        /// <summary>
        /// With no explicit values, the members number from 0, so UNKNOWN is 0 and REMOVED is 4.
        /// </summary>
        public enum DriveChangeStatus
        {
            UNKNOWN,
            WAITING_FOR_DRIVE,
            FAILED,
            ADDED,
            REMOVED
        }
    }

} // namespace MusicStudio.Interop
