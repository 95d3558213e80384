/*
 * Defines a fixed-layout struct that the native library fills with feature flags, and a managed
 * class that turns each flag into a bool. The struct carries its own byte length in Size so the
 * native side can see how large it is. The static Features property in the facade fills the struct
 * and builds this class once.
 */
using System;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FeaturesStruct
    {
        /// <summary>
        /// Byte length of the whole struct, set by the caller before the fill; seven sequential
        /// Int32 fields give 28.
        /// </summary>
        public Int32 Size;
        public Int32 UseMinimalGui;
        public Int32 TargetingAmfBroadcasting;
        public Int32 SimpleAudioPlayback;
        public Int32 ReadWriteCDARTag;
        public Int32 HttpEnabled;
        public Int32 IsCoverSreacherEnabled;
    }



    public class Features
    {
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_fillFeatures(ref FeaturesStruct features);

        public Boolean UseMinimalGui { get; set; }
        public Boolean TargetingAmfBroadcasting { get; set; }
        public Boolean SimpleAudioPlayback { get; set; }
        public Boolean ReadWriteCDARTag { get; set; }
        public Boolean HttpEnabled { get; set; }

        public Boolean IsCoverSreacherEnabled { get; set; }

        /// <summary>
        /// Any nonzero value counts as enabled, so 1, 2 or -1 all become true and only 0 becomes
        /// false; Size is not copied.
        /// </summary>
        public Features(FeaturesStruct struc)
        {

            UseMinimalGui = struc.UseMinimalGui != 0;
            TargetingAmfBroadcasting = struc.TargetingAmfBroadcasting != 0;
            SimpleAudioPlayback = struc.SimpleAudioPlayback != 0;
            ReadWriteCDARTag = struc.ReadWriteCDARTag != 0;
            HttpEnabled = struc.HttpEnabled != 0;
            IsCoverSreacherEnabled = struc.IsCoverSreacherEnabled != 0;
        }

    }
}
