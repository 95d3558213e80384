/*
 * Wraps a native audio CD project that is created at construction and appends tracks to it, either
 * from audio sources or from URIs. Both AddTrack overloads share one position counter, so tracks
 * are numbered by call order across both kinds.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

namespace MusicStudio.Interop.Classes
{
    public class AudioCDProject : BaseObject
    {

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CreateAudioCDProject();

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_AudioCDProject_AddTrackFromAudioSource(IntPtr pAudioProject, IntPtr pAudioSource, int nIndex, double fPreferredPauseSeconds);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_AudioCDProject_AddTrackFromURI(IntPtr pAudioProject, [MarshalAs(UnmanagedType.LPWStr)] string sURI, int nIndex);

        /// <summary>
        /// Next track position; it starts at 0 for each project and advances only after a native
        /// add call.
        /// </summary>
        private int index = 0;

        public AudioCDProject() : base(MUSICSTUDIO_CreateAudioCDProject())
        {
        }

        /// <summary>
        /// False when the native create call returned a null pointer.
        /// </summary>
        public Boolean IsOk => (instance != IntPtr.Zero);

        /// <summary>
        /// Each add uses the current index and then increments it, so the first track is 0, the
        /// second 1, and so on; each track gets the usual 2-second pause.
        /// </summary>
        public void AddTrack(AudioSource audioSource)
        {
            MUSICSTUDIO_AudioCDProject_AddTrackFromAudioSource(this.instance, audioSource.Instance, index, 2.0);
            index++;
        }

        /// <summary>
        /// Takes the next position from the same counter as the source overload, so a source
        /// followed by a URI gives positions 0 and 1; the URI is sent as its string form with no
        /// pause argument.
        /// </summary>
        public void AddTrack(System.Uri uri)
        {
            MUSICSTUDIO_AudioCDProject_AddTrackFromURI(this.instance, uri.ToString(), index);
            index++;
        }

    }

}
