/*
 * Holds the uncompressed WAV export settings: sample rate, channel count and sample width, with
 * change notifications raised through CodecBase. Load reads these three from AppInfo.ValueStore
 * and falls back to fixed values when a stored value is outside the accepted set, and Store writes
 * them back. There is no bitrate: KBitRateNominal always reads 0, and ToString shows bit depth
 * instead.
 */
using System;
using System.Windows.Controls;
using MusicStudio.Codecs;
using MusicStudio.Interfaces;
using static MusicStudio.Types;

namespace MusicStudio.Codecs
{
	public class WAVCodec : CodecBase, ICodec
	{
		/// <summary>
		/// Accepted sample rates; 11025 is not among them, so a stored 11025 loads as 48000, the
		/// last entry.
		/// </summary>
		private int[]			sampleRates				= new int[6]{ 8000, 16000, 22050, 32000, 44100, 48000 };
		private int				sampleRate				= 44100;

		private int				channels				= 2;

		private int				bytesPerSample			= 2;

		public WAVCodec()
		{
			SettingsPage = "Codecs/WAV/WAVSettings.xaml";
		}


		#region ICodec Members

		public string Name
		{
			get { return "WAV"; }
		}

		public	string ID
		{
			get { return "wav"; }
		}

		public virtual bool IsDeviceFormat
		{
			get { return false; }
		}

		public string[] FileExtension
		{
			get { return new string[] { ".wav" }; }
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
				// Integer division: 24 stores 3, 16 stores 2.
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

		/// <summary>
		/// Reads 0 and discards assignments, since the format has no bitrate to choose.
		/// </summary>
		public int KBitRateNominal
		{
			get { return 0; }
			set { }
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
        /// Assigns fields directly, so loading raises no notifications; bytesPerSample ends as 1 or
        /// 2, making BitsPerSample 8 or 16.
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
		}

		public void Store(string baseID)
		{
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_SampleRate), sampleRate);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_Channels), channels);
			AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Codec_Setting_BytesPerSample), bytesPerSample);
		}

		public string ToString(string sSeparator = "\n")
		{
			// With the defaults this gives "WAV", "44100 Hz" and "16 Bit".
			return Name + sSeparator + SampleRate.ToString() + " Hz" + sSeparator + BitsPerSample.ToString() + " Bit";
		}

		#endregion
	}
}
