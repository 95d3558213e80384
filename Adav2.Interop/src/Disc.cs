/*
 * Wraps a native disc handle for reading its medium, capacity, state flags and write speeds.
 * Create is the factory. It rejects a zero handle, asks the library for the content type, and
 * picks AudioCDDisc, MixedModeDisc or this base class. Callers test the returned object's type to
 * reach track data. Every property calls the library again on each read, and nothing is cached.
 */
using Peru;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// The disc in a drive: medium, capacity and state.
    /// </summary>
    public class Disc : BaseObject
    {
        #region Native functions

        [DllImport("adav2.dll", EntryPoint = "ADAV_Disc_GetContentType", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Disc_GetContentType(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Disc_GetMediumType", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Disc_GetMediumType(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Disc_GetCapacityBytes", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern long ADAV_Disc_GetCapacityBytes(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Disc_IsEmpty", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ADAV_Disc_IsEmpty(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Disc_IsWritable", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ADAV_Disc_IsWritable(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Disc_IsErasable", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ADAV_Disc_IsErasable(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Disc_HasAppendedHiddenDataTrack", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ADAV_Disc_HasAppendedHiddenDataTrack(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Disc_HasHiddenAudioTrackInPregap", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ADAV_Disc_HasHiddenAudioTrackInPregap(IntPtr disc);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Disc_GetWriteSpeedCount", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Disc_GetWriteSpeedCount(IntPtr disc, int speedUnits);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Disc_GetWriteSpeed", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern double ADAV_Disc_GetWriteSpeed(IntPtr disc, int speedUnits, int index);

        #endregion

        // Content types reported by ADAV_Disc_GetContentType.
        private const int ContentAudioCD = 1;
        /// <summary>
        /// Any content type value other than these two gives a plain Disc.
        /// </summary>
        private const int ContentMixedMode = 2;

        /// <summary>
        /// Protected, so outside code gets discs only from Create, for example through Drive.Disc.
        /// </summary>
        protected Disc(IntPtr discHandle) : base(discHandle)
        {
        }

        /// <summary>
        /// Wraps a disc handle in the class of its content; a zero handle throws.
        /// </summary>
        internal static Disc Create(IntPtr discHandle)
        {
            // A zero handle means the library gave no disc; the exception built here takes the
            // library's last error.
            if (discHandle == IntPtr.Zero)
            {
                throw new ADAVException();
            }

            // The content type is read from the raw handle before any wrapper exists. For example,
            // a value of 2 gives a MixedModeDisc. That class derives from Disc and not from
            // AudioCDDisc, so a check only for AudioCDDisc misses mixed-mode discs.
            switch (ADAV_Disc_GetContentType(discHandle))
            {
                case ContentAudioCD:
                    return new AudioCDDisc(discHandle);
                case ContentMixedMode:
                    return new MixedModeDisc(discHandle);
                default:
                    return new Disc(discHandle);
            }
        }

        public MediumType MediumType
        {
            // The native int is cast without a check, so a value with no MediumType member still
            // comes through as that number.
            get { return (MediumType)ADAV_Disc_GetMediumType(Instance); }
        }

        public long CapacityBytes
        {
            get { return ADAV_Disc_GetCapacityBytes(Instance); }
        }

        public bool IsEmpty
        {
            get { return ADAV_Disc_IsEmpty(Instance); }
        }

        public bool IsWritable
        {
            get { return ADAV_Disc_IsWritable(Instance); }
        }

        public bool IsErasable
        {
            get { return ADAV_Disc_IsErasable(Instance); }
        }

        public bool HasAppendedHiddenDataTrack
        {
            get { return ADAV_Disc_HasAppendedHiddenDataTrack(Instance); }
        }

        public bool HasHiddenAudioTrackInPregap
        {
            get { return ADAV_Disc_HasHiddenAudioTrackInPregap(Instance); }
        }

        public ReadOnlyCollection<double> GetWriteSpeeds(DriveSpeedUnits speedUnits)
        {
            List<double> speeds = new List<double>();
            // The count and each speed are requested in the same units, so the list holds values
            // in the unit asked for.
            int count = ADAV_Disc_GetWriteSpeedCount(Instance, (int)speedUnits);
            // A count of zero or less skips the loop and returns an empty list. Otherwise the
            // entries keep the library's index order.
            for (int i = 0; i < count; i++)
            {
                speeds.Add(ADAV_Disc_GetWriteSpeed(Instance, (int)speedUnits, i));
            }
            // The read-only view wraps a new list on each call, so callers cannot change it and
            // separate calls share nothing.
            return speeds.AsReadOnly();
        }
    }
}
