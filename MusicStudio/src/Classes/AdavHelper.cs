/*
 * Gathers the program's use of the ADAV types: a one-time start-up routine, a builder that turns
 * the audio tracks of the disc in a drive into TrackOnCd objects, checks on the project's selected
 * source and target drives, erase and burn routines, and a mapping from ADAVException to a message
 * string. The source-drive check and the track builder accept the same two disc classes,
 * AudioCDDisc and MixedModeDisc. Erasing and burning share the public static BurnProgressCallback,
 * which is hooked to each new eraser or writer when set. The running eraser, erase project and
 * writer are kept in static fields only while the call that created them runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Adav2.Interop;
using Adav2.Interop.Types;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Interfaces;
using Peru;
using static MusicStudio.Classes.Utils;

namespace MusicStudio.Classes
{
    public static class AdavHelper
    {
        /// <summary>
        /// Track read from a disc. The constructor copies the text metadata and builds SourceURI
        /// from the drive URI and the 1-based track number. StartBlock, LengthBlocks and Pregap
        /// stay 0 until GetTrackListFromDrive fills them in after construction.
        /// </summary>
        public class TrackOnCd : TrackBase
        {
            public TrackOnCd(AudioCDTrackMetaData metaData, int trackNumber, Peru.Uri driveUri)
                : base()
            {
                // Title and Artist are assigned even when null and are trimmed only when present,
                // so a missing metadata field stays null rather than becoming an empty string.
                this.Title = metaData.Title;
                if (this.Title != null)
                    this.Title = this.Title.Trim();
                this.Artist = metaData.Performer;
                if (this.Artist != null)
                    this.Artist = this.Artist.Trim();
                this.SetTrackNumber(trackNumber);

                // Composer and Lyricist are assigned only when the metadata has them, so otherwise
                // they keep whatever the base constructor set; the disc's Songwriter field is what
                // feeds Lyricist.
                if (metaData.Composer != null)
                    this.Composer = metaData.Composer.Trim();
                if (metaData.Songwriter != null)
                    this.Lyricist = metaData.Songwriter.Trim();

                // trackNumber is already 1-based here: the caller's first loop index 0 arrives as
                // 1, so the URI names track 1.
                this.SourceURI = Utils.makeTrackURI(driveUri, trackNumber);
            }
            public TrackOnCd()
            {
            }
            public long StartBlock { get; set; } = 0;
            public long LengthBlocks { get; set; } = 0;
            public long Pregap { get; set; } = 0;
        }

        /// <summary>
        /// The body runs only while ADAV.IsInitialized is false; once initialized, the method
        /// returns without reading the drive setting or scanning drives again.
        /// </summary>
        public static void EnsureAdavIsInitialized()
        {
            if (!ADAV.IsInitialized)
            {
                log.Info("Initializing ADAV");
                // The extended drive search confirmed on a drive page applies from the next start.
                MusicStudio.Interop.MusicStudio.ExtendedSearch = AppInfo.ValueStore.LoadBool(Constants.Registry_Drive_Setting_ExtendedSearch, false);
                ADAV.Init(MusicStudio.Interop.MusicStudio.ADAV);
                log.Info("Initializing ADAV (Done)");

                log.Info("Updating drives");
                // An ADAVException from the drive scan is logged together with ADAV.LogText and
                // swallowed, so start-up continues after Init. Any other exception type propagates
                // to the caller. The Done line is written after both a successful and a caught
                // failing scan.
                try
                {
                    ADAV.UpdateDrives();
                }
                catch (ADAVException e)
                {
                    log.Exception(e);
                    log.Error(ADAV.LogText);
                }
                log.Info("Updating drives (Done)");
            }
        }

        /// <summary>
        /// Always returns a new list, empty rather than null when the drive, its base drive or a
        /// disc is missing, or when the disc is neither a MixedModeDisc nor an AudioCDDisc.
        /// Per-track values come from 0-based getters, while the tracks get 1-based numbers: index
        /// 2 reads GetStartBlock(2) and so on and becomes track 3.
        /// </summary>
        public static List<TrackOnCd> GetTrackListFromDrive(AdavDrive drive)
        {
            List<TrackOnCd> aResult = new List<TrackOnCd>();
            if (drive != null && drive.BaseDrive != null && drive.BaseDrive.HasDisc)
            {
                // MixedModeDisc is tested first, so a disc object that matches both types goes
                // through the audio-specific count and getters (TrackCountAudio, GetMetaDataAudio
                // and the rest).
                if (drive.BaseDrive.Disc is MixedModeDisc)
                {
                    MixedModeDisc disc = drive.BaseDrive.Disc as MixedModeDisc;
                    for (int i = 0; i < disc.TrackCountAudio; i++)
                    {
                        TrackOnCd track = new TrackOnCd(disc.GetMetaDataAudio(i), i + 1, disc.URI);
                        // Block positions and lengths are set after construction because the
                        // TrackOnCd constructor takes only the metadata, the number and the URI.
                        track.StartBlock = disc.GetStartBlockAudio(i);
                        track.LengthBlocks = disc.GetLengthBlocksAudio(i);
                        track.Pregap = disc.GetPregapAudio(i);
                        // Length is stored in seconds, separately from the block-based start and
                        // length above.
                        track.Length = disc.GetLengthSecondsAudio(i);
                        aResult.Add(track);
                    }
                }
                else if (drive.BaseDrive.Disc is AudioCDDisc)
                {
                    AudioCDDisc disc = drive.BaseDrive.Disc as AudioCDDisc;
                    for (int i = 0; i < disc.TrackCount; i++)
                    {
                        TrackOnCd track = new TrackOnCd(disc.GetMetaData(i), i + 1, disc.URI);
                        // Same per-track steps as the mixed-mode branch, using the plain
                        // AudioCDDisc getters and TrackCount.
                        track.StartBlock = disc.GetStartBlock(i);
                        track.LengthBlocks = disc.GetLengthBlocks(i);
                        track.Pregap = disc.GetPregap(i);
                        track.Length = disc.GetLengthSeconds(i);
                        aResult.Add(track);
                    }
                }
            }

            return aResult;
        }

        /// <summary>
        /// Returns true only when the project exposes ISelectedSourceDrive, a drive is selected, it
        /// holds a disc, and that disc is an AudioCDDisc or MixedModeDisc, the two classes
        /// GetTrackListFromDrive can read. A missing project or selection returns false with no
        /// message. The empty-drive and wrong-disc cases show a message only when bDisplayMessages
        /// is true.
        /// </summary>
        public static bool IsProjectSourceDriveAnAudioCd(bool bDisplayMessages = true)
        {
            ISelectedSourceDrive sourceProject = AppInfo.GetProjectAs<ISelectedSourceDrive>();
            if (sourceProject == null || sourceProject.SelectedSourceDrive == null) return false;

            AdavDrive sourceDrive = sourceProject.SelectedSourceDrive;
            if (sourceDrive == null || sourceDrive.BaseDrive == null || sourceDrive.BaseDrive.HasDisc == false)
            {
                if (bDisplayMessages)
                {
                    MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
                                                          Lang.@_("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsEmpty.Text", "The drive is empty. Please insert a disc."), false);
                }
                return false;
            }

            // A disc that fails both type tests would give an empty list from
            // GetTrackListFromDrive, so it is refused here.
            if ((sourceDrive.BaseDrive.Disc is AudioCDDisc) == false && (sourceDrive.BaseDrive.Disc is MixedModeDisc) == false)
            {
                if (bDisplayMessages)
                {
                    MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
                                                          Lang.@_("MusicStudio.Pages.DriveSelectionPage.Message.PleaseInsertAnAudioCD.Text", "Please insert an audio CD."), false);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like the source check but on the target drive, and has no message flag. The
        /// empty-drive and wrong-medium messages are always shown, while a missing project or
        /// selection still returns false silently.
        /// </summary>
        public static bool IsProjectTargetDriveDiscTypeCdR()
        {
            ISelectedTargetDrive burnProject = AppInfo.GetProjectAs<ISelectedTargetDrive>();
            if (burnProject == null || burnProject.SelectedTargetDrive == null) return false;

            AdavDrive targetDrive = burnProject.SelectedTargetDrive;
            if (targetDrive == null || targetDrive.BaseDrive == null || targetDrive.BaseDrive.HasDisc == false)
            {
                MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
                                                      Lang.@_("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsEmpty.Text", "The drive is empty. Please insert a disc."), false);
                return false;
            }

            Disc disc = targetDrive.BaseDrive.Disc;
            // Only CdR and CdRw pass; any other MediumType is refused with the CD-R/CD-RW message.
            if (disc.MediumType != MediumType.CdR && disc.MediumType != MediumType.CdRw)
            {
                MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
                                                      Lang.@_("MusicStudio.Projects.DriveSelectionPage.Message.InvalidMediumType.CdrOrCdRw.Text", "Please insert a valid CD-R or CD-RW disc."), false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Static slots for the erase in progress. EraseAndReloadDisc fills them and its finally
        /// block clears them, so they are non-null only while an erase runs.
        /// </summary>
        private static EraseProject eraserProject = null;
        private static DiscEraser eraser = null;
        /// <summary>
        /// Optional progress handler shared by erasing and burning. When non-null, it is added to
        /// each new DiscEraser or DiscWriter. EraseAndReloadDisc also invokes it with Actions.Idle
        /// and 0 after erasing. Set it before starting an operation: replacing the field later does
        /// not detach the delegate already added to a running eraser or writer.
        /// </summary>
        public static ProgressCallbackHandler BurnProgressCallback = null;

        /// <summary>
        /// Erases the disc in the given drive, then reloads the drive. The steps run in order:
        /// build an EraseProject on the drive's current disc, wrap it in a DiscEraser, erase,
        /// report Idle, reload. If Erase throws, the Idle report and the reload are skipped, and
        /// the exception reaches the caller after the static fields are cleared.
        /// </summary>
        public static void EraseAndReloadDisc(Drive targetDrive)
        {
            if (targetDrive == null)
                throw new ArgumentNullException("Missing target drive");

            log.Info("AdavHelper - Erasing: start");
            try
            {
                eraserProject = new EraseProject();
                eraserProject.SetDestDisc(targetDrive.Disc);
                eraser = new DiscEraser(eraserProject);
                if (BurnProgressCallback != null)
                    eraser.ProgressCallback += BurnProgressCallback;
                eraser.OpenTray = false;
                eraser.Erase();
                log.Info("AdavHelper - Erasing: done");

                if (BurnProgressCallback != null)
                    BurnProgressCallback.Invoke(Actions.Idle, 0);

                log.Info("AdavHelper - Erasing: reload drive");
                // Reload is reached only when Erase returned without throwing.
                targetDrive.Reload();
            }
            finally
            {
                eraser = null;
                eraserProject = null;
            }
        }

        private static DiscWriter writer = null;
        /// <summary>
        /// Burns burnProject to the disc of the target drive chosen in targetDiscProject. Arguments
        /// are checked in the order project, target project, drive, disc, and a missing one raises
        /// ArgumentNullException before anything is logged or written. The destination disc and
        /// write speed are set on burnProject before the DiscWriter is created from it. Unlike
        /// erasing, no Idle report or drive reload follows the write.
        /// </summary>
        public static void BurnProjectToTargetDisc(ProjectBase burnProject, ISelectedTargetDrive targetDiscProject)
        {
            if (burnProject == null)
                throw new ArgumentNullException("Missing burn project");
            if (targetDiscProject == null)
                throw new ArgumentNullException("Missing project");
            if (targetDiscProject.SelectedTargetDrive == null)
                throw new ArgumentNullException("Missing target drive");
            if (targetDiscProject.SelectedTargetDrive.Disc == null)
                throw new ArgumentNullException("Missing target disc");

            log.Info("AdavHelper - Writing: start");
            try
            {
                burnProject.SetDestDisc(targetDiscProject.SelectedTargetDrive.Disc);
                // Speed and its units come from the drive's SelectedDriveSpeed, so a speed has to
                // be selected on the drive before burning.
                burnProject.SetWriteSpeed(targetDiscProject.SelectedTargetDrive.SelectedDriveSpeed.Speed, targetDiscProject.SelectedTargetDrive.SelectedDriveSpeed.DriveSpeedUnits);
                writer = new DiscWriter(burnProject);
                writer.FinalizePolicy = true;
                if (BurnProgressCallback != null)
                    writer.ProgressCallback += BurnProgressCallback;
                writer.Write();
                log.Info("AdavHelper - Writing: done");
            }
            finally
            {
                // Cleared in finally, so the static slot is empty again even when Write throws.
                writer = null;
            }
        }

        /// <summary>
        /// Maps an ADAVException to a message string. The error code decides first. The log text is
        /// searched, case-insensitively under the current culture, only for AdavErrorDevice and for
        /// codes that no branch handles, so sAdavLogText must be non-null in those cases.
        /// </summary>
        public static string GetUserErrorMessageForAdavException(ADAVException e, string sAdavLogText)
        {
            if (e.ErrorCode == Results.AdavErrorDevice)
            {
                // Within AdavErrorDevice the illegal-mode test comes first, so a log holding both
                // that phrase and MEDIUM ERROR - yields the write-mode message. A device error
                // with neither phrase falls through to the general device message.
                if (sAdavLogText.IndexOf("ILLEGAL REQUEST - ILLEGAL MODE FOR THIS TRACK", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    string sResult = Lang.@_("MusicStudio.Error.ADAVException.DEVICE.IllegalModeForTrack.Text",
                                             "The device does not support the write mode (%MODE%) for this kind of data. Please try again and select another write mode in the 'Extended Settings'.");
                    // %MODE% becomes the disc-at-once name when the log contains Disk At Once:1,
                    // and the track-at-once name otherwise, including when the log has no
                    // write-mode line at all.
                    if (sAdavLogText.IndexOf("Disk At Once:1", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                        sResult = sResult.Replace("%MODE%", Lang.@_("MusicStudio.BurnBaseExtendedSettingsDialog.WriteModes.DiscAtOnce", "Disc at once"));
                    else
                        sResult = sResult.Replace("%MODE%", Lang.@_("MusicStudio.BurnBaseExtendedSettingsDialog.WriteModes.TrackAtOnce", "Track at once"));
                    return sResult;
                }
                else if (sAdavLogText.IndexOf("MEDIUM ERROR - ", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    return Lang.@_("MusicStudio.Error.ADAVException.DEVICE.MediumError.Text",
                                   "The inserted disc is corrupted or not supported by the drive. Please try another disc type or vendor. Or try a different drive.");
                }
                return Lang.@_("MusicStudio.Error.ADAVException.DEVICE.Text",
                               "The device returned an general error. Maybe the drive is too hot or the disc is corrupted.");
            }
            else if (e.ErrorCode == Results.AdavErrorDeviceCannotWrite)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.DEVICECANNOTWRITE.Text",
                               "The selected drive can not write to the disc.");
            }
            else if (e.ErrorCode == Results.AdavErrorDiscContentsInUse)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.DISCCONTENTSINUSE.Text",
                               "The content of the disc is currently used by another application.");
            }
            else if (e.ErrorCode == Results.AdavErrorDiscEmpty)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.DISCEMPTY.Text",
                               "The disc is empty.");
            }
            else if (e.ErrorCode == Results.AdavErrorDiscNotEmpty)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.DISCNOTEMPTY.Text",
                               "The disc is not empty.");
            }
            else if (e.ErrorCode == Results.AdavErrorDiscNotErasable)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.DISCNOTERASABLE.Text",
                               "The disc is not erasable.");
            }
            else if (e.ErrorCode == Results.AdavErrorDiscNotWritable)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.DISCNOTWRITABLE.Text",
                               "The disc is not writable.");
            }
            else if (e.ErrorCode == Results.AdavErrorNoDiscInDrive)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.NODISCINDRIVE.Text",
                               "There is no disc in the drive.");
            }
            else if (e.ErrorCode == Results.AdavErrorNotEnoughSpaceOnDestDisc)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.NOTENOUGHSPACEONDESTDISC.Text",
                               "There is not enough space on the disc to write the selected data. Please remove one or more files.");
            }
            else if (e.ErrorCode == Results.AdavErrorNotPrepared)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.NOTPREPARED.Text",
                               "The disc or device is not ready to use.");
            }
            else if (e.ErrorCode == Results.AdavErrorNotSupported)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.NOTSUPPORTED.Text",
                               "The device does not support the given disc or data type.");
            }
            else if (e.ErrorCode == Results.AdavErrorProjectNotWritten)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.PROJECTNOTWRITTEN.Text",
                               "Could not write the data to the disc.");
            }
            else if (e.ErrorCode == Results.AdavErrorUnsupportedDiscType)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.UNSUPPORTEDDISCTYPE.Text",
                               "The device does not support the given disc type.");
            }
            else if (e.ErrorCode == Results.AdavErrorDiscLost)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.DISCLOST.Text",
                               "The disc has been lost. This may happens if the disc was ejected manually or automatically by the device driver.");
            }
            else if (e.ErrorCode == Results.AdavErrorSourceDiscLost)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.SOURCEDISCLOST.Text",
                               "The source disc has been lost. This may happens if the disc was ejected manually or automatically by the device driver.");
            }
            else if (e.ErrorCode == Results.AdavErrorDestDiscLost)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.DESTDISCLOST.Text",
                               "The destination disc has been lost. This may happens if the disc was ejected manually or automatically by the device driver.");
            }
            else if (e.ErrorCode == Results.AdavErrorBufferunderrun)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.BUFFERUNDERRUN.Text",
                               "The buffer was emptied, because it could not be filled fast enough. Please try again at a lower speed.");
            }

            // The two log-text checks below are reached only when the code matches none of the
            // branches above. For example, AdavErrorDevice with INCOMPATIBLE MEDIUM in its log
            // still returns the general device message. The format check runs before the
            // incompatible-medium check.
            if (sAdavLogText.IndexOf("CANNOT FORMAT MEDIUM - ", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.Special.FormatMediumError.Text",
                               "Could not format the inserted disc. Please try another disc type or vendor. Or try a different drive.");
            }
            if (sAdavLogText.IndexOf("INCOMPATIBLE MEDIUM", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                return Lang.@_("MusicStudio.Error.ADAVException.Special.IncompatibleMediumError.Text",
                               "The inserted disc is incompatible. Please try another disc type or vendor. Or try a different drive.");
            }

            // Returned when neither the code nor the log text matched anything above.
            return Lang.@_("MusicStudio.Error.ADAVException.FallBackErrorText",
                           "An error occurred while accessing a disc drive. Maybe there is something wrong with the disc. Please try another drive or another disc. If this error happens again using another drive or disc, ask the user support for further assistance.");
        }

        /// <summary>
        /// Class logger, used by the start-up, erase and write steps.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    }
}
