/*
 * Mixes the tracks of a mixer project into one encoded file with overlapping cross-fades. Execute
 * lays the tracks out one after another and adds a fade in and fade out to each track that is long
 * enough. It then writes this layout as track XML, opens that XML as an audio source and runs the
 * converter into the project's folder. Converter progress is forwarded as MIXING progress. Aborted
 * stops the mix only while a Progress handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Peru;
using Ash_Lang2.Interop;
using MusicStudio.Types;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;

namespace MusicStudio
{
	public class TrackMixerWorker : IWorker
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private TrackMixerProject m_project;
		private AudioEncoder.AudioEncoderCallback progressCallback;

		public TrackMixerWorker(TrackMixerProject project)
		{
			Aborted = false;
			m_project = project;

			progressCallback = new AudioEncoder.AudioEncoderCallback(AudioConvertCallbackFunc);
		}

		public void Execute()
		{
			// One length serves both as each fade's duration and as the overlap between
			// neighbouring tracks.
			const double c_fadeDuration = 10.0;
			List<Track> tracks = new List<Track>();
			double trackStart = 0.0;
			for (int i = 0; i < m_project.Tracks.Count; i++)
			{
				MusicTrack track = m_project.Tracks[i];
				Track xmlTrack = new Track(track.SourceURI, 0, track.Length);
				xmlTrack.TrackStart = trackStart;
				// Fades are added only to tracks longer than three fade lengths. A 25 s track
				// gives 10 < 25-20 = 5, which is false, so it gets no fades but still overlaps the
				// next track by the full fade length.
				if (c_fadeDuration < track.Length - 2 * c_fadeDuration)
				{
					TrackModifierFade fadeIn = new TrackModifierFade();
					fadeIn.Timestamp = 0;
					fadeIn.StartValue = 0;
					fadeIn.EndValue = 1;
					fadeIn.Duration = c_fadeDuration;
					xmlTrack.TrackModifier.Add(fadeIn);
					TrackModifierFade fadeOut = new TrackModifierFade();
					// The fade out starts one fade length before the track ends, at 170 for a 180
					// s track. This lines it up with the next track's fade in.
					fadeOut.Timestamp = track.Length - c_fadeDuration;
					fadeOut.StartValue = 1;
					fadeOut.EndValue = 0;
					fadeOut.Duration = c_fadeDuration;
					xmlTrack.TrackModifier.Add(fadeOut);
				}

				// Each following track starts one fade length before the previous one ends.
				// Example with three 180 s tracks: starts at 0, 170 and 340.
				if (i == 0)
				{
					trackStart += track.Length - c_fadeDuration;
				}
				else
				{
					trackStart += track.Length - c_fadeDuration;
				}

				tracks.Add(xmlTrack);
			}
			string xml = TrackXmlWriter.createXmlFromTracklist(tracks);

			// The project filename plus the codec's first extension is used as is, without passing
			// it through FilenameGenerator.
			string filename = m_project.Filename + m_project.Codec.FileExtension[0];
			Uri targetFile = new Uri(m_project.SelectedFolder, Uri.EscapeDataString(filename));
			AudioSource src = new AudioSource(xml, m_project.Codec.SampleRate, m_project.Codec.Channels, m_project.Codec.BytesPerSample);
			if (src == null)
			{
				throw new Exception("could not create audio source from trackxml: " + xml);
			}
			TrackConverter converter = new TrackConverter(src, m_project.Codec, targetFile, false, false);
			converter.ConvertCallback = progressCallback;
			converter.Execute();
			// The source is disposed only after the converter has returned.
			src.Dispose();
			src = null;
		}

		public bool AudioConvertCallbackFunc(double progress, int streamIndex)
		{
			if (Progress != null)
			{
				double d = progress;
				// A NaN progress is logged and reported as 0, so listeners never receive NaN.
				if (double.IsNaN(progress))
				{
					log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
					d = 0;
				}
				Progress(ProgressType.MIXING, Lang.@_("MusicStudio.TrackMixerWorker.Mixing", "Mixing tracks"), d);
				// Abort is honoured only while a Progress handler is attached. With no handler,
				// the converter is always told to continue.
				return !Aborted;
			}
			else
			{
				return true;
			}
		}

		public bool Aborted
		{
			get;
			set;
		}

		public event ProgressHandler Progress;
	}
}
