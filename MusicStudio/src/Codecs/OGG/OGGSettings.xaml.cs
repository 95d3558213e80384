/*
 * Settings view code-behind. It syncs four quality toggle buttons with the Codec and returns the
 * first that matches. A bitrate slider handler changes the sample rate slider's floor and can
 * raise Codec.SampleRate.
 */
using MusicStudio.Controls.Codec;
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Codecs.OGG
{
    public partial class OGGSettings : CodecSettingsBase
    {

        public OGGSettings()
        {
            InitializeComponent();
        }

        protected override QualityToggleButton DoUpdateQualityCheckedStates()
        {
            BtnMedium.IsChecked = BtnMedium.IsQuality(Codec);
            BtnGood.IsChecked = BtnGood.IsQuality(Codec);
            BtnCd.IsChecked = BtnCd.IsQuality(Codec);
            BtnHq.IsChecked = BtnHq.IsQuality(Codec);

            // The first match in the order Medium, Good, Cd, Hq is returned; if no button matches,
            // the result is null.
            if(BtnMedium.IsChecked.Value)
                return BtnMedium;
            if(BtnGood.IsChecked.Value)
                return BtnGood;
            if(BtnCd.IsChecked.Value)
                return BtnCd;
            if(BtnHq.IsChecked.Value)
                return BtnHq;

            return null;
        }

        private void BitrateSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The new value is truncated before the comparison, so 500.7 becomes 500 and raises
            // the floor, while 499.9 becomes 499 and falls to the else branch.
            if ((int)e.NewValue == 500)
            {
                SampleRateSlider.Minimum = 44100;
                // This keeps the Codec's sample rate inside the new range; for example, 22050 is
                // raised to 44100.
                if (Codec.SampleRate < 44100)
                {
                    Codec.SampleRate = 44100;
                }
            }
            else
            {
                // Only the floor is lowered here, so a sample rate raised to 44100 earlier stays
                // at 44100.
                SampleRateSlider.Minimum = 8000;
            }
        }

    }
}
