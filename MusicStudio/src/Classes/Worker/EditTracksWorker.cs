/*
 * Writes one new file from a track list described as XML into a generated target in the selected
 * folder, using the base class's DoWriteXmlTrackListToFile. It then copies the tags of a separate
 * source file onto the new file. Encoder progress is reported as mixing progress without per-track
 * scaling, since only one output is written. This worker does not turn DoThrowExceptionsOnExecute
 * off, and any write failure is logged, recorded and rethrown to the caller.
 */
using Common.Logging.Interfaces;
using Common;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using static MusicStudio.Types;
using Peru;
using System;
using System.IO;

namespace MusicStudio.Classes.Worker
{
    public class EditTracksWorker : WriteTrackListToFile
    {
        private static readonly ILog          log                 = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private EditTracksProject   m_project   = null;
        /// <summary>
        /// Localized once, when the worker is created, and reused for every progress event.
        /// </summary>
        private readonly string     sProgressText = Ash_Lang2.Interop.Lang._("MusicStudio.Classes.EditTracksWorker.Creating", "Creating file");



        public EditTracksWorker(EditTracksProject project)
                : base()
        {
            m_project = project;
        }

        /// <summary>
        /// These checks throw before the try, so they are neither logged here nor added to
        /// FailedFiles.
        /// </summary>
        protected override void DoExecute()
        {
            if (m_project == null)
            {
                throw new ArgumentNullException("EditTracksWorker - m_project = null");
            }

            if (m_project.Codec == null)
            {
                throw new ArgumentNullException("EditTracksWorker - codec = null");
            }

            Peru.Uri targetUri = null;
            try
            {

                // get filename
                string filename = m_project.Filename + m_project.Codec.FileExtension[0];

                // create target file
                targetUri = FilenameGenerator.GenerateTargetUri(m_project.SelectedFolder, filename, true);

                // write tracks to file
                DoWriteXmlTrackListToFile(m_project.TrackXml, m_project.Codec, targetUri);

                // Tags are copied only if both the new file and the tag source support file tags.
                // Otherwise the file is written without tags and still counts as done.
                if (FileTag.AreSupported(targetUri) && FileTag.AreSupported(m_project.SourceUriForFileTags))
                {
                    try
                    {
                        // Store fileTags
                        TrackFileTag tagFile = new TrackFileTag(new MusicTrack()
                        {
                            SourceURI = m_project.SourceUriForFileTags,
                            Filename = m_project.SourceUriForFileTags.Filename,
                            FileTagsChanged = false
                        }, targetUri);
                        // The MusicTrack handed to TrackFileTag only points at the tag source and
                        // has FileTagsChanged set to false.
                        tagFile.Store(true);
                    }
                    catch (Exception ex)
                    {
                        // A tag failure leaves the written file in DoneFiles, and only the message
                        // and LastError record it. The message key is the same one CutRoomWorker
                        // uses.
                        LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.CutRoomWorker.TrackFileTag.Source", "The metadata could not be saved.");
                        LastError = ex;
                    }
                    finally
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }

                // success:
                DoneFiles.Add(targetUri.ToString());
            }
            catch (Exception ex)
            {
                log.Info("EditTracksWorker - Error while writing file: " + (targetUri != null ? targetUri.ToString() : ""));
                log.Exception(ex);
                if (targetUri != null)
                {
                    FailedFiles.Add(targetUri.ToString());
                }
                if (ex is UnauthorizedAccessException)
                {
                    // The access error is attributed to the destination when its message contains
                    // the target file name, and to a source file otherwise.
                    if (targetUri != null && ex.Message.Contains(targetUri.Filename))
                    {
                        // target file could not be created:
                        LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.EditTracksWorker.UnauthorizedAccessException.Destination", "Could not create the new file, because the access to the target location was denied.");
                    }
                    else
                    {
                        // a source file could not be opened:
                        LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.EditTracksWorker.UnauthorizedAccessException.Source", "Could not create the new file, because the access to a source file was denied.");
                    }
                }
                else if (ex is FileNotFoundException)
                {
                    LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.EditTracksWorker.FileNotFoundException", "Could not create the new file, because a file is missing. Maybe it was deleted or renamed.");
                }

                // Rethrown so the caller sees the failure. The finally still disposes the target
                // URI.
                throw;
            }
            finally
            {
                if (targetUri != null)
                {
                    targetUri.Dispose();
                }
                targetUri = null;
            }
        }


        /// <summary>
        /// Callback function for audio convert progress.
        /// </summary>
        /// <param name="progress">encoding progress</param>
        /// <param name="streamIndex">micro stream index</param>
        /// <returns>delegate return value</returns>
        protected override bool AudioConvert_CallbackFunc(double progress, int streamIndex)
        {
            if (HasProgressListener())
            {
                // A NaN progress is reported as 0. Any other value is passed to listeners
                // unchanged.
                if (double.IsNaN(progress))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    fireProgress(ProgressType.MIXING, sProgressText, 0);
                }
                else
                {
                    fireProgress(ProgressType.MIXING, sProgressText, progress);
                }
            }
            // Returns false once the worker is aborted.
            return !Aborted;
        }

    }
}
