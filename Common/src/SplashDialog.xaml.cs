/*
 * Runs a splash window whose appearance and lifetime are driven by two storyboards taken from its
 * own resources. The constructor assigns both storyboards, and the property change callbacks then
 * hook their Completed events. When the fade-in finishes, OnFadeInComplete is raised; when the
 * fade-out finishes, the window closes. Callers construct it, call ShowSplash, may push progress
 * values through CurrentProgress from other threads, and call HideSplash to fade out and close.
 * SplashImage is forwarded straight into the BackgroundImage element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Common
{
    public partial class SplashDialog : Window
    {
        /// <summary>
        /// The constructor looks up these keys in the window's resource dictionary to fill
        /// FadeInStoryboard and FadeOutStoryboard.
        /// </summary>
        private static readonly string DEFAULT_FADE_IN_STORYBOARD_NAME = "WindowFadeIn";
        private static readonly string DEFAULT_FADE_OUT_STORYBOARD_NAME = "WindowFadeOut";

        /// <summary>
        /// Setting this property runs OnFadeInStoryboardChanged, which subscribes the dialog's
        /// fade-in handler to the new storyboard's Completed event.
        /// </summary>
        public static readonly DependencyProperty FadeInStoryboardProperty =
            DependencyProperty.Register("FadeInStoryboard", typeof(Storyboard), typeof(SplashDialog),
                new PropertyMetadata(defaultValue: null, propertyChangedCallback: OnFadeInStoryboardChanged));

        public static readonly DependencyProperty FadeOutStoryboardProperty =
            DependencyProperty.Register("FadeOutStoryboard", typeof(Storyboard), typeof(SplashDialog),
                new PropertyMetadata(defaultValue: null, propertyChangedCallback: OnFadeOutStoryboardChanged));

        /// <summary>
        /// Changes are pushed by OnSplashImageChanged into the BackgroundImage element, so the
        /// shown picture follows this property.
        /// </summary>
        public static readonly DependencyProperty SplashImageProperty =
            DependencyProperty.Register("SplashImage", typeof(ImageSource), typeof(SplashDialog),
                new PropertyMetadata(defaultValue: null, propertyChangedCallback: OnSplashImageChanged));

        /// <summary>
        /// Only starts the fade-out; the window closes later, when the storyboard's Completed event
        /// reaches onFadeOutCompleted.
        /// </summary>
        public void HideSplash()
        {
            BeginStoryboard(FadeOutStoryboard);
        }

        /// <summary>
        /// The getter reads the bar directly, so it belongs on the UI thread. The setter queues the
        /// update with BeginInvoke, so it can be called from other threads, and a read right after
        /// a write may still see the old value.
        /// </summary>
        public double CurrentProgress
        {
            get { return splashProgress.Value; }
            set
            {
                Dispatcher.BeginInvoke(new Action<double>((_fVal) =>
                                                          {
                                                              // NaN is replaced by the bar's minimum, so an
                                                              // undefined progress shows as an empty bar instead
                                                              // of reaching the control.
                                                              if (double.IsNaN(_fVal))
                                                              {
                                                                  _fVal = splashProgress.Minimum;
                                                              }
                                                              splashProgress.Value = _fVal;
                                                          }), value);
            }
        }

        public Storyboard FadeInStoryboard
        {
            get { return (Storyboard)GetValue(FadeInStoryboardProperty); }
            set { SetValue(FadeInStoryboardProperty, value); }
        }

        /// <summary>
        /// The Splash fade out storyboard.
        /// </summary>
        public Storyboard FadeOutStoryboard
        {
            get { return (Storyboard)GetValue(FadeOutStoryboardProperty); }
            set { SetValue(FadeOutStoryboardProperty, value); }
        }

        #region Events
        public delegate void OnFadeInCompletedEventHandler(SplashDialog sender);
        public event OnFadeInCompletedEventHandler OnFadeInComplete;
        #endregion

        public static void OnFadeInStoryboardChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            SplashDialog splashScreen = (SplashDialog)d;
            ((Storyboard)e.NewValue).Completed += splashScreen.onFadeInCompleted;
        }

        /// <summary>
        /// Notifies the object that the property that controls the the fade out storyboard has changed.
        /// </summary>
        /// <param name="d">DependencyObject that triggered the event.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs that contains the event data.</param>
        public static void OnFadeOutStoryboardChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            SplashDialog splashScreen = (SplashDialog)d;
            ((Storyboard)e.NewValue).Completed += splashScreen.onFadeOutCompleted;
        }

        public static void OnSplashImageChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            SplashDialog splashScreen = (SplashDialog)d;
            splashScreen.BackgroundImage.Source = (ImageSource)e.NewValue;
        }

        public ImageSource SplashImage
        {
            get { return (ImageSource)GetValue(SplashImageProperty); }
            set { SetValue(SplashImageProperty, value); }
        }

        /// <summary>
        /// When betaLogo is false, the beta logo is collapsed. When bHasProgress is false (the
        /// default), the progress bar is collapsed, and CurrentProgress writes then go to a hidden
        /// control.
        /// </summary>
        public SplashDialog(bool betaLogo, bool bHasProgress = false)
        {
            InitializeComponent();
            // InitializeComponent must run first because it loads the XAML resources these lookups
            // read. Each assignment fires its change callback, which hooks the Completed handler.
            FadeInStoryboard = (Storyboard)Resources[DEFAULT_FADE_IN_STORYBOARD_NAME];
            FadeOutStoryboard = (Storyboard)Resources[DEFAULT_FADE_OUT_STORYBOARD_NAME];
            if (betaLogo == false)
            {
                BetaLogoImage.Visibility = Visibility.Collapsed;
            }
            if (bHasProgress == false)
            {
                splashProgress.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the splash window.
        /// </summary>
        /// <remarks>Starts the StoryBoard animation.</remarks>
        public void ShowSplash()
        {
            // Starts the fade-in storyboard and then shows the window; OnFadeInComplete fires once
            // that storyboard completes.
            BeginStoryboard(FadeInStoryboard);
            Show();
        }

        #region Private Event Handlers

        /// <summary>
        /// Executes the <see cref="OnFadeInComplete"/> Event.
        /// </summary>
        /// <param name="sender">Object that is firing the event.</param>
        /// <param name="e">EventArgs data for the event.</param>
        private void onFadeInCompleted(object sender, EventArgs e)
        {
            // Subscribers are optional; with none, the end of the fade-in has no effect.
            if (OnFadeInComplete != null)
            {
                OnFadeInComplete(this);
            }
        }

        /// <summary>
        /// Called when the fade out animation is complete.
        /// </summary>
        /// <param name="sender">The Window that called the event.</param>
        /// <param name="e">EventArgs data for the event.</param>
        private void onFadeOutCompleted(object sender, EventArgs e)
        {
            // Reached through the Completed hook set by OnFadeOutStoryboardChanged, so HideSplash
            // ends with the window closed.
            Close();
        }

        #endregion Private Event Handlers
    }
}
