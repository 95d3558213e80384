/*
 * Fades a colon in or out by starting the fadeIn or fadeOut storyboard from the control's
 * resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace MusicStudio.Controls {
    public partial class SingleColon : UserControl {

        private bool m_bColonVisible;

        public SingleColon() {
            InitializeComponent();

        }

        public bool ColonVisible {
            get { return m_bColonVisible; }
            // Each set starts a storyboard, even when the value is unchanged.
            set { 

                if (value) {
                   BeginStoryboard((Storyboard)Resources["fadeIn"]);
                }
                else {   
                    BeginStoryboard((Storyboard)Resources["fadeOut"]);
                }
                m_bColonVisible = value; 
            }
        }
    }
}
