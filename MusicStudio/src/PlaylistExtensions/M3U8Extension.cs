/*
 * Declares the UTF-8 M3U format: the base class looks up the association for .m3u8, with ID "m3u8"
 * and absolute paths.
 */
namespace MusicStudio.PlaylistExtensions
{
    public class M3U8Extension : BaseExtensions
    {
        public M3U8Extension()
            : base(".m3u8")
        {
            IsRelativePath = false;
            Name = "M3U (International UTF-8)";
            ID = "m3u8";
            FileExtension = ".m3u8";
        }
    }
}
