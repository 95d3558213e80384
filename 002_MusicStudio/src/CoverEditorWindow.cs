using System.Windows;
using MusicStudio.Classes;

namespace MusicStudio
{
    /// <summary>
    /// Borderless window that CoverEditorPage lays over its host area; it holds the native cover
    /// editor and passes the page's idle ticks on to it.
    /// </summary>
    public class CoverEditorWindow : Window
    {
        public CoverEditorWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = true;
            ContentHost = new CoverEditorHwndHost();
            Content = ContentHost;
        }

        public CoverEditorHwndHost ContentHost { get; private set; }

        public void Idle()
        {
            ContentHost.Idle();
        }
    }
}
