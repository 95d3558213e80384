/*
 * Lets the user pick a CD drive and its tracks for copying in the wizard, keeping the drive list
 * in the project's ISelectedSourceDrive so it survives leaving and re-entering the page. OnEntered
 * lists the ADAV drives, wraps each native drive in an AdavDrive, reuses wrappers already in the
 * project by path, preselects the remembered or first drive and registers the drive-change
 * callback. Load-finished events for the selected drive, and picks in the drive combo box, both
 * queue handleNewSelectedDrive, which switches between the rip controls and the no-audio-CD box.
 * CanLeavePage checks the selected drive through IsValidDiscInDrive, and OnLeave unregisters the
 * callback and, when going forward, stores the drive path for the next session.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using MusicStudio.Controls;
using AdavInterop = Adav2.Interop;
using Common.Wizard;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Peru;
using Ash_Lang2.Interop;
using MusicStudio.Dialogs;
using String = System.String;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for RipAudioCDPage.xaml
    /// </summary>
    public partial class RipAudioCDPage : WizardPage
    {
        #region Members

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The project seen as ISelectedSourceDrive; it holds the Drives list and the selected
        /// drive. It is null when the project lacks that interface, in which case OnEnter throws.
        /// </summary>
        private ISelectedSourceDrive m_srcDriveProject;
        /// <summary>
        /// True only between OnEnter and OnLeave. Load-finished events arriving outside that window
        /// are ignored.
        /// </summary>
        private bool m_bIsActivePage;

        #endregion

        #region Constructors

        public RipAudioCDPage()
        {
            InitializeComponent();
            HelpTopic = Constants.HelpTopic_RipAudioCDPage;
            m_bIsActivePage = false;
            IMusicTracks oProjectAsMusicTracks = AppInfo.GetProjectAs<IMusicTracks>();
            // Tags are editable only when the project implements IMusicTracks with CanEditFileTags
            // set; otherwise the read-only title is used.
            if (oProjectAsMusicTracks != null && oProjectAsMusicTracks.CanEditFileTags == true)
            {
                PageTitle = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.RipAudioCDPage.EditableTags.Title", "Select the tracks and set album information");
            }
            else
            {
                PageTitle = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.RipAudioCDPage.ReadonlyTags.Title", "Select the tracks to be copied");
            }

            // XAML bindings resolve against the whole project object, not against this page.
            DataContext = AppInfo.Project;
            m_srcDriveProject = AppInfo.GetProjectAs<ISelectedSourceDrive>();
            // ADAV is initialized here, before OnEntered queries the drive count and drives.
            AdavHelper.EnsureAdavIsInitialized();
        }

        #endregion

        #region Methods override

        /// <summary>
        /// Determines if it is possible to leave this page
        /// </summary>
        /// <param name="nextPage">The direction to leave</param>
        /// <returns>True if it is possible to leave the page or false if leaving the page is not possible</returns>
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }

            // Going back needs no valid drive. The rip control is asked, without messages, only
            // when a usable disc is present; otherwise going back is always allowed.
            if (nextPage == false)
            {
                // When we leave backwards we don't have to check if a valid drive is selected
                if(IsValidDiscInDrive(false))
                {
                    if (RipContentControl.CanLeave(nextPage) == false)
                    {
                        return false;
                    }
                }
                return true;
            }

            // Going forward runs the checks in order: the drive and disc (with messages), then the
            // rip control, then the project's own check.
            if (IsValidDiscInDrive(true) == false)
            {
                return false;
            }

            if (RipContentControl.CanLeave(nextPage) == false)
            {
                return false;
            }

            return AppInfo.Project.CanLeavePage(nextPage, this);
        }

        /// <summary>
        /// Called when user enters the page
        /// </summary>
        /// <param name="nextPage">If set to true we come from an earlier page</param>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            // This page cannot work without a source-drive project, so entering fails hard rather
            // than later on a null reference.
            if (m_srcDriveProject == null)
            {
                throw new Exception("Missing source drive");
            }
            m_bIsActivePage = true;
        }

        /// <summary>
        /// Called when user leaves the page
        /// </summary>
        /// <param name="nextPage">If set to true we go to a next page</param>
        public override void OnLeave(bool nextPage)
        {
            // The flag is cleared first so that load events arriving while leaving are ignored.
            m_bIsActivePage = false;
            base.OnLeave(nextPage);
            // Drive open and close notifications stop reaching this page until OnEntered registers
            // the callback again.
            m_srcDriveProject.DriveChangedCallback = null;

            if (nextPage == true)
            {
                // The key is Registry_Drive_Settings with %PROJECTID% and %SETTING% replaced, the
                // same key OnEntered reads. This relies on SelectedSourceDrive being set, which
                // CanLeavePage(true) has checked.
                AppInfo.ValueStore.StoreString(Constants.Registry_Drive_Settings.Replace("%PROJECTID%", AppInfo.Project.ID).Replace("%SETTING%", Constants.Registry_Drive_Setting_SelectedSource), m_srcDriveProject.SelectedSourceDrive.Path);
                log.Info("Selected drive: " + m_srcDriveProject.SelectedSourceDrive.ToString() +
                         " @ " + m_srcDriveProject.SelectedSourceDrive.SelectedDriveSpeed.ToString());
                RipContentControl.OnLeave(true);
            }
            else
            {
                RipContentControl.OnLeave(false);
            }
        }

        /// <summary>
        /// Will be executed after the startup of the program when the user enters the page for the
        /// first time from any page
        /// </summary>
        /// <param name="nextPage">If set to true we come from an earlier page</param>
        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);

            int nDriveCount = 0;
            try
            {
                // If reading the count fails, it stays 0. The loop is then skipped, and the
                // no-drive question below may appear.
                nDriveCount = AdavInterop.ADAV.DriveCount;
            }
            catch (Exception e)
            {
                log.Exception(e);
            }

            string sSelectedSource = null;

            // A selection already held in the project wins over the stored one. The stored value
            // defaults to "" when no key exists.
            if (m_srcDriveProject.SelectedSourceDrive != null)
            {
                sSelectedSource = m_srcDriveProject.SelectedSourceDrive.Path;
            }
            else
            {
                string sProjectSourceSettingKey = Constants.Registry_Drive_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);
                sSelectedSource = AppInfo.ValueStore.LoadString(sProjectSourceSettingKey.Replace("%SETTING%", Constants.Registry_Drive_Setting_SelectedSource), "");
            }

            // Auto-Selcet first drive
            if (String.IsNullOrEmpty(sSelectedSource) && nDriveCount > 0)
            {

                // With nothing remembered, the drive at index 0 is chosen. The native handle is
                // disposed at once and only its Path is kept.
                try
                {
                    using (AdavInterop.Drive oDrive = AdavInterop.ADAV.GetDrive(0))
                    {
                        sSelectedSource = oDrive.Path;
                    }
                }
                catch (AdavInterop.ADAVException e)
                {
                    log.Info("OnEntered: Error while preselecting first adav drive");
                    log.Exception(e);
                    log.Error(AdavInterop.ADAV.LogText);
                }
            }

            AdavInterop.Drive oADAVDrive = null;

            // The callback is registered before the list is rebuilt, so changes during enumeration
            // are also reported.
            m_srcDriveProject.DriveChangedCallback = DriveChangedCallbackFunc;

            log.Info("Updating drive list");

            for (int i = 0; i < nDriveCount; i++)
            {
                try
                {

                    oADAVDrive = AdavInterop.ADAV.GetDrive(i);
                    log.Info("Drive " + oADAVDrive.ToString());

                    // Wrappers are matched by path so that re-entering the page does not add
                    // duplicates to the project's Drives list.
                    AdavDrive oAvailableAudioDrive = GetAdavDriveByPath(oADAVDrive.Path);
                    if (oAvailableAudioDrive == null)
                    {
                        // A new wrapper is created as a read drive that uses the project's
                        // IsDriveOk, and its loading events are hooked only when it is first
                        // created.
                        oAvailableAudioDrive = new AdavDrive(oADAVDrive, Types.DriveType.READ, new AdavDrive.DriveOkHandler(m_srcDriveProject.IsDriveOk), true);
                        oAvailableAudioDrive.OnLoadingStart += listDrive_OnLoadingStart;
                        oAvailableAudioDrive.OnLoadingDone += listDrive_OnLoadingDone;
                        m_srcDriveProject.Drives.Add(oAvailableAudioDrive);
                    }
                    // The native drive is released right after wrapping. Setting it to null stops
                    // the finally block from disposing it a second time.
                    oADAVDrive.Dispose();
                    oADAVDrive = null;

                    oAvailableAudioDrive.IsSourceDriveForProjectFile = false;

                    // Only the drive whose path matches the remembered source is selected and
                    // reloaded. Its finished load later fires listDrive_OnLoadingDone, which
                    // updates the view.
                    if (sSelectedSource != null && oAvailableAudioDrive.Path == sSelectedSource)
                    {
                        oAvailableAudioDrive.IsSelected = true;

                        // The selection is assigned only when it differs, so the setter does not
                        // run again for the same drive.
                        if (m_srcDriveProject.SelectedSourceDrive != oAvailableAudioDrive)
                        {
                            m_srcDriveProject.SelectedSourceDrive = oAvailableAudioDrive;
                        }
                        oAvailableAudioDrive.TriggerReload(true);
                    }
                }
                catch (AdavInterop.ADAVException e)
                {
                    log.Info("OnEntered: Error while updating drive list entry");
                    log.Exception(e);
                    log.Error(AdavInterop.ADAV.LogText);
                }
                catch (Exception e)
                {
                    log.Info("OnEntered: Error while updating drive list entry");
                    log.Exception(e);
                }
                finally
                {
                    // This covers an exception thrown between GetDrive and the normal dispose
                    // above.
                    if (oADAVDrive != null)
                    {
                        oADAVDrive.Dispose();
                    }
                    oADAVDrive = null;
                }

            }
            log.Info("Updating drive list -> end");

            // The question is asked only when no drives were found and extended search is still
            // off. Confirming stores the flag, and the message tells the user a restart is needed.
            if (nDriveCount == 0 &&
                AppInfo.ValueStore.LoadBool(Constants.Registry_Drive_Setting_ExtendedSearch, false) == false)
            {
                string sQuestion = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDriveFound.Text", "No drives were found. Activate extended drive search?\nYou have to restart Music Studio if you confirm this setting.");
                string sHeader = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDriveFound.Caption", "No drives were found");

                if (MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sHeader, sQuestion, true) == true)
                {
                    AppInfo.ValueStore.StoreBool(Constants.Registry_Drive_Setting_ExtendedSearch, true);
                    log.Info("-> Enabled extended search");
                }
            }
        }

        private void listDrive_OnLoadingStart(object sender, EventArgs e)
        {
            AdavDrive oDrive = sender as AdavDrive;
            if (oDrive != null)
            {
                AdavDrive oSelectedDrive = m_srcDriveProject.SelectedSourceDrive;
            }
        }

        private void listDrive_OnLoadingDone(object sender, EventArgs e)
        {
            // Events from drives still loading after the page was left are dropped here.
            if (!m_bIsActivePage)
            {
                return;
            }

            AdavDrive oDrive = sender as AdavDrive;
            // Only the currently selected drive may change the view, so loads finishing on other
            // drives are ignored.
            if (oDrive == null || m_srcDriveProject.SelectedSourceDrive != oDrive)
            {
                return;
            }

            log.Info("-> listDrive_OnLoadingDone handles: " + oDrive.ToString());
            // The view update is queued on the page's Dispatcher instead of running inside the
            // event.
            this.Dispatcher.BeginInvoke((Action<AdavDrive>)handleNewSelectedDrive, oDrive);
        }

        private void handleNewSelectedDrive(AdavDrive drive)
        {
            log.Info("-> handleNewSelectedDrive: " + drive.ToString() +
                     " / Loading: " + drive.IsLoading +
                     " / Disc: " + drive.HasDisc +
                     " / Audio-CD: " + drive.IsAudioCd);

            // A usable disc shows the rip controls and calls their OnEnter on every call.
            // Otherwise the no-audio-CD box replaces them, and Hidden keeps their layout space.
            if (drive.IsDiscOk)
            {
                if (RipContentControl.Visibility != Visibility.Visible)
                {
                    RipContentControl.Visibility = Visibility.Visible;
                    NoAudioCdBox.Visibility = Visibility.Hidden;
                }
                RipContentControl.OnEnter();
            }
            else
            {
                RipContentControl.Visibility = Visibility.Hidden;
                NoAudioCdBox.Visibility = Visibility.Visible;
            }
        }

        public void DriveChangedCallbackFunc(IntPtr ADAVDrive, AdavInterop.ADAV.DriveChangeStatus nStatus)
        {
            // The native pointer is wrapped only to read its path, and the wrapper is disposed at
            // the end of the block.
            using (AdavInterop.Drive oDrive = new AdavInterop.Drive(ADAVDrive))
            {
                AdavDrive oAvailableAudioDrive = GetAdavDriveByPath(oDrive.Path);

                // Drives not already in the project's list are ignored.
                if (oAvailableAudioDrive != null)
                {
                    // An opening tray marks the drive as loading, which makes IsValidDiscInDrive
                    // refuse to leave. Any other status starts a reload.
                    if (nStatus == AdavInterop.ADAV.DriveChangeStatus.DriveChange_Opening)
                    {
                        oAvailableAudioDrive.IsLoading = true;
                    }
                    else
                    {
                        oAvailableAudioDrive.TriggerReload(true);
                    }
                }
            }
        }

        private AdavDrive GetAdavDriveByPath(string sPath)
        {
            // A null or empty path returns null. Otherwise the first drive with an equal path is
            // returned from a linear search.
            if (sPath == null || sPath.Length < 1)
            {
                return null;
            }

            foreach (AdavDrive oAvailableAudioDrive in m_srcDriveProject.Drives)
            {
                if (oAvailableAudioDrive.Path == sPath)
                {
                    return oAvailableAudioDrive;
                }
            }

            return null;
        }

        public bool IsValidDiscInDrive(bool displayMessages)
        {
            // The checks run in order: no drive, loading, no disc, no speed, then the audio-CD
            // check. For example, a loaded drive with a disc but no chosen speed fails at the
            // speed step. Messages appear only when displayMessages is true.
            AdavDrive oSelectedADAVDrive = m_srcDriveProject.SelectedSourceDrive;

            // No drive selected
            if (oSelectedADAVDrive == null)
            {
                if (displayMessages == true)
                {
                    string sMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoSelectedDrive.Text", "No drive selected. Please select a drive.");
                    string sMessageBoxType = Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information");
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sMessageBoxType, sMessage);
                }
                return false;
            }
            else if (oSelectedADAVDrive != null && oSelectedADAVDrive.IsLoading == true)
            {
                if (displayMessages == true)
                {
                    string sMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsLoading.Text", "The selected drive is currently loading. Please wait until this process is completed.");
                    string sMessageBoxType = Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information");
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sMessageBoxType, sMessage);
                }
                return false;
            }
            else if (oSelectedADAVDrive.HasDisc == false)
            {
                if (displayMessages == true)
                {
                    string sMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsEmpty.Text", "The drive is empty. Please insert a disc.");
                    string sMessageBoxType = Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information");
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sMessageBoxType, sMessage);
                }
                return false;
            }
            else if (oSelectedADAVDrive.SelectedDriveSpeed == null)
            {
                if (displayMessages == true)
                {
                    string sMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDriveSpeedSelected.Text", "No drive speed selected. Please select a drive speed.");
                    string sMessageBoxType = Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information");
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sMessageBoxType, sMessage);
                }
                return false;
            }

            return AdavHelper.IsProjectSourceDriveAnAudioCd(displayMessages);
        }

        #endregion

        #region UI Event handler

        private void DriveComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignore unselection

            if (e.AddedItems == null || e.AddedItems.Count <= 0)
            {
                return;
            }

            AdavDrive oDrive = null;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                oDrive = e.AddedItems[0] as AdavDrive;
            }

            if (oDrive != null)
            {
                log.Info("Selected source drive: " + oDrive.ToString());
            }
            // Only the first added item is used, and it is stored as the project's source drive
            // before the view is updated.
            m_srcDriveProject.SelectedSourceDrive = oDrive;

            log.Info("-> DriveComboBox_SelectionChanged handles: " + oDrive.ToString());
            this.Dispatcher.BeginInvoke((Action<AdavDrive>)handleNewSelectedDrive, oDrive);
        }

        private void OpenTrayClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is a drive path, and an unknown path does nothing.
            AdavDrive oDrive = GetAdavDriveByPath(e.Parameter as string);
            if (oDrive != null && oDrive.BaseDrive != null)
            {
                if (oDrive.IsOpen() == true)
                {
                    // An open tray is closed only when CanClose allows it. When CanClose is false,
                    // nothing happens and no message is shown.
                    if (oDrive.CanClose() == true && oDrive.CloseTray() == false)
                    {
                        string sMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.CanNotCloseDrive.Text", "Could not close the drive. Maybe this function is not supported by the drive type.");
                        string sMessageBoxType = Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information");
                        MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sMessageBoxType, sMessage);
                        return;
                    }
                }
                else
                {
                    if (oDrive.OpenTray() == false)
                    {
                        string sMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.DriveSelectionPage.Message.CanNotOpenDrive.Text", "Could not eject the disc. Maybe the drive is currently locked or used by another application.");
                        string sMessageBoxType = Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information");
                        MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, sMessageBoxType, sMessage);
                        return;
                    }
                }
            }
        }

        private void OpenTrayClicked_CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is enabled only when its path parameter matches a drive in the project's
            // list.
            e.Handled = true;
            e.CanExecute = false;

            AdavDrive oDrive = GetAdavDriveByPath(e.Parameter as string);
            if (oDrive != null)
            {
                e.CanExecute = true;
            }
        }

        #endregion
    }
}
