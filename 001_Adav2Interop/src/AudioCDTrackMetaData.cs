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

        private AudioCDTrackMetaData(IntPtr metaDataHandle) : base(metaDataHandle)
        {
        }

        internal static AudioCDTrackMetaData Create(IntPtr metaDataHandle)
        {
            return metaDataHandle == IntPtr.Zero ? null : new AudioCDTrackMetaData(metaDataHandle);
        }

        public string Title
        {
            get { return Peru.String.getString(ADAV_TrackMetaData_GetTitle(Instance)); }
        }

        public string Performer
        {
            get { return Peru.String.getString(ADAV_TrackMetaData_GetPerformer(Instance)); }
        }

        public string Composer
        {
            get { return Peru.String.getString(ADAV_TrackMetaData_GetComposer(Instance)); }
        }

        public string Songwriter
        {
            get { return Peru.String.getString(ADAV_TrackMetaData_GetSongwriter(Instance)); }
        }

        public string Arranger
        {
            get { return Peru.String.getString(ADAV_TrackMetaData_GetArranger(Instance)); }
        }

        public string Message
        {
            get { return Peru.String.getString(ADAV_TrackMetaData_GetMessage(Instance)); }
        }

        public string EANorISRC
        {
            get { return Peru.String.getString(ADAV_TrackMetaData_GetEANorISRC(Instance)); }
        }
    }
}
