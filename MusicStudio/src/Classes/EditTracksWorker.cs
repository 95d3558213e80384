/*
 * Writes an edited track mix to one file. Execute builds the target URI from the project's folder,
 * filename and codec extension, creates an audio source from the project's track XML in the
 * codec's sample format, and runs a TrackConverter into that target. The converter reports back
 * through AudioConvertCallbackFunc, which forwards progress to Progress subscribers as MIXING and
 * lets Aborted stop the conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Common;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes {
    public class EditTracksWorker : IWorker {
		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        EditTracksProject m_project;

        public EditTracksWorker(EditTracksProject project) {
            m_project = project;
            Aborted = false;
            // The delegate is created once here and handed to the converter in Execute.
            progressCallback = AudioConvertCallbackFunc;
        }

        MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback progressCallback;

        public void Execute() {
			String filename = m_project.Filename + m_project.Codec.FileExtension[0];
			// The filename is escaped before being resolved against SelectedFolder, so spaces and
			// reserved characters become percent-escapes in the URI.
			Uri targetUri = new Uri(m_project.SelectedFolder, Uri.EscapeDataString(filename));

			AudioSource audioSource = new AudioSource(m_project.TrackXml, m_project.Codec.SampleRate, m_project.Codec.Channels, m_project.Codec.BytesPerSample);
			if (audioSource == null) {
				throw new Exception("could not create audio source from trackxml: "+m_project.TrackXml);
			}
			TrackConverter converter = new TrackConverter(audioSource, m_project.Codec, targetUri, false, false) { ConvertCallback = progressCallback };
			converter.Execute();
        }

        /// <summary>
        /// Replaces NaN progress with 0 after logging it. Returns false once Aborted is set so the
        /// converter stops, and true when nobody listens.
        /// </summary>
        public bool AudioConvertCallbackFunc(double progress, int streamIndex) {
            if (cc != null) {
                double p = progress;
                if (double.IsNaN(progress)) {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    p = 0;
                }
		        cc(Types.ProgressType.MIXING, Lang._("MusicStudio.Classes.EditTracksWorker.Creating", "Creating file"), p);
                return Aborted == false;
            }

            return true;
        }

        public bool Aborted {
            get;
            set;
        }

        private MusicStudio.Types.ProgressHandler cc;

        public event Types.ProgressHandler Progress {
            add {
                cc = (MusicStudio.Types.ProgressHandler)Delegate.Combine(cc, value);
            }
            remove {
                cc = (MusicStudio.Types.ProgressHandler)Delegate.Remove(cc, value);
            }
        }
    }
}
