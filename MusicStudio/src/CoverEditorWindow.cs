using System.ComponentModel;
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

        /// <summary>
        /// The window closes only with its owner, the main window (WPF then ignores the cancel); its
        /// own close request hides it, so the page can show it again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            Hide();
        }
    }
}
