/*
 * Normalizes each track in two phases. First, the source is analysed to find the volume factor
 * that reaches the project's target level. Then a new file is written whose only track carries a
 * normalize modifier over its full length, using the base class's DoWriteTrackListToFile, and the
 * source's tags are copied onto it. Progress is split per track: analysis fills the first 30
 * percent and encoding the remaining 70 percent, both scaled through trackIndex and trackCount.
 * Analysis and write failures ask the user whether to continue, while tag failures are only
 * logged. With DeleteOriginalFiles set, the source goes to the recycle bin and the track is
 * repointed to the new file.
 */
using Common.Logging.Interfaces;
using Common;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using static MusicStudio.Types;
using Peru;
using System;
using System.Collections.Generic;
using System.IO;

namespace MusicStudio.Classes.Worker
{
    public class NormalizeWorker : WriteTrackListToFile
    {
        private static readonly ILog          log                 = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private NormalizeProject project = null;
        private int trackCount = 0;
        /// <summary>
        /// Set before analysis so that both progress callbacks can name the file.
        /// </summary>
        private string currentSourceFile = "";
        /// <summary>
        /// Starts at -1 and is incremented at the top of each pass, so the first track is 0. It
        /// also advances for tracks that fail or are skipped.
        /// </summary>
        private int trackIndex = -1;
        /// <summary>
        /// Templates whose %FILE% placeholder is replaced in each callback. They are localized once
        /// per worker.
        /// </summary>
        private readonly string m_sAnalyzeProgressBase = Ash_Lang2.Interop.Lang._("MusicStudio.Classes.NormalizeWorker.Analyzing", "Analyzing: %FILE%");
        private readonly string m_sNormalizeProgressBase = Ash_Lang2.Interop.Lang._("MusicStudio.Classes.NormalizeWorker.Normalizing", "Normalizing: %FILE%");

        public NormalizeWorker(NormalizeProject project)
                : base()
        {
            // Per-track failures are collected in LastError and FailedFiles. DoExecute throws only
            // for the null checks below or when the user declines to continue.
            DoThrowExceptionsOnExecute = false;
            this.project = project;

            if (project != null)
            {
                this.trackCount = project.Tracks.Count;
            }

        }

        protected override void DoExecute()
        {
            if (project == null)
            {
                throw new ArgumentNullException("NormalizeWorker - project = null");
            }

            if (project.Codec == null)
            {
                throw new ArgumentNullException("NormalizeWorker - codec = null");
            }

            // ...create AudioSource from the track file
            foreach (MusicTrack track in project.Tracks)
            {
                // Incremented before the abort check, so trackIndex always matches the track in
                // hand.
                trackIndex++;
                if (Aborted)
                {
                    return;
                }
                // create normalized track
                AudioSource trackAudioSource = null;
                Track newTrack = null;
                try
                {
                    // A missing, empty or folder URI fails the track like any other analysis
                    // error, so the user is still asked whether to continue.
                    if (track.SourceURI == null || track.SourceURI.IsEmpty || track.SourceURI.IsFolder)
                    {
                        throw new ArgumentException("Track has no source file.");
                    }
                    currentSourceFile = Common.Util.GetFilenameFromUriWithoutQuotes(track.SourceURI);

                    // The analysis source uses a fixed 44100, 2, 2 format regardless of the codec
                    // used for the output.
                    trackAudioSource = Utils.CreateAudioSourceFromMusicTrack(track, 44100, 2, 2, true);
                    if (trackAudioSource == null || trackAudioSource.IsOk == false)
                    {
                        // A file that no longer exists is reported as FileNotFoundException so
                        // that the catch shows the "missing" question. Other failures get a
                        // message naming the file and the codec.
                        if (track.SourceURI != null && Peru.System.FileExists(track.SourceURI) == false)
                        {
                            throw new FileNotFoundException("The file '" + Utils.PeruUriToString(track.SourceURI) + "' is missing.");
                        }

                        string sExceptionMessage = "Could not create AudioSource";
                        if (track.SourceURI != null)
                        {
                            sExceptionMessage += " for file:" + Utils.PeruUriToString(track.SourceURI);
                        }
                        if (project.Codec != null)
                        {
                            sExceptionMessage += " for codec:\n" + Utils.printCodec(project.Codec);
                        }
                        throw new Exception(sExceptionMessage);
                    }

                    // ...analyze the track
                    NormalizeAnalyzer.NormalizeAnalyzerProgressCallback callback = new NormalizeAnalyzer.NormalizeAnalyzerProgressCallback(NormalizeAnalyzer_ProgressCallback);
                    // The analyzer returns the factor for TargetVolumeDB and reports its progress
                    // through NormalizeAnalyzer_ProgressCallback.
                    double volumeFactor = NormalizeAnalyzer.ProcessAudioSource(trackAudioSource, project.TargetVolumeDB, callback);
                    callback = null;

                    // Returning on abort still runs the finally, which disposes the audio source.
                    if(Aborted)
                    {
                        return;
                    }

                    // ...create new track
                    newTrack = new MusicStudio.Classes.Editor.Track(track.SourceURI, 0, trackAudioSource.Duration);
                    
                    // ...and add a normalizer to the track
                    MusicStudio.Classes.Editor.TrackModifierNormalize modifierNormalize = new MusicStudio.Classes.Editor.TrackModifierNormalize();
                    // The modifier spans the whole track, from its start time for its full
                    // duration, so the entire file is scaled by one factor.
                    modifierNormalize.Timestamp = newTrack.SourceStartTime;
                    modifierNormalize.Duration = newTrack.Duration;
                    modifierNormalize.VolumeFactor = volumeFactor;

                    newTrack.TrackModifier.Add(modifierNormalize);
                }
                catch (Exception ex)
                {
                    // The failed track is dropped, and the audio source is disposed and nulled
                    // here so the finally sees null.
                    newTrack = null;

                    if (trackAudioSource != null)
                    {
                        trackAudioSource.Dispose();
                    }
                    trackAudioSource = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    if (track.SourceURI == null)
                    {
                        log.Info("NormalizeWorker - Error while analyzing");
                    }
                    else
                    {
                        log.Info("NormalizeWorker - Error while analyzing: " + track.SourceURI.ToString());
                    }
                    log.Exception(ex);
                    if(track.SourceURI != null)
                    {
                        FailedFiles.Add(track.SourceURI.ToString());
                    }
                    LastError = ex;
                    LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.CouldNotProcessAllFiles.NormalizeWorker", "Could not normalize all files. Please check the Log for details.");

                    string questionTemplate = "";
                    if (ex is UnauthorizedAccessException)
                    {
                        questionTemplate = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.UnauthorizedAccessException", "Could not normalize the file '%FILENAME%', because the access was denied.\nContinue with the remaining files?");
                    }
                    else if(ex is FileNotFoundException)
                    {
                        questionTemplate = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.FileNotFoundException", "Could not normalize the file '%FILENAME%', because it is missing.\nContinue with the remaining files?");
                    }
                    else
                    {
                        questionTemplate = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.GeneralException", "Could not normalize the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
                        questionTemplate= questionTemplate.Replace("%ERROR%", ex.Message);
                    }
                    questionTemplate = questionTemplate.Replace("%FILENAME%", track.SourceURI != null ? track.SourceURI.Filename : "");

                    // Declining rethrows, which ends the whole run. Accepting skips to the next
                    // track, and the finally still runs first.
                    if (!DoAskForContinue(questionTemplate + "\n", 30, true))
                    {
                        throw;
                    }
                    continue;
                }
                finally
                {
                    if (trackAudioSource != null)
                    {
                        trackAudioSource.Dispose();
                    }
                    trackAudioSource = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                // By this point the analysis audio source is disposed; newTrack keeps the source
                // URI, duration and factor.
                if(Aborted)
                {
                    return;
                }

                // write normalized track to target file
                if (newTrack != null)
                {
                    // The writer takes a list, so the single normalized track is wrapped in one.
                    List<Track> trackList = new List<Track>();
                    trackList.Add(newTrack);

                    Peru.Uri targetUri = null;
                    TrackFileTag tagFile = null;
                    try
                    {
                        // create target file
                        string filename = FilenameGenerator.Generate(track, project.OutputFormat);
                        // Uses the codec's first extension. For example, a generated "Song" with
                        // ".mp3" gives "Song.mp3".
                        if (project.Codec.FileExtension.Length > 0)
                        {
                            filename += project.Codec.FileExtension[0];
                        }
                        else
                        {
                            // only select new filename - the original one will be used
                            filename += Pathes.GetFileExtension(track.SourceURI);
                        }

                        // The file is placed in the selected folder. Its encoding progress is
                        // mapped to the upper 70 percent by AudioConvert_CallbackFunc.
                        targetUri = FilenameGenerator.GenerateTargetUri(project.SelectedFolder, filename, true);

                        // write tracks to file
                        DoWriteTrackListToFile(trackList, project.Codec, targetUri);
                        trackList = null;
                        // On abort after the write, the file stays on disk but is added to neither
                        // DoneFiles nor FailedFiles.
                        if (Aborted)
                        {
                            return;
                        }

                        // write metadata
                        if (FileTag.AreSupported(targetUri))
                        {
                            // The tags of the original track are copied onto the new file.
                            tagFile = new TrackFileTag(track, targetUri);
                            tagFile.Store(true);
                            tagFile.Dispose();
                            tagFile = null;
                        }
                    }
                    catch (MusicStudio.Interop.Exceptions.FileTagException ex)
                    {
                        // Tag errors get their own catch ahead of the general one: they are only
                        // logged and appended to LogFileContent. Execution then continues to the
                        // deletion step and DoneFiles, so the file still counts as done.
                        trackList = null;
                        newTrack = null;
                        if (tagFile != null)
                        {
                            tagFile.Dispose();
                        }
                        tagFile = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        if (targetUri == null)
                        {
                            log.Info("NormalizeWorker - Error while writing file tags");
                        }
                        else
                        {
                            log.Info("NormalizeWorker - Error while writing file tags to: " + targetUri.ToString());
                        }
                        log.Exception(ex);
                        // Records the tag error in the worker's log text without raising a
                        // question to the user.
                        LogFileContent += "Could not write file tags: " + ex.Message + Environment.NewLine;
                    }
                    catch (Exception ex)
                    {
                        // Any other write failure marks the source as failed and asks the user
                        // whether to continue. Declining rethrows.
                        trackList = null;
                        newTrack = null;
                        if (tagFile != null)
                        {
                            tagFile.Dispose();
                        }
                        tagFile = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        log.Info("NormalizeWorker - Error while writing file: \n    Source: " + track.SourceURI.ToString());
                        if (targetUri != null)
                        {
                            log.Info("\n    Target: " + targetUri.ToString());
                        }
                        log.Exception(ex);
                        FailedFiles.Add(track.SourceURI.ToString());
                        LastError = ex;
                        LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.CouldNotProcessAllFiles.NormalizeWorker", "Could not normalize all files. Please check the Log for details.");

                        string questionTemplate = "";
                        if (ex is UnauthorizedAccessException)
                        {
                            questionTemplate = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.UnauthorizedAccessException", "Could not normalize the file '%FILENAME%', because the access was denied.\nContinue with the remaining files?");
                        }
                        else if (ex is FileNotFoundException)
                        {
                            questionTemplate = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.FileNotFoundException", "Could not normalize the file '%FILENAME%', because it is missing.\nContinue with the remaining files?");
                        }
                        else
                        {
                            questionTemplate = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.NormalizeWorker.GeneralException", "Could not normalize the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?");
                            questionTemplate = questionTemplate.Replace("%ERROR%", ex.Message);
                        }
                        questionTemplate = questionTemplate.Replace("%FILENAME%", track.SourceURI.Filename);

                        if (!DoAskForContinue(questionTemplate + "\n", 30, true))
                        {
                            throw;
                        }
                        // Continuing skips the deletion step below, so the source is kept when its
                        // normalized file could not be written.
                        continue;
                    }
                    finally
                    {
                        trackList = null;
                        newTrack = null;
                        if (tagFile != null)
                        {
                            tagFile.Dispose();
                            tagFile = null;
                        }
                        tagFile = null;
                    }

                    // The source is deleted only when the target's string form differs from the
                    // source's. A target that names the source file itself is never deleted.
                    if (project.DeleteOriginalFiles && track.SourceURI.ToString() != targetUri.ToString())
                    {
                        if (Peru.System.FileExists(track.SourceURI))
                        {
                            // The original goes to the recycle bin rather than being removed
                            // permanently.
                            Peru.System.DeleteFileToRecycleBin(track.SourceURI);
                        }
                        // The track now points at the new file, so DoneFiles below records the
                        // target.
                        track.SourceURI = targetUri;
                        // Ownership passes to the track, so it is not disposed below.
                        targetUri = null;
                    }

                    if (targetUri != null)
                    {
                        targetUri.Dispose();
                    }
                    targetUri = null;
                    // Forces a collection and waits for finalizers so released objects are
                    // finalized before the next track is processed.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    // success:
                    DoneFiles.Add(track.SourceURI.ToString());
                }

            }
        }

        /// <summary>
        /// Maps analysis progress into the first 30 percent of the track. For example, fProgress
        /// 0.5 is passed on as 0.15, and NaN is passed on as 0.
        /// </summary>
        private bool NormalizeAnalyzer_ProgressCallback(double fProgress)
        {
            if(HasProgressListener())
            {
                string text = m_sAnalyzeProgressBase.Replace("%FILE%", currentSourceFile);

                double progress = fProgress;
                if(double.IsNaN(fProgress))
                {
                    log.Warning("NormalizeAnalyzer_ProgressCallback: parameter 'fProgress' of type double is 'NaN'");
                    progress = 0;
                }
                fireProgress(ProgressType.ANALYZING, text, Utils.calculateAllProgress(progress * 0.3, trackIndex, trackCount));
            }

            // Returns false once the worker is aborted, and the analyzer receives this as the
            // callback's result.
            return !Aborted;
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
                string text = m_sNormalizeProgressBase.Replace("%FILE%", currentSourceFile);

                double currentProgress = progress;
                if (double.IsNaN(progress))
                {
                    log.Warning("AudioConvert_CallbackFunc: parameter 'progress' of type double is 'NaN'");
                    currentProgress = 0;
                }
                // Encoding fills 0.3 to 1.0 of the current track. For example, progress 0 gives
                // 0.3, progress 0.5 gives 0.65, and progress 1 gives 1.0.
                fireProgress(ProgressType.ENCODING, text, Utils.calculateAllProgress(0.3 + currentProgress * 0.7, trackIndex, trackCount));
            }
            // Returns false once the worker is aborted.
            return !Aborted;
        }
    }
}
