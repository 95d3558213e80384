using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    /// <summary>
    /// An audio CD to write. Tracks are added through ADAVProjectObject; index is the position of
    /// the next track.
    /// </summary>
    public class AudioCDDiscProject : ProjectBase
    {
        [DllImport("adav2.dll", EntryPoint = "ADAV_CreateAudioCDProject", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_CreateAudioCDProject(IntPtr adavObject);

        protected int index = 0;

        public AudioCDDiscProject() : base(ADAV_CreateAudioCDProject(ADAV.ADAVObject))
        {
        }
    }
}
