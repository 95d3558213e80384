/*
 * Text block whose Tag holds the new-marker prefix, looked up by key with "NEW:" given as the
 * default.
 */
using System.Windows.Controls;

using Lang = Ash_Lang2.Interop.Lang;

namespace MusicStudio.Controls
{
    public class NewMarkerTextBlock : TextBlock
    {
        public NewMarkerTextBlock()
            : base()
        {
            Tag = Lang.@_("MusicStudio.NewMarker.Prefix", "NEW:");
        }
    }
}
