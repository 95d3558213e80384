/*
 * Declares the WPL format: the base class looks up the association for .wpl, with ID "wpl" and
 * absolute paths.
 */
namespace MusicStudio.PlaylistExtensions
{
    public class WPLExtension : BaseExtensions
    {
        public WPLExtension()
            : base(".wpl")
        {
            IsRelativePath = false;
            Name = "WPL";
            ID = "wpl";
            FileExtension = ".wpl";
        }
    }
}
