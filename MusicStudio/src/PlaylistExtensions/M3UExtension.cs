/*
 * Declares the plain M3U format: the base class looks up the association for .m3u, with ID "m3u"
 * and absolute paths.
 */
namespace MusicStudio.PlaylistExtensions
{
    public class M3UExtension : BaseExtensions
    {
        public M3UExtension()
            : base(".m3u")
        {
            IsRelativePath = false;
            Name = "M3U";
            ID = "m3u";
            FileExtension = ".m3u";
        }
    }
}
