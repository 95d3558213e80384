/*
 * Runs the RotateImage storyboard from the control's resources while the control is visible and
 * stops it when hidden, driven by the visibility callback of its base class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Interaction logic for LoadingControl.xaml
    /// </summary>
    public partial class LoadingControl : VisibilityDependentUserControl
    {
        public LoadingControl()
        {
            InitializeComponent();
        }

        protected override void OnVisibilityChanged(bool oldValue, bool newValue)
        {
            // The storyboard is looked up again on each visibility change.
            var storyboard = (Storyboard)this.Resources["RotateImage"];

            if (newValue)
            {
                storyboard.Begin();
            }
            else
            {
                storyboard.Stop();
            }
        }
    }
}
