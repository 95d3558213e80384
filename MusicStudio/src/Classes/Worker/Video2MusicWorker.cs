/*
 * Extracts a video's audio into a file in the project's codec, with the conversion described by
 * the project's XML track list. DoExecute builds the target path, hands the XML straight to the
 * base class writer, and records the outcome in DoneFiles or FailedFiles.
 * AudioConvert_CallbackFunc passes encoder progress through unchanged and stops the conversion
 * once the worker is aborted.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Peru;
using System;
using System.IO;
using System.Windows.Controls;

namespace MusicStudio.Classes.Worker
{
    public class Video2MusicWorker : WriteTrackListToFile
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The project is not checked here; DoExecute rejects a null project or a null codec.
        /// </summary>
        public Video2MusicWorker(Video2MusicProject project) : base() // ctor with default progress handler
        {
            m_project = project;
        }

        // do the real work...
        protected override void DoExecute()
        {
            if (m_project == null)
            {
                throw new System.ArgumentNullException("Video2MusicWorker - project = null");
            }
            if (m_project.Codec == null)
            {
                throw new System.ArgumentNullException("Video2MusicWorker - codec = null");
            }
            
            Peru.Uri targetURI = null;
            try
            {
                // The target is the project name plus the codec's first extension, inside the
                // selected folder.
                string filename = m_project.Filename + m_project.Codec.FileExtension[0];
                targetURI = FilenameGenerator.GenerateTargetUri(m_project.SelectedFolder, filename, true, null);

                // The project supplies a ready-made XML track list, so no editor tracks are built
                // here.
                DoWriteXmlTrackListToFile(m_project.TrackXml, m_project.Codec, targetURI);

                // Only reached when writing did not throw.
                DoneFiles.Add(targetURI.ToString());
            }
            catch (Exception exc)
            {
                if (targetURI != null)
                {
                    log.Info("Video2MusicWorker - Error while writing file: " + targetURI.ToString());
                }
                else
                {
                    log.Info("Video2MusicWorker - Error while writing file");
                }
                log.Exception(exc);
                // A failure before the target URI exists leaves FailedFiles untouched.
                if (targetURI != null)
                {
                    FailedFiles.Add(targetURI.ToString());
                }

                if (exc is UnauthorizedAccessException)
                {
                    LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.Video2MusicWorker.UnauthorizedAccessException", "Could not extract the audio stream from the video, because the access to a video file was denied.");
                }
                else if (exc is FileNotFoundException)
                {
                    LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.Video2MusicWorker.FileNotFoundException", "Could not extract the audio stream from the video, because the video file is missing. Maybe it was deleted or renamed.");
                }
                // The user message is set for access and missing-file errors only. Every error is
                // rethrown.
                throw;
            }
            finally
            {
                if (targetURI != null) { targetURI.Dispose(); } targetURI = null;
                // The target URI is released and a full garbage collection with finalizers runs
                // whether writing succeeded or failed.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            };
        }

        // returns 'true' if ok and conversation continues normally, 
        // 'false' if conversation process should be stopped/aborted
        protected override bool AudioConvert_CallbackFunc(double progress, int streamIndex)
        {
            if (HasProgressListener())
            {
                double percent = progress;
                if (double.IsNaN(percent))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    percent = 0;
                }
                // Progress is forwarded unscaled, because extraction is the only phase this worker
                // has.
                fireProgress(Types.ProgressType.RIPAUDIOCD, m_sExtractingProgressText, percent);
            }
            return (Aborted == false);
        }

        // ------------------------------
        // MEMBER VARIABLES
        // ------------------------------

        private Projects.Video2MusicProject m_project = null;
        private readonly string m_sExtractingProgressText = Ash_Lang2.Interop.Lang._("MusicStudio.Video2MusicWorker.ExtractingAudio", "Extracting audio data...");
    }
}
