/*
 * Parallax background that shifts its front layer against the pointer. The front image and grid
 * are sized 3% larger than the control, and the front image is moved by up to 3% of the control
 * size, opposite to the pointer's position as a fraction of width and height. Sizes are refreshed
 * on load and resize, and positions on each resize and on each UpdateOnMouseMove call from
 * outside. Both are skipped while the control is invisible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Utils = MusicStudio.Classes.Utils;

namespace MusicStudio.Controls
{
    public partial class MouseMovedBackgroundsControl : UserControl
    {
        private static double MOVEMENT_FACTOR2 = 0.03d;
        /// <summary>
        /// 1.03: the extra 3% exactly covers the largest shift, so no edge of the control is left
        /// uncovered.
        /// </summary>
        private static double OVERLAY_SIZE_FACTOR2 = 1d + MOVEMENT_FACTOR2;								

        private TranslateTransform m_bgFrontTransform;
        /// <summary>
        /// Pointer position as fractions of the control size, (0,0) until the first mouse move.
        /// </summary>
        private Vector m_percentages;


        public MouseMovedBackgroundsControl()
        {
            this.InitializeComponent();			;

            //Tanslate Transforms
            m_bgFrontTransform = new TranslateTransform();
            m_bgFrontTransform.X = Utils.EnsureDoubleVal(-0.5 * this.ActualWidth * MOVEMENT_FACTOR2);
            m_bgFrontTransform.Y = Utils.EnsureDoubleVal(-0.5 * this.ActualHeight * MOVEMENT_FACTOR2);
            this.bgFront.RenderTransform = m_bgFrontTransform;
        }

        private void UpdateImageSizes(Size currentControlSize)
        {
            if (this.IsVisible)
            {
                //set sizes:
                this.bgFront.Width = Utils.EnsureDoubleVal(currentControlSize.Width * OVERLAY_SIZE_FACTOR2);
                this.bgFront.Height = Utils.EnsureDoubleVal(currentControlSize.Height * OVERLAY_SIZE_FACTOR2);
                this.bgGrid.Width = Utils.EnsureDoubleVal(currentControlSize.Width * OVERLAY_SIZE_FACTOR2);
                this.bgGrid.Height = Utils.EnsureDoubleVal(currentControlSize.Height * OVERLAY_SIZE_FACTOR2);

                //UpdateImagesPositions
                this.UpdateImagePositions();
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateImageSizes(e.NewSize);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateImageSizes(new Size(this.ActualWidth, this.ActualHeight));
        }

        private void UpdateImagePositions()
        {
            // Example: with width 1000 and the pointer at x=500, the fraction is 0.5, so X = -15;
            // the 1030-wide image then spans -15 to 1015.
            this.m_bgFrontTransform.X = Utils.EnsureDoubleVal(this.m_percentages.X * -1 * this.ActualWidth * MOVEMENT_FACTOR2);
            this.m_bgFrontTransform.Y = Utils.EnsureDoubleVal(this.m_percentages.Y * -1 * this.ActualHeight * MOVEMENT_FACTOR2);
        }

        public void UpdateOnMouseMove(MouseEventArgs e)
        {
            if (!this.IsVisible) return;

            //Prozentsätze
            Point p = e.GetPosition(this);
            this.m_percentages.X = p.X / this.ActualWidth;
            this.m_percentages.Y = p.Y / this.ActualHeight;

            //apply new positions
            this.UpdateImagePositions();
        }
    }
}
