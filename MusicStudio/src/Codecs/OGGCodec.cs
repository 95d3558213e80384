/*
 * Holds the OGG export settings and raises change notifications for the sample rate, sample width
 * and nominal bitrate. Load reads sample rate, channels, bytes per sample and bitrate from
 * AppInfo.ValueStore, and any value outside its accepted set falls back to a fixed value. Store
 * writes the same four fields. KBitRateMin, KBitRateMax and Quality are plain auto-properties that
 * neither Load nor Store touches.
 */
using System;
using System.Windows.Controls;
using MusicStudio.Codecs;
using MusicStudio.Interfaces;
using static MusicStudio.Types;

namespace MusicStudio.Codecs
{
	public class OGGCodec : CodecBase, ICodec
	{
		private int[]			sampleRates				= new int[7]{ 8000, 11025, 16000, 22050, 32000, 44100, 48000 };
		private int				sampleRate				= 44100;

		/// <summary>
		/// Accepted bitrates in kBit/s; an unlisted stored value loads as the last entry, 500.
		/// </summary>
		private int[]			bitrates				= new int[10]{ 64, 96, 112, 128, 160, 192, 224, 256, 320, 500 };
		private int				kBitRateNominal			= 192;
		private int				channels				= 2;

		private int				bytesPerSample			= 2;

		public OGGCodec() 
        {
            SettingsPage = "Codecs/OGG/OGGSettings.xaml";
        }

		#region ICodec Members

		public string Name
		{
			get { return "OGG"; }
		}

		public	string ID
		{
			get { return "ogg"; }
		}

		public virtual bool IsDeviceFormat
		{
			get { return false; }
		}

		public string[] FileExtension
		{
			get { return new string[] { ".ogg" }; }
		}

		public int SampleRate
		{
			get { return sampleRate; }
			set
			{
				sampleRate = value;
				// Unlike the MP3 and OPUS codecs, only SampleRate is notified here.
				OnPropertyChanged("SampleRate");
			}
		}

		/// <summary>
		/// Always reads 2; assigning only raises the Channels notification and stores nothing.
		/// </summary>
		public int Channels
		{
			get { return 2; }
			set { OnPropertyChanged("Channels"); }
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
				// Integer division: 24 stores 3 and 20 stores 2.
				bytesPerSample = value / 8;
				OnPropertyChanged("BitsPerSample");
				OnPropertyChanged("BytesPerSample");
			}
		}

		public double AudioQuality
		{
			get { return 0d; }
			set { }
		}

		public int KBitRateNominal
		{
			get { return kBitRateNominal; }
			set
			{
				kBitRateNominal = value;
				OnPropertyChanged("KBitRateNominal");
			}
		}

		/// <summary>
		/// Kept in memory only; Load and Store do not persist it, nor KBitRateMax or Quality.
		/// </summary>
		public int KBitRateMin
		{
			get;
			set;
		}

		public int KBitRateMax
		{
			get;
			set;
		}

		public Quality Quality
		{
			get;
			set;
		}

        public string SettingsPage { get; }

        /// <summary>
        /// Assigns fields directly, so no notifications fire; each key comes from replacing
        /// %SETTING% in baseID. Only 1 or 2 bytes per sample survive loading, so BitsPerSample then
        /// reads 8 or 16.
        /// </summary>
        public void Load(string baseID)
		{
			sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
			if(Array.IndexOf(sampleRates, sampleRate) == -1)
				sampleRate = sampleRates[sampleRates.Length - 1];

			channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
			if(channels != 1 && channels != 2)
				channels = 2;

			bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
			if(bytesPerSample != 1 && bytesPerSample != 2)
				bytesPerSample = 2;

			kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 320);
			if(Array.IndexOf(bitrates, kBitRateNominal) == -1)
				kBitRateNominal = bitrates[bitrates.Length - 1];
		}

		public void Store(string baseID)
		{
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), kBitRateNominal);
		}

		public string ToString(string sSeparator = "\n")
		{
			// For example, "OGG\n44100 Hz\n192 kBit/s" with the defaults.
			return Name + sSeparator + SampleRate.ToString() + " Hz" + sSeparator + KBitRateNominal.ToString() + " kBit/s";
		}

		#endregion
	}
}
