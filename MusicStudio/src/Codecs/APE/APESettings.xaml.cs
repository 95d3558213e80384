/*
 * Settings view code-behind. Its override recomputes which of four quality toggle buttons matches
 * the current Codec and returns that button.
 */
using MusicStudio.Controls.Codec;
using System.Windows.Controls;

namespace MusicStudio.Codecs.APE
{
    /// <summary>
    /// Interaction logic for APESettings.xaml
    /// </summary>
    public partial class APESettings : CodecSettingsBase
    {

        public APESettings()
        {
            InitializeComponent();
        }

        protected override QualityToggleButton DoUpdateQualityCheckedStates()
        {
            // All four buttons are reassigned, so a stale check left from an earlier Codec state
            // is cleared rather than kept.
            BtnMedium.IsChecked = BtnMedium.IsQuality(Codec);
            BtnGood.IsChecked = BtnGood.IsQuality(Codec);
            BtnCd.IsChecked = BtnCd.IsQuality(Codec);
            BtnHq.IsChecked = BtnHq.IsQuality(Codec);

            // The first checked button in the order Medium, Good, Cd, Hq is returned; any later
            // matches are ignored, and no match gives null.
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
    }
}
