using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MusicStudio
{
    /// <summary>
    /// Interaction logic for SingleColon.xaml
    /// </summary>
    public partial class SingleColon : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Starts false to match the image's Opacity="0" in XAML, so the colon begins hidden and
        /// the getter agrees with what is shown.
        /// </summary>
        private bool m_bColonVisible = false;

		#region Constructors

        public SingleColon()
        {
            this.InitializeComponent();
        }
	#endregion
		
		#region Properties

        /// <summary>
        /// toggles the image
        /// </summary>
        /// <value>
        /// true if the image is intended to be displayed
        /// </value>
        public bool ColonVisible
        {
            set
            {
                if (value)
                {
                    // No check against the current state, so setting the same value again restarts
                    // the 0.2 second fade from the current opacity.
                    BeginStoryboard((Storyboard)Resources["fadeIn"]);
                }
                else
                {
                    BeginStoryboard((Storyboard)Resources["fadeOut"]);
                }

                // Set immediately, so the getter reports the target state while the fade is still
                // running.
                m_bColonVisible = value;
            }
            get
            {
                return this.m_bColonVisible;
            }
        }
		#endregion
    }
}
