using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Common
{
    /// <summary>
    /// Window without the system frame. It moves when dragged anywhere (Moveable) and resizes when
    /// dragged at its border (Resizable); both can be switched off, e.g. when a subclass brings the
    /// system frame back.
    /// </summary>
    public class ChromelessWindow : AshWindowBase
    {
        private const int ResizeBorder = 6;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_SIZE = 0xF000;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        protected bool _maximized = false;

        /// <summary>Raised each time the window state changes to maximized.</summary>
        public event EventHandler WindowMaximized;

        public bool Resizable { get; set; } = true;
        public bool Moveable { get; set; } = true;

        /// <summary>
        /// Removes the system frame. Must run before the window is shown, since transparency can't
        /// be switched on later.
        /// </summary>
        protected void Init()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            _maximized = WindowState == WindowState.Maximized;
            if (_maximized && WindowMaximized != null)
            {
                WindowMaximized(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Within ResizeBorder of an edge the drag resizes the window (the system size command,
        /// codes 1..8 for left, right, top, top-left, top-right, bottom, bottom-left, bottom-right),
        /// anywhere else it moves it. A click already handled by a child control doesn't get here.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled || WindowState == WindowState.Maximized)
                return;
            Point p = e.GetPosition(this);
            int horizontal = p.X < ResizeBorder ? 1 : (p.X > ActualWidth - ResizeBorder ? 2 : 0);
            int vertical = p.Y < ResizeBorder ? 3 : (p.Y > ActualHeight - ResizeBorder ? 6 : 0);
            if (Resizable && (horizontal != 0 || vertical != 0))
            {
                SendMessage(new WindowInteropHelper(this).Handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + horizontal + vertical), IntPtr.Zero);
                e.Handled = true;
            }
            else if (Moveable)
            {
                DragMove();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the given bounds (device independent units) onto the work area of the screen they
        /// overlap most, or of the nearest one; with bShrinkToFit, bounds larger than that work
        /// area are reduced to it.
        /// </summary>
        protected void correctWindowCoordinates(ref int left, ref int top, ref int width, ref int height, bool bShrinkToFit)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            System.Drawing.Rectangle bounds = new System.Drawing.Rectangle((int)(left * dpi.DpiScaleX), (int)(top * dpi.DpiScaleY), (int)(width * dpi.DpiScaleX), (int)(height * dpi.DpiScaleY));
            System.Drawing.Rectangle area = System.Windows.Forms.Screen.FromRectangle(bounds).WorkingArea;
            int areaLeft = (int)(area.Left / dpi.DpiScaleX);
            int areaTop = (int)(area.Top / dpi.DpiScaleY);
            int areaWidth = (int)(area.Width / dpi.DpiScaleX);
            int areaHeight = (int)(area.Height / dpi.DpiScaleY);
            if (bShrinkToFit)
            {
                width = Math.Min(width, areaWidth);
                height = Math.Min(height, areaHeight);
            }
            left = Math.Max(areaLeft, Math.Min(left, areaLeft + areaWidth - width));
            top = Math.Max(areaTop, Math.Min(top, areaTop + areaHeight - height));
        }
    }
}
