/*
 * The page records audio from a chosen source and lists the files recorded into the project's
 * folder for playback. One RecordProject taken from AppInfo is the DataContext, the player's
 * project and the holder of the selected device, and most handlers return early when it is null.
 * The Record button and the device list both toggle recording on the project's AudioInDevice.
 * Errors that happen at start, and errors reported while recording runs, end in the same message
 * box. Leaving the page stops any recording, releases the player and stores the project. For
 * loopback projects with app recording available, the Apps and Devices radio buttons mirror the
 * project's SelectedAPI in both directions.
 */
using System.Windows;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Controls;
using MusicStudio.Dialogs;

namespace MusicStudio.Pages
{
    /// <summary>
    /// The page of Record and Record playback: the recording sources, start and stop, and the
    /// recordings folder with the files recorded into it.
    /// </summary>
    public partial class RecordPage : WizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Taken once in the constructor. It is null when the active project is not a
        /// RecordProject, and the handlers check for that.
        /// </summary>
        private readonly RecordProject m_project;

        public RecordPage()
        {
            InitializeComponent();

            HelpTopic = Constants.HelpTopic_RecordPage;
            m_project = AppInfo.GetProjectAs<RecordProject>();

            if (m_project != null && m_project.IsLoopBackProject)
            {
                PageTitle = Lang._("MusicStudio.Pages.RecordPage.Loopback.Title", "Record what your computer plays");
            }
            else
            {
                PageTitle = Lang._("MusicStudio.Pages.RecordPage.Title", "Select the recording source and record");
            }

            // The project saves these options only for loopback recording with file changes.
            if (m_project == null || !m_project.IsLoopBackProject || !AppInfo.Features.EnableRecordingFileChange)
            {
                FileChangeOptionsPanel.Visibility = Visibility.Collapsed;
            }

            // Apps are listed apart from the devices (the project's SelectedAPI); only loopback
            // recording offers them.
            if (m_project == null || !m_project.IsLoopBackProject || !AppInfo.Features.EnableAppRecording || !Peru.Media.System.IsAppRecordingSupported)
            {
                SourceTypePanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The radio buttons follow SelectedAPI whenever it changes elsewhere. The direct
                // call sets their first state.
                m_project.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(RecordProject.SelectedAPI)) updateSourceTypeButtons(); };
                updateSourceTypeButtons();
            }

            DataContext = m_project;

            // The track list is read-only here; its files come from the recordings folder.
            TrackListView.AllowEditTracks = false;
            TrackListView.AllowDeleteTracks = false;
            TrackListView.AllowUnCheckTracks = false;
            TrackListView.AllowReorder = false;

            player.Project = m_project;
            player.DoPlayCheckedTracksOnly = false;
            // The track list highlights the track the player switches to.
            player.PlayerChangedProjectTrack += TrackListView.OnPlayerChangedTrack;
        }

        #region IWizardPage

        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);

            // The device list shows the current project's selection; OnLeave passes null to it.
            AudioDeviceListView.updateSelection(AppInfo.Project);
            updateFolderLabel();
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // A running recording is finished and its file kept.
            stopRecording();
            AudioDeviceListView.updateSelection(null);

            player.Stop();
            player.ReleasePlayer();

            if (m_project != null)
            {
                if (m_project.AudioInDevice != null)
                {
                    log.Info("Recording device: [" + m_project.AudioInDevice.MediaAPI + "] " + m_project.AudioInDevice.Name);
                }
                // Called even when no device was chosen; only the log line depends on
                // AudioInDevice.
                m_project.Store(null);
            }
        }

        #endregion

        #region recording

        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles recording: a recording device is stopped, and otherwise
            // startRecording runs, which reports a missing device.
            AudioRecordingDevice device = m_project?.AudioInDevice;
            if (device != null && device.IsRecording)
            {
                stopRecording();
            }
            else
            {
                startRecording(device);
            }
        }

        /// <summary>
        /// The Record button of a source in the list (or a double click on it).
        /// </summary>
        private void AudioDeviceListView_DoStartRecording(object sender, RoutedPropertyChangedEventArgs<AudioRecordingDevice> e)
        {
            // Ignored when no source is given or no RecordProject exists.
            if (e.NewValue == null || m_project == null)
            {
                return;
            }

            if (e.NewValue.IsRecording)
            {
                stopRecording();
            }
            else
            {
                startRecording(e.NewValue);
            }
        }

        private void startRecording(AudioRecordingDevice device)
        {
            if (m_project == null)
            {
                return;
            }

            if (device == null)
            {
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Projects.RecordProject.Message.NoAudioSourceSelected.Text", "Please select a recording source."), false);
                return;
            }

            // Selecting another source stops the one recording before.
            m_project.AudioInDevice = device;

            // On failure the device's own localized error is shown, or showRecordingError's
            // generic text when that message is empty.
            if (!device.CanRecord || !device.StartRecording(m_project))
            {
                showRecordingError(device, device.LastLocalizedRecordingErrorMessage);
                return;
            }

            // Errors while the recording runs are reported as well.
            device.OnRecordingError -= AudioInDevice_OnRecordingError;
            device.OnRecordingError += AudioInDevice_OnRecordingError;

            // The project's CloseAppWithoutMessage flag is cleared once a recording has started.
            m_project.CloseAppWithoutMessage = false;
            log.Info("Recording started: [" + device.MediaAPI + "] " + device.Name);
        }

        private void AudioInDevice_OnRecordingError(object sender, string sErrorType, string sLocalizedErrorMessage)
        {
            // Queued through Dispatcher.BeginInvoke, so the message box is shown from the page's
            // dispatcher.
            Dispatcher.BeginInvoke(new System.Action(() => showRecordingError(sender as AudioRecordingDevice, sLocalizedErrorMessage)));
        }

        private void showRecordingError(AudioRecordingDevice device, string sMessage)
        {
            if (string.IsNullOrEmpty(sMessage))
            {
                // The fallback text names the device, or uses an empty name when the sender is not
                // an AudioRecordingDevice.
                sMessage = Lang._("MusicStudio.AudioRecordingSource.Error.InternalError.Text",
                    "An error occurred while recording from '%DEVICENAME%'. Please try another audio source. If this happens again, ask the user support for further assistance.").Replace("%DEVICENAME%", device?.Name ?? "");
            }
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), sMessage, false);
        }

        private void stopRecording()
        {
            AudioRecordingDevice device = m_project?.AudioInDevice;
            if (device != null && device.IsRecording)
            {
                // DontAddFile is cleared before stopping so that the recorded file is kept.
                device.DontAddFile = false;
                device.StopRecording(true);
                log.Info("Recording stopped: " + device.Name);
            }
        }

        private void updateSourceTypeButtons()
        {
            // Apps is checked only for MA_PROCESS; any other API checks Devices.
            AppsRadioButton.IsChecked = (m_project.SelectedAPI == Peru.Types.MediaAPI.MA_PROCESS);
            DevicesRadioButton.IsChecked = !AppsRadioButton.IsChecked;
        }

        private void SourceTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (m_project != null)
            {
                // Both radio buttons share this handler; Devices maps to MA_WASAPI. The resulting
                // PropertyChanged runs updateSourceTypeButtons, which sets the same checked states
                // again.
                m_project.SelectedAPI = (sender == AppsRadioButton) ? Peru.Types.MediaAPI.MA_PROCESS : Peru.Types.MediaAPI.MA_WASAPI;
            }
        }

        #endregion

        #region recordings folder and playback

        private void ChangeFolderButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_project == null)
            {
                return;
            }

            // The using block disposes the dialog whether or not a folder was chosen.
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (m_project.SelectedFolder != null)
                {
                    // The dialog opens on the current folder when one is set.
                    dlg.SelectedPath = Peru.Pathes.UriToNativePath(m_project.SelectedFolder);
                }

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The track list and the folder watcher follow the new folder.
                    m_project.SetSelectedFolder(dlg.SelectedPath, true);
                    updateFolderLabel();
                }
            }
        }

        private void updateFolderLabel()
        {
            // The label is empty when there is no project or no folder.
            FolderLabel.Text = (m_project?.SelectedFolder == null) ? "" : Utils.PeruUriToDisplayPath(m_project.SelectedFolder, true, true);
        }

        private void TrackListView_OnItemDoubleClick(TrackListView sender, int itemIndex)
        {
            // Playback starts only when the player accepted the clicked index.
            if (player.SetProjectTrack(itemIndex))
            {
                player.Play();
            }
        }

        #endregion
    }
}
