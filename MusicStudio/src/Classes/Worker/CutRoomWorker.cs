/*
 * Cuts one source recording into several files. Each entry of the project's track XML list is
 * opened as an audio source in the codec's format, encoded by a TrackConverter into a new file in
 * the selected folder, and then tagged. Before the loop, the source file is probed once for
 * playability and length, and its tags are loaded, using a MusicTrack that every output's
 * TrackFileTag then receives. DoExecute updates trackIndex and curTargetFile before each
 * conversion, and the conversion callback reads them with trackCount to report overall progress.
 * The first failing segment ends the run, and its error is logged and kept in LastError rather
 * than thrown.
 */
using Common.Logging.Interfaces;
using Common;
using MusicStudio.Classes.Projects;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using static MusicStudio.Types;
using Peru;
using System;
using System.IO;

namespace MusicStudio.Classes.Worker
{
    public class CutRoomWorker : WorkerBase
    {
        private static readonly ILog          log                 = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private MusicStudio.Classes.Projects.CutRoomProject m_project = null;
        /// <summary>
        /// Index of the segment being converted. It starts at -1 and is incremented at the top of
        /// each loop pass, so the first segment reports index 0.
        /// </summary>
        private int                 trackIndex  = -1;
        /// <summary>
        /// Number of track descriptions, fixed in the constructor. It stays 0 when no project is
        /// given.
        /// </summary>
        private int                 trackCount  = 0;
        /// <summary>
        /// Created once in the constructor and handed to every TrackConverter, so all segments
        /// report through AudioConvertCallbackFunc.
        /// </summary>
        private AudioEncoder.AudioEncoderCallback
                                    progressCallback;
        /// <summary>
        /// File name of the output being written, substituted for %TRACKNAME% in the progress text.
        /// </summary>
        private string curTargetFile = "";

        public CutRoomWorker(MusicStudio.Classes.Projects.CutRoomProject project)
                : base()
        {
            // Turned off for this worker because DoExecute catches its own failures and stores
            // them in LastError.
            DoThrowExceptionsOnExecute = false;
            m_project = project;
            progressCallback = new AudioEncoder.AudioEncoderCallback(AudioConvertCallbackFunc);

            if (project != null)
            {
                this.trackCount = project.TrackXmlList.Count;
            }
        }

        protected override void DoExecute()
        {
            try
            {
                // Both checks throw inside the outer try, so a missing project or codec is only
                // logged and stored in LastError, not thrown to the caller.
                if (m_project == null)
                {
                    throw new ArgumentNullException("EditTracksWorker - m_project = null");
                }

                if (m_project.Codec == null)
                {
                    throw new ArgumentNullException("EditTracksWorker - codec = null");
                }

                // Declared outside the inner try so that the catch can name the failing file and
                // the finally can dispose it.
                Peru.Uri targetUri = null;
                try
                {
                    try
                    {

                        // get filename
                        string filename = m_project.Filename + m_project.Codec.FileExtension[0];

                        // get codec
                        MusicStudio.Interfaces.ICodec codec = m_project.Codec;

                        // Declared outside the try so that the finally can dispose it both after
                        // the loop and after a failure.
                        AudioSource audioSourceNew = null;
                        try
                        {
                            // get file info
                            MusicTrack newTrack = new MusicTrack();
                            // newTrack describes the whole source recording and is passed to the
                            // TrackFileTag of every output below.
                            newTrack.SourceURI = m_project.SourceUri;
                            newTrack.Filename = m_project.SourceUri.Filename;
                            newTrack.FileSize = Peru.System.GetFileSize(m_project.SourceUri);
                            {
                                AudioSource audioSource = null;
                                try
                                {
                                    // The probe uses a fixed 44100, 2, 2 format, independent of
                                    // the codec, to learn whether the source decodes and how long
                                    // it is. A failure here is logged and marks the track
                                    // unplayable without stopping the cut.
                                    audioSource = new AudioSource(newTrack.SourceURI, 44100, 2, 2, false);
                                    if (audioSource != null && audioSource.IsOk)
                                    {
                                        newTrack.IsPlayable = true;
                                        newTrack.Length = audioSource.Duration;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Disposed and nulled here so that the finally below does not
                                    // dispose it a second time.
                                    if (audioSource != null)
                                    {
                                        audioSource.Dispose();
                                    }
                                    audioSource = null;
                                    log.Info("AddFile: Could not create audio source");
                                    log.Exception(ex);
                                    newTrack.IsPlayable = false;
                                }
                                finally
                                {
                                    if (audioSource != null)
                                    {
                                        audioSource.Dispose();
                                    }
                                    audioSource = null;
                                    // Forces a collection and waits for pending finalizers, so
                                    // objects released above are finalized before the next file is
                                    // opened.
                                    GC.Collect();
                                    GC.WaitForPendingFinalizers();
                                }
                            }

                            TrackFileTag sourceTagFile = null;
                            try
                            {
                                // Unlike the probe above, an exception while loading the source
                                // tags is not caught locally and ends the whole cut through the
                                // catch below.
                                sourceTagFile = new TrackFileTag(newTrack, newTrack.SourceURI);
                                sourceTagFile.Load(false);
                            }
                            finally
                            {
                                if (sourceTagFile != null)
                                {
                                    sourceTagFile.Dispose();
                                }
                                sourceTagFile = null;
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                            }

                            // create new tracks from track descriptions
                            foreach (string trackXmlString in m_project.TrackXmlList)
                            {
                                // Incremented before anything can fail, so progress reported for a
                                // segment always uses that segment's position.
                                trackIndex++;

                                // Each XML string describes one segment. It is decoded directly in
                                // the codec's sample rate, channel count and sample size, so the
                                // converter receives data in its own format.
                                audioSourceNew = new AudioSource(
                                    trackXmlString,
                                    codec.SampleRate,
                                    codec.Channels,
                                    codec.BytesPerSample
                                    );

                                // An unusable segment throws, which ends the loop, so the segments
                                // after it are not written.
                                if (audioSourceNew == null || audioSourceNew.IsOk == false)
                                {
                                    throw new Exception("could not create audio source from trackxml: " + trackXmlString);
                                }

                                // create target file
                                targetUri = FilenameGenerator.GenerateTargetUri(m_project.SelectedFolder, filename, true);
                                // Set before Execute so that the callback's progress text names
                                // the file currently being written.
                                curTargetFile = targetUri.Filename;
                                TrackConverter tConv = new TrackConverter(audioSourceNew, codec, targetUri, false);
                                tConv.ConvertCallback = progressCallback;
                                // Encoding progress reaches AudioConvertCallbackFunc through the
                                // callback assigned above.
                                tConv.Execute();

                                // write file tags
                                try
                                {
                                    // Title and TrackNumber need to be changed, as the track numbers of file tags and config do not match
                                    TrackFileTag tagFile = new TrackFileTag(newTrack, targetUri);
                                    tagFile.Title = "";
                                    tagFile.TrackNumber = "";
                                    tagFile.Store(false);
                                }
                                catch (Exception ex)
                                {
                                    // A tag failure only records the message and LastError. The
                                    // segment still goes into DoneFiles, and the loop continues.
                                    LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.CutRoomWorker.TrackFileTag.Source", "The metadata could not be saved.");
                                    LastError = ex;
                                }

                                // success:
                                DoneFiles.Add(targetUri.ToString());
                            }
                        }
                        finally
                        {
                            if (audioSourceNew != null)
                            {
                                audioSourceNew.Dispose();
                            }
                            audioSourceNew = null;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Info("EditTracksWorker - Error while writing file: " + (targetUri != null ? targetUri.ToString() : ""));
                        log.Exception(ex);
                        // The target is added only if one was generated. A failure while probing
                        // or loading the source tags leaves FailedFiles unchanged.
                        if (targetUri != null)
                        {
                            FailedFiles.Add(targetUri.ToString());
                        }
                        if (ex is UnauthorizedAccessException)
                        {
                            // The two access errors are told apart by whether the exception text
                            // contains the target file name. For example, a message that mentions
                            // the generated "Cut.mp3" selects the destination text, and any other
                            // message selects the source text.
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

                        // Rethrown so the outer finally disposes the target uri; the outermost
                        // catch logs it and keeps it as the job's error.
                        throw;
                    }
                }
                finally
                {
                    // Disposes the target URI whether the cut succeeded or failed.
                    if (targetUri != null)
                    {
                        targetUri.Dispose();
                    }
                    targetUri = null;
                }
            }
            catch (Exception ex)
            {
                // Catches everything from the checks and the loop, so DoExecute itself returns
                // normally and the outcome is read from LastError, DoneFiles and FailedFiles.
                log.Exception(ex);
                LastError = ex;
            }

        }


        /// <summary>
        /// Callback function for audio convert progress.
        /// </summary>
        /// <param name="progress">encoding progress</param>
        /// <param name="streamIndex">micro stream index</param>
        /// <returns>delegate return value</returns>
        private bool AudioConvertCallbackFunc(double progress, int streamIndex)
        {
            // The localized text is built only when a listener is registered.
            if (HasProgressListener())
            {
                string text = Ash_Lang2.Interop.Lang._("MusicStudio.trackconverting.progresstext.converting","Converting: %TRACKNAME%");
                text = text.Replace("%TRACKNAME%", curTargetFile);
                // A NaN progress is reported as 0 for the current segment instead of passing NaN
                // on to listeners.
                if (double.IsNaN(progress))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    fireProgress(ProgressType.CONVERTING, text, Utils.calculateAllProgress(0, trackIndex, trackCount));
                }
                else
                {
                    fireProgress(ProgressType.CONVERTING, text, Utils.calculateAllProgress(progress, trackIndex, trackCount));
                }
            }
            // Returns false once the worker is aborted, and the converter receives this as the
            // callback's result.
            return !Aborted;
        }
    }
}
