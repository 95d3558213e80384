/*
 * Defines the burn-audio-CD wizard project. It extends the shared music-track project with
 * navigation checks, the drive and speed chosen for writing, and a disc size estimate.
 * CanLeavePage checks the track list on the file selection page and the inserted medium on the
 * drive selection page. CreateWorker then hands the project to a BurnAudioCDWorker. CleanUp
 * releases the native drive-changed callback after the base cleanup.
 */
using System.Windows;
using Common;
using MusicStudio.Pages;
using Ash_Lang2.Interop;
using MusicStudio.Interop;
using MusicStudio.Interfaces;
using Ash_Inet;
using Codeman;
using MusicStudio.Dialogs;
using Adav2.Interop;

namespace MusicStudio.Classes.BurnAudioCD
{
    public class BurnAudioCDProject : MusicTracksProject,IProject,ISelectedDrive
    {
        /// <summary>
        /// Records use of the feature with the analytics manager, lets the user reorder tracks, and
        /// starts with erasing turned off.
        /// </summary>
        public BurnAudioCDProject()
            : base()
        {
            AshInetManager.AnalyticsManagerStartFeature(Features.MUSICSTUDIO_PROJECTS_BURNAUDIOCD);
            this.canReorderTracks = true;
            this.Erase = false;
        }
        /// <summary>
        /// Base cleanup runs first, then the drive-changed callback is detached both natively and
        /// on this object.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();
            this.CleanUpSelectedDrive();
        }

        /// <summary>
        /// Fixed key that identifies this project type.
        /// </summary>
        public override string ID
        {
            get
            {
                return "burnaudiocd";
            }
        }

        /// <summary>
        /// Each call creates a new worker bound to this project.
        /// </summary>
        public override IWorker CreateWorker()
        {
            return new BurnAudioCDWorker(this);
        }
        /// <summary>
        /// Going back is always allowed. Going forward must first pass the base checks and then the
        /// page rules below; each failing rule shows an information message and returns false.
        /// </summary>
        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            if (!nextPage)
                return true;
            if (!base.CanLeavePage(nextPage, page))
                return false;
            if (page is SelectFilesPage)
            {
                // Checks run in order: an empty list, more than 99 tracks, then a total above 4800
                // seconds (80 minutes). For example, 100 tracks fails the count test before the
                // duration is looked at.
                if (this.tracks.Count == 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                 Lang._("MusicStudio.Projects.BurnAudioCDProject.Message.NoTracks.Text", "To create an audio CD you must add at least one track."),
                                 false
                                );
                    return false;
                }
                else if (this.tracks.Count > 99)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                 Lang._("MusicStudio.Projects.BurnAudioCDProject.Message.TooManyTracks.Text", "An Audio CDs supports maximum 99 Tracks. Please remove some tracks of your compilation."),
                                 false
                                );
                    return false;
                }
                else if (this.CompleteDuration > 4800)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                 Lang._("MusicStudio.Projects.BurnAudioCDProject.Message.80MinutesError.Text", "The duration of the audio CDs exceeds 80 Minutes. Please remove some Tracks of your compilation."),
                                 false
                                );
                    return false;
                }
            }
            else if (page is DriveSelectionPage)
            {
                // The drive is read from the application's current project. An empty drive lets
                // the page be left, while a loaded drive must hold CD-R or CD-RW media.
                if (AppInfo.Project is ISelectedDrive)
                {
                    ISelectedDrive iDriveProject = AppInfo.Project as ISelectedDrive;
                    Drive selectedDrive = iDriveProject.SelectedDrive;

                    if (selectedDrive.HasDisc)
                    {
                        Disc disc = selectedDrive.Disc;
                        if ((disc.MediumType != Adav2.Interop.Types.MediumType.CDR) && (disc.MediumType != Adav2.Interop.Types.MediumType.CDRW))
                        {
                            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                 Lang._("MusicStudio.Projects.BurnAudioCDProject.Message.InvalidMediumType.Text", "Please insert a valid CD-R or CD-RW disc."),
                                 false
                                );
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public Adav2.Interop.Drive SelectedDrive { get; set; }

        public bool Erase { get; set; }

        public string DiscTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        /// <summary>
        /// Estimated bytes for the track list. The total duration plus 10 seconds is converted to
        /// 16-bit stereo PCM at 44100 Hz (176400 bytes per second), then scaled by 2048/2353 with
        /// integer division. For 60 seconds: 70 × 176400 = 12,348,000, and × 2048 / 2353 =
        /// 10,747,430.
        /// </summary>
        public long DesiredSize
        {
            get
            {
                long sizeBytes = (this.completeDuration + 10) * 44100 * 2 * 2;
                sizeBytes = sizeBytes * 2048 / 2353;
                return sizeBytes;
            }
        }
       
        public MusicStudio.Interop.MusicStudio.DriveChangedCallback DriveChangedCallback { get; set; }

        /// <summary>
        /// Unregisters the native drive-changed callback and drops the stored delegate; CleanUp
        /// calls this.
        /// </summary>
        public void CleanUpSelectedDrive()
        {
            MusicStudio.Interop.MusicStudio.SetDriveChangedCallback(null);
            this.DriveChangedCallback = null;
        }
        public override object TracklistDescription
        {
            get
            {
                return Lang._("MusicStudio.pages.driveselectionpage.message.burnaudiocd.TracklistDescription", "Please add files to burn as Audio CD.");
            }
        }
        public DriveSpeed SelectedSpeed { get; set; }

        public override void Load(string baseID)
        {
            
        }
        public override void Store(string baseID)
        {
            
        }
        /// <summary>
        /// Tells callers that this project needs a writing drive.
        /// </summary>
        public Types.DriveType DriveType
        {
            get
            {
                return Types.DriveType.WRITE;
            }
        }

    }
}
