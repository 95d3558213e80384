/*
 * Extends the base data-disc project with one native call. That call adds a file produced from an
 * audio source to the project held in ADAVProjectObject, using a source URI and a target path.
 */
using System;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop.Classes
{
    public class DataDiscProject : Adav2.Interop.DataDiscProject
    {
        #region external
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_DataDiscProject_AddFileFromAudioSource(IntPtr pDataProject,
                                                                         [MarshalAs(UnmanagedType.LPWStr)] String sourceURI,
                                                                         [MarshalAs(UnmanagedType.LPWStr)] String targetURI );
        #endregion

        public DataDiscProject() : base()
        {
        }


        /// <summary>
        /// The pointer returned by native code is discarded, so nothing reports whether the add
        /// worked. sourceURI must be non-null because ToString is called on it.
        /// </summary>
        public void AddFileFromAudioSource( Peru.Uri sourceURI, String targetFile )
        {
            MUSICSTUDIO_DataDiscProject_AddFileFromAudioSource(ADAVProjectObject, sourceURI.ToString(), targetFile);
        }
    }
}
