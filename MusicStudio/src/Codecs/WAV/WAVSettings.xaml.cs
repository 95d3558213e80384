/*
 * Code-behind for the WAV settings page: it marks which of the four quality buttons matches the
 * current Codec and returns it.
 */
using MusicStudio.Controls.Codec;

namespace MusicStudio.Codecs.WAV
{
    public partial class WAVSettings : CodecSettingsBase
    {
        public WAVSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// All four IsChecked states are refreshed first; the first match in the order Medium,
        /// Good, Cd, Hq is returned, or null when none matches.
        /// </summary>
        protected override QualityToggleButton DoUpdateQualityCheckedStates()
        {
            BtnMedium.IsChecked = BtnMedium.IsQuality(Codec);
            BtnGood.IsChecked = BtnGood.IsQuality(Codec);
            BtnCd.IsChecked = BtnCd.IsQuality(Codec);
            BtnHq.IsChecked = BtnHq.IsQuality(Codec);

            if (BtnMedium.IsChecked.Value) return BtnMedium;
            if (BtnGood.IsChecked.Value) return BtnGood;
            if (BtnCd.IsChecked.Value) return BtnCd;
            if (BtnHq.IsChecked.Value) return BtnHq;
            return null;
        }
    }
}
