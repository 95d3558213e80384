/*
 * Defines the AAC codec settings object and two device presets built on codec classes. AACCodec
 * keeps sample rate, channels, bytes per sample and nominal bitrate in fields, and raises change
 * notifications through the inherited OnPropertyChanged when they are set. Load and Store move
 * these values to and from AppInfo.ValueStore, using keys made from a baseID template. Load clamps
 * stored values to the allowed lists, so after a load the properties hold only accepted values.
 * AppleFormat reuses every AAC setting and changes only the reported name, ID and device flag;
 * AndroidFormat does the same on top of MP3Codec.
 */
using System;
using Ash_Lang2.Interop;

namespace MusicStudio.Codecs
{
    class AACCodec : CodecBase, MusicStudio.Interfaces.ICodec, System.Collections.Generic.IEqualityComparer<MusicStudio.Interfaces.ICodec>
    {
        /// <summary>
        /// Allowed sample rates for Load; a stored rate not in this list falls back to the last
        /// entry, 48000.
        /// </summary>
        int[] sampleRates = { 22050, 44100, 48000 };
        /// <summary>
        /// Allowed nominal bitrates in kBit/s. Load replaces an unlisted value with the last entry,
        /// 256, not with the field default of 192.
        /// </summary>
        int[] bitrates = { 64, 96, 128, 192, 256 };

        /// <summary>
        /// Defaults used until Load runs: 44.1 kHz, 192 kBit/s, stereo and 2-byte (16-bit) samples.
        /// </summary>
        int sampleRate = 44100;
        int kBitRateNominal = 192;
        int channels = 2;
        int bytesPerSample = 2;

        public AACCodec()
        {
        }

        public virtual String Name
        {
            get { return "AAC"; }
        }

        public virtual String ID
        {
            get { return "m4a"; }
        }

        public virtual bool IsDeviceFormat
        {
            get { return false; }
        }

        public String[] FileExtension
        {
            get { return new String[] { ".m4a", ".aac" }; }
        }

        public int SampleRate
        {
            get { return this.sampleRate; }
            // Also notifies SampleRateIndex, so any binding keyed on that name refreshes together
            // with the rate.
            set
            {
                this.sampleRate = value;
                OnPropertyChanged("SampleRate");
                OnPropertyChanged("SampleRateIndex");
            }
        }

        public int Channels
        {
            get { return this.channels; }
            set
            {
                this.channels = value;
                OnPropertyChanged("Channels");
            }
        }

        public int BytesPerSample
        {
            get { return this.bytesPerSample; }
            set
            {
                this.bytesPerSample = value;
                OnPropertyChanged("BytesPerSample");
                OnPropertyChanged("BitsPerSample");
            }
        }

        /// <summary>
        /// Derived view of bytesPerSample. The setter uses integer division, so 16 becomes 2 but 12
        /// becomes 1. Both names are notified because they share one field.
        /// </summary>
        public int BitsPerSample
        {
            get { return this.bytesPerSample * 8; }
            set
            {
                this.bytesPerSample = value / 8;
                OnPropertyChanged("BitsPerSample");
                OnPropertyChanged("BytesPerSample");
            }
        }

        /// <summary>
        /// AAC has no quality scale here: reads always return 0.0 and writes are dropped, so Clone
        /// and Equals in CodecBase always see the constant.
        /// </summary>
        public double AudioQuality
        {
            get { return 0.0; }
            set { }
        }

        public int KBitRateNominal
        {
            get { return this.kBitRateNominal; }
            set
            {
                this.kBitRateNominal = value;
                OnPropertyChanged("KBitRateNominal");
            }
        }

        /// <summary>
        /// The minimum and maximum bitrates are fixed at -1 and cannot be set.
        /// </summary>
        public int KBitRateMin
        {
            get { return -1; }
            set { }
        }

        public int KBitRateMax
        {
            get { return -1; }
            set { }
        }

        public String SettingsPage
        {
            get { return "Codecs/AAC/AACSettings.xaml"; }
        }

        /// <summary>
        /// Each key is baseID with its %SETTING% placeholder replaced by the setting's constant
        /// name. Values go straight into the fields rather than the properties, so loading raises
        /// no change notifications.
        /// </summary>
        public void Load(String baseID)
        {
            this.channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            // Only mono or stereo is accepted; any other stored channel count becomes 2.
            if (this.channels != 1 && this.channels != 2)
            {
                this.channels = 2;
            }

            kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 192);
            if (Array.IndexOf(bitrates, kBitRateNominal) == -1)
            {
                kBitRateNominal = bitrates[bitrates.Length - 1];
            }

            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            if (Array.IndexOf(sampleRates, sampleRate) == -1)
            {
                sampleRate = sampleRates[sampleRates.Length - 1];
            }

            // Only 1 or 2 bytes per sample is accepted; any other stored value becomes 2.
            this.bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            if (this.bytesPerSample != 1 && this.bytesPerSample != 2)
            {
                this.bytesPerSample = 2;
            }
        }

        /// <summary>
        /// Writes through the property getters with the same key scheme as Load, so a Store
        /// followed by a Load returns the same values.
        /// </summary>
        public void Store(String baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), this.Channels);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), this.KBitRateNominal);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), this.SampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), this.BytesPerSample);
        }

        /// <summary>
        /// With the defaults this gives AAC, 44100 Hz and 192 kBit/s joined by the separator. Pass
        /// another separator to get a one-line form.
        /// </summary>
        public String ToString(String sSeparator = "\n")
        {
            return this.Name + sSeparator + this.SampleRate.ToString() + " Hz" + sSeparator + KBitRateNominal.ToString() + " kBit/s";
        }
    }

    /// <summary>
    /// Has the same settings and storage as AACCodec but reports itself as a device format. Because
    /// Equals and GetHashCode in CodecBase include ID and IsDeviceFormat, it differs from a plain
    /// AAC codec with equal settings.
    /// </summary>
    class AppleFormat : AACCodec
    {
        public AppleFormat()
        {
        }

        public override String Name
        {
            get { return "Apple"; }
        }

        public override String ID
        {
            get { return "apple"; }
        }

        public override bool IsDeviceFormat
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Android device preset layered on MP3Codec. The overrides need Name, ID and IsDeviceFormat to
    /// be virtual in that class.
    /// </summary>
    class AndroidFormat : MP3Codec
    {
        public AndroidFormat()
        {
        }

        public override String Name
        {
            get { return "Android"; }
        }

        public override String ID
        {
            get { return "android"; }
        }

        public override bool IsDeviceFormat
        {
            get { return true; }
        }
    }
}
