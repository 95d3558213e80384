/*
 * Declares the CUE sheet format: the base class looks up the association for .cue, with ID "cue"
 * and absolute paths.
 */
namespace MusicStudio.PlaylistExtensions
{
    public class CueExtension : BaseExtensions
    {
        public CueExtension()
            : base(".cue")
        {
            IsRelativePath = false;
            Name = "CUE sheet";
            ID = "cue";
            FileExtension = ".cue";
        }
    }
}
