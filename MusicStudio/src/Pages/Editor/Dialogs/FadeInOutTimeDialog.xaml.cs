/*
 * Dialog with a fade-in and a fade-out duration that it binds to its XAML. It is owned by the main
 * window.
 */
using Common;
using Common.Logging.Classes;
using MusicStudio.Dialogs;

namespace MusicStudio.Pages.Editor.Dialogs
{
    /// <summary>
    /// Interaction logic for FadeInOutTimeDialog.xaml
    /// </summary>
    public partial class FadeInOutTimeDialog : NotifyPropertyChangedDialog
    {

        double m_fFadeInDuration = 0;
        double m_fFadeOutDuration = 0;


        public FadeInOutTimeDialog()
        {            
            InitializeComponent();
            this.Owner = AppInfo.MainWindow;
            this.DataContext = this;
        }
      

        /// <summary>
        /// Any value is stored as given, since neither duration setter applies a clamp; this is
        /// unlike the factor dialog.
        /// </summary>
        public double FadeInDuration
        {
            get
            {
                return m_fFadeInDuration;
            }
            set
            {
                m_fFadeInDuration = value;                
                // Raises a change notification so the bound control shows the new value.
                firePropertyChanged("FadeInDuration");
            }
        }

        public double FadeOutDuration
        {
            get
            {
                return m_fFadeOutDuration;
            }
            set
            {
                m_fFadeOutDuration = value;           
                firePropertyChanged("FadeOutDuration");
            }
        }
    }
}
