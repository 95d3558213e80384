/*
 * Keeps a mono/stereo switch in step with an integer channel-count property of a codec object,
 * reached by reflection. The constructor finds the property, subscribes to the codec's change
 * notifications if it raises them, and reads the starting value. Clicks on the switch or on the
 * mono and stereo labels write a new value back through setChannels. Every change, from either
 * side, swaps the visible opacity pairs and asks the optional quality control to refresh.
 */
using System.Windows.Controls;
using System;
using System.Reflection;
using MusicStudio;
using MusicStudio.Interfaces;

namespace MusicStudio
{
    /// <summary>
    /// Interaction logic for ChannelControl.xaml
    /// </summary>
    public partial class ChannelControl : UserControl, ICodecControl
    {
        private object codec;
        private string propertyName = "";
        /// <summary>
        /// Looked up once in the constructor by name. If the codec has no such property this is
        /// null, and the first read in updateChannels throws.
        /// </summary>
        private PropertyInfo propInfo;
        /// <summary>
        /// Last value shown. Switch_MouseDown toggles from it, so any value other than 1 flips to
        /// mono (1) and a 1 flips to stereo (2).
        /// </summary>
        private int channels = 1;
        private QualityControl qualityControl;

        public ChannelControl(string valueName, object codecObject, string propertyName, QualityControl qualityControl)
        {
            InitializeComponent();

            codec = codecObject;
            this.propertyName = propertyName;
            this.qualityControl = qualityControl;
            ValueName.Content = valueName;
            if(codec is System.ComponentModel.INotifyPropertyChanged)
            {
                (codec as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ChannelControl_PropertyChanged);
            }
            propInfo = codecObject.GetType().GetProperty(propertyName);

            updateChannels();
        }

        private void updateChannels()
        {
            // The unboxing cast needs the property to hold an int. Passing true stops the value
            // just read from being written back to the codec.
            setChannels((int)propInfo.GetValue(codec, null), true);
        }

        private void ChannelControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == propertyName)
            {
                updateChannels();
            }
        }
        /// <summary>
        /// Any value other than 1 is drawn as stereo, for example 2 or 0. When
        /// notifyPropertyChanged is false the value is pushed to the codec. If the codec then
        /// raises PropertyChanged for it, updateChannels comes back here with true, which skips the
        /// write and so ends the round trip.
        /// </summary>
        private void setChannels(int channels, bool notifyPropertyChanged)
        {
            if (channels == 1)
            {
                SwitchLeft.Opacity = 1;
                SwitchRight.Opacity = 0;

                MonoActive.Opacity = 1;
                MonoInactive.Opacity = 0;
                StereoActive.Opacity = 0;
                StereoInactive.Opacity = 1;
            }
            else
            {
                SwitchLeft.Opacity = 0;
                SwitchRight.Opacity = 1;

                MonoActive.Opacity = 0;
                MonoInactive.Opacity = 1;
                StereoActive.Opacity = 1;
                StereoInactive.Opacity = 0;
            }
            this.channels = channels;
            if (!notifyPropertyChanged)
            {
                propInfo.SetValue(codec, channels, null);
            }
            // Runs on every change, including the first read in the constructor, so a quality
            // display follows the channel count.
            if (qualityControl != null)
            {
                qualityControl.Update();
            }
        }

        private void Switch_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (channels == 1)
            {
                setChannels(2, false);
            }
            else
            {
                setChannels(1, false);
            }
            // Stops the click from bubbling to parent elements.
            e.Handled = true;
        }

        public String DisplayName
        {
            get { return Ash_Lang2.Interop.Lang.@_("MusicStudio.controls.codec.channelcontrol.channels","Channels:"); }
        }

        private void Mono_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            setChannels(1, false);
            e.Handled = true;
        }

        private void Stereo_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            setChannels(2, false);
            e.Handled = true;
        }

    }
}
