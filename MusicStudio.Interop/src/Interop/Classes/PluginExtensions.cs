/*
 * Wraps a native list of valid codec file extensions filtered by media type. The constructor
 * obtains the list handle from native code, and Count and the indexer query that same handle on
 * each access, converting each entry to a managed string.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

namespace MusicStudio.Interop.Classes
{

    public class PluginExtensions : BaseObject
    {

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr MUSICSTUDIO_getValidCodecExtensions(int nTypes);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr MUSICSTUDIO_getExtension(IntPtr instance, int i);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int MUSICSTUDIO_getExtensionCount(IntPtr pInstance);

        public enum TypeEnum
        {
            /// <summary>
            /// VideoAudio (3) equals Video (1) | Audio (2), so the int passed to native code can
            /// combine both.
            /// </summary>
            Video = 1,
            Audio = 2,
            VideoAudio = 3
        }


        public PluginExtensions(TypeEnum nTypes) : base(IntPtr.Zero)
        {
            instance = MUSICSTUDIO_getValidCodecExtensions(((int)nTypes));
        }

        public int Count => MUSICSTUDIO_getExtensionCount(instance);

        public string this[int i] => Peru.String.getString(MUSICSTUDIO_getExtension(this.instance, i));
    }
}
