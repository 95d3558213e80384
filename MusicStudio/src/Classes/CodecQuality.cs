/*
 * Holds one preset of codec settings and tests whether a codec's current settings match it
 * exactly. QualityControl copies these values onto a codec to apply a preset, and uses IsQuality
 * to find which preset, if any, the codec is in.
 */
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
	public class CodecQuality
	{
		public CodecQuality(Types.Quality quality, int sampleRate, int kBiteRateNominal, int channels, int bytesPerSample, double audioquality)
		{
			Quality = quality;
			SampleRate = sampleRate;
			KBitRateNominal = kBiteRateNominal;
			Channels = channels;
			BytesPerSample = bytesPerSample;
			AudioQuality = audioquality;
		}

		/// <summary>
		/// All five settings must be equal for a match, and AudioQuality is a double compared
		/// exactly.
		/// </summary>
		public bool IsQuality(ICodec codec)
		{
			if (codec.SampleRate != SampleRate)
				return false;
			if (codec.KBitRateNominal != KBitRateNominal)
				return false;
			if (codec.Channels != Channels)
				return false;
			if (codec.BytesPerSample != BytesPerSample)
				return false;
			if (codec.AudioQuality != AudioQuality)
				return false;
			return true;
		}

		public Types.Quality Quality { get; set; }

		public int SampleRate { get; set; }

		public int KBitRateNominal { get; set; }

		public int Channels { get; set; }

		public int BytesPerSample { get; set; }

		public double AudioQuality { get; set; }
	}
}
