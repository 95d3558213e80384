/*
 * Holds the OPUS export settings (sample rate, channels, sample width, nominal bitrate) and raises
 * notifications through CodecBase when a property is set. Load reads the four values from
 * AppInfo.ValueStore and replaces values outside the accepted tables with fixed fallbacks, while
 * Store writes the fields as they are. The codec claims two file extensions, and the unused
 * bitrate limits and quality always read fixed values.
 */
using System;
using System.Windows.Controls;
using MusicStudio.Codecs.OPUS;
using MusicStudio.Interfaces;

namespace MusicStudio.Codecs
{
	internal class OPUSCodec : CodecBase, ICodec
	{
		/// <summary>
		/// Accepted sample rates; a stored 22050 or 96000 is not listed and loads as the last
		/// entry, 48000.
		/// </summary>
		private int[]			sampleRates				= new int[6]{ 8000, 12000, 16000, 24000, 44100, 48000 };
		private int				sampleRate				= 44100;

		/// <summary>
		/// Accepted bitrates in kBit/s; an unlisted stored value loads as 510. Load's default of
		/// 320 is listed, so a missing key yields 320 rather than the field's initial 160.
		/// </summary>
		private int[]			bitrates				= new int[8]{ 64, 96, 128, 160, 192, 256, 320, 510 };
		private int				kBitRateNominal			= 160;
		private int				channels				= 2;

		private int				bytesPerSample			= 2;


		public OPUSCodec() 
		{
            SettingsPage = "Codecs/OPUS/OPUSSettings.xaml";
		}

		#region ICodec Members

		public string Name
		{
			get { return "OPUS"; }
		}

		public	string ID
		{
			get { return "opus"; }
		}

		public virtual bool IsDeviceFormat
		{
			get { return false; }
		}

		public string[] FileExtension
		{
			// Both extensions map to this codec; callers that need a single extension get ".opus"
			// at index 0.
			get { return new string[] { ".opus", ".oga" }; }
		}

		public int SampleRate
		{
			get { return sampleRate; }
			set
			{
				sampleRate = value;
				OnPropertyChanged("SampleRate");
				// SampleRateIndex is raised alongside SampleRate for anything bound under that
				// name.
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
				// Integer division: 16 stores 2, 8 stores 1, and anything below 8 stores 0.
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
		/// Always reads -1 and discards assignments, as KBitRateMax does.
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
        /// Fields are assigned directly, so loading raises no change notifications. Each key is
        /// baseID with %SETTING% replaced by the setting's constant.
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
			// With the defaults this gives "OPUS", "44100 Hz" and "160 kBit/s" separated by
			// sSeparator.
			return Name + sSeparator + SampleRate.ToString() + " Hz" + sSeparator + KBitRateNominal.ToString() + " kBit/s";
		}

		#endregion
	}
}
