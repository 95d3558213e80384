using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Common
{
    /// <summary>
    /// Interaction logic for MetroStyleProgressIndicator.xaml
    /// </summary>
    public partial class MetroStyleProgressIndicator : UserControl
    {
        #region private variables
        /// <summary>
        /// Created only in the Loaded handler, and not in design mode; stays null until then.
        /// </summary>
        private Storyboard sb;
        #endregion

        #region C'tors
        public MetroStyleProgressIndicator()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void MetroStyleProgressIndicator_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility changes before Loaded, or in the designer, have no storyboard to start or
            // stop.
            if (sb == null) return;
            if ((bool)e.NewValue == true)
            {
                // Control is now visible, so start animating.
                BeginStoryboard(sb);
            }
            else
            {
                // Control is now invisible, so stop animating.
                sb.Stop();
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Adds two animations for one dot, both delayed by startOffset seconds: a 4 s move along
        /// the 0 to 300 path and an opacity that is 1 during the move and 0 afterwards.
        /// </summary>
        private void addStoryboardToPoint(FrameworkElement element, Storyboard sb, double startOffset)
        {
            // Keeps the dot hidden until its delayed animation begins.
            element.Opacity = 0;

            MatrixTransform mt = new MatrixTransform();
            // Each dot needs its own transform so that each can be moved independently.
            element.RenderTransform = mt;
            // NOTE that some fancy animating that wouldn't run with multiple storyboards (from resources) or duplicate names for transforms is done here
            // It works but be careful if you want to add to it...
            var guidBytes = Guid.NewGuid().ToByteArray();

            // generate a name that exists once
            var uniqueName = "MetroProgress" + BitConverter.ToInt64(guidBytes, 0).ToString();

            // register new name for each point
            this.RegisterName(uniqueName, mt);

            // The path animation is addressed by name, so each dot's transform is registered under
            // its own name.
            MatrixAnimationUsingPath ma = ((MatrixAnimationUsingPath)(this.Resources["pointMatrixAnimationPart"])).Clone();
            ma.BeginTime = TimeSpan.FromSeconds(startOffset);
            Storyboard.SetTargetName(ma, uniqueName);

            sb.Children.Add(ma);

            DoubleAnimationUsingKeyFrames da = ((DoubleAnimationUsingKeyFrames)(this.Resources["pointOpacityAnimationPart"])).Clone();
            da.BeginTime = TimeSpan.FromSeconds(startOffset);
            // We have to set the element to animate as target, as it would refer to the resources now.
            Storyboard.SetTarget(da, element);

            sb.Children.Add(da);
        }
        #endregion

        private void MetroStyleProgressIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            sb = new Storyboard();
            sb.RepeatBehavior = RepeatBehavior.Forever;

            // Offsets step by 0.15 s. Dot 10 starts 1.35 s after dot 1, so one pass lasts 1.35 + 4
            // = 5.35 s before it repeats.
            addStoryboardToPoint(point1, sb, 0);
            addStoryboardToPoint(point2, sb, 0.15);
            addStoryboardToPoint(point3, sb, 0.3);
            addStoryboardToPoint(point4, sb, 0.45);
            addStoryboardToPoint(point5, sb, 0.6);
            addStoryboardToPoint(point6, sb, 0.75);
            addStoryboardToPoint(point7, sb, 0.9);
            addStoryboardToPoint(point8, sb, 1.05);
            addStoryboardToPoint(point9, sb, 1.2);
            addStoryboardToPoint(point10, sb, 1.35);

            // Caps the animation at 20 frames per second.
            Timeline.SetDesiredFrameRate(sb, 20);

            // IsVisibleChanged did nothing before sb existed, so a control that is already visible
            // must be started here.
            if (this.IsVisible)
            {
                BeginStoryboard(sb);
            }
        }
    }
}
