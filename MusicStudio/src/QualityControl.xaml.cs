/*
 * Offers four preset buttons (Medium, Good, CD, HQ) for a codec and highlights the one matching
 * its settings. Clicking a button copies that preset's values from the Qualities list onto the
 * codec. Update works the other way: it finds which preset the codec's current values match, or
 * CUSTOM if none does. The active preset's button is drawn at full opacity and the others at half.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MusicStudio.Classes;
using MusicStudio.Interfaces;

namespace MusicStudio
{
	public partial class QualityControl
	{
		private ICodec codec;
		/// <summary>
		/// This starts as CUSTOM, so no button is highlighted until a preset is chosen or Update
		/// runs.
		/// </summary>
		private Types.Quality quality = Types.Quality.CUSTOM;
		private List<CodecQuality> qualities = new List<CodecQuality>();
		public QualityControl(ICodec codecObject)
			: base()
		{
			InitializeComponent();

			this.codec = codecObject;
		}

		public Types.Quality Quality
		{
			get { return this.quality; }
			set
			{
				this.quality = value;
				// Only the first preset with the chosen Quality is applied. If no preset has it,
				// the codec is left unchanged, but the selected quality still switches.
				foreach (CodecQuality q in qualities)
				{
					if (q.Quality == value)
					{
						codec.SampleRate = q.SampleRate;
						codec.KBitRateNominal = q.KBitRateNominal;
						codec.Channels = q.Channels;
						codec.BytesPerSample = q.BytesPerSample;
						codec.AudioQuality = q.AudioQuality;
						break;
					}
				}
				updateButtonStates();
			}
		}

		public List<CodecQuality> Qualities
		{
			get
			{
				return qualities;
			}
			set
			{
				qualities = value;
			}
		}

		private void Medium_Click(object sender, System.EventArgs e)
		{
			this.Quality = Types.Quality.MEDIUM;
		}

		private void Good_Click(object sender, System.EventArgs e)
		{
			this.Quality = Types.Quality.GOOD;
		}

		private void CD_Click(object sender, System.EventArgs e)
		{
			this.Quality = Types.Quality.CD;
		}

		private void HQ_Click(object sender, System.EventArgs e)
		{
			this.Quality = Types.Quality.HQ;
		}

		private void updateButtonStates()
		{
			if (Quality == Types.Quality.MEDIUM)
			{
				Medium.Opacity = 1;
			}
			else
			{
				Medium.Opacity = 0.5;
			}
			if (Quality == Types.Quality.GOOD)
			{
				Good.Opacity = 1;
			}
			else
			{
				Good.Opacity = 0.5;
			}
			if (Quality == Types.Quality.CD)
			{
				CD.Opacity = 1;
			}
			else
			{
				CD.Opacity = 0.5;
			}
			if (Quality == Types.Quality.HQ)
			{
				HQ.Opacity = 1;
			}
			else
			{
				HQ.Opacity = 0.5;
			}
		}

		public void Update()
		{
			quality = Types.Quality.CUSTOM;
			// The loop does not stop at the first match. If several presets match, the last one in
			// the list wins.
			foreach (CodecQuality q in qualities)
			{
				if (q.IsQuality(codec))
				{
					quality = q.Quality;
				}
			}
			updateButtonStates();
		}
	}
}
