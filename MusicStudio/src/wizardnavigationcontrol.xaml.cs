/*
 * The wizard's navigation bar. It turns mouse clicks on Previous, Next, Home and Help into events
 * for its subscribers and lets callers enable or disable each button. Enabling or disabling a
 * button also plays the matching storyboard so its look follows its state, and hover storyboards
 * highlight the button under the pointer. A click is forwarded only when its button is enabled and
 * a handler is subscribed, so a disabled button does nothing even if it still receives mouse
 * input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ash_Lang2.Interop;
using Ash_Debug;
using Common;
using Common.Wizard.Delegates;

namespace MusicStudio
{
    public partial class WizardNavigationControl : UserControl, Common.INavigationControl
    {
        public WizardNavigationControl()
        {
            this.InitializeComponent();

            string currentPage = Lang._("MusicStudio.WizardNavigationControl.CurrentPageProgress", "Page %CURRENTPAGE% of %MAXPAGE%");
        }

        /// <summary>
        /// When the Abort button is clicked
        /// </summary>
        public event RoutedEventHandler AbortClick;

        /// <summary>
        /// When the Help button is clicked
        /// </summary>
        public event HelpClickHandler HelpClick;

        /// <summary>
        /// When the Next button is clicked
        /// </summary>
        public event RoutedEventHandler NextClick;

        /// <summary>
        /// When the Prev button is clicked
        /// </summary>
        public event RoutedEventHandler PrevClick;

        /// <summary>
        /// The help topic to use when the help button is clicked
        /// </summary>
        public string HelpTopic
        {
            get;
            set;
        }

        /// <summary>
        /// Setting IsEnabled also plays the enableButton or disableButton storyboard; the previous,
        /// help and abort buttons work the same way.
        /// </summary>
        public bool NextButtonEnabled
        {
            get
            {
                return this.NextButton.IsEnabled;
            }
            set
            {
                this.NextButton.IsEnabled = value;
                if (value)
                {
                    this.NextButton.BeginStoryboard((Storyboard)this.Resources["enableButton"]);
                }
                else
                {
                    this.NextButton.BeginStoryboard((Storyboard)this.Resources["disableButton"]);
                }
            }
        }
        public string NextButtonText
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        public bool PreviousButtonEnabled
        {
            get
            {
                return this.PrevButton.IsEnabled;
            }
            set
            {
                this.PrevButton.IsEnabled = value;
                if (value)
                {
                    this.PrevButton.BeginStoryboard((Storyboard)this.Resources["enableButton"]);
                }
                else
                {
                    this.PrevButton.BeginStoryboard((Storyboard)this.Resources["disableButton"]);
                }
            }
        }

        public bool HelpButtonEnabled
        {
            get
            {
                return this.HelpButton.IsEnabled;
            }
            set
            {
                this.HelpButton.IsEnabled = value;
                if (value)
                {
                    this.HelpButton.BeginStoryboard((Storyboard)this.Resources["enableButton"]);
                }
                else
                {
                    this.HelpButton.BeginStoryboard((Storyboard)this.Resources["disableButton"]);
                }
            }
        }

        /// <summary>
        /// The abort state is held by the Home button, whose click raises AbortClick.
        /// </summary>
        public bool AbortButtonEnabled
        {
            get
            {
                return this.HomeButton.IsEnabled;
            }
            set
            {
                this.HomeButton.IsEnabled = value;
                if (value)
                {
                    this.HomeButton.BeginStoryboard((Storyboard)Resources["enableButton"]);
                }
                else
                {
                    this.HomeButton.BeginStoryboard((Storyboard)this.Resources["disableButton"]);
                }
            }
        }

        public string PreviousButtonText
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        /// <summary>
        /// Sends HelpTopic with the event, so subscribers receive the topic last assigned, or null
        /// if none was.
        /// </summary>
        private void OnHelpClick(object sender, MouseButtonEventArgs e)
        {
            if (this.HelpButton.IsEnabled && this.HelpClick != null)
            {
                this.HelpClick(this, this.HelpTopic);
            }
        }

        /// <summary>
        /// Raised with null event arguments, so subscribers cannot rely on them. Marking the mouse
        /// event handled stops it routing further up the element tree.
        /// </summary>
        private void OnPrevClick(object sender, MouseButtonEventArgs e)
        {
            if (this.PrevButton.IsEnabled && this.PrevClick != null)
            {
                this.PrevClick(this, null);
            }
            e.Handled = true;
        }

        private void OnNextClick(object sender, MouseButtonEventArgs e)
        {
            if (this.NextButton.IsEnabled && this.NextClick != null)
            {
                this.NextClick(this, null);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The Home button raises AbortClick, under the same enabled-and-subscribed check.
        /// </summary>
        private void OnHomeClick(object sender, MouseButtonEventArgs e)
        {
            if (this.HomeButton.IsEnabled && this.AbortClick != null)
            {
                this.AbortClick(this, null);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Shared by all buttons: the sender is the button under the pointer, so one storyboard
        /// resource serves each of them.
        /// </summary>
        private void OnButtonMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as FrameworkElement).BeginStoryboard((Storyboard)this.Resources["ButtonMouseEnter"]);
        }

        private void OnButtonMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as FrameworkElement).BeginStoryboard((Storyboard)this.Resources["ButtonMouseLeave"]);
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the control's own Visibility, so
        /// hiding through the interface hides the whole bar.
        /// </summary>
        Visibility INavigationControl.Visibility
        {
            get
            {
                return this.Visibility;
            }
            set
            {
                this.Visibility = value;
            }
        }
    }
}
