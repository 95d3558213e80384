/*
 * Groups enums and delegate types that other parts of the program share for quality levels, drive
 * roles, kinds of progress and callbacks. The class holds no state of its own.
 */
using System;

namespace MusicStudio
{
    public class Types
    {
        public Types() { }

        public enum Quality
        {
            /// <summary>
            /// The values count up from 0, so GOOD is 1, CD is 2, HQ is 3 and CUSTOM is 4.
            /// </summary>
            MEDIUM = 0,
            GOOD,
            CD,
            HQ,
            CUSTOM
        }

        public enum DriveType
        {
            READ = 0,
            WRITE
        }

        public enum ProgressType
        {
            /// <summary>
            /// UNKNOWN is 0 and is the default value of an unset ProgressType field.
            /// </summary>
            UNKNOWN = 0,
            BUFFERING,
            BURNAUDIOCD,
            RIPAUDIOCD,
            COPYFILE,
            WRITEFILETAG,
            RECORDING,
            ANALYZING,
            ENCODING,
            MIXING,
            CONVERTING,
            ERASEDISC,
            RENAMEFILE
        }

        /// <summary>
        /// Receives the kind of job, a text and a progress value, and returns a bool to whoever
        /// raises the progress.
        /// </summary>
        public delegate bool ProgressHandler(ProgressType progressType, String progressText, double progress);

        public delegate bool TrackLoaded(MusicStudio.Classes.MusicTrack track);

        /// <summary>
        /// Receives a message and a count of seconds before the work continues on its own, and
        /// returns a bool.
        /// </summary>
        public delegate bool WorkerContinueWarningHandler(String sMessage, int nSecondsToAutoContinue);
    }
}
