/*
 * Erases, if asked, and then burns an audio CD for a BurnAudioCDProject, reporting progress
 * through one callback. Execute can erase the selected disc with a DiscEraser and reload the
 * drive. It then builds an AudioCDDiscProject from the project's tracks and writes it with a
 * DiscWriter. The eraser and the writer both report to writer_ProgressCallback, which uses the
 * eraseDisc flag to name the phase. An ADAVException with code ABORTED ends the current phase
 * quietly; any other code is logged with ADAV.LogText and rethrown.
 */
using System;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Adav2.Interop;
using Adav2.Interop.Interfaces;
using MusicStudio.Interop.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Classes;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes.BurnAudioCD
{
    public class BurnAudioCDWorker : MusicStudio.Interfaces.IWorker
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Created anew for each burn and disposed in the finally block of Execute.
        /// </summary>
        private Interop.Classes.AudioCDDiscProject audioProject;
        private EraseProject eraserProject;
        private DiscEraser eraser;
        private DiscWriter writer;
        private BurnAudioCDProject project;
        /// <summary>
        /// True only while the erase phase runs, so the shared callback can tell the eraser's
        /// WRITING reports from the burn's WRITING reports.
        /// </summary>
        private bool eraseDisc;

        public event Types.ProgressHandler Progress;

        public BurnAudioCDWorker(BurnAudioCDProject project)
        {
            Aborted = false;
            this.project = project;
        }


		/// <summary>
		/// BUFFERING is reported as buffering, and WRITING becomes ERASEDISC or BURNAUDIOCD
		/// depending on eraseDisc. Any other action, such as NONE, is reported as UNKNOWN with
		/// "Please wait...". With no handler subscribed nothing is raised, but the abort answer is
		/// still returned.
		/// </summary>
		private bool writer_ProgressCallback(Adav2.Interop.Types.Actions action, double progress)
		{
			if (Progress != null)
			{
                Types.ProgressType progressType = Types.ProgressType.UNKNOWN;
                string progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");
				if (action == Adav2.Interop.Types.Actions.BUFFERING)
				{
					progressType = Types.ProgressType.BUFFERING;
					progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.buffering", "Buffering...");
				}
				else if (action == Adav2.Interop.Types.Actions.WRITING && eraseDisc)
				{
					progressType = Types.ProgressType.ERASEDISC;
					progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.erasedisc", "Erasing Disc...");
				}
				else if (action == Adav2.Interop.Types.Actions.WRITING && !eraseDisc)
				{
					progressType = Types.ProgressType.BURNAUDIOCD;
					progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.burnaudiocd", "Burning Audio CD...");
				}

                // A NaN progress is logged and reported as 0, so handlers only receive numbers.
                if (!Double.IsNaN(progress))
                    Progress(progressType, progressText, progress);
                else
                {
                    log.Warning("writer_ProgressCallback: parameter 'progress' of type double is 'NaN'");
                    Progress(progressType, progressText, 0);
                }
			}
			// Once Aborted is set, every later report from the eraser or writer gets false back.
			return !Aborted;
		}

        public void Execute()
        {
            if(project == null)
            {
                log.Error("BurnAudioCDWorker - Execute: project = null");
            }

            if (project.Erase)
            {
                try
                {
                    // Erase Disc
                    log.Info("BurnAudioCDWorker - Erasing: start");
                    eraseDisc = true;
                    eraserProject = new EraseProject();

                    if (project == null)
                    {
                        log.Error("BurnAudioCDWorker - Erasing: project = null");
                    }

                    if (project.SelectedDrive == null)
                    {
                        log.Error("BurnAudioCDWorker - Erasing: selected drive = null");
                    }

                    if (project.SelectedDrive.Disc == null)
                    {
                        log.Error("BurnAudioCDWorker - Erasing: disc = null");
                    }

                    eraserProject.SetDestDisc(project.SelectedDrive.Disc);

                    eraser = new DiscEraser(eraserProject);
                    eraser.ProgressCallback += writer_ProgressCallback;
                    eraser.OpenTray = false;
                    eraser.Erase();

                    log.Info("BurnAudioCDWorker - Erasing: done");
                }
                catch (ADAVException ex)
                {
                    // A user abort during erase is logged, and the method returns without
                    // attempting the burn.
                    if (ex.ErrorCode == Adav2.Interop.Types.Results.ABORTED)
                    {
                        log.Info("BurnAudioCDWorker - Erasing: aborted by user");
                        return;
                    }
                    else
                    {
                        log.Exception(ex);
                        log.Info(ADAV.LogText);
                        throw;
                    }
                }

                // A neutral UNKNOWN report at 0 resets the display between erasing and burning.
                // Clearing eraseDisc afterwards makes later WRITING reports count as burning.
                writer_ProgressCallback(Adav2.Interop.Types.Actions.NONE, 0);
                eraseDisc = false;
                log.Info("BurnAudioCDWorker - Erasing: reload drive");
                if (project == null)
                {
                    log.Error("BurnAudioCDWorker - Erasing: project = null");
                }

                if (project.SelectedDrive == null)
                {
                    log.Error("BurnAudioCDWorker - Erasing: selected drive = null");
                }
                project.SelectedDrive.Reload();
            }


            // Burn Disc
            audioProject = new AudioCDDiscProject();
            // audioProject is created before this try, so the finally block disposes it on every
            // exit, including the early returns when the drive or disc is missing.
            try
            {
                foreach (MusicTrack musicTrack in project.Tracks)
                {
                    // Each track is opened with the fixed arguments 44100, 2, 2, false. A source
                    // whose IsOk is false is skipped without a log entry, so the disc can hold
                    // fewer tracks than the project.
                    AudioSource source = new AudioSource(musicTrack.SourceURI, 44100, 2, 2, false);
                    if (source.IsOk)
                    {
                        audioProject.AddTrack(source);
                    }
                }

                log.Info("BurnAudioCDWorker - Writing: start");

                if (project == null)
                {
                    log.Error("BurnAudioCDWorker - Writing: project = null");
                }

                if (project.SelectedDrive == null)
                {
                    log.Error("BurnAudioCDWorker - Writing: selected drive = null");
                    return;
                }

                if (project.SelectedDrive.Disc == null)
                {
                    log.Error("BurnAudioCDWorker - Writing: disc = null");
                    return;
                }

                audioProject.SetDestDisc(project.SelectedDrive.Disc);
                // Requires project.SelectedSpeed to be set before Execute runs.
                audioProject.SetWriteSpeed(project.SelectedSpeed.Speed, project.SelectedSpeed.DriveSpeedUnits);

                writer = new DiscWriter(audioProject);
                writer.ProgressCallback += writer_ProgressCallback;
                writer.Write();

                log.Info("BurnAudioCDWorker - Writing: done");
            }
            catch (ADAVException ex)
            {
                // A user abort while writing is only logged, and the method returns normally after
                // the finally block.
                if (ex.ErrorCode == Adav2.Interop.Types.Results.ABORTED)
                {
                    log.Info("BurnFormatWorker - Writing: aborted by user");
                }
                else
                {
                    log.Exception(ex);
                    log.Info(ADAV.LogText);
                    throw;
                }
            }
            finally
            {
                audioProject.Dispose();
            }
        }

        /// <summary>
        /// The owner sets this to request a stop. It is read only in writer_ProgressCallback, so
        /// the stop takes effect at the next progress report.
        /// </summary>
        public bool Aborted
        {
            get;
            set;
        }

    }
}
