/*
 * Extracts audio from a video into a single file in the selected codec. The constructor reports a
 * feature start chosen by the codec's type. Execute resolves the target URI from folder, filename
 * and first codec extension, builds an audio source from the project's track XML, and runs a
 * TrackConverter. The converter's callback forwards progress to Progress subscribers and stops the
 * conversion once Aborted is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ash_Inet;
using MusicStudio.Codecs;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes {
    public class Video2MusicWorker : IWorker {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        Video2MusicProject m_project;

        public Video2MusicWorker(Video2MusicProject project) {

			// Only the five listed codec types report a codec-specific feature; any other codec
			// reports nothing here.
			if (project.Codec is MP3Codec) {
				Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_MP3);
			} else if (project.Codec is WMACodec) {
				Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_WMA);
			} else if (project.Codec is WAVCodec) {
				Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_WAV);
			} else if (project.Codec is OGGCodec) {
				Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_OGG);
			} else if (project.Codec is FLACCodec) {
				Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC_FLAC);
			}

            m_project = project;
            Aborted = false;
            progressCallback = AudioConvertCallbackFunc;
        }

        MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback progressCallback;

        public void Execute() {
			String filename = m_project.Filename + m_project.Codec.FileExtension[0];
			// Escaping the filename keeps characters such as spaces or '#' from being read as URI
			// syntax when it is resolved against SelectedFolder.
			Uri targetUri = new Uri(m_project.SelectedFolder, Uri.EscapeDataString(filename));

			// The source is decoded to the codec's sample rate, channel count and bytes per
			// sample.
			MusicStudio.Interop.Classes.AudioSource audioSource = new MusicStudio.Interop.Classes.AudioSource(m_project.TrackXml, m_project.Codec.SampleRate, m_project.Codec.Channels, m_project.Codec.BytesPerSample);
			if (audioSource == null) {
				throw new Exception("could not create audio source from trackxml: "+m_project.TrackXml);
			}
			TrackConverter converter = new TrackConverter(audioSource, m_project.Codec, targetUri, false, false) { ConvertCallback = progressCallback };
			converter.Execute();
        }

        /// <summary>
        /// NaN progress is logged and reported as 0, and each report uses RIPAUDIOCD with empty
        /// text. Returning false once Aborted is set stops the converter; with no subscriber the
        /// method returns true and the conversion continues.
        /// </summary>
        public bool AudioConvertCallbackFunc(double progress, int streamIndex) {
            if (cb != null) {
                double p = progress;
                if (double.IsNaN(progress)) {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    p = 0;
                }
		        cb(Types.ProgressType.RIPAUDIOCD, "", p);
                return Aborted == false;
            }

            return true;
        }

        public bool Aborted {
            get;
            set;
        }

        /// <summary>
        /// Combined delegate of the Progress subscribers, built by the event accessors below.
        /// </summary>
        private MusicStudio.Types.ProgressHandler cb;

        public event Types.ProgressHandler Progress {
            add {
                cb = (MusicStudio.Types.ProgressHandler)Delegate.Combine(cb, value);
            }
            remove {
                cb = (MusicStudio.Types.ProgressHandler)Delegate.Remove(cb, value);
            }
        }
    }
}
