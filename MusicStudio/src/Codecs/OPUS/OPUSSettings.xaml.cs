/*
 * Code-behind for the OPUS settings page: it syncs the four quality toggle buttons with the
 * current Codec and reports which preset matches.
 */
using System.Windows.Controls;
using MusicStudio.Controls.Codec;

namespace MusicStudio.Codecs.OPUS
{
    public partial class OPUSSettings : CodecSettingsBase
    {
        public OPUSSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every button is updated before any is returned; when several match, the first in the
        /// order Medium, Good, Cd, Hq wins, and null means none matches.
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
