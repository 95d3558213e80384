/*
 * Reads the layout of a disc that holds both audio tracks and a data track. Disc.Create builds it
 * when the disc reports mixed content. It derives from Disc and not from AudioCDDisc, so code
 * handling audio discs must check for this class separately. The audio members take a track index
 * and mirror AudioCDDisc, while the data members take no index and address the single data track.
 * Nothing is cached, and indexes pass to the library unchecked.
 */
using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    /// <summary>
    /// A disc with an audio session followed by a data track. The *Audio members address the
    /// audio tracks (indexes 0 to TrackCountAudio - 1), the *Data members the data track.
    /// </summary>
    public class MixedModeDisc : Disc
    {
        #region Native functions

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetTrackCountAudio", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_MixedModeDisc_GetTrackCountAudio(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetURI", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_MixedModeDisc_GetURI(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetDiscMetaDataAudio", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_MixedModeDisc_GetDiscMetaDataAudio(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetMetaDataAudio", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_MixedModeDisc_GetMetaDataAudio(IntPtr disc, int track);

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetStartBlockAudio", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern long ADAV_MixedModeDisc_GetStartBlockAudio(IntPtr disc, int track);

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetLengthBlocksAudio", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern long ADAV_MixedModeDisc_GetLengthBlocksAudio(IntPtr disc, int track);

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetPregapAudio", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern long ADAV_MixedModeDisc_GetPregapAudio(IntPtr disc, int track);

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetLengthSecondsAudio", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern double ADAV_MixedModeDisc_GetLengthSecondsAudio(IntPtr disc, int track);

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetStartBlockData", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern long ADAV_MixedModeDisc_GetStartBlockData(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetLengthBlocksData", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern long ADAV_MixedModeDisc_GetLengthBlocksData(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_MixedModeDisc_GetPregapData", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern long ADAV_MixedModeDisc_GetPregapData(IntPtr disc);

        #endregion

        /// <summary>
        /// Internal, so only Disc.Create builds it, after reading the content type.
        /// </summary>
        internal MixedModeDisc(IntPtr discHandle) : base(discHandle)
        {
        }

        public int TrackCountAudio
        {
            // Each read is a native call, so reading it once before a loop over the audio tracks
            // avoids repeating that call.
            get { return ADAV_MixedModeDisc_GetTrackCountAudio(Instance); }
        }

        public Peru.Uri URI
        {
            // A new Peru.Uri is built per read, as in AudioCDDisc, but from this class's own
            // native getter.
            get { return new Peru.Uri(Peru.String.getString(ADAV_MixedModeDisc_GetURI(Instance))); }
        }

        /// <summary>
        /// CD-Text of the audio session; its fields read as null when there is none.
        /// </summary>
        public AudioCDTrackMetaData GetMetaDataAudio()
        {
            // Returns the same type as AudioCDDisc.GetMetaData, so one piece of code can read
            // CD-Text from either kind of disc. Each call gives a new wrapper.
            return AudioCDTrackMetaData.Create(ADAV_MixedModeDisc_GetDiscMetaDataAudio(Instance));
        }

        /// <summary>
        /// CD-Text of an audio track; its fields read as null when there is none.
        /// </summary>
        public AudioCDTrackMetaData GetMetaDataAudio(int track)
        {
            // The track index uses the audio numbering, so 0 is the first audio track.
            return AudioCDTrackMetaData.Create(ADAV_MixedModeDisc_GetMetaDataAudio(Instance, track));
        }

        public long GetStartBlockAudio(int track)
        {
            // Like the other audio getters, this is a plain pass-through of the native long for
            // the given audio index.
            return ADAV_MixedModeDisc_GetStartBlockAudio(Instance, track);
        }

        public long GetLengthBlocksAudio(int track)
        {
            return ADAV_MixedModeDisc_GetLengthBlocksAudio(Instance, track);
        }

        public long GetPregapAudio(int track)
        {
            return ADAV_MixedModeDisc_GetPregapAudio(Instance, track);
        }

        public double GetLengthSecondsAudio(int track)
        {
            // Seconds come from the library as a double rather than being worked out from the
            // block length here.
            return ADAV_MixedModeDisc_GetLengthSecondsAudio(Instance, track);
        }

        public long GetStartBlockData()
        {
            // The data getters take no index, because the library is asked only about the one data
            // track.
            return ADAV_MixedModeDisc_GetStartBlockData(Instance);
        }

        public long GetLengthBlocksData()
        {
            return ADAV_MixedModeDisc_GetLengthBlocksData(Instance);
        }

        public long GetPregapData()
        {
            // The data track's pregap is returned exactly as the library gives it.
            return ADAV_MixedModeDisc_GetPregapData(Instance);
        }
    }
}
