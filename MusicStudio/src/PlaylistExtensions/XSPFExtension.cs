/*
 * Declares the XSPF format: the base class looks up the association for .xspf, with ID "xspf" and
 * absolute paths.
 */
namespace MusicStudio.PlaylistExtensions
{
    public class XSPFExtension : BaseExtensions
    {
        public XSPFExtension()
            : base(".xspf")
        {
            IsRelativePath = false;
            Name = "XSPF";
            ID = "xspf";
            FileExtension = ".xspf";
        }
    }
}
