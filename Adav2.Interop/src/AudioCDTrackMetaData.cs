/*
 * Wraps a CD-Text handle for a disc or a track and exposes its seven text fields. Create always
 * builds a wrapper. Every property goes through the private text helper. That helper hands the
 * matching native getter the handle and converts the returned pointer with Peru.String.getString.
 * When the handle is zero it gives null without making any native call.
 */
using Peru;
using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    /// <summary>
    /// CD-Text of a disc or track; a field the disc does not carry reads as null.
    /// </summary>
    public class AudioCDTrackMetaData : BaseObject
    {
        #region Native functions

        [DllImport("adav2.dll", EntryPoint = "ADAV_TrackMetaData_GetTitle", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_TrackMetaData_GetTitle(IntPtr metaData);

        [DllImport("adav2.dll", EntryPoint = "ADAV_TrackMetaData_GetPerformer", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_TrackMetaData_GetPerformer(IntPtr metaData);

        [DllImport("adav2.dll", EntryPoint = "ADAV_TrackMetaData_GetComposer", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_TrackMetaData_GetComposer(IntPtr metaData);

        [DllImport("adav2.dll", EntryPoint = "ADAV_TrackMetaData_GetSongwriter", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_TrackMetaData_GetSongwriter(IntPtr metaData);

        [DllImport("adav2.dll", EntryPoint = "ADAV_TrackMetaData_GetArranger", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_TrackMetaData_GetArranger(IntPtr metaData);

        [DllImport("adav2.dll", EntryPoint = "ADAV_TrackMetaData_GetMessage", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_TrackMetaData_GetMessage(IntPtr metaData);

        [DllImport("adav2.dll", EntryPoint = "ADAV_TrackMetaData_GetEANorISRC", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_TrackMetaData_GetEANorISRC(IntPtr metaData);

        #endregion

        /// <summary>
        /// Private, so Create is the only way to build one.
        /// </summary>
        private AudioCDTrackMetaData(IntPtr metaDataHandle) : base(metaDataHandle)
        {
        }

        /// <summary>
        /// Callers read the fields of every track, so a disc without CD-Text (no handle) gives an
        /// object whose fields read as null.
        /// </summary>
        internal static AudioCDTrackMetaData Create(IntPtr metaDataHandle)
        {
            // A zero handle is wrapped as well, so callers get an object whose fields are null
            // instead of a null object and can read every track the same way.
            return new AudioCDTrackMetaData(metaDataHandle);
        }

        private string text(Func<IntPtr, IntPtr> field)
        {
            // Checking Instance first means the native getters never receive a zero handle from
            // this class.
            return Instance == IntPtr.Zero ? null : Peru.String.getString(field(Instance));
        }

        public string Title
        {
            // Each property passes its native function as a method group. That method group
            // becomes the Func the helper calls with the handle, so all seven fields share one
            // null check and one string conversion.
            get { return text(ADAV_TrackMetaData_GetTitle); }
        }

        public string Performer
        {
            get { return text(ADAV_TrackMetaData_GetPerformer); }
        }

        public string Composer
        {
            get { return text(ADAV_TrackMetaData_GetComposer); }
        }

        public string Songwriter
        {
            get { return text(ADAV_TrackMetaData_GetSongwriter); }
        }

        public string Arranger
        {
            get { return text(ADAV_TrackMetaData_GetArranger); }
        }

        public string Message
        {
            get { return text(ADAV_TrackMetaData_GetMessage); }
        }

        public string EANorISRC
        {
            get { return text(ADAV_TrackMetaData_GetEANorISRC); }
        }
    }
}
