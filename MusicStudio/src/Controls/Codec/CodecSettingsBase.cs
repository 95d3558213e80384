using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MusicStudio.Interfaces;

namespace MusicStudio.Controls.Codec
{
    /// <summary>
    /// Base page of the codec settings pages shown in CodecPage's frame: a click on one of the
    /// page's QualityToggleButtons applies that preset to the codec, and the buttons show which
    /// preset the codec currently matches.
    /// </summary>
    public abstract class CodecSettingsBase : Page
    {
        private ICodec m_codec;

        protected CodecSettingsBase()
        {
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(QualityButton_Click));
        }

        /// <summary>
        /// The codec edited by this page; set by CodecPage once the page is loaded.
        /// </summary>
        public ICodec Codec
        {
            get { return m_codec; }
            set
            {
                m_codec = value;
                DoUpdateQualityCheckedStates();
            }
        }

        /// <summary>
        /// Checks the buttons whose preset matches the codec and returns the first checked one,
        /// or null when the codec holds custom settings.
        /// </summary>
        protected abstract QualityToggleButton DoUpdateQualityCheckedStates();

        private void QualityButton_Click(object sender, RoutedEventArgs e)
        {
            QualityToggleButton button = e.OriginalSource as QualityToggleButton;
            if (button == null || m_codec == null)
                return;

            m_codec.SampleRate = button.SampleRate;
            m_codec.KBitRateNominal = button.KBitRateNominal;
            m_codec.Channels = button.Channels;
            m_codec.BytesPerSample = button.BytesPerSample;
            m_codec.AudioQuality = button.AudioQuality;
            m_codec.Dirty = true;

            DoUpdateQualityCheckedStates();
        }
    }
}
