/*
 * Records audio from an input device straight into an encoded file, then adds the file to the open
 * music project or deletes it. The constructor reports the chosen codec to analytics and builds
 * the encoder and recording callback delegates. Execute creates the audio source, wires the
 * callbacks, starts the device and runs the converter into the project's folder. Only after the
 * converter returns is the source disposed and the file kept or removed. Setting Aborted makes
 * both callbacks return false, which is how a caller ends the recording. DontAddFile decides the
 * file's fate when it is read after conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Peru;
using Ash_Lang2.Interop;
using MusicStudio.Types;
using Peru.Media;
using Ash_Inet;
using Ash_Inet2.Interop;

namespace MusicStudio.Classes
{
	public class RecordWorker : IWorker
	{
		private RecordProject project;
		private AudioEncoder.AudioEncoderCallback progressCallback;
		private MusicStudio.Interop.Classes.AudioSource.RecordingCallbackHandler recordingCallback;
		private MusicStudio.Interop.Classes.AudioSource.RecordingVolumeCallbackHandler volumeCallback;
		private bool aborted = false;
		private Uri targetFile;

		private MusicStudio.Interop.Classes.AudioSource source;
		private AudioInDevice inDevice;

		public RecordWorker(RecordProject project, AudioInDevice inDevice)
		{
			if (project.Codec is MusicStudio.Codecs.MP3Codec)
			{
				AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RECORD_MP3);
			}
			else if (project.Codec is MusicStudio.Codecs.WMACodec)
			{
				AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RECORD_WMA);
			}
			else if (project.Codec is MusicStudio.Codecs.WAVCodec)
			{
				AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RECORD_WAV);
			}
			else if (project.Codec is MusicStudio.Codecs.OGGCodec)
			{
				AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RECORD_OGG);
			}
			else if (project.Codec is MusicStudio.Codecs.FLACCodec)
			{
				AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_RECORD_FLAC);
			}

			this.project = project;
			this.inDevice = inDevice;
			Aborted = false;

			// Both delegates are created once here and are reused by every call to Execute.
			progressCallback = new AudioEncoder.AudioEncoderCallback(AudioConvertCallbackFunc);
			recordingCallback = new AudioSource.RecordingCallbackHandler(RecordingCallbackFunc);
		}

		public void Execute()
		{
			// This is reset at the start of each run. A caller can set it while recording is in
			// progress to have the file deleted instead of added.
			DontAddFile = false;
			source = new MusicStudio.Interop.Classes.AudioSource(inDevice,
				project.Codec.SampleRate, project.Codec.Channels, project.Codec.BytesPerSample);
			if (!source.IsOk)
			{
				throw new Exception(string.Format("Could not find AudioSource for device '{0}'", inDevice.Name));
			}
			source.SetRecordingCallback(recordingCallback);
			// The volume callback is optional and is wired only if setVolumeCallback was called
			// before Execute.
			if (volumeCallback != null)
			{
				source.SetRecordingVolumeCallback(volumeCallback);
			}
			// Only the codec's first listed extension is used.
			string filename = project.Filename + project.Codec.FileExtension[0];

			filename = FilenameGenerator.Generate(project.SelectedFolder, filename);
			// The generated name is escaped so that characters such as spaces or '#' become part
			// of the path rather than URI syntax.
			targetFile = new Uri(project.SelectedFolder, Uri.EscapeDataString(filename));

			TrackConverter converter = new TrackConverter(source, project.Codec, targetFile, false, false);
			converter.ConvertCallback = progressCallback;
			// The device is started only after the converter and its callback are set up, just
			// before conversion begins.
			inDevice.StartRecording();
			converter.Execute();

			// The field is cleared after disposal so that a later run starts with a new source.
			source.Dispose();
			source = null;

			// The file is added or deleted only when the current project exposes a track list.
			// Otherwise it stays on disk unchanged.
			if (AppInfo.Project is MusicStudio.Interfaces.IMusicTracks)
			{
				MusicStudio.Interfaces.IMusicTracks musicProject = AppInfo.Project as MusicStudio.Interfaces.IMusicTracks;
				MusicStudio.Interfaces.ISelectedFilename selectedFilename = AppInfo.Project as MusicStudio.Interfaces.ISelectedFilename;
				if (!DontAddFile)
				{
					List<string> list = new List<string>();
					list.Add(targetFile.LocalPath);
					musicProject.AddFiles(selectedFilename.SelectedFolder, list.ToArray());
				}
				else
				{
					// A failed delete is caught, so Execute still returns normally.
					try
					{
						Peru.System.DeleteFile(Peru.Pathes.NativePathToUri(targetFile.LocalPath));
					}
					catch (Exception ex)
					{
						string s = ex.ToString();
					}
				}
			}
		}

		public void setVolumeCallback(AudioSource.RecordingVolumeCallbackHandler callback)
		{
			volumeCallback = callback;
		}

		public bool DontAddFile { get; set; }

		public bool Aborted
		{
			get
			{
				return aborted;
			}
			set
			{
				aborted = value;
			}
		}

		/// <summary>
		/// Encoder progress is not forwarded here. The return value only tells the encoder to keep
		/// going until Aborted is set.
		/// </summary>
		public bool AudioConvertCallbackFunc(double progress, int streamIndex)
		{
			return !Aborted;
		}

		/// <summary>
		/// Reports the recording position as RECORDING progress with an empty message. It returns
		/// false once Aborted is set, which stops the recording.
		/// </summary>
		public bool RecordingCallbackFunc(double fPosition)
		{
			if (Progress != null)
			{
				Progress(ProgressType.RECORDING, "", fPosition);
			}
			return !Aborted;
		}

		public event ProgressHandler Progress;
	}
}
