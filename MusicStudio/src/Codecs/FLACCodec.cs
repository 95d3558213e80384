/*
 * Holds FLAC codec settings in the same shape as the APE codec: a settable sample rate and channel
 * count with change notifications, and a fixed 16-bit sample size. Load and Store move sample
 * rate, channels and bytes per sample between the fields and AppInfo.ValueStore, under keys built
 * from a %SETTING% template.
 */
using System;
using Ash_Lang2.Interop;

namespace MusicStudio.Codecs
{
    class FLACCodec : CodecBase, MusicStudio.Interfaces.ICodec, System.Collections.Generic.IEqualityComparer<MusicStudio.Interfaces.ICodec>
    {
        /// <summary>
        /// Accepted sample rates; Load replaces any other stored rate with the last entry, 48000.
        /// </summary>
        int[] sampleRates = { 16000, 22050, 32000, 44100, 48000 };

        int sampleRate = 44100;
        int channels = 2;
        int bytesPerSample = 2;

        public FLACCodec()
        {
        }

        public String Name
        {
            get { return "FLAC"; }
        }

        public String ID
        {
            get { return "flac"; }
        }

        public virtual bool IsDeviceFormat
        {
            get { return false; }
        }

        public String[] FileExtension
        {
            get { return new String[] { ".flac" }; }
        }

        public int SampleRate
        {
            get { return this.sampleRate; }
            set
            {
                this.sampleRate = value;
                OnPropertyChanged("SampleRate");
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

        /// <summary>
        /// Fixed at 2 bytes and 16 bits. The setters discard the value, so Clone cannot change
        /// them.
        /// </summary>
        public int BytesPerSample
        {
            get { return 2; }
            set { }
        }

        public int BitsPerSample
        {
            get { return 16; }
            set { }
        }

        /// <summary>
        /// FLAC does not use these itself. They keep their default of 0 unless set, and CodecBase
        /// copies and compares the first four.
        /// </summary>
        public double AudioQuality { get; set; }

        public int KBitRateNominal { get; set; }

        public int KBitRateMin { get; set; }

        public int KBitRateMax { get; set; }

        public Types.Quality Quality { get; set; }

        public String SettingsPage
        {
            get { return "Codecs/FLAC/FLACSettings.xaml"; }
        }

        /// <summary>
        /// For example, a stored rate of 96000 is not in the list and becomes 48000, and a stored
        /// channel count of 6 becomes 2. Fields are written directly, so no change notifications
        /// fire.
        /// </summary>
        public void Load(String baseID)
        {
            sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
            if (Array.IndexOf(sampleRates, sampleRate) == -1)
            {
                sampleRate = sampleRates[sampleRates.Length - 1];
            }

            this.channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
            if (this.channels != 1 && this.channels != 2)
            {
                this.channels = 2;
            }

            this.bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
            if (this.bytesPerSample != 1 && this.bytesPerSample != 2)
            {
                this.bytesPerSample = 2;
            }
        }

        /// <summary>
        /// Writes the fields, not the properties, so the stored bytes-per-sample value is whatever
        /// Load left in the field, even though BytesPerSample reports 2.
        /// </summary>
        public void Store(String baseID)
        {
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), this.sampleRate);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), this.channels);
            AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), this.bytesPerSample);
        }

        public String ToString(String sSeparator = "\n")
        {
            return this.Name + sSeparator + this.SampleRate.ToString() + " Hz";
        }
    }
}
