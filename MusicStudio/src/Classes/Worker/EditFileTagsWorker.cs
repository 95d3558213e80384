/*
 * Writes edited tags back into the source files of a track list, using one TrackFileTag per
 * changed track and reporting progress per file. Tracks that are null or unchanged are skipped but
 * still counted, so progress stays proportional to the whole list. A write failure is logged, the
 * file is marked failed, and the user is asked whether to continue; declining rethrows the error
 * out of DoExecute.
 */
using Common.Logging.Interfaces;
using Common;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using static MusicStudio.Types;
using Peru;
using System;
using System.IO;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// edit file tags
    /// </summary>
    public class EditFileTagsWorker : WorkerBase
    {

        private static readonly ILog            log             = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// A null project leaves trackCount at 0, which makes DoExecute return at once without
        /// touching it.
        /// </summary>
        private MusicStudio.Interfaces.IMusicTracks project;
        // track index
        private int                             trackIndex      = 0;
        /// <summary>
        /// Fixed in the constructor from the list size and used as the total for progress.
        /// </summary>
        private int                             trackCount      = 0;
        // should we try to autorepair the tags?
        private bool                            bAutoRepair     = true;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="project">the project data</param>
        /// <param name="bAutoRepair">whether to try to autorepair the tags</param>
        public EditFileTagsWorker(MusicStudio.Interfaces.IMusicTracks project,bool bAutoRepair=true)
            : base()
        {
            // Turned off because per-file failures are reported through FailedFiles, LastError and
            // the continue question.
            DoThrowExceptionsOnExecute = false;

            this.project = project;
            this.bAutoRepair = bAutoRepair;

            if (project != null)
            {
                trackCount = project.Tracks.Count;
            }
        }
        
        protected override void DoExecute()
        {
            // Covers both a null project and an empty track list.
            if (trackCount <= 0)
            {
                return;
            }

            foreach (MusicTrack track in project.Tracks)
            {
                // Skipped tracks still check Aborted and advance trackIndex, so later tracks
                // report progress at their real position.
                if (track == null || track.FileTagsChanged==false)
                {
                    if (Aborted)
                    {
                        return;
                    }
                    trackIndex++;
                    continue;
                }

                // Passes 1 as the current-track progress because the tag write reports no finer
                // steps. It is fired before the write, so the shown path is the file being
                // processed.
                fireProgress(ProgressType.WRITEFILETAG, Utils.PeruUriToDisplayPath(track.SourceURI, true, true), Utils.calculateAllProgress(1, trackIndex, trackCount));

                if(Aborted)
                {
                    return;
                }

                TrackFileTag tagFile = null;
                // store tags
                try
                {
                    tagFile = new TrackFileTag(track, track.SourceURI);
                    // bAutoRepair comes from the constructor and defaults to true.
                    tagFile.Store(bAutoRepair);
                    // success:
                    DoneFiles.Add(track.SourceURI.ToString());
                }
                catch (Exception ex)
                {
                    log.Info("EditFileTagsWorker exception");
                    log.Exception(ex);
                    FailedFiles.Add(track.SourceURI.ToString());
                    LastError = ex;
                    LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.CouldNotProcessAllFiles.EditFileTagsWorker", "Could not update the file tags of all files. Please check the Log for details.");

                    string questionTemplate = "";
                    if (ex is UnauthorizedAccessException)
                    {
                        questionTemplate = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.EditFileTagsWorker.UnauthorizedAccessException", "Could not write the file tags to file '%FILENAME%', because the access was denied.\nContinue with the remaining files?");
                    }
                    else if (ex is System.IO.FileNotFoundException)
                    {
                        questionTemplate = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.EditFileTagsWorker.FileNotFoundException", "Could not write the file tags to file '%FILENAME%', because it is missing.\nContinue with the remaining files?");
                    }
                    else
                    {
                        questionTemplate = Ash_Lang2.Interop.Lang._("MusicStudio.ContinueOnErrorQuestion.EditFileTagsWorker.GeneralException", "Could not write the file tags to file '%FILENAME%'.\nContinue with the remaining files?");
                    }
                    questionTemplate = questionTemplate.Replace("%FILENAME%", track.SourceURI.Filename);

                    // If the user declines, the exception is rethrown. The finally still disposes
                    // tagFile, but trackIndex is not advanced and the loop ends.
                    if (!DoAskForContinue(questionTemplate, 30, true))
                    {
                        throw;
                    }
                }
                finally
                {
                    if (tagFile != null)
                    {
                        tagFile.Dispose();
                    }
                    tagFile = null;
                }
                // Forces a collection and waits for finalizers after each file, so the released
                // tag object is finalized before the next file is opened.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                trackIndex++;
            }
        }
    }
}
