using System.Windows.Controls;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Large choice button of the older selection pages (burn and modify submenus, quality
    /// presets); its look comes from the theme.
    /// </summary>
    public class PageButton : Button
    {
    }
}
