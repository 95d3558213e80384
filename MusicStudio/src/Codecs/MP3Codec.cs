/*
 * Holds the MP3 export settings (sample rate, channel count, sample width and nominal bitrate) and
 * raises change notifications through CodecBase whenever one of them is set. Load reads the four
 * values from AppInfo.ValueStore and replaces any value outside the accepted set with a fixed
 * fallback, while Store writes the fields back unchanged. Properties that MP3 does not use report
 * fixed values and ignore assignments.
 */
using System;
using System.Windows.Controls;
using MusicStudio.Interfaces;

namespace MusicStudio.Codecs
{
	internal class MP3Codec : CodecBase, ICodec
	{
		/// <summary>
		/// Accepted sample rates; Load replaces a stored rate not listed here with the last entry,
		/// so 96000 becomes 48000.
		/// </summary>
		private int[]			sampleRates				= new int[7]{ 8000, 11025, 16000, 22050, 32000, 44100, 48000 };
		private int				sampleRate				= 44100;
		
		/// <summary>
		/// Accepted nominal bitrates in kBit/s; a stored value not listed, such as 200, loads as
		/// the last entry, 320.
		/// </summary>
		private int[]			bitrates				= new int[8]{ 32, 64, 96, 128, 160, 192, 256, 320 };
		private int				kBitRateNominal			= 192;
		private int				channels				= 2;

		private int				bytesPerSample			= 2;

		public MP3Codec()
		{
            SettingsPage = "Codecs/MP3/MP3Settings.xaml";
        }



		#region ICodec Members

		public virtual string Name
		{
			get { return "MP3"; }
		}

		public virtual string ID
		{
			get { return "mp3"; }
		}

		public virtual bool IsDeviceFormat
		{
			get { return false; }
		}

		public string[] FileExtension
		{
			get { return new string[]{ ".mp3" }; }
		}

		public int SampleRate
		{
			get { return sampleRate; }
			set
			{
				sampleRate = value;
				// SampleRateIndex is raised too, so anything bound under that name refreshes
				// together with SampleRate.
				OnPropertyChanged("SampleRate");
				OnPropertyChanged("SampleRateIndex");
			}
		}

		public int Channels
		{
			get { return channels; }
			set
			{
				channels = value;
				OnPropertyChanged("Channels");
			}
		}

		public int BytesPerSample
		{
			get { return bytesPerSample; }
			set
			{
				bytesPerSample = value;
				OnPropertyChanged("BytesPerSample");
				OnPropertyChanged("BitsPerSample");
			}
		}

		public int BitsPerSample
		{
			get { return bytesPerSample * 8; }
			set
			{
				// Integer division: 16 stores 2, and 12 also stores 1 because the remainder is
				// dropped.
				bytesPerSample = value / 8;
				OnPropertyChanged("BitsPerSample");
				OnPropertyChanged("BytesPerSample");
			}
		}

		public int BytesPerSampleIndex
		{
			get;
			set;
		}

		public double AudioQuality
		{
			get { return 0d; }
			set { }
		}

		public int  KBitRateNominal
		{
			get { return kBitRateNominal; }
			set
			{
				kBitRateNominal = value;
				OnPropertyChanged("KBitRateNominal");
			}
		}

		/// <summary>
		/// Always reads -1 and discards assignments, like KBitRateMax below.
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


        public string SettingsPage { get; }

        /// <summary>
        /// Writes the fields directly rather than through the properties, so no change
        /// notifications fire while loading. Each key is baseID with %SETTING% replaced by the
        /// setting's constant.
        /// </summary>
        public void Load(string baseID)
		{
			channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
			if(channels != 1 && channels != 2)
				channels = 2;

			kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 320);
			if(Array.IndexOf(bitrates, kBitRateNominal) == -1)
				kBitRateNominal = bitrates[bitrates.Length - 1];

			sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
			if(Array.IndexOf(sampleRates, sampleRate) == -1)
				sampleRate = sampleRates[sampleRates.Length - 1];

			bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
			if(bytesPerSample != 1 && bytesPerSample != 2)
				bytesPerSample = 2;
		}

		public void Store(string baseID)
		{
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), kBitRateNominal);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
		}

		public string ToString(string sSeparator = "\n")
		{
			// With the defaults and the default separator this gives "MP3", "44100 Hz" and "192
			// kBit/s" on three lines.
			return Name + sSeparator + SampleRate.ToString() + " Hz" + sSeparator + KBitRateNominal.ToString() + " kBit/s";
		}

		#endregion
	}
}
