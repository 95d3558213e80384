/*
 * Reads a track's title and artist from cdinfo_shared.dll once, in the constructor, and keeps them
 * as plain strings, so later changes on the native side are not seen.
 */
using System.Runtime.InteropServices;
using Peru;

namespace CdInfo.Interop
{
    /// <summary>
    /// One track of an AudioCDInfo, read from the native track handle when it is built.
    /// </summary>
    public class AudioTrackInfo : BaseObject
    {
        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioTrackInfo_getTitle(System.IntPtr pAudioTrackInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioTrackInfo_getArtist(System.IntPtr pAudioTrackInfo);

        public AudioTrackInfo(System.IntPtr _Instance) : base(_Instance)
        {
            // A zero handle skips both native reads, leaving Title and Artist at their
            // empty-string defaults.
            if (_Instance != System.IntPtr.Zero)
            {
                // Property initializers run before the constructor body, so these assignments
                // overwrite the empty defaults.
                Title = Utils.getStringFromIntPtr(CDInfo_AudioTrackInfo_getTitle(_Instance));
                Artist = Utils.getStringFromIntPtr(CDInfo_AudioTrackInfo_getArtist(_Instance));
            }
        }

        public string Title { get; set; } = string.Empty;
        public string Artist { get; set; } = string.Empty;
    }
}
