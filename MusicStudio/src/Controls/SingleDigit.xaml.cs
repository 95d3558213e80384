/*
 * Shows one digit by cross-fading between images found by the name number_ followed by the value.
 * The Number dependency property picks the image, and m_nCurrentNumber remembers which one is
 * currently shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace MusicStudio.Controls {
    public partial class SingleDigit : UserControl {

        public SingleDigit() {
            InitializeComponent();

        }

        public static readonly DependencyProperty NumberProperty = DependencyProperty.Register(
        "Number",
        typeof(int),
        typeof(SingleDigit),
        new FrameworkPropertyMetadata(0, OnNumberChanged));

        /// <summary>
        /// Runs the CLR setter when the property changes by other means, such as a binding, so the
        /// image swap still happens.
        /// </summary>
        public static void OnNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SingleDigit tf = (SingleDigit)d;
            tf.Number = (int)e.NewValue;
        }

        [Description("Gets or sets the displaced time in seconds.")]
        [Category("Layout")]
        public int Number {
            get { return (int)GetValue(NumberProperty); }
            set { 
                SetValue(NumberProperty, value);
                // The shown image is tracked by m_nCurrentNumber, so a repeat call from
                // OnNumberChanged with the same value does nothing; going from 3 to 7 fades out
                // number_3 and fades in number_7.
                if (m_nCurrentNumber != value) {
                    Image oldImg = (Image)FindName("number_" + m_nCurrentNumber);
                    Image newImg = (Image)FindName("number_" + value);
                    oldImg.BeginStoryboard((Storyboard)Resources["fadeOut"]);
                    newImg.BeginStoryboard((Storyboard)Resources["fadeIn"]);
                    m_nCurrentNumber = value;
                }
            }
        }

        /// <summary>
        /// Starts at 0, matching the property's default value.
        /// </summary>
        private int m_nCurrentNumber;
    }
}
