/*
 * Dialog that lets the user pick a volume factor, which is kept between 0 and a maximum given to
 * the constructor (100 by default). The dialog is owned by the main window and is its own binding
 * source.
 */
using Common;
using Common.Logging.Classes;
using MusicStudio.Dialogs;

namespace MusicStudio.Pages.Editor.Dialogs
{
    /// <summary>
    /// Interaction logic for ChangeVolumeDialog.xaml
    /// </summary>
    public partial class ChangeVolumeDialog : NotifyPropertyChangedDialog
    {

        double m_fVolumeFactor = 0;
        double m_fVolumeMaxValue;
     

        public ChangeVolumeDialog(double volumeMaxValue = 100)
        {            
            InitializeComponent();
            this.Owner = AppInfo.MainWindow;
            VolumeMaximum = volumeMaxValue;            
            this.DataContext = this;
        }

        /// <summary>
        /// Clamps in place to the range 0 to m_fVolumeMaxValue; with a maximum of 100, -5 becomes 0
        /// and 150 becomes 100.
        /// </summary>
        void clipValue(ref double fValue) 
        { 
            if(fValue < 0) 
            { 
                fValue = 0; 
                return; 
            } 
            
            if(fValue > m_fVolumeMaxValue) 
            { 
                fValue = m_fVolumeMaxValue; 
            } 
        }

        public double VolumeMaximum
        { 
            get
            {
                return m_fVolumeMaxValue;
            }
            set
            {
                // The stored VolumeFactor is not clipped again here, so the new limit only applies
                // the next time VolumeFactor is set.
                m_fVolumeMaxValue = value;
                firePropertyChanged("VolumeMaximum");
            }
        }

        public double VolumeFactor
        {
            get
            {
                return m_fVolumeFactor;
            }
            set
            {
                m_fVolumeFactor = value;
                // The value is clipped before the notification is raised, so bindings read back
                // the corrected value.
                clipValue(ref m_fVolumeFactor);
                firePropertyChanged("VolumeFactor");

            }
        }      

      
    }
}
