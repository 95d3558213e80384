/*
 * Reads the track layout and CD-Text of an audio CD through its native disc handle. Disc.Create
 * builds it when the disc reports audio content. Each member passes Instance, plus a track index
 * where it takes one, straight to the matching native getter. Nothing is cached, so every read
 * queries the library again, and track indexes are handed on without a range check here.
 */
using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    /// <summary>
    /// An audio CD. Track indexes run from 0 to TrackCount - 1.
    /// </summary>
    public class AudioCDDisc : Disc
    {
        #region Native functions

        [DllImport("adav2.dll", EntryPoint = "ADAV_AudioCDDisc_GetTrackCount", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_AudioCDDisc_GetTrackCount(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_AudioCDDisc_GetURI", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_AudioCDDisc_GetURI(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_AudioCDDisc_GetDiscMetaData", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_AudioCDDisc_GetDiscMetaData(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_AudioCDDisc_GetMetaData", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_AudioCDDisc_GetMetaData(IntPtr disc, int track);

        [DllImport("adav2.dll", EntryPoint = "ADAV_AudioCDDisc_GetStartBlock", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern long ADAV_AudioCDDisc_GetStartBlock(IntPtr disc, int track);

        [DllImport("adav2.dll", EntryPoint = "ADAV_AudioCDDisc_GetLengthBlocks", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern long ADAV_AudioCDDisc_GetLengthBlocks(IntPtr disc, int track);

        [DllImport("adav2.dll", EntryPoint = "ADAV_AudioCDDisc_GetPregap", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern long ADAV_AudioCDDisc_GetPregap(IntPtr disc, int track);

        [DllImport("adav2.dll", EntryPoint = "ADAV_AudioCDDisc_GetLengthSeconds", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern double ADAV_AudioCDDisc_GetLengthSeconds(IntPtr disc, int track);

        #endregion

        /// <summary>
        /// Internal, so these wrappers come only from Disc.Create, after the content type has been
        /// checked.
        /// </summary>
        internal AudioCDDisc(IntPtr discHandle) : base(discHandle)
        {
        }

        public int TrackCount
        {
            // Read anew from the library on each access; reading it once before a loop over tracks
            // avoids a native call per step.
            get { return ADAV_AudioCDDisc_GetTrackCount(Instance); }
        }

        public Peru.Uri URI
        {
            // The native text is converted to a string and wrapped in a new Peru.Uri on every
            // read.
            get { return new Peru.Uri(Peru.String.getString(ADAV_AudioCDDisc_GetURI(Instance))); }
        }

        /// <summary>
        /// CD-Text of the whole disc; its fields read as null when there is none.
        /// </summary>
        public AudioCDTrackMetaData GetMetaData()
        {
            // The no-argument overload asks for disc-wide CD-Text and the int overload for one
            // track. Each call returns a new wrapper, built even when the library gives no handle.
            return AudioCDTrackMetaData.Create(ADAV_AudioCDDisc_GetDiscMetaData(Instance));
        }

        /// <summary>
        /// CD-Text of a track; its fields read as null when there is none.
        /// </summary>
        public AudioCDTrackMetaData GetMetaData(int track)
        {
            return AudioCDTrackMetaData.Create(ADAV_AudioCDDisc_GetMetaData(Instance, track));
        }

        public long GetStartBlock(int track)
        {
            // Like the other track getters, this is a plain pass-through of the native long for
            // the given index.
            return ADAV_AudioCDDisc_GetStartBlock(Instance, track);
        }

        public long GetLengthBlocks(int track)
        {
            return ADAV_AudioCDDisc_GetLengthBlocks(Instance, track);
        }

        public long GetPregap(int track)
        {
            return ADAV_AudioCDDisc_GetPregap(Instance, track);
        }

        public double GetLengthSeconds(int track)
        {
            // Seconds come from the library as a double rather than being worked out from the
            // block length here.
            return ADAV_AudioCDDisc_GetLengthSeconds(Instance, track);
        }
    }
}
