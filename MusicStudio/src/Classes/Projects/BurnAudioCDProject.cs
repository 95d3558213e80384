/*
 * Implements an audio CD burn project whose tracks can be reordered and shuffled, with a default
 * pause of 2 seconds between tracks and no write mode chosen yet. The burn itself is done by a
 * worker built from this project. When the wizard moves forward, the base checks run first. The
 * file page then allows only 1 to 99 tracks totalling at most 80 minutes, and the drive page
 * requires a CD-R target. The needed space is estimated from the total duration, and the extended
 * settings dialog sets the write mode and the pause together.
 */
using System.IO;
using System.Windows;
using Adav2.Interop;
using Peru.Interop;
using Ash_Lang2.Interop;
using Common;
using LangID2.Interop;
using MusicStudio.Classes.Worker;
using MusicStudio.Codecs;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Pages;

namespace MusicStudio.Classes.Projects
{
    public class BurnAudioCDProject : BurnProjectBase
    {
        #region Constructor
        public BurnAudioCDProject():base()
        {
            canReorderTracks = true;           
            // Going through the ProjectWriteMode setter also resets trackPause to false, because
            // NOT_SET is not the disk-at-once mode.
            ProjectWriteMode = Adav2.Interop.Types.WriteModes.NOT_SET;
            this.TrackPauseSeconds = 2.0;
            this.AllowShuffleTracks = true;
        }
        #endregion

        public override string ID
        {
            get { return "burnaudiocd"; }
        }

        public override IWorker CreateWorker()
        {
            return new BurnAudioCDWorker(this);
        }

        /// <summary>
        /// Moving back is always allowed. Moving forward must pass the base checks and then the
        /// checks for the page being left.
        /// </summary>
        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            if (!nextPage)
            {
                //back
                return true;
            }

            if (!base.CanLeavePage(nextPage, page))
            {
                return false;
            }

            if (page is SelectFilesPage)
            {
                if (tracks.Count == 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Projects.BurnAudioCDProject.Message.NoTracks.Text", "To create an audio CD you must add at least one track."), false);
                    return false;
                }

                // An audio CD holds at most 99 tracks, so 100 or more keeps the user on the page.
                if (tracks.Count > 99)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Projects.BurnAudioCDProject.Message.TooManyTracks.Text", "An Audio CDs supports maximum 99 Tracks. Please remove some tracks of your compilation."), false);
                    return false;
                }

                // The total is compared in seconds: 80*60 = 4800, so a total of 4800.5 seconds is
                // refused and 4800 exactly is accepted.
                if (this.CompleteDuration > (double)80*60)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Projects.BurnAudioCDProject.Message.80MinutesError.Text", "The duration of the audio CDs exceeds 80 Minutes. Please remove some Tracks of your compilation."), false);
                    return false;
                }
            }

            if (page is DriveSelectionPage)
            {
                // No message is shown here; the page stays whenever the helper reports that the
                // target disc is not a CD-R.
                if (!AdavHelper.IsProjectTargetDriveDiscTypeCdR())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The base rules run first: a disc must be present and, when writing, it must be writable
        /// or erasable. For write drives this adds a limit to CD-R and CD-RW media; read drives
        /// keep the base result.
        /// </summary>
        public override bool IsDriveOk(object driveToCheck, Types.DriveType driveMode)
        {
            if (!base.IsDriveOk(driveToCheck, driveMode)) return false;

            if (driveMode == Types.DriveType.WRITE)
            {
                AdavDrive drive = driveToCheck as AdavDrive;
                if (drive == null || drive.Disc == null) return false;

                if (drive.Disc.MediumType != Adav2.Interop.Types.MediumType.CdR &&
                    drive.Disc.MediumType != Adav2.Interop.Types.MediumType.CdRw)
                {
                    return false;
                }
            }            
            return true;
        }

        #region Properties

        /// <summary>
        /// An audio CD has no title here, so the getter always returns an empty string and anything
        /// assigned is dropped.
        /// </summary>
        public override string DiscTitle { get { return ""; } set { /* Not needed, plain Audio CD */ } }

        public override long DesiredSize
        {
            get
            {
                // The duration plus 10 seconds is converted to PCM bytes at 44100 samples per
                // second, 2 bytes per sample and 2 channels, then scaled by 2048/2353. Multiplying
                // before dividing keeps precision in integer math. Example: a duration of 50 gives
                // 60*176400 = 10,584,000 bytes, and 10,584,000*2048/2353 = 9,212,083.
                return (long)((completeDuration + 10) * 44100 * 2 * 2) * 2048 / 2353;
            }
        }

        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.pages.driveselectionpage.message.burnaudiocd.TracklistDescription", "Please add files to burn as Audio CD."); }
        }

        #endregion

        #region Load/Store

        /// <summary>
        /// No settings are loaded or stored, so the write mode and the track pause start from the
        /// constructor defaults for each new project.
        /// </summary>
        public override void Load(string baseID)
        {

        }

        public override void Store(string baseID)
        {

        }

        #endregion

        #region TrackPause

        /// <summary>
        /// Starts at 2.0 seconds and changes only when the extended settings dialog is confirmed.
        /// </summary>
        public double TrackPauseSeconds { get; set; }

        /// <summary>
        /// Replaces the base dialog so that the pause is edited together with the write mode. Both
        /// values are copied back only when HandleShowModal returns true, so cancelling leaves them
        /// unchanged.
        /// </summary>
        public override void ShowExtendedSettingsDialog()
        {
            BurnAudioCdExtendedSettingsDialog dlg = new BurnAudioCdExtendedSettingsDialog(AppInfo.MainWindow, this);
            if (dlg.HandleShowModal())
            {
                this.ProjectWriteMode = dlg.ProjectWriteMode;
                this.TrackPauseSeconds = dlg.TrackPauseSeconds;
            }
        }

        #endregion

       
    }
}
