/*
 * Dialog with a single duration bound to its own XAML, owned by the main window.
 */
using Common;
using Common.Logging.Classes;
using MusicStudio.Dialogs;

namespace MusicStudio.Pages.Editor.Dialogs
{
    /// <summary>
    /// Interaction logic for SimpleSliderDialog.xaml
    /// </summary>
    public partial class SimpleSliderDialog : NotifyPropertyChangedDialog
    {
        double m_fDuration = 0;
        
        public SimpleSliderDialog()
        {            
            InitializeComponent();
            this.Owner = AppInfo.MainWindow;
            this.DataContext = this;
        }


        /// <summary>
        /// The value is stored without clipping, and a change notification is raised for the
        /// binding.
        /// </summary>
        public double Duration
        {
            get
            {
                return m_fDuration;
            }
            set
            {
                m_fDuration = value;                
                firePropertyChanged("Duration");
            }
        }

    }
}
