/*
 * Supplies the standard wizard navigation bar: four buttons whose Click handlers re-raise the
 * INavigationControl events, plus properties that read or write the buttons' enabled state and
 * captions directly. Previous, Next and Abort pass along the original routed arguments, while Help
 * passes the HelpTopic string instead, so whatever HelpTopic holds at click time reaches the
 * handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Wizard
{
    /// <summary>
    /// Interaction logic for DefaultNavigationControl.xaml
    /// </summary>
    public partial class DefaultNavigationControl : UserControl, INavigationControl
    {
        public DefaultNavigationControl()
        {
            InitializeComponent();
        }
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            if (HelpClick != null)
            {
                // Sends HelpTopic in place of the routed event arguments; it is null if it was
                // never set.
                HelpClick(sender, HelpTopic);
            }
        }
        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click handler forwards only when a subscriber exists; otherwise the click does
            // nothing.
            if (PrevClick != null)
            {
                PrevClick(sender, e);
            }
        }
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (NextClick != null)
            {
                NextClick(sender, e);
            }
        }
        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            if (AbortClick != null)
            {
                AbortClick(sender, e);
            }
        }

        #region INavigationControl Members
        /// <summary>
        /// Explicit interface implementation forwarding to the control's own Visibility, so hiding
        /// the bar through the interface hides the whole UserControl.
        /// </summary>
        Visibility INavigationControl.Visibility
        {
            get
            {
                return Visibility;
            }
            set
            {
                Visibility = value;
            }
        }
        public event RoutedEventHandler NextClick;
        public event RoutedEventHandler PrevClick;
        public event RoutedEventHandler AbortClick;
        public event Delegates.HelpClickHandler HelpClick;
        public bool PreviousButtonEnabled
        {
            get
            {
                return PreviousButton.IsEnabled;
            }
            set
            {
                PreviousButton.IsEnabled = value;
            }
        }
        public string PreviousButtonText
        {
            get
            {
                return PreviousButton.Content.ToString();
            }
            set
            {
                // Assigning text replaces whatever content the button had with a plain string, and
                // the getter returns Content.ToString().
                PreviousButton.Content = value;
            }
        }
        public string NextButtonText
        {
            get
            {
                return NextButton.Content.ToString();
            }
            set
            {
                NextButton.Content = value;
            }
        }
        public bool HelpButtonEnabled
        {
            get
            {
                return HelpButton.IsEnabled;
            }
            set
            {
                HelpButton.IsEnabled = value;
            }
        }
        public bool AbortButtonEnabled
        {
            get
            {
                return AbortButton.IsEnabled;
            }
            set
            {
                AbortButton.IsEnabled = value;
            }
        }
        
        public string HelpTopic { get; set; }

        public bool NextButtonEnabled
        {
            get
            {
                return NextButton.IsEnabled;
            }
            set
            {
                NextButton.IsEnabled = value;
            }
        }
        #endregion
    }
}
