using System.Windows;

namespace Common
{
    /// <summary>
    /// Window with a help overlay; its template shows the overlay while IsHelpVisible is true.
    /// ShowHelpManager switches it on every registered window.
    /// </summary>
    public class HelpWindow : AshWindowBase
    {
        public static readonly DependencyProperty IsHelpVisibleProperty =
            DependencyProperty.Register("IsHelpVisible", typeof(bool), typeof(HelpWindow), new PropertyMetadata(false));

        public bool IsHelpVisible
        {
            get { return (bool)GetValue(IsHelpVisibleProperty); }
            set { SetValue(IsHelpVisibleProperty, value); }
        }

        public void ShowHelp()
        {
            IsHelpVisible = true;
        }

        public void HideHelp()
        {
            IsHelpVisible = false;
        }
    }
}
