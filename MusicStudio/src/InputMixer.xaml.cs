/*
 * Hosts the mixer layout defined in its XAML.
 */
using System.Windows.Controls;

namespace MusicStudio {

    public partial class InputMixer : UserControl {

        public InputMixer() {
            InitializeComponent();
        }
    }
}
