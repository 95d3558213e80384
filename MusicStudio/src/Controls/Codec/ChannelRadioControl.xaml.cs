/*
 * Lets a user pick mono or stereo with two radio buttons and exposes the choice as a two-way
 * bindable Channels value. Bound changes arrive through OnChannelsChanged and user clicks through
 * Channel_Checked. Both go through the Channels setter, which writes the value and checks the
 * matching button.
 */
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;

namespace MusicStudio.Controls.Codec
{
    /// <summary>
    /// Interaction logic for ChannelRadioControl.xaml
    /// </summary>
    public partial class ChannelRadioControl : UserControl
    {
        public static readonly DependencyProperty ChannelsProperty = DependencyProperty.Register("Channels", typeof(int), typeof(ChannelRadioControl), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnChannelsChanged));

        public ChannelRadioControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A binding writes the property with SetValue and skips the CLR setter, so this callback
        /// calls the setter to update the buttons.
        /// </summary>
        static public void OnChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelRadioControl source = (ChannelRadioControl)d;

            source.Channels = (int)e.NewValue;
        }

        [Description("Gets or sets the selected number of channels.")]
        [Category("Appearance")]
        public int Channels
        {
            get { return (int)GetValue(ChannelsProperty); }
            set
            {
                SetValue(ChannelsProperty, value);

                // Any value other than 1, including the default -1, selects stereo.
                if (value == 1)
                {
                    this.ChannelsMono.IsChecked = true;
                }
                else
                {
                    this.ChannelsStereo.IsChecked = true;
                }
            }
        }

        private void Channel_Checked(object sender, RoutedEventArgs e)
        {
            // The sender's Tag must hold integer text or the parse throws. The check skips the
            // write when the value already matches.
            int n = int.Parse((sender as RadioButton).Tag.ToString());
            if (this.Channels != n)
                this.Channels = n;
        }

    }
}
