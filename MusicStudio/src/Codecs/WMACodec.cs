/*
 * Holds the WMA export settings and raises change notifications through CodecBase for sample rate,
 * channels, sample width and nominal bitrate. Load reads these four from AppInfo.ValueStore and
 * replaces out-of-range values with fixed fallbacks, while Store writes them back. WindowsFormat
 * reuses the whole class and changes only its name, its ID and the device-format flag. Because
 * Name and ID are virtual, ToString reflects the subclass's name.
 */
using System;
using System.Windows.Controls;
using MusicStudio.Codecs;
using MusicStudio.Codecs.WMA;
using MusicStudio.Interfaces;
using static MusicStudio.Types;

namespace MusicStudio.Codecs
{
	internal class WMACodec : CodecBase, ICodec
	{
		/// <summary>
		/// Accepted sample rates; an unlisted stored rate such as 8000 loads as 48000.
		/// </summary>
		private int[]			sampleRates				= new int[] { 11025, 16000, 22050, 32000, 44100, 48000 };
		private int				sampleRate				= 44100;
		
		/// <summary>
		/// Accepted bitrates in kBit/s; any stored value not listed here loads as the last entry,
		/// 192.
		/// </summary>
		private int[]			bitrates				= new int[13] { 8, 10, 12, 16, 20, 32, 40, 48, 64, 96, 128, 160, 192 };
		private int				kBitRateNominal			= 160;
		private int				channels				= 2;

		private int				bytesPerSample			= 2;


		public WMACodec()
		{
			SettingsPage = "Codecs/WMA/WMASettings.xaml";
		}
		

		#region ICodec Members

		public virtual string Name
		{
			get { return "WMA"; }
		}

		public virtual string ID
		{
			get { return "wma"; }
		}

		public virtual bool IsDeviceFormat
		{
			get { return false; }
		}

		public string[] FileExtension
		{
			get { return new string[] { ".wma" }; }
		}

		/// <summary>
		/// Always returns null.
		/// </summary>
		public ContentControl Settings
		{
			get { return null; }
		}

		public int SampleRate
		{
			get { return sampleRate; }
			set
			{
				sampleRate = value;
				OnPropertyChanged("SampleRate");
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
				bytesPerSample = value / 8;
				OnPropertyChanged("BitsPerSample");
				OnPropertyChanged("BytesPerSample");
			}
		}

		/// <summary>
		/// Unlike the other codecs, these auto-properties keep assigned values, but Load and Store
		/// persist none of AudioQuality, KBitRateMin, KBitRateMax or Quality.
		/// </summary>
		public double AudioQuality
		{
			get;
			set;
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
        /// Fields are assigned directly, so no notifications fire; each key is baseID with
        /// %SETTING% replaced by the setting's constant.
        /// </summary>
        public void Load(string baseID)
		{
			sampleRate = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), 44100);
			if(Array.IndexOf(sampleRates, sampleRate) == -1)
				sampleRate = sampleRates[sampleRates.Length - 1];

			channels = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), 2);
			if(channels != 1 && channels != 2)
				channels = 2;

			kBitRateNominal = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), 192000);
			if(Array.IndexOf(bitrates, kBitRateNominal) == -1)
				kBitRateNominal = bitrates[bitrates.Length - 1];

			bytesPerSample = AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), 2);
			if(bytesPerSample != 1 && bytesPerSample != 2)
				bytesPerSample = 2;
		}

		public void Store(string baseID)
		{
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_KBitRateNominal), KBitRateNominal);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
		}

		public string ToString(string sSeparator = "\n")
		{
			// Reads the field directly; with the defaults this gives "WMA", "44100 Hz" and "160
			// kBit/s".
			return Name + sSeparator + SampleRate.ToString() + " Hz" + sSeparator + kBitRateNominal.ToString() + " kBit/s";
		}

		#endregion
	}

	/// <summary>
	/// Inherits the WMA tables, Load, Store and SettingsPage unchanged.
	/// </summary>
	internal class WindowsFormat : WMACodec
	{
		public WindowsFormat()
		{
		}

		public override string Name
		{
			get { return "Windows"; }
		}

		public override string ID
		{
			get { return "Windows"; }
		}

		public override bool IsDeviceFormat
		{
			// Marks this entry as a device format, unlike every other codec here, which returns
			// false.
			get { return true; }
		}
	}
}
