/*
 * Hosts the progress indicator's XAML content; the constructor loads it and the finalizer does
 * nothing.
 */
using System.Windows.Controls;

namespace MusicStudio.Controls.Progress
{
    /// <summary>
    /// Interaction logic for ProgressControl.xaml
    /// </summary>
    public partial class ProgressControl : UserControl
    {
        public ProgressControl()
        {
            InitializeComponent();
        }

        ~ProgressControl()
        {
        }
    }
}
