// Stand-in for the maker's Amf2_Mediainfo library (MediaInfo reader, not rebuilt): a media file whose details are not read.
using System;

namespace Amf2_Mediainfo.Interop
{
    public class MediaFile : IDisposable
    {
        public MediaFile(Peru.Uri uri) { }

        public void Dispose() { }
    }
}
