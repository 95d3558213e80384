/*
 * Wizard page where the user picks the audio device to record from. On entry it syncs the device
 * list view with the current project. For a loopback record project with exactly one loopback
 * device, it moves on by itself in the direction the user was already travelling. Moving forward
 * requires an input device that can record; any running recording is stopped first, flagged not to
 * add its file. Leaving forward then logs the chosen device and stores the project, and a
 * start-recording request from the list view runs the same checks before advancing.
 */
namespace MusicStudio.Pages
{
    using System;
    using System.Windows;

    using Common.Logging.Classes;
    using Common.Logging.Interfaces;
    using MusicStudio.Classes;
    using MusicStudio.Classes.Projects;
    using MusicStudio.Dialogs;
    using MusicStudio.Interfaces;

    using Lang = Ash_Lang2.Interop.Lang;

    /// <summary>
    /// Interaction logic for SelectAudioInputDevicePage.xaml
    /// </summary>
    public partial class SelectAudioInputDevicePage : WizardPage
    {
        /// <summary>
        /// Class logger; used when leaving forward to record which device was chosen.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public SelectAudioInputDevicePage()
        {
            this.InitializeComponent();

            this.PageTitle = Lang._("MusicStudio.Pages.SelectAudioInputSourcePage.Title", "Select the recording source");
            this.HelpTopic = Constants.HelpTopic_SelectAudioInputDevicePage;

            // The page shares the list view's data context, so bindings on the page resolve
            // against the same object as the device list.
            this.DataContext = this.AudioDeviceListView.DataContext;
        }

        /// <summary>
        /// Going back needs only the base check. Going forward also needs a project exposing an
        /// input device that reports it can record; otherwise a message is shown and the page
        /// stays.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }

            if (!nextPage)
            {
                return true;
            }

            var project = AppInfo.GetProjectAs<IAudioInDevice>();

            if ((project == null) || (project.AudioInDevice == null))
            {
                // show message
                MusicStudioMessagebox.ShowMessage(
                    AppInfo.MainWindow,
                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Projects.RecordProject.Message.NoAudioSourceSelected.Text", "Please select a recording source."),
                    false);

                return false;
            }

            // A recording still running is stopped before the check, with DontAddFile set first so
            // the stop is flagged not to add a file.
            if (project.AudioInDevice.IsRecording)
            {
                project.AudioInDevice.DontAddFile = true;
                project.AudioInDevice.StopRecording(true);
            }

            // A device that cannot record has its last error type and localized message passed to
            // the shared error helper, which fills in defaults when they are empty.
            if (!project.AudioInDevice.CanRecord)
            {
                this.AudioInDevice_OnRecordingError(this, project.AudioInDevice.LastRecordingErrorType, project.AudioInDevice.LastLocalizedRecordingErrorMessage);
                return false;
            }

            return true;
        }

        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);

            // The list view is synced only when the project is obtained as a RecordProject.
            var project = AppInfo.GetProjectAs<RecordProject>();

            if (project != null)
            {
                this.AudioDeviceListView.updateSelection(AppInfo.Project);

                // Special handling for loopback projects with only device: btnNext can be pressed automatically!
                if (project.IsLoopBackProject && (project.LoopBackDeviceCount == 1))
                {
                    // The automatic step is queued on the dispatcher so it runs after OnEntered
                    // returns. Because the direction is captured, arriving via Next goes on to the
                    // following page and arriving via Back keeps going back, so this page is
                    // skipped both ways.
                    Application.Current.Dispatcher.BeginInvoke(new Action<bool>((_nextPage) =>
                        {
                            if (_nextPage)
                            {
                                AppInfo.Wizard.NextPage();
                            }
                            else
                            {
                                AppInfo.Wizard.PreviousPage();
                            }
                        }), nextPage);
                }
            }
        }

        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // The list selection is cleared on every leave, whichever direction.
            this.AudioDeviceListView.updateSelection(null);

            if (nextPage)
            {
                // No null check here; this relies on CanLeavePage having rejected a missing
                // project or device before a forward move.
                var project = AppInfo.GetProjectAs<IAudioInDevice>();

                if (project.AudioInDevice.IsRecording)
                {
                    project.AudioInDevice.DontAddFile = true;
                    project.AudioInDevice.StopRecording(true);
                }

                log.Info("Selected recording device: [" + project.AudioInDevice.MediaAPI + "] " + project.AudioInDevice.Name);

                AppInfo.Project.Store(null);
            }
        }

        /// <summary>
        /// Empty error details get defaults: the type becomes "Start.Recording", and the message
        /// becomes the localized internal-error text. %DEVICENAME% is replaced by the selected
        /// device's name, or removed when none is selected. The message box is queued on the
        /// dispatcher, so it appears after the current handler returns.
        /// </summary>
        private void AudioInDevice_OnRecordingError(object sender, string sErrorType, string sLocalizedErrorMessage)
        {
            if (string.IsNullOrEmpty(sErrorType))
            {
                sErrorType = "Start.Recording";
            }

            if (string.IsNullOrEmpty(sLocalizedErrorMessage))
            {
                sLocalizedErrorMessage = Lang._("MusicStudio.AudioRecordingSource.Error.InternalError.Text",
                    "An error occurred while recording from '%DEVICENAME%'. Please try another audio source. If this happens again, ask the user support for further assistance.");
                sLocalizedErrorMessage = sLocalizedErrorMessage.Replace("%DEVICENAME%", this.AudioDeviceListView.SelectedDevice?.Name ?? "");
            }

            this.Dispatcher.BeginInvoke(new Action<string, string>((_sErrorType, _sLocalizedErrorMessage) =>
                {
                    // show message
                    MusicStudioMessagebox.ShowMessage(
                        AppInfo.MainWindow,
                        Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        sLocalizedErrorMessage,
                        false);
                }), sErrorType, sLocalizedErrorMessage);
        }

        /// <summary>
        /// A null device is ignored. Otherwise the device becomes the selection, and the reference
        /// check avoids reassigning the same object. Any running recording is stopped, and a device
        /// that cannot record reports its error instead of advancing.
        /// </summary>
        private void AudioDeviceListView_DoStartRecording(object sender, RoutedPropertyChangedEventArgs<AudioRecordingDevice> e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (!object.ReferenceEquals(this.AudioDeviceListView.SelectedDevice, e.NewValue))
            {
                this.AudioDeviceListView.SelectedDevice = e.NewValue;
            }

            if (this.AudioDeviceListView.SelectedDevice.IsRecording)
            {
                this.AudioDeviceListView.SelectedDevice.DontAddFile = true;
                this.AudioDeviceListView.SelectedDevice.StopRecording(true);
            }

            if (!this.AudioDeviceListView.SelectedDevice.CanRecord)
            {
                this.AudioInDevice_OnRecordingError(
                    this,
                    this.AudioDeviceListView.SelectedDevice?.LastRecordingErrorType,
                    this.AudioDeviceListView.SelectedDevice?.LastLocalizedRecordingErrorMessage);

                return;
            }

            // The page change is queued so it happens after this event handler finishes.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    AppInfo.Wizard.NextPage();
                }));
        }
    }
}
