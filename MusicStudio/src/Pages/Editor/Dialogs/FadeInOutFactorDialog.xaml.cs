/*
 * Dialog with separate fade-in and fade-out factors. Each factor is clipped on its own to the
 * fixed range 0 to 100 before bindings are notified.
 */
using Common;
using Common.Logging.Classes;
using MusicStudio.Dialogs;

namespace MusicStudio.Pages.Editor.Dialogs
{
    /// <summary>
    /// Interaction logic for FadeInOutFactorDialog.xaml
    /// </summary>
    public partial class FadeInOutFactorDialog : NotifyPropertyChangedDialog
    {
        double m_fFadeInFactor = 0;
        double m_fFadeOutFactor = 0;
        /// <summary>
        /// This is the upper bound used by clipValue for both factors.
        /// </summary>
        const double m_max = 100;

        public FadeInOutFactorDialog()
        {            
            InitializeComponent();
            this.Owner = AppInfo.MainWindow;
            this.DataContext = this;
        }

        /// <summary>
        /// Clamps in place: below 0 gives 0 and above m_max gives m_max, e.g. 120 becomes 100 and
        /// 42.5 stays 42.5.
        /// </summary>
        void clipValue(ref double fValue)
        {
            if(fValue < 0)
            {
                fValue = 0;
                return;
            }

            if(fValue > m_max)
            {
                fValue = m_max;
            }
        }

        public double FadeInFactor
        {
            get
            {
                return m_fFadeInFactor;
            }
            set
            {
                m_fFadeInFactor = value;
                // The value is clipped before the notification is raised, so a binding that wrote
                // 120 reads back 100.
                clipValue(ref m_fFadeInFactor);
                firePropertyChanged("FadeInFactor");             
            }
        }

        public double FadeOutFactor
        {
            get
            {
                return m_fFadeOutFactor;
            }
            set
            {
                m_fFadeOutFactor = value;
                clipValue(ref m_fFadeOutFactor);
                firePropertyChanged("FadeOutFactor");
            }
        }
    }
}
