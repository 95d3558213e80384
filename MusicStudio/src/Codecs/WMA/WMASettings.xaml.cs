/*
 * Code-behind for the WMA settings page: it sets each quality toggle button from the current Codec
 * and returns the one that matches.
 */
using System.Windows.Controls;
using MusicStudio.Controls.Codec;

namespace MusicStudio.Codecs.WMA
{
    public partial class WMASettings : CodecSettingsBase
    {
        public WMASettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Buttons are updated before the checks, so their states stay current; when several match,
        /// Medium, Good, Cd, Hq is the priority order, and null means no preset matches.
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
