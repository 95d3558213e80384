/*
 * Draws a ring segment whose sweep is Percentage times 360 degrees, using the pathRoot, pathFigure
 * and arcSegment elements. A Percentage change sets the protected Angle property. Changes to
 * Angle, Radius, StrokeThickness or SegmentColor all call RenderArc, which rebuilds the arc's
 * start, end, size and large-arc flag. The constructor's Angle assignment changes Angle from its
 * 120 default to 0, and that change triggers the first render after InitializeComponent has
 * created the path elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Interaction logic for CircularProgressControl.xaml
    /// </summary>
    public partial class CircularProgressControl : UserControl
    {
        public static readonly DependencyProperty PercentageProperty = DependencyProperty.Register("Percentage", typeof(double), typeof(CircularProgressControl), new PropertyMetadata(0.0, new PropertyChangedCallback(OnPercentageChanged)));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(int), typeof(CircularProgressControl), new PropertyMetadata(5, new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty SegmentColorProperty = DependencyProperty.Register("SegmentColor", typeof(Brush), typeof(CircularProgressControl), new PropertyMetadata(new SolidColorBrush(Colors.Red), new PropertyChangedCallback(OnPropertyChanged)));
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(int), typeof(CircularProgressControl), new PropertyMetadata(25, new PropertyChangedCallback(OnPropertyChanged)));
        protected static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(CircularProgressControl), new PropertyMetadata(120.0, OnPropertyChanged));

        public CircularProgressControl()
        {
            InitializeComponent();

            // Percentage is still 0 here, so Angle becomes 0. That change from 120 forces an
            // initial RenderArc.
            this.Angle = (this.Percentage * 360.0);
        }

        public int Radius
        {
            get { return (int)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public Brush SegmentColor
        {
            get { return (Brush)GetValue(SegmentColorProperty); }
            set { SetValue(SegmentColorProperty, value); }
        }

        public int StrokeThickness
        {
            get { return (int)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public double Percentage
        {
            get { return (double)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        protected double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set
            {
                SetValue(AngleProperty, value);
            }
        }

        /// <summary>
        /// Maps a fraction to degrees: 0.5 gives 180 and 0.25 gives 90. The Angle change callback
        /// then redraws.
        /// </summary>
        private static void OnPercentageChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as CircularProgressControl).Angle = ((sender as CircularProgressControl).Percentage) * 360;
        }

        private static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as CircularProgressControl).RenderArc();
        }

        public void RenderArc()
        {
            // Coordinates are inside a 2*Radius box. The start is top centre, so with Radius 25
            // the start is (25,0).
            var startPoint = new Point(this.Radius, 0);
            var endPoint = ComputeCartesianCoordinate(this.Angle, this.Radius);
            // Shifts the end point from centre-relative to box coordinates. With Radius 25 and
            // Angle 90, the offset (25,0) becomes (50,25), the middle of the right edge.
            endPoint.X += this.Radius;
            endPoint.Y += this.Radius;

            // The box is enlarged by the stroke thickness and offset by it on the left and top, so
            // the stroke is not cut at the edges.
            this.pathRoot.Width = (this.Radius * 2) + this.StrokeThickness;
            this.pathRoot.Height = (this.Radius * 2) + this.StrokeThickness;
            this.pathRoot.Margin = new Thickness((double)this.StrokeThickness, (double)this.StrokeThickness, 0.0, 0.0);

            // Beyond 180 degrees the longer of the two arcs joining start and end must be chosen.
            // At exactly 180 the two arcs are the same length.
            bool isLargeArc = this.Angle > 180.0;
            Size outerArcSize = new Size(this.Radius, this.Radius);

            this.pathFigure.StartPoint = startPoint;
            // At Angle 360 (or 0) the end lands on the start, and an arc with equal endpoints
            // draws nothing. Shifting X by 0.01 turns 360 into an almost closed ring, since
            // isLargeArc is true, and turns 0 into a negligible sliver.
            if ((startPoint.X == Math.Round(endPoint.X)) && (startPoint.Y == Math.Round(endPoint.Y)))
            {
                // This ensures that we render an arc and not a full circle if the starting and ending points are the same
                endPoint.X -= 0.01;
            }
            this.arcSegment.Point = endPoint;
            this.arcSegment.Size = outerArcSize;
            this.arcSegment.IsLargeArc = isLargeArc;
        }

        /// <summary>
        /// Subtracting 90 makes 0 degrees point straight up. Because screen Y grows downward,
        /// larger angles move the point clockwise on screen; for example, 180 gives (0, radius),
        /// which is the bottom.
        /// </summary>
        private Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // convert to radians
            double angleRad = (Math.PI / 180.0) * (angle - 90);

            double x = radius * Math.Cos(angleRad);
            double y = radius * Math.Sin(angleRad);

            return new Point(x, y);
        }
    }
}
