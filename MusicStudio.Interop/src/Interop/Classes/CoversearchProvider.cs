/*
 * Describes one cover search provider, either read from a native provider handle or built from an
 * id and a display name alone. The handle constructor copies five text fields out of native code
 * once, so later reads of the properties never go back to native code. The name-only constructor
 * has no handle and leaves DisplayUrl, SearchUrl and LargeImageParam null. The two actions,
 * fetching icon data and opening a browser search, need the handle and return null or false
 * without it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop.Classes
{
    public class CoversearchProvider : Peru.BaseObject
    {
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverSearcher_Provider_GetId(IntPtr provider);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverSearcher_Provider_GetDisplayName(IntPtr provider);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverSearcher_Provider_GetDisplayUrl(IntPtr provider);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverSearcher_Provider_GetSearchUrl(IntPtr provider);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverSearcher_Provider_GetLargeImageParam(IntPtr provider);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverSearcher_Provider_GetIconData(IntPtr provider, int width, int height);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern bool MUSICSTUDIO_CoverSearcher_Provider_OpenBrowserWithSearchString(IntPtr provider, [MarshalAs(UnmanagedType.LPWStr)] String sSearchString );


        /// <summary>
        /// With a zero handle the constructor stops early, so all five text properties stay null.
        /// </summary>
        public CoversearchProvider(IntPtr instance)
            :base( instance )
        {
            if (instance == IntPtr.Zero) return;

            this.Id = Peru.String.getString( MUSICSTUDIO_CoverSearcher_Provider_GetId(instance) );
            this.DisplayName = Peru.String.getString(MUSICSTUDIO_CoverSearcher_Provider_GetDisplayName(instance));
            this.DisplayUrl = Peru.String.getString(MUSICSTUDIO_CoverSearcher_Provider_GetDisplayUrl(instance));
            this.SearchUrl = Peru.String.getString(MUSICSTUDIO_CoverSearcher_Provider_GetSearchUrl(instance));
            this.LargeImageParam = Peru.String.getString(MUSICSTUDIO_CoverSearcher_Provider_GetLargeImageParam(instance));
        }

        /// <summary>
        /// This provider has no native handle, so getIconData returns null and
        /// openBrowserWithSearchString returns false.
        /// </summary>
        public CoversearchProvider(String sId, String sDisplayName)
            :base( System.IntPtr.Zero )
        {
            this.Id = sId;
            this.DisplayName = sDisplayName;
        }

        public String Id { get; private set; }
        public String DisplayName { get; private set; }
        public String DisplayUrl { get; private set; }
        public String SearchUrl { get; private set; }
        public String LargeImageParam { get; private set; }

        /// <summary>
        /// Only a zero width or height is filtered here. Example: Size(32, 0) returns null with no
        /// native call, and every other size is passed to native code as it is.
        /// </summary>
        public byte[] getIconData(System.Drawing.Size size)
        {
            if (instance == IntPtr.Zero || size.Width == 0 || size.Height == 0) return null;
            return Peru.MemoryBlock.toByteArray(MUSICSTUDIO_CoverSearcher_Provider_GetIconData(instance, size.Width, size.Height));
        }

        /// <summary>
        /// With no handle the result is false. Otherwise it is native code's result for the search
        /// string, which is marshalled as a UTF-16 wide string.
        /// </summary>
        public bool openBrowserWithSearchString(String sSearchString)
        {
            if (instance == IntPtr.Zero) return false;
            return MUSICSTUDIO_CoverSearcher_Provider_OpenBrowserWithSearchString( instance, sSearchString );
        }
    

    }
}
