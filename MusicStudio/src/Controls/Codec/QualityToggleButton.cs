/*
 * Provides a toggle button that stands for one quality preset of a codec. The preset values
 * (sample rate, channels, bytes per sample, audio quality and nominal bitrate) are set as
 * dependency properties. IsQuality tells whether a given codec's settings match them exactly, and
 * setting Quality picks the button's label text through OnQualityChanged.
 */
using System.Windows;
using System.ComponentModel;
using Ash_Lang2.Interop;
using MusicStudio.Interfaces;

namespace MusicStudio.Controls.Codec
{
    public class QualityToggleButton : LockedToggleButton
    {
        /// <summary>
        /// Quality defaults to CUSTOM and binds two way. The other preset values bind one way by
        /// default and start at -1 or 0, so an unset button matches no codec with a real sample
        /// rate.
        /// </summary>
        public static readonly DependencyProperty QualityProperty = DependencyProperty.Register("Quality", typeof(Types.Quality), typeof(QualityToggleButton), new FrameworkPropertyMetadata(Types.Quality.CUSTOM, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnQualityChanged));
        public static readonly DependencyProperty SampleRateProperty = DependencyProperty.Register("SampleRate", typeof(int), typeof(QualityToggleButton), new PropertyMetadata(-1));
        public static readonly DependencyProperty ChannelsProperty = DependencyProperty.Register("Channels", typeof(int), typeof(QualityToggleButton), new PropertyMetadata(0));
        public static readonly DependencyProperty BytesPerSampleProperty = DependencyProperty.Register("BytesPerSample", typeof(int), typeof(QualityToggleButton), new PropertyMetadata(0));
        public static readonly DependencyProperty AudioQualityProperty = DependencyProperty.Register("AudioQuality", typeof(double), typeof(QualityToggleButton), new PropertyMetadata(0.0));
        public static readonly DependencyProperty KBitRateNominalProperty = DependencyProperty.Register("KBitRateNominal", typeof(int), typeof(QualityToggleButton), new PropertyMetadata(0));

        public QualityToggleButton()
            : base()
        {
        }

        /// <summary>
        /// Returns false on the first field that differs. AudioQuality uses exact double equality,
        /// so a codec at 0.5 matches only a preset of exactly 0.5, and codecs that fix AudioQuality
        /// at 0.0 need a preset of 0.0.
        /// </summary>
        public bool IsQuality(MusicStudio.Interfaces.ICodec codec)
        {
            if (codec == null)
                return false;

            if (codec.SampleRate != this.SampleRate)
                return false;

            if (codec.KBitRateNominal != this.KBitRateNominal)
                return false;

            if (codec.Channels != this.Channels)
                return false;

            if (codec.BytesPerSample != this.BytesPerSample)
                return false;

            if (codec.AudioQuality != this.AudioQuality)
                return false;

            return true;
        }

        /// <summary>
        /// WPF does not run this callback for the default value, so a button left at CUSTOM gets no
        /// label from here. Each listed preset sets Content from Lang._ with its key and default
        /// text; any other value leaves Content unchanged.
        /// </summary>
        static public void OnQualityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            QualityToggleButton source = (QualityToggleButton)d;

            // Writes back the value that just changed, so SetValue sees no change and the callback
            // does not run again.
            source.Quality = (Types.Quality)e.NewValue;

            switch(source.Quality)
            {
                case Types.Quality.MEDIUM:
                    source.Content = Lang._("MusicStudio.controls.codec.qualitycontrol.values.MediumQuality", "Medium");
                    break;
                case Types.Quality.GOOD:
                    source.Content = Lang._("MusicStudio.controls.codec.qualitycontrol.values.good", "Good");
                    break;
                case Types.Quality.CD:
                    source.Content = Lang._("MusicStudio.controls.codec.qualitycontrol.values.cd", "CD");
                    break;
                case Types.Quality.HQ:
                    source.Content = Lang._("MusicStudio.controls.codec.qualitycontrol.values.HighQuality", "High Quality");
                    break;
                case Types.Quality.CUSTOM:
                    source.Content = Lang._("MusicStudio.controls.codec.qualitycontrol.values.custom", "Custom");
                    break;
            }
        }

        [Description("Gets or sets the quality (and title text) of the control.")]
        [Category("Appearance")]
        public Types.Quality Quality
        {
            get { return (Types.Quality)GetValue(QualityProperty); }
            set
            {
                SetValue(QualityProperty, value);
            }
        }

        /// <summary>
        /// These wrappers only forward to their dependency properties. Bindings bypass them, so
        /// logic placed in these setters would not run for bound values.
        /// </summary>
        public int SampleRate
        {
            get { return (int)GetValue(SampleRateProperty); }
            set
            {
                SetValue(SampleRateProperty, value);
            }
        }

        public int Channels
        {
            get { return (int)GetValue(ChannelsProperty); }
            set
            {
                SetValue(ChannelsProperty, value);
            }
        }

        public int BytesPerSample
        {
            get { return (int)GetValue(BytesPerSampleProperty); }
            set
            {
                SetValue(BytesPerSampleProperty, value);
            }
        }

        public double AudioQuality
        {
            get { return (double)GetValue(AudioQualityProperty); }
            set
            {
                SetValue(AudioQualityProperty, value);
            }
        }

        public int KBitRateNominal
        {
            get { return (int)GetValue(KBitRateNominalProperty); }
            set
            {
                SetValue(KBitRateNominalProperty, value);
            }
        }
    }
}
