/*
 * Represents one cover image, which is either backed by a native cover-art handle or holds its own
 * type, MIME type, bytes and corrected flag. Each property getter branches on the handle. With a
 * zero handle it returns the stored field, and otherwise it asks native code on every read, with
 * no caching. Two static helpers load image bytes and a MIME type for a Uri through native code
 * without creating an object.
 */
using System;

using System.Runtime.InteropServices;
using Peru.Media;
using System.Runtime.CompilerServices;

namespace MusicStudio.Interop.Classes
{
    public class CoverArtWork : Peru.BaseObject
    {
        /// <summary>
        /// Type maps the native int onto this enum by number, so these values have to match the
        /// numbers native code returns. COVERARTTYPE_MAX is one above the highest kind, and
        /// COVERARTTYPE_ERROR is -1.
        /// </summary>
        public enum Types
        {
            COVERARTTYPE_ERROR = -1,

            COVERARTTYPE_FRONTCOVER = 0,
            COVERARTTYPE_BACKCOVER = 1,
            COVERARTTYPE_OTHER = 2,
            COVERARTTYPE_FILEICON = 3,
            COVERARTTYPE_OTHERFILEICON = 4,
            COVERARTTYPE_LEAFLETPAGE = 5,
            COVERARTTYPE_MEDIA = 6,
            COVERARTTYPE_LEADARTIST = 7,
            COVERARTTYPE_ARTIST = 8,
            COVERARTTYPE_CONDUCTOR = 9,
            COVERARTTYPE_BAND = 10,
            COVERARTTYPE_COMPOSER = 11,
            COVERARTTYPE_LYRICIST = 12,
            COVERARTTYPE_RECORDINGLOCATION = 13,
            COVERARTTYPE_DURINGRECORDING = 14,
            COVERARTTYPE_DURINGPERFORMANCE = 15,
            COVERARTTYPE_MOVIESCREENCAPTURE = 16,
            COVERARTTYPE_COLOUREDFISH = 17,
            COVERARTTYPE_ILLUSTRATION = 18,
            COVERARTTYPE_BANDLOGO = 19,
            COVERARTTYPE_PUBLISHERLOGO = 20,
            COVERARTTYPE_MAX = 21
        }
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_CoverArt_WasCorrected( IntPtr coverart );

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverArt_GetMimeType( IntPtr coverart );

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_CoverArt_GetType(IntPtr coverart);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverArt_GetData(IntPtr coverart);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverArt_GetMimeTypeFromUri([MarshalAs(UnmanagedType.LPWStr)] String sUri);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverArt_GetImageDataFromUri([MarshalAs(UnmanagedType.LPWStr)] String sUri);

        /// <summary>
        /// Takes an existing native handle; no null check is made, and the property getters pass it
        /// straight to native code; only a cover built by the constructor below has a zero handle.
        /// </summary>
        public CoverArtWork(IntPtr instancePtr)
            :base( instancePtr )
        {

        }

        /// <summary>
        /// These fields are read only when the handle is zero. A handle-backed cover leaves them at
        /// their defaults.
        /// </summary>
        private Types type;
        private String mimeType;
        private byte[] data;
        private bool wasCorrected;

        /// <summary>
        /// A cover read by FileTag: it holds its values itself and has no native handle.
        /// </summary>
        internal CoverArtWork(Types type, String mimeType, byte[] data, bool wasCorrected)
            :base( IntPtr.Zero )
        {
            this.type = type;
            this.mimeType = mimeType;
            this.data = data;
            this.wasCorrected = wasCorrected;
        }

        /// <summary>
        /// The native int is compared with Interop.Types.BOOL_TRUE, and any other value reads as
        /// false.
        /// </summary>
        public bool WasCorrected { get { if (instance == IntPtr.Zero) return wasCorrected; if( MUSICSTUDIO_CoverArt_WasCorrected(instance) == Interop.Types.BOOL_TRUE ) return true; else return false; } }
        /// <summary>
        /// A zero native string pointer gives "" rather than null. The stored mimeType of a
        /// value-held cover may still be null.
        /// </summary>
        public String MimeType { get { if (instance == IntPtr.Zero) return mimeType; var ptrStr = MUSICSTUDIO_CoverArt_GetMimeType(instance);
                                 if( ptrStr == IntPtr.Zero ) return "";
                                 return Peru.String.getString( ptrStr ); } }
        /// <summary>
        /// Enum.Parse on the int's decimal text yields the member with that number. An int with no
        /// named member still parses: 30 gives (Types)30 with no exception.
        /// </summary>
        public Types Type { get { if (instance == IntPtr.Zero) return type; return (Types)Enum.Parse( typeof(Types), MUSICSTUDIO_CoverArt_GetType(instance).ToString() ); } }
        /// <summary>
        /// The native data is converted on every read, so repeated reads each go to native code.
        /// </summary>
        public byte[] Data { get { if (instance == IntPtr.Zero) return data; return Peru.MemoryBlock.toByteArray(MUSICSTUDIO_CoverArt_GetData(instance)); } }

        public static byte[] loadImageData( Peru.Uri imgUri )
        {
            // A null, empty or folder Uri gives an empty array rather than null, and native code
            // is not called.
            if (imgUri == null || imgUri.IsEmpty || imgUri.IsFolder ) return new byte[0];
            return Peru.MemoryBlock.toByteArray(MUSICSTUDIO_CoverArt_GetImageDataFromUri( imgUri.ToString() ));
        }

        public static String getImageMimeType( Peru.Uri imgUri )
        {
            // imgUri must be non-null here, since IsEmpty is read without a null test. An empty or
            // folder Uri, or a zero native pointer, gives "".
            if (imgUri.IsEmpty || imgUri.IsFolder) return "";
            var ptrStr = MUSICSTUDIO_CoverArt_GetMimeTypeFromUri(imgUri.ToString());
            if (ptrStr == IntPtr.Zero) return "";
            return Peru.String.getString(ptrStr);
        }

    }
}
