using System;
using System.Windows;

namespace Common
{
    /// <summary>
    /// Base window of the Common dialogs; it can place itself in the middle of another window.
    /// </summary>
    public class AshWindowBase : Window
    {
        public AshWindowBase()
        {
        }

        /// <summary>
        /// Before the window is loaded its size is not known, so the parent becomes the owner and
        /// WPF centers the window when it is shown; afterwards the position is computed directly.
        /// </summary>
        public void CenterOnParent(Window parent)
        {
            if (parent == null || parent == this)
                return;
            if (!IsLoaded)
            {
                if (Owner == null && parent.IsLoaded)
                {
                    Owner = parent;
                }
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                return;
            }
            Rect parentBounds = parent.WindowState == WindowState.Maximized ? SystemParameters.WorkArea : new Rect(parent.Left, parent.Top, parent.ActualWidth, parent.ActualHeight);
            Left = parentBounds.Left + (parentBounds.Width - ActualWidth) / 2;
            Top = parentBounds.Top + (parentBounds.Height - ActualHeight) / 2;
        }
    }
}
