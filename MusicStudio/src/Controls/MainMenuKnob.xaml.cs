/*
 * Defines a user control whose displayed image comes from the Source dependency property. A change
 * callback copies each new Source value into the img element, which InitializeComponent builds
 * from the XAML. StartPosition and EndPosition only store two points: they have no change
 * callback, so setting them updates nothing in this code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Interaction logic for MainMenuKnob.xaml
    /// </summary>
    public partial class MainMenuKnob : UserControl
    {
        #region Dependancy Properies

        /// <summary>
        /// The default is null, and WPF fires the callback only when the value actually changes. So
        /// img keeps any source set in XAML until Source is first set to a non-null value.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(MainMenuKnob),
            new PropertyMetadata(null,
                new PropertyChangedCallback(OnSourcePropertyChanged)));

        public static void OnSourcePropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((MainMenuKnob)d).img.Source = (ImageSource)e.NewValue;
        }

        /// <summary>
        /// Registered without metadata, so an unset position reads as the default Point (0,0).
        /// </summary>
        public static readonly DependencyProperty StartPositionProperty =
            DependencyProperty.Register("StartPosition", typeof(Point), typeof(MainMenuKnob));

        public Point StartPosition
        {
            get { return (Point)GetValue(StartPositionProperty); }
            set { SetValue(StartPositionProperty, value); }
        }

        public static readonly DependencyProperty EndPositionProperty =
            DependencyProperty.Register("EndPosition", typeof(Point), typeof(MainMenuKnob));

        public Point EndPosition
        {
            get { return (Point)GetValue(EndPositionProperty); }
            set { SetValue(EndPositionProperty, value); }
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        #endregion

        public MainMenuKnob()
        {
            this.InitializeComponent();
        }
    }
}
