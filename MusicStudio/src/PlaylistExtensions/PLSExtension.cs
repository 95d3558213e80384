/*
 * Declares the PLS format: the base class looks up the association for .pls, with ID "pls" and
 * absolute paths.
 */
namespace MusicStudio.PlaylistExtensions
{
    public class PLSExtension : BaseExtensions
    {
        public PLSExtension()
            : base(".pls")
        {
            IsRelativePath = false;
            Name = "PLS";
            ID = "pls";
            FileExtension = ".pls";
        }
    }
}
