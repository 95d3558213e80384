/*
 * A user control that shows a fraction as a ring with a percentage label. Percentage holds a
 * fraction, so 0.61 displays as "61%". Its change callback rewrites the protected PercentageText.
 * UpdateProgressCircles sizes the borderCircle and progressCircle elements from the smaller side
 * of the control, and it runs whenever the size changes or the Loaded handler fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        public static readonly DependencyProperty PercentageProperty = DependencyProperty.Register("Percentage", typeof(double), typeof(CircularProgressBar), new UIPropertyMetadata(0.0, OnPercentageChanged));
        /// <summary>
        /// Protected, so only this control sets the text. The "0%" default matches the Percentage
        /// default of 0.0.
        /// </summary>
        protected static readonly DependencyProperty PercentageTextProperty = DependencyProperty.Register("PercentageText", typeof(string), typeof(CircularProgressBar), new UIPropertyMetadata("0%"));

        public CircularProgressBar()
        {
            InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(CircularProgressBar_SizeChanged);

            // Gives the designer a visible sample value of 61%.
            if (AppInfo.IsDesignMode)
            {
                this.Percentage = 0.61;
            }
        }

        public double Percentage
        {
            get { return (double)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        private static void OnPercentageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // update the display text
            CircularProgressBar circleBar = sender as CircularProgressBar;
            // Scales the fraction and rounds to an int. For example, 0.256 becomes 25.6, then 26,
            // then "26%". Values above 1 are not clamped: 1.5 shows "150%".
            circleBar.PercentageText = ((int)Math.Round(circleBar.Percentage * 100, 0)).ToString() + "%";
        }

        protected string PercentageText
        {
            get { return (string)GetValue(PercentageTextProperty); }
            set { SetValue(PercentageTextProperty, value); }
        }

        private void CircularProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateProgressCircles();
        }

        private void CircularProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateProgressCircles();
        }

        /// <summary>
        /// Worked example for a 100x80 control with border stroke 2 and progress stroke 5. minSize
        /// is 80 and the border circle is 76. The radius is 40 - 4 = 36, then 36 - 5 = 31.
        /// </summary>
        private void UpdateProgressCircles()
        {
            double minSize = Math.Min(this.ActualWidth, this.ActualHeight);

            // border first.  Minus 2 strokethickness
            double borderCircleSize = minSize - borderCircle.StrokeThickness * 2;
            // Very small controls would give a negative size, and WPF rejects a negative Width or
            // Height.
            if (borderCircleSize < 0)
            {
                borderCircleSize = 0;
            }
            borderCircle.Width = borderCircleSize;
            borderCircle.Height = borderCircleSize;

            // radius of progress circle should be 1/2 of total minus the stroke thickness
            // The radius of this circle when the control is rendered will be about two stroke thicknesses smaller than the outer circle to prevent clipping.
            double progressCircleRadius = minSize / 2.0;
            progressCircleRadius -= borderCircle.StrokeThickness * 2;
            // Each subtraction is clamped at zero, so a tiny control gets radius 0 rather than a
            // negative value.
            if (progressCircleRadius < 0)
            {
                progressCircleRadius = 0;
            }
             
            // To prevent clipping of the stroke of the progress circle...
            progressCircleRadius -= 0;
            if (progressCircleRadius < 0)
            {
                progressCircleRadius = 0;
            }
            progressCircleRadius -= progressCircle.StrokeThickness;
            if (progressCircleRadius < 0)
            {
                progressCircleRadius = 0;
            }
            
            // The Radius property is an int, so the fraction is dropped: 31.7 becomes 31.
            progressCircle.Radius = (int)progressCircleRadius;
        }
    }
}
