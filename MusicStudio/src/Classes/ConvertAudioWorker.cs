/*
 * Converts each track of a convert-audio project into the project's codec, one after another,
 * writing each result into the selected folder and then tagging it. The constructor records an
 * analytics feature start for the codec type, captures the track count and binds the progress
 * callback. Execute builds each target name and runs a TrackConverter, which calls back into
 * AudioConvertCallbackFunc. That callback turns per-track progress into overall progress from
 * trackIndex and trackCount, and its answer decides whether the conversion goes on.
 */
using System;
using Ash_Lang2.Interop;

using MusicStudio.Interfaces;
using MusicStudio.Codecs;
using MusicStudio.Dialogs;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;
using IO = System.IO;
using Common.TagLib;

using Types = Common.Classes.Types;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Classes
{
    public class ConvertAudioWorker : IWorker
    {
        private ConvertAudioProject project;
        private AudioEncoder.AudioEncoderCallback progressCallback;
        private string currentTargetFile = "";

        public ConvertAudioWorker(ConvertAudioProject project)
        {
            // Only the five listed codec types record a feature start; any other codec records
            // nothing.
            if (project.Codec is MP3Codec)
            {
                Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO_MP3);
            }
            else if (project.Codec is WMACodec)
            {
                Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO_WMA);
            }
            else if (project.Codec is WAVCodec)
            {
                Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO_WAV);
            }
            else if (project.Codec is OGGCodec)
            {
                Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO_OGG);
            }
            else if (project.Codec is FLACCodec)
            {
                Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO_FLAC);
            }

            Aborted = false;
            this.project = project;
            // Captured once here, so the overall progress denominator reflects the track list as
            // it was when the worker was created.
            trackCount = project.Tracks.Count;
            progressCallback = AudioConvertCallbackFunc;
        }

        public void Execute()
        {
            ICodec codec = project.Codec;

            foreach (MusicTrack track in project.Tracks)
            {
                // Checked only between tracks; stopping inside a track depends on the callback's
                // return value.
                if (Aborted)
                {
                    return;
                }

                TrackConverter converter;

                // The codec's first extension is appended straight to the format pattern with no
                // separator added. The result then passes through the track-based and folder-based
                // name generators.
                currentTargetFile = project.OutputFormat + codec.FileExtension[0];

                currentTargetFile = FilenameGenerator.Generate(track, currentTargetFile);

                currentTargetFile = FilenameGenerator.Generate(project.SelectedFolder, currentTargetFile);

                // The escaped name is resolved against SelectedFolder as a relative URI. That
                // keeps the folder's last segment only when the folder URI ends in a slash, which
                // OutputFormatPage ensures.
                converter = new TrackConverter(track, codec, new Uri(project.SelectedFolder, Uri.EscapeDataString(currentTargetFile)), false, false);

                converter.ConvertCallback = progressCallback;

                converter.Execute();

                // Advanced after conversion, so during a track's callbacks it holds that track's
                // zero-based position.
                trackIndex++;

                TrackFileTag trackTagger = new TrackFileTag(track, new Uri(project.SelectedFolder, Uri.EscapeDataString(currentTargetFile)));
                trackTagger.Store();
                trackTagger.Dispose();
            }
        }

        private int trackIndex = 0;
        private int trackCount = 0;

        public bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            if (Progress != null)
            {
                if (double.IsNaN(progress))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                }

                Progress(Types.ProgressType.RIPAUDIOCD, currentTargetFile, Utils.calculateAllProgress(progress, trackIndex, trackCount));

                // Returning false asks the converter to stop. Without a Progress subscriber the
                // method always returns true, so Aborted then only takes effect between tracks.
                return !Aborted;
            }
            return true;
        }

        public bool Aborted { get; set; }

        public event Types.ProgressHandler Progress;

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    }
}
