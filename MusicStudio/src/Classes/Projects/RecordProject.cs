/*
 * Manages a recording project: it lists audio inputs (WASAPI capture or loopback devices, and for
 * loopback projects also recordable apps), keeps one of them selected, and keeps a track list that
 * mirrors a chosen recordings folder. The constructor restores settings, then starts a background
 * task that enumerates devices with short delays and hands each UI change to the WPF dispatcher,
 * ending with IsInitialized set to true. Once that enumeration is done, system callbacks for
 * device-list, session and process changes keep the lists current, again through the dispatcher.
 * Load and Store persist per-project values under keys built from ID. Disposing unregisters the
 * listener and cancels a still-running initial load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Classes;
using Peru;
using String = System.String;
using Peru.Media;
using Peru.Types;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes.Projects
{
    /// <summary>
    /// One class serves two project kinds, chosen by the constructor flag: a normal recording
    /// project and a loopback project. ID gives them separate settings keys, and several paths
    /// (device filtering, default device, app list) branch on the flag.
    /// </summary>
    public class RecordProject : MusicTracksProject, ISelectedCodec, IAudioInDevice, INotifyPropertyChanged, ISelectedFilename, Peru.Interfaces.IAudioSystemListener
    {
        /// <summary>
        /// One shared logger for all instances, used for device add/remove traces and for failures.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Becomes true only at the end of the background device load. DisposeInstance reads it to
        /// decide whether that load still needs cancelling.
        /// </summary>
        private bool m_bIsInitialized = false;
        /// <summary>
        /// Its token is passed to the background load and to every dispatcher callback that load
        /// queues, so cancelling it makes all of them stop early.
        /// </summary>
        private CancellationTokenSource m_LoadDevicesCTS = new CancellationTokenSource();
        private object m_DeviceCollectionLock = new object();
        /// <summary>
        /// Wrappers for WASAPI devices. It is registered with BindingOperations under
        /// m_DeviceCollectionLock so that bindings see changes made to it.
        /// </summary>
        private ObservableCollection<AudioRecordingDevice> aDeviceList = new ObservableCollection<AudioRecordingDevice>();
        private object m_AppCollectionLock = new object();
        /// <summary>
        /// Recordable apps, held as AudioRecordingDevice but cast to AudioRecordingApp wherever
        /// process data is needed. Only a loopback project fills it.
        /// </summary>
        private ObservableCollection<AudioRecordingDevice> aAppList = new ObservableCollection<AudioRecordingDevice>();
        private ICodec m_codec = null;
        private Peru.Types.MediaAPI m_selectedAPI = Peru.Types.MediaAPI.MA_WASAPI;
        private AudioRecordingDevice m_pSelectedDevice = null;
        private bool m_bIsLoopBackProject = false;
        /// <summary>
        /// During the initial load it counts shown loopback devices plus added apps.
        /// OnAudioDeviceListChanged replaces it with the number of shown loopback devices from its
        /// own scan.
        /// </summary>
        private int m_nLoopBackDeviceCount = 0;
        private bool m_bDoChangeFileOnSilence = false;
        private bool m_bUseAudioSourceNameAsFilename = false;
        /// <summary>
        /// Starts true, so a binding shows the "filling" state until the background load clears it
        /// in its finally block.
        /// </summary>
        private bool m_bIsFillingTrackListFromSelectedFolder = true;
        private bool m_bShowHiddenApps = false;
        private List<string> m_userExcludedProcesses = new List<string>();
        private object m_RecordingMetadataMapLock = new object();
        /// <summary>
        /// Key is a track source URI string, value is (title, artist). An entry is used once, and
        /// removed, when a track with that URI loads.
        /// </summary>
        private Dictionary<string, Tuple<string, string>> m_aRecordingMetadataMap = new Dictionary<string, Tuple<string, string>>();
        bool m_bMediathekReadSubFolders = false;
        /// <summary>
        /// Filterable default view over aAppList. It stays null unless app recording and the
        /// blacklist feature are both enabled for a loopback project. When it is null, Devices
        /// falls back to the raw list.
        /// </summary>
        private ICollectionView m_filteredAppList = null;
        private Peru.Uri m_selectedFolder = null;

        /// <summary>
        /// The work is split in two. The synchronous part restores settings and the save folder.
        /// The deferred task enumerates devices and apps and finishes initialization on the UI
        /// thread.
        /// </summary>
        public RecordProject(bool bIsLoopBackProject) : base()
        {
            log.Info("Collecting recording devices");

            m_bIsLoopBackProject = bIsLoopBackProject;

            // EnableCollectionSynchronization lets WPF bindings read these collections under the
            // given locks even when they are changed off the UI thread.
            BindingOperations.EnableCollectionSynchronization(aDeviceList, m_DeviceCollectionLock);
            BindingOperations.EnableCollectionSynchronization(aAppList, m_AppCollectionLock);

            // First value is the global setting, or -1 if it is missing. It serves only as the
            // fallback default for the per-project key read on the next line.
            MediaAPI selectedAPI = (MediaAPI)AppInfo.ValueStore.LoadInt(Constants.Registry_Recording_Selected_MediaApi, -1);

            // Load per project selected mediaAPI. If empty then it will fallback to default value.
            selectedAPI = (MediaAPI) AppInfo.ValueStore.LoadInt(Constants.Registry_Project_Settings.Replace("%PROJECTID%", ID).Replace("%SETTING%", Constants.Registry_Recording_Selected_MediaApi), (int)selectedAPI);

            // Fallback to "Audio Sources" tab if we are not able to restore the API from config.
            if (selectedAPI == MediaAPI.MA_WASAPI || (AppInfo.Features.EnableAppRecording && selectedAPI == MediaAPI.MA_PROCESS))
            {
                // Any other restored value, such as -1 for a missing key, leaves the field at its
                // WASAPI default.
                m_selectedAPI = selectedAPI;
            }

            // Default name, used only until Load finds a stored filename.
            Filename = Lang._("MusicStudio.Classes.RecordProject.DefaultFilename", "My New Record");

            // Set initial selected folder to "Music/MusicStudio". "Music" depends on the operating systems language, e.g. "Musik/MusicStudio" (de-DE).
            // If this is not possible, try using "Documents/MusicStudio"....
            if (!BaseBindingItem.IsInDesignMode)
            {
                // SetSelectedFolder creates the folder when it is missing and returns false if
                // that fails, so each fallback is tried only after the previous one could not be
                // used.
                string sDefaultSaveFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Codeman.ApplicationName);

                if (!SetSelectedFolder(sDefaultSaveFolder))
                {
                    sDefaultSaveFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Codeman.ApplicationName);

                    if (!SetSelectedFolder(sDefaultSaveFolder))
                    {
                        // Last resort: a "Music" subfolder under the user profile. Its result is
                        // not checked, so the selected folder can stay null.
                        sDefaultSaveFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Music", Codeman.ApplicationName);

                        SetSelectedFolder(sDefaultSaveFolder);
                    }
                }
            }

            // The view is created here, before the background task, so Devices can hand out the
            // filtered view right away. The same conditions are checked again in the task before
            // the app list is filled.
            if (m_bIsLoopBackProject && AppInfo.Features.EnableAppRecording && Peru.Media.System.IsAppRecordingSupported && AppInfo.Features.EnableAppRecordingBlacklist)
            {
                // Prepare visibility filter for apps
                m_filteredAppList = CollectionViewSource.GetDefaultView(aAppList);
            }

            // Load settings at least once. So we don't get some strange behavior, if the user changes a setting before all devices have been added.
            Load(null, false);

            // The token is copied before the task starts, so the lambdas below hold it and not the
            // CTS field.
            CancellationToken token = m_LoadDevicesCTS.Token;

            // The task is started and not awaited, so the constructor returns at once. Every later
            // UI change is queued with Dispatcher.BeginInvoke.
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                // Task.Delay throws on cancellation, so a dispose during this pause ends the task
                // through its catch block.
                await System.Threading.Tasks.Task.Delay(200, token); // App start critical time -> defer loading

                if (token.IsCancellationRequested) return;

                // This is the device name saved by Store. It is used to find the previous device
                // among the freshly listed ones.
                string sInputDeviceName = AppInfo.ValueStore.LoadString(Constants.Registry_Recording_Selected_Device, "");
                string selectedDeviceID = null;
                // A loopback project always shows loopback devices. A normal project shows them
                // only when the global "show loopback in recording" setting is on.
                bool bDisplayLoopbackInNormalRecordingList = m_bIsLoopBackProject || AppInfo.ValueStore.LoadBool(Constants.Registry_Recording_ShowLoopBackInRecording, false);

                try
                {
                    AudioInDevice device = null;
                    
                    // Count is read again on every pass, so the loop uses the system list as it is
                    // at that moment.
                    for (int i = 0; i < Peru.Media.System.AudioInDevices.Count; ++i)
                    {
                        await System.Threading.Tasks.Task.Delay(5, token); // Give other threads some time to breath

                        if (token.IsCancellationRequested) return;

                        device = Peru.Media.System.AudioInDevices[i];

                        if (device != null)
                        {
                            // Every path that drops a device disposes it, so no device handle from
                            // the enumeration is left open.
                            if (token.IsCancellationRequested) { device.Dispose(); return; }

                            // Filtering by kind: a loopback project keeps only loopback devices. A
                            // normal project keeps non-loopback devices, plus loopback devices
                            // when bDisplayLoopbackInNormalRecordingList is set.
                            if (device.IsLoopBack)
                            {
                                if (!bDisplayLoopbackInNormalRecordingList)
                                {
                                    device.Dispose();
                                    continue;
                                }
                                m_nLoopBackDeviceCount++;
                            }
                            else if (m_bIsLoopBackProject)
                            {
                                device.Dispose(); continue;
                            }

                            // Only WASAPI devices become list entries. Devices from any other host
                            // API are logged as ignored and disposed.
                            if (device.MediaAPI == Peru.Types.MediaAPI.MA_WASAPI)
                            {
                                logDevice(device, "WASAPI", "Added");

                                // The device and token are passed as arguments, so the queued
                                // action uses exactly this device even though the loop keeps
                                // running.
                                Application.Current.Dispatcher.BeginInvoke(new Action<AudioInDevice, CancellationToken>((AudioInDevice _device, CancellationToken _token) =>
                                {
                                    if (_device == null || _token.IsCancellationRequested)
                                    {
                                        _device?.Dispose(); return;
                                    }

                                    // The token is checked again after the wrapper is built, so a
                                    // cancel that arrives meanwhile disposes the wrapper instead
                                    // of adding it.
                                    AudioRecordingDevice recordingDevice = new AudioRecordingDevice(_device);

                                    if (_token.IsCancellationRequested)
                                    {
                                        recordingDevice.Dispose();
                                        return;
                                    }

                                    aDeviceList.Add(recordingDevice);

                                    // A match on the saved name records that device's ID, so
                                    // selection can go back to the previous device.
                                    if (recordingDevice.Name == sInputDeviceName)
                                    {
                                        selectedDeviceID = recordingDevice.DeviceID;
                                    }

                                    if (m_selectedAPI != MediaAPI.MA_WASAPI)
                                    {
                                        OnPropertyChanged("Devices");
                                    }
                                }), device, token);
                                await System.Threading.Tasks.Task.Delay(5, token); // Yield to other tasks "for some time", so the control gets refresh with the added items. (It's UI - "do it smoothy nicely!")
                            }
                            else // Ignore other host APIs than WASAPI
                            {
                                logDevice(device, device.MediaAPI.ToString() + "-ignored", "Added");
                                device.Dispose();
                                device = null;
                            }
                        }
                    }

                    // Selection is queued after all device adds, so the dispatcher runs it after
                    // them. When no ID was matched, the system default device is picked instead:
                    // the default loopback device for loopback projects, the default capture
                    // device otherwise.
                    Application.Current.Dispatcher.BeginInvoke(new Action<string, CancellationToken>((string _selectedDeviceID, CancellationToken _token) =>
                    {
                        if (_token.IsCancellationRequested) return;

                        if (string.IsNullOrEmpty(_selectedDeviceID))
                        {
                            AudioInDevice defaultDevice = null;

                            if (m_bIsLoopBackProject) // Loopback project
                            {
                                defaultDevice = Peru.Media.System.AudioInDevices.DefaultLoopBackDevice;
                            }
                            else // Normal project
                            {
                                defaultDevice = Peru.Media.System.AudioInDevices.SystemDefault;
                            }

                            // The default device object comes straight from the system and is
                            // disposed after its ID has been looked up in aDeviceList.
                            doSelectDevice(defaultDevice, true);
                        }
                        else
                        {
                            if (!_token.IsCancellationRequested)
                            {
                                doSelectDevice(_selectedDeviceID);
                            }
                        }
                    }), selectedDeviceID, token);
                    await System.Threading.Tasks.Task.Delay(5, token); // Yield to other tasks "for some time", so the this task gets prioritized after.
                    
                    // The app list is built only for loopback projects and only when app recording
                    // is both enabled and supported by the system.
                    if (m_bIsLoopBackProject) // Loopback project
                    {
                        if (AppInfo.Features.EnableAppRecording && Peru.Media.System.IsAppRecordingSupported)
                        {
                            if (AppInfo.Features.EnableAppRecordingBlacklist)
                            {
                                // The default view is fetched again on the UI thread, so
                                // m_filteredAppList wraps aAppList.
                                Application.Current.Dispatcher.BeginInvoke(new Action<ObservableCollection<AudioRecordingDevice>, CancellationToken>((ObservableCollection<AudioRecordingDevice> _aAppList, CancellationToken _token) =>
                                {
                                    if (_token.IsCancellationRequested) return;

                                    m_filteredAppList = CollectionViewSource.GetDefaultView(_aAppList);
                                }), aAppList, token);
                            }

                            // The using block disposes the enumerator when the loop ends, also on
                            // the early returns taken on cancellation.
                            using (var aRecProcessEnum = Peru.Media.System.GetRecordableApps())
                            {
                                while (aRecProcessEnum.HasMore()) // Add processes in reverse order, so they appear the right way in app list.
                                {
                                    if (token.IsCancellationRequested) return;

                                    var process = aRecProcessEnum.GetNext();

                                    // An app is accepted only when its process exists, its state
                                    // and ID are both non-negative, it is not an excluded system
                                    // process, and no listed app already has its process ID. A
                                    // rejected process is disposed in the else branch.
                                    if (process != null && ((int)process.State) >= 0 && process.ID >= 0 && AudioRecordingApp.IsNotExcludedSystemProcess(process) && aAppList.FirstOrDefault(aApp => ((AudioRecordingApp)aApp).ProcessId == process.ID) == null)
                                    {
                                        if (token.IsCancellationRequested) { process?.Dispose(); return; }

                                        logDevice(process, "Added");

                                        // Whether this is the last app is worked out here on the
                                        // background thread, before the next GetNext, and passed
                                        // into the queued action.
                                        bool bIsLastApp = !aRecProcessEnum.HasMore();
                                        Application.Current.Dispatcher.BeginInvoke(new Action<AudioProcess, CancellationToken>((AudioProcess _process, CancellationToken _token) =>
                                        {
                                            if (_token.IsCancellationRequested) { _process?.Dispose(); return; }

                                            AudioRecordingApp recordingApp = new AudioRecordingApp(_process, null);
                                            
                                            if (_token.IsCancellationRequested) { recordingApp?.Dispose(); return; }

                                            // App entries are appended in enumeration order,
                                            // unlike the device-change handler, which inserts at
                                            // index 0.
                                            aAppList.Add(recordingApp);
                                            m_nLoopBackDeviceCount++;

                                            if (_token.IsCancellationRequested) return;

                                            // Selection and the Devices notification happen only
                                            // while the process API is active. In WASAPI mode apps
                                            // are only collected.
                                            if (m_selectedAPI == MediaAPI.MA_PROCESS)
                                            {
                                                OnPropertyChanged("Devices");

                                                // A restored name that matches picks this app. When
                                                // bIsLastApp is true, the selection is then set to
                                                // the first app in the list.
                                                if (recordingApp.Name == sInputDeviceName)
                                                {
                                                    AudioInDevice = recordingApp;
                                                }

                                                if (bIsLastApp)
                                                {
                                                    AudioInDevice = aAppList[0];
                                                }
                                            }
                                        }), process, token);
                                    }
                                    else
                                    {
                                        process?.Dispose();
                                    }

                                    await System.Threading.Tasks.Task.Delay(5, token); // Yield to other tasks "for some time", so the control gets refresh with the added items. (It's UI - "do it smoothy nicely!")
                                }
                            }
                        }
                        else
                        {
                            // A loopback project without app recording has no app list, so the API
                            // is forced to WASAPI.
                            m_selectedAPI = MediaAPI.MA_WASAPI;
                        }
                    }

                    // The change listener is registered only after the first enumeration, so the
                    // OnAudio* callbacks update lists that are already filled. It is removed again
                    // in DisposeInstance.
                    Peru.Media.System.AddDeviceListChangedListener(this);
                    await System.Threading.Tasks.Task.Delay(5, token); // Yield to other tasks "for some time", so the this task gets prioritized after.

                    // Load runs a second time, now with the devices in place. Unlike the first
                    // call it includes the stored device preference (Load(baseID) passes true).
                    Application.Current.Dispatcher.BeginInvoke(new Action<CancellationToken>((CancellationToken _token) =>
                    {
                        if (_token.IsCancellationRequested) return;

                        // Now update settings again.
                        Load(null);

                        if (_token.IsCancellationRequested) return;

                        // The track list and watcher are set up only when the selected folder
                        // resolved to a real folder.
                        if (m_selectedFolder?.IsFolder ?? false)
                        {
                            // Refill track list if don't have any in it.
                            FillTrackListFromSelectedFolder();

                            // If cancellation arrives after filling started, the running file-add
                            // progress is stopped too.
                            if (_token.IsCancellationRequested) { CancelAddFilesProgress(); return; }

                            // Start file system watcher
                            StartWatcher(m_selectedFolder);
                        }
                    }), token);
                }
                catch (Exception ex)
                {
                    log.Error("Init RecordProject failed.");
                    log.Exception(ex);
                }
                finally
                {
                    await System.Threading.Tasks.Task.Delay(5, token); // Give other threads some time to breath

                    // The finally block always queues this final step (unless cancelled), so the
                    // UI leaves the loading state even when enumeration threw.
                    Application.Current.Dispatcher.BeginInvoke(new Action<CancellationToken>((CancellationToken _token) =>
                    {
                        if (_token.IsCancellationRequested) return;

                        OnPropertyChanged("Devices");
                        // Clearing this flag here ends the "filling" state from initialization.
                        // OnAddFilesFinished clears it again when a folder scan completes.
                        IsFillingTrackListFromSelectedFolder = false;
                        IsInitialized = true;

                        // Only when there are no devices, no apps and no selection is the message
                        // shown. It is queued as a separate dispatcher item, so the initialized
                        // state is published first.
                        if (aDeviceList.Count < 1 && aAppList.Count < 1 && m_pSelectedDevice == null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                showNoDevicesFoundMessage();
                            }));
                        }
                    }), token);
                }
            }, token);
        }

        /// <summary>
        /// Set only from the final step of the background load. It notifies only when the value
        /// actually changes.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return m_bIsInitialized;
            }
            set
            {
                if (m_bIsInitialized == value) return;
                m_bIsInitialized = value;
                OnPropertyChanged("IsInitialized");
            }
        }

        /// <summary>
        /// The finalizer routes into Dispose. DisposeInstance checks m_bIsDisposed before it
        /// unregisters or cancels anything.
        /// </summary>
        ~RecordProject()
        {
            Dispose();
        }
        
        /// <summary>
        /// Updates the filter function for matching apps depending on current settings.
        /// </summary>
        /// <returns>True, if the filter function could be updated. Returns false, if app filtering is not available.</returns>
        private bool UpdateAppFilterFunction()
        {
            // The filter is applied only when the filtered view exists and the process API is
            // active. In any other case the caller gets false and nothing changes.
            if (m_filteredAppList != null && m_selectedAPI == MediaAPI.MA_PROCESS)
            {
                // When hidden apps are shown, every item passes the filter.
                if (m_bShowHiddenApps)
                {                    
                    m_filteredAppList.Filter = obj => { return true; };
                }
                else
                {                    
                    // Anything that is not an AudioRecordingApp, or whose IsHiddenByUser is false,
                    // stays visible. For example, an app hidden by a user rule is dropped until
                    // ShowHiddenApps is turned on.
                    m_filteredAppList.Filter = obj => { return !((obj as AudioRecordingApp)?.IsHiddenByUser ?? false); };
                }

                m_filteredAppList.Refresh();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Refresh re-runs the current filter on the view, for example after exclusion rules
        /// changed or an app was inserted. The result is false when no filtered view exists.
        /// </summary>
        public bool updateAppFilter()
        {
            if (m_filteredAppList != null)
            {
                m_filteredAppList?.Refresh();
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Selects by the device's ID. By default the passed device is disposed afterwards, which
        /// fits system default-device objects that are only needed for their ID. A null device
        /// gives false.
        /// </summary>
        private bool doSelectDevice(AudioInDevice device, bool bDisposeDevice = true)
        {
            bool bRetVal = false;
            
            if (device != null)
            {
                bRetVal = doSelectDevice(device.ID);

                if (bDisposeDevice)
                {
                    device.Dispose(); device = null;
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Looks in the WASAPI list first, then in the app list. The selection changes only when a
        /// listed entry with a non-empty DeviceID is found.
        /// </summary>
        private bool doSelectDevice(string sDeviceId)
        {
            if (!string.IsNullOrEmpty(sDeviceId))
            {
                // An exact ID match among WASAPI devices comes first.
                AudioRecordingDevice matchingDevice = aDeviceList.FirstOrDefault(d => d.DeviceID == sDeviceId);

                if (matchingDevice == null || string.IsNullOrEmpty(matchingDevice.DeviceID))
                {
                    if (aAppList.Count > 0)
                    {
                        // The app list is searched only when it has entries and no WASAPI device
                        // matched.
                        matchingDevice = aAppList.FirstOrDefault(d => d.DeviceID == sDeviceId);

                        if (matchingDevice == null || string.IsNullOrEmpty(matchingDevice.DeviceID))
                        {
                            // Fallback for older saved registry with seperacte processId part in deviceId
                            int brace = sDeviceId.LastIndexOf('(');
                            // For a stored ID like "Player(42)", the '(' sits at index 6, so
                            // "Player" is used as a prefix and the first app whose DeviceID starts
                            // with it is chosen. A '(' at index 0 is not cut.
                            if (brace > 0)
                            {
                                // Cut ID part from old registry settings and retry detection
                                sDeviceId = sDeviceId.Substring(0, sDeviceId.LastIndexOf('('));
                                matchingDevice = aAppList.FirstOrDefault(d => d.DeviceID.StartsWith(sDeviceId));
                            }
                        }
                    }
                }

                // This check covers all three lookups. A found entry is assigned through the
                // AudioInDevice setter, which stops any recording on the previous device.
                if (matchingDevice != null && !string.IsNullOrEmpty(matchingDevice.DeviceID))
                {
                    AudioInDevice = matchingDevice;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes one info line, for example "Added: [WASAPI] &lt;name&gt;". Ignored host APIs are
        /// tagged "&lt;API&gt;-ignored".
        /// </summary>
        private void logDevice(AudioInDevice device, string apiLayer, string sPrefix = "Added")
        {
            log.Info(sPrefix + ": [" + apiLayer + "] " + device.Name);
        }

        /// <summary>
        /// App trace line with display name, executable path, process ID and media process ID.
        /// </summary>
        private void logDevice(AudioProcess process, string sPrefix = "Added")
        {
            log.Info(sPrefix + ": [APP] " + process.DisplayName + " (" + process.ExePath + ", ID: " + process.ID + ", MediaPID: " + process.MediaProcessID + ")");
        }

        #region Properties

        /// <summary>
        /// This value is put in for %PROJECTID% in every settings key, so loopback and normal
        /// projects store their settings apart.
        /// </summary>
        public override string ID
        {
            get
            {
                if (m_bIsLoopBackProject)
                {
                    return "record_loopback";
                }

                return "record";
            }
        }

        /// <summary>
        /// After base clean-up, the folder URI and every device and app wrapper are disposed and
        /// the lists are emptied.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();

            m_selectedFolder?.Dispose();
            m_selectedFolder = null;
            // The field is cleared directly, so the AudioInDevice setter does not run: no
            // recording is stopped and no change is announced.
            m_pSelectedDevice = null;

            foreach (var d in aDeviceList)
            {
                d.Dispose();
            }

            aDeviceList.Clear();

            foreach (var a in aAppList)
            {
                a.Dispose();
            }
            aAppList.Clear();

            // Refreshing the view lets bound controls notice the emptied app list.
            m_filteredAppList?.Refresh();
        }
        
        /// <summary>
        /// Shows the message (the boolean argument is passed as false), marks the current wizard
        /// page to go back without its warning, then moves the wizard one page back.
        /// </summary>
        private void showNoDevicesFoundMessage()
        {
            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Projects.RecordProject.Message.NoAudioSourcesFound.Text", "No audio sources for recording found."), false);
            // The cast can fail for other page types. The flag is set only when the current page
            // is a WizardPage.
            WizardPage page = AppInfo.Wizard.CurrentPage as WizardPage;
            if (page != null)
            {
                page.GoBackToMainPageWithoutWarning = true;
            }
            AppInfo.Wizard.PreviousPage();
        }

        #endregion

        #region Methods

        public override IWorker CreateWorker()
        {
            return null;
        }

        #endregion

        #region ISelectedCodec Implementation

        public ICodec Codec
        {
            get
            {
                return m_codec;
            }
            set
            {
                // Treated as unchanged when the references are equal or Equals holds either way
                // round. Null on either side is handled by the null checks, so nulling the codec
                // raises a notification only when one was set.
                if (m_codec == value || (m_codec != null && m_codec.Equals(value)) || (value != null && value.Equals(m_codec))) return;
                m_codec = value;
                OnPropertyChanged("Codec");
            }
        }

        #endregion

        #region IAudioSystemListener Implementation

        /// <summary>
        /// The callback can come from a non-UI thread, so all work is queued to the dispatcher. It
        /// runs three steps there: rescan the system devices, remove entries that vanished, then
        /// fix the selection.
        /// </summary>
        public void OnAudioDeviceListChanged(Peru.Interfaces.AudioDeviceListChangeTypes changeTypes)
        {
            // We got a new device list from the system!
            // Therefore we now want to parse it and look for changes we can handle.

            // Caution: Be aware that IAudioSystemListener::OnAudioDeviceListChanged
            // may sometimes get triggered from a different thread then the UI thread
            // calling the events method. So take care and make sure, to work the
            // inside with the right thread in such cases. Try doing things on UI thread
            // level whenever possible and as soon as possible. Like adding or removing
            // items from a container (because the container size may change).

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The current selection's ID is read once, before any entries are removed, so the
                // rescan can reselect the same device later.
                string currentDeviceID = AudioInDevice?.DeviceID;
                // Same visibility rule as in the constructor: loopback projects show loopback
                // devices, normal projects only when the setting is on.
                bool bDisplayLoopbackInNormalRecordingList = m_bIsLoopBackProject || AppInfo.ValueStore.LoadBool(Constants.Registry_Recording_ShowLoopBackInRecording, false);
                // Every ID kept from this scan goes in here. Listed devices missing from it are
                // treated as removed.
                List<string> aDeviceIdList = new List<string>(); // Used to check which device should be removed from the list. (List after loop covers the removed items to be removed.)
                AudioRecordingDevice targetSelectedDevice = null;
                int loopbackDeviceCount = 0;
                AudioRecordingDevice matchingListedDevice = null;
                AudioInDevice device = null;

                // Each system device is handled once: it is skipped and disposed, refreshes an
                // existing entry, or becomes a new entry.
                for (int i = 0; i < Peru.Media.System.AudioInDevices.Count; ++i) // Loop through available devices of Peru.Media.System::AudioInDevices
                {
                    device = Peru.Media.System.AudioInDevices[i];

                    if (device != null)
                    {
                        // Same kind filter as the initial load. Loopback devices are counted only
                        // when they are shown.
                        if(device.IsLoopBack)
                        {
                            if (!bDisplayLoopbackInNormalRecordingList)
                            {
                                device.Dispose();
                                continue;
                            }
                            loopbackDeviceCount++;
                        }
                        else if (m_bIsLoopBackProject)
                        {
                            device.Dispose(); continue;
                        }

                        aDeviceIdList.Add(device.ID);

                        // Matching is done by device ID against the current list, not by object
                        // identity.
                        matchingListedDevice = aDeviceList.FirstOrDefault(d => d.DeviceID == device.ID); // Compare device to own device list entries.

                        // For a device already listed, its properties are refreshed and the new
                        // system handle is disposed, so only the listed wrapper stays.
                        if (matchingListedDevice != null && !string.IsNullOrEmpty(matchingListedDevice.DeviceID)) // We have already a device like that.
                        {
                            matchingListedDevice.UpdateProperties();
                            device.Dispose();
                        }
                        else // New device was found
                        {
                            matchingListedDevice = new AudioRecordingDevice(device);

                            // The wrapper is built before the API check. For a non-WASAPI device
                            // it is disposed again right away, so only WASAPI devices enter the
                            // list.
                            if (device.MediaAPI == Peru.Types.MediaAPI.MA_WASAPI)
                            {
                                logDevice(device, "WASAPI", "Added");
                                // New devices go to the top of the list.
                                aDeviceList.Insert(0, matchingListedDevice); // Add in reverse order so it appears the right way
                            }
                            else // Ignore other host APIs than WASAPI
                            {
                                logDevice(device, device.MediaAPI.ToString() + "-ignored", "Added");
                                device = null;
                                matchingListedDevice.Dispose();
                                matchingListedDevice = null;
                            }
                        }

                        // Preselect the former selected device (if it is supported in the current selected API context as currentDeviceID would be null otherwise)
                        if (targetSelectedDevice == null && matchingListedDevice != null && !string.IsNullOrEmpty(currentDeviceID) && matchingListedDevice.DeviceID == currentDeviceID)
                        {
                            // The first entry whose ID equals the previous selection becomes the
                            // target, so the selection survives the rescan.
                            targetSelectedDevice = matchingListedDevice;
                        }
                    }
                }

                // Removal repeats a lookup: it finds the first listed device whose ID this scan
                // did not see, removes it, and searches again until none is left.
                matchingListedDevice = aDeviceList.FirstOrDefault(d => !aDeviceIdList.Contains(d.DeviceID));

                while (matchingListedDevice != null && !string.IsNullOrEmpty(matchingListedDevice.DeviceID)) // Device was removed
                {
                    if (targetSelectedDevice == matchingListedDevice) // Device currently selected? -> SelectDefault
                    {
                        targetSelectedDevice = null;
                    }

                    // A vanished device that is still selected is cleared through the setter,
                    // which stops a recording on it first.
                    if (AudioInDevice != null && matchingListedDevice.DeviceID == AudioInDevice.DeviceID)
                    {
                        AudioInDevice = null;
                    }

                    log.Info("Removed [WASAPI]: " + matchingListedDevice.DeviceID);
                    aDeviceList.Remove(matchingListedDevice);
                    matchingListedDevice = null;
                    matchingListedDevice = aDeviceList.FirstOrDefault(d => !aDeviceIdList.Contains(d.DeviceID));
                }

                // The list change is announced, and the selection fixed, only while WASAPI is the
                // active API. In process mode the device list is updated quietly.
                if (m_selectedAPI == MediaAPI.MA_WASAPI)
                {
                    OnPropertyChanged("Devices");

                    // Select new devices
                    if (targetSelectedDevice == null)
                    {
                        // When the previous device is gone, the system default for the project
                        // kind is selected. doSelectDevice disposes that default object
                        // afterwards.
                        if (m_bIsLoopBackProject) // Loopback project
                        {
                            doSelectDevice(Peru.Media.System.AudioInDevices.DefaultLoopBackDevice, true);
                        }
                        else // Normal project
                        {
                            doSelectDevice(Peru.Media.System.AudioInDevices.SystemDefault, true);
                        }
                    }
                    else
                    {
                        AudioInDevice = targetSelectedDevice; // THE SELECTED DEVICE
                    }
                }

                // This notifies only on a real change. For example, going from two shown loopback
                // devices to one sets the count to 1 and raises LoopBackDeviceCount.
                if (m_nLoopBackDeviceCount != loopbackDeviceCount)
                {
                    m_nLoopBackDeviceCount = loopbackDeviceCount;
                    OnPropertyChanged("LoopBackDeviceCount");
                }
            }));
        }

        /// <summary>
        /// Unlike the other callbacks, this one is not dispatched. It only sets a flag on a
        /// matching listed device, and an unknown ID does nothing.
        /// </summary>
        public void OnAudioDeviceHasActiveSessionsChanged(string deviceId, bool newValue)
        {
            // We got a an updated device activity state from the system!
            // Therefore we now want to parse it and update device states we can handle.

            // Caution: Be aware that IAudioSystemListener::OnAudioDeviceHasActiveSessionsChanged
            // may sometimes get triggered from a different thread then the UI thread
            // calling the events method. So take care and make sure, to work the
            // inside with the right thread in such cases. Try doing things on UI thread
            // level whenever possible and as soon as possible. Like adding or removing
            // items from a container (because the container size may change).


            AudioRecordingDevice matchingListedDevice = aDeviceList.FirstOrDefault(d => d.DeviceID == deviceId); // Compare device to own device list entries.

            if (matchingListedDevice != null)
            {
                matchingListedDevice.IsPlayingSound = newValue;
            }
        }

        /// <summary>
        /// Process changes are handled on the UI thread. A "Changed" event for an unknown process
        /// ID is handled as "Added". For a known one, only its properties are refreshed.
        /// </summary>
        public void OnAudioProcessChanged(int nProcessId, Peru.Interfaces.AudioProcessChangeType changeType)
        {
            // We got a new process list from the system!
            // Therefore we now want to parse it and look for changes we can handle.

            // Caution: Be aware that IAudioSystemListener::OnAudioProcessChanged
            // may sometimes get triggered from a different thread then the UI thread
            // calling the events method. So take care and make sure, to work the
            // inside with the right thread in such cases. Try doing things on UI thread
            // level whenever possible and as soon as possible. Like adding or removing
            // items from a container (because the container size may change).

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Both Changed and ChangedAndStatistics count as plain property updates of a known
                // app.
                if (changeType == Peru.Interfaces.AudioProcessChangeType.Changed || changeType == Peru.Interfaces.AudioProcessChangeType.ChangedAndStatistics)
                {
                    AudioRecordingApp matchingListedApp = (AudioRecordingApp)aAppList.FirstOrDefault(aApp => ((AudioRecordingApp)aApp).ProcessId == nProcessId); // Compare device to own device list entries.

                    if (matchingListedApp == null)
                    {
                        // The change type is rewritten, so the "Added" branch below handles an app
                        // that had not been listed yet.
                        changeType = Peru.Interfaces.AudioProcessChangeType.Added;
                    }
                    else
                    {
                        matchingListedApp.UpdateProperties();
                        return;
                    }
                }

                if (changeType == Peru.Interfaces.AudioProcessChangeType.Added) // Device was added
                {
                    // Looks up the process by ID. The check below uses the same acceptance rules
                    // as the initial app enumeration.
                    AudioProcess process = Peru.Media.System.GetRecordableAppByProcessId(nProcessId, false);

                    if (process != null && ((int)process.State) >= 0 && process.ID >= 0 && AudioRecordingApp.IsNotExcludedSystemProcess(process) && aAppList.FirstOrDefault(aApp => ((AudioRecordingApp)aApp).ProcessId == process.ID) == null)
                    {
                        logDevice(process, "Added");
                        // New apps go to the top and get the current user exclusion rules, so
                        // their hidden state is known right away.
                        aAppList.Insert(0, new AudioRecordingApp(process, m_userExcludedProcesses));
                        // Refreshing lets the filtered view re-check the new item against the
                        // hidden-app filter.
                        updateAppFilter();
                    }
                    else
                    {
                        process?.Dispose();
                    }
                }
                else if (changeType == Peru.Interfaces.AudioProcessChangeType.Removed) // Device was removed
                {
                    // A removed app is cleared from the selection when it was selected, then it is
                    // logged, removed from the list and disposed.
                    AudioRecordingApp matchingListedApp = (AudioRecordingApp)aAppList.FirstOrDefault(aApp => ((AudioRecordingApp)aApp).ProcessId == nProcessId); // Compare device to own device list entries.

                    if (matchingListedApp != null)
                    {
                        string currentDeviceID = AudioInDevice?.DeviceID;

                        // Matching is by DeviceID, so only the app that is really selected gets
                        // cleared.
                        if (!string.IsNullOrEmpty(currentDeviceID) && matchingListedApp.DeviceID == currentDeviceID)
                        {
                            AudioInDevice = null;
                        }

                        log.Info("Removed [APP]: " + matchingListedApp.Name + " (" + matchingListedApp.ProcessExeName + ", ID: " + matchingListedApp.ProcessId + " aka: " + matchingListedApp.DeviceID + ")");

                        // The entry leaves the list before it is disposed, so the list never holds
                        // a disposed app.
                        aAppList.Remove(matchingListedApp);

                        matchingListedApp.Dispose();
                    }
                }
                else
                {
                    throw new NotImplementedException("Missed to handle a AudioProcessChangeType?");
                }
            }));
        }

        #endregion

        #region IAudioInDevice Implementation

        /// <summary>
        /// A change updates the app filter and then raises Devices, so bound lists switch between
        /// devices and apps.
        /// </summary>
        public MediaAPI SelectedAPI
        {
            get
            {
                return m_selectedAPI;
            }
            set
            {
                if (m_selectedAPI == value) return;
                m_selectedAPI = value;
                OnPropertyChanged(nameof(SelectedAPI));

                UpdateAppFilterFunction();

                // Devices picks its source from m_selectedAPI, so this notification must follow
                // the field update.
                OnPropertyChanged(nameof(Devices)); // Trigger change to Devices
            }
        }

        /// <summary>
        /// WASAPI mode returns the device list. Any other API returns the filtered app view if
        /// there is one, else the raw app list.
        /// </summary>
        public IEnumerable Devices
        {
            get
            {
                if (m_selectedAPI == MediaAPI.MA_WASAPI)
                {
                    return aDeviceList;
                }

                if (m_filteredAppList != null)
                {
                    return m_filteredAppList;
                }

                return aAppList;
            }
        }

        /// <summary>
        /// The selected input. A change stops a recording running on the previous device and
        /// carries the silence file-change flag over to the new one.
        /// </summary>
        public AudioRecordingDevice AudioInDevice
        {
            get
            {
                return m_pSelectedDevice;
            }
            set
            {
                // Reference comparison, so assigning the same wrapper again does nothing, and no
                // recording is stopped.
                if (m_pSelectedDevice == value) return;

                // DontAddFile is set before stopping, so the recording cut off by the device
                // switch is not added as a file.
                if (m_pSelectedDevice != null && m_pSelectedDevice.IsRecording)
                {
                    m_pSelectedDevice.DontAddFile = true;
                    m_pSelectedDevice.StopRecording(true); // Stop recording, without change file flag in Peru, because we change the input device.
                }

                m_pSelectedDevice = value;
                if(m_pSelectedDevice != null)
                {
                    // The new device gets the current hot-swap setting. A null selection is
                    // allowed and skipped.
                    m_pSelectedDevice.DoHotSwapOnSilence = m_bDoChangeFileOnSilence;
                }
                OnPropertyChanged("AudioInDevice");
            }
        }

        /// <summary>
        /// The value is kept in the field and also pushed to the selected device, so it takes
        /// effect at once and on later selections.
        /// </summary>
        public bool DoChangeFileOnSilence
        {
            get
            {
                return m_bDoChangeFileOnSilence;
            }
            set
            {
                if (m_bDoChangeFileOnSilence == value) return;

                m_bDoChangeFileOnSilence = value;

                if (m_pSelectedDevice != null)
                {
                    m_pSelectedDevice.DoHotSwapOnSilence = m_bDoChangeFileOnSilence;
                }

                OnPropertyChanged("DoChangeFileOnSilence");
            }
        }

        public bool UseAudioSourceNameAsFilename
        {
            get
            {
                return m_bUseAudioSourceNameAsFilename;
            }
            set
            {
                if (m_bUseAudioSourceNameAsFilename == value) return;

                m_bUseAudioSourceNameAsFilename = value;

                OnPropertyChanged("UseAudioSourceNameAsFilename");
            }
        }

        #endregion

        #region ISelectedFilename Implementation

        /// <summary>
        /// Plain auto-property with no change notification. Load replaces invalid filename
        /// characters before assigning it.
        /// </summary>
        public string Filename { get; set; }

        #endregion

        #region IMediathekableTracklist Implementation

        /// <summary>
        /// Returns the currently selected recording folder.
        /// </summary>
        public Peru.Uri SelectedFolder { get => m_selectedFolder; }

        /// <summary>
        /// Sets a new recording folder path or URI.
        /// </summary>
        /// <param name="newFolderPathOrUri">New recording folder path or URI</param>
        /// <returns>True, if new recording path is set.</returns>
        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            return SetSelectedFolder(newFolderPathOrUri, false);
        }

        /// <summary>
        /// Returns true only when the folder was actually switched. With bReloadTracklistAndWatcher
        /// set, the track list is refilled and the watcher restarted for the new folder.
        /// </summary>
        public bool SetSelectedFolder(string newFolderPathOrUri, bool bReloadTracklistAndWatcher)
        {
            // Empty input is turned down at once, before any URI is parsed.
            if (string.IsNullOrEmpty(newFolderPathOrUri)) return false;

            Peru.Uri folderUri = Utils.PeruUriFromString(newFolderPathOrUri, true);
            // Nothing changes for an input that does not parse, or that gives the same URI string
            // as the current folder.
            if (folderUri == null || folderUri.IsEmpty || (m_selectedFolder != null && m_selectedFolder.ToString() == folderUri.ToString())) return false;

            // A missing folder is created. Failure is raised through Peru.Error and logged, and
            // the old folder stays selected.
            if (!Peru.System.FolderExists(folderUri))
            {
                // Try to create the new folder
                try
                {
                    Peru.System.CreateFolder(folderUri, false);
                    Peru.Error.ThrowLastIfAvailable();
                }
                catch
                {
                    log.Error("Cannot create new recordings folder: " + newFolderPathOrUri);
                    return false;
                }
            }

            // The old folder's watcher is stopped before its URI is disposed. The comparison with
            // the raw input string is a second no-change check.
            if (m_selectedFolder != null)
            {
                if (m_selectedFolder.ToString() == newFolderPathOrUri) return false;

                DisableWatcher(); // Stop folder watcher, m_selectedFolder will be disposed.
                m_selectedFolder.Dispose();
            }

            m_selectedFolder = folderUri;
            OnPropertyChanged("SelectedFolder");

            // The constructor and Load pass false here, because the background load sets up the
            // list and watcher after initialization.
            if (bReloadTracklistAndWatcher)
            {
                if (m_selectedFolder?.IsFolder ?? false)
                {
                    FillTrackListFromSelectedFolder();

                    StartWatcher(m_selectedFolder);
                }
            }

            return true;
        }

        /// <summary>
        /// The value is stored right away. When a folder is selected, the track list is refilled
        /// with or without subfolders and the watcher restarted.
        /// </summary>
        public bool DoReadSelectedSubFolders
        {
            get
            {
                return m_bMediathekReadSubFolders;
            }
            set
            {
                if (m_bMediathekReadSubFolders == value) return;
                m_bMediathekReadSubFolders = value;

                // The null-conditional means nothing is stored when no value store exists. Load
                // sets the field directly, which skips this store and the refill below.
                AppInfo.ValueStore?.StoreBool(Constants.Registry_Project_Settings.Replace("%PROJECTID%", ID).Replace("%SETTING%", Constants.Registry_Mediathek_ReadSubFolders_Settings), DoReadSelectedSubFolders);

                OnPropertyChanged("DoReadSelectedSubFolders");

                // The watcher is stopped before refilling and started again afterwards, so file
                // events during the rescan are not handled twice.
                if (m_selectedFolder?.IsFolder ?? false)
                {
                    // We have to restart watcher and fill track list from selected folder!
                    DisableWatcher(); // Stop folder watcher

                    FillTrackListFromSelectedFolder();

                    StartWatcher(m_selectedFolder);
                }

            }
        }

        /// <summary>
        /// True while files from the folder are being added. Bindings can use it to show progress.
        /// </summary>
        public bool IsFillingTrackListFromSelectedFolder
        {
            get
            {
                return m_bIsFillingTrackListFromSelectedFolder;
            }
            set
            {
                if (m_bIsFillingTrackListFromSelectedFolder == value) return;
                m_bIsFillingTrackListFromSelectedFolder = value;
                OnPropertyChanged("IsFillingTrackListFromSelectedFolder");
            }
        }

        /// <summary>
        /// Fills track list from selected recording folder artist and title.
        /// </summary>
        /// <returns>True if track list filling started, False if filling has not be started by invalid folder selection.</returns>
        protected bool FillTrackListFromSelectedFolder()
        {
            // Returns false when there is no selected folder or it is not a folder. The filling
            // flag is left as it is then.
            if (!(m_selectedFolder?.IsFolder ?? false)) return false;

            string sSelectedFolderPath = Utils.PeruUriToString(m_selectedFolder);

            try
            {
                // The folder is checked again on disk as a plain path. A folder that has vanished
                // returns false without clearing the flag.
                if (string.IsNullOrEmpty(sSelectedFolderPath) || !System.IO.Directory.Exists(sSelectedFolderPath))
                {
                    return false;
                }

                List<string> extensions = Utils.GetAllowedFileExtensions(false);
                // ToArray runs the whole scan here, so every file is filtered before anything is
                // added.
                string[] filesInDirectory = System.IO.Directory.EnumerateFiles(sSelectedFolderPath, "*.*", DoReadSelectedSubFolders ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly).Where(file =>
                {
                    System.IO.FileAttributes attr = System.IO.FileAttributes.Normal;

                    // A file whose attributes cannot be read is treated as Normal and checked only
                    // by its extension.
                    try
                    {
                        attr = System.IO.File.GetAttributes(file);
                    }
                    catch (Exception)
                    {
                        attr = System.IO.FileAttributes.Normal;
                    }

                    // Hidden and system files are never added.
                    if (attr.HasFlag(System.IO.FileAttributes.Hidden) || attr.HasFlag(System.IO.FileAttributes.System))
                    {
                        return false;
                    }

                    // Files without an extension are skipped.
                    string fileExtension = Utils.getFileExtensionFromFilePath(file);
                    
                    if (fileExtension == null || fileExtension.Length < 1)
                    {
                        return false;
                    }

                    // Extensions are lowercased before lookup, so "TRACK.MP3" and "track.mp3" are
                    // handled alike, given that the allowed list holds lowercase entries.
                    fileExtension = fileExtension.ToLower();

                    return extensions.Contains(fileExtension);

                }).ToArray();

                    
                // This calls the base class clean-up, not this class's override, so devices, apps
                // and the selected folder stay as they are while the track list is rebuilt.
                base.CleanUp();

                // The flag is set only when files were handed to AddFiles. Its finished event
                // clears it again.
                if (filesInDirectory != null && filesInDirectory.Length > 0)
                {
                    AddFiles(sSelectedFolderPath, filesInDirectory);
                    IsFillingTrackListFromSelectedFolder = true;
                }
                else
                {
                    // With no matching files, a finished event that is not cancelled is raised
                    // directly. Through the override below, that clears the filling flag.
                    AddFilesFinishedEventArgs args = new AddFilesFinishedEventArgs(null, false);
                    OnAddFilesFinished(args);
                }

                return true;
            }
            catch (Exception ex)
            {
                log.Warning("Cannot fill track list from selected folder: " + sSelectedFolderPath);
                log.Exception(ex);
            }

            // Reached only after an exception. The flag is cleared so the UI does not stay in the
            // filling state.
            IsFillingTrackListFromSelectedFolder = false;

            return false;
        }

        /// <summary>
        /// The base handler runs first. The filling flag is then cleared only for a completed run,
        /// and Tracks is always raised.
        /// </summary>
        protected override void OnAddFilesFinished(AddFilesFinishedEventArgs args)
        {
            base.OnAddFilesFinished(args);

            // A cancelled run leaves the flag as it is. The code that cancelled is expected to
            // handle the state.
            if (!args.WasCancelled)
            {
                IsFillingTrackListFromSelectedFolder = false;
            }

            OnPropertyChanged("Tracks");
        }

        public override object TracklistDescription
        {
            get
            {
                return Lang._("MusicStudio.classes.RecordProject.TracklistDescription", "Please record some tracks.");
            }
        }

        #endregion

        #region IApplicationExcludeable Implementation

        /// <summary>
        /// Returns or sets the show hidden/ignored apps property.
        /// </summary>
        public bool ShowHiddenApps
        {
            get
            {
                return m_bShowHiddenApps;
            }
            set
            {
                // Only a real change is written to storage. The notification and the filter update
                // happen on every assignment.
                bool bSaveSettings = (m_bShowHiddenApps != value);
                m_bShowHiddenApps = value;

                if (bSaveSettings)
                {
                    AppInfo.ValueStore.StoreBool(Constants.Registry_Project_Settings.Replace("%PROJECTID%", ID).Replace("%SETTING%", Constants.Registry_Recording_ShowHiddenApps), m_bShowHiddenApps);
                }

                OnPropertyChanged("ShowHiddenApps");
                
                // The new value takes effect in the app view only when the process API is active
                // and a filtered view exists.
                UpdateAppFilterFunction();
            }
        }

        #endregion

        #region StorableAndLoadable Implementation

        /// <summary>
        /// The public load always includes restoring the stored device. The private overload
        /// receives false from the constructor's first call.
        /// </summary>
        public override void Load(string baseID)
        {
            Load(baseID, true);
        }

        /// <summary>
        /// The order matters. Filename, silence options, folder and codec come first, then API and
        /// exclusions. The device preference comes last, because its lookup depends on the API and
        /// lists set up before it.
        /// </summary>
        private void Load(string baseID, bool bIncludingSelectedDevice)
        {
            // The passed baseID is replaced by the output settings prefix for this project's ID.
            baseID = Constants.Registry_Output_Settings.Replace("%PROJECTID%", ID);

            string sFile = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Filename), null);
            if (!string.IsNullOrEmpty(sFile))
            {
                // Invalid filename characters are replaced with "_", so a stored name always gives
                // a usable filename.
                Filename = Peru.System.FixInvalidCharsInFilename(sFile, "_");
            }

            // Silence file-change options are restored only for loopback projects, and only when
            // the feature is enabled. Store writes them under the same condition.
            if (AppInfo.Features.EnableRecordingFileChange && m_bIsLoopBackProject)
            {
                DoChangeFileOnSilence = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Recording_DoChangeFileOnSilence), false);
                UseAudioSourceNameAsFilename = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Recording_UseAudioSourceNameAsFilename), false);
            }

            // The folder is restored without reloading, so the list and watcher are not rebuilt on
            // every load.
            sFile = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), null);
            if (!string.IsNullOrEmpty(sFile))
            {
                SetSelectedFolder(sFile, false);
            }

            // Select codec
            ICodec codec = CodecFactory.FindCodecById(AppInfo.ValueStore.LoadString(Constants.Registry_Codec_Selected.Replace("%PROJECTID%", ID), MusicStudio.Pages.CodecPage.FALLBACK_FILE_FORMAT));
            // An unknown stored codec ID falls back to the default format. If that also fails, the
            // codec becomes null.
            if (codec == null)
            {
                codec = CodecFactory.FindCodecById(MusicStudio.Pages.CodecPage.FALLBACK_FILE_FORMAT);
            }

            if (codec != null)
            {
                codec.Load(Constants.Registry_Codec_Settings.Replace("%PROJECTID%", ID).Replace("%CODECID%", codec.ID));
            }

            // The codec is assigned after its own settings are loaded, so listeners see a codec
            // that is already configured.
            Codec = codec;

            baseID = Constants.Registry_Project_Settings.Replace("%PROJECTID%", ID);

            // Assigned directly to the field, so DoReadSelectedSubFolders does not store the value
            // again or trigger a refill.
            m_bMediathekReadSubFolders = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Mediathek_ReadSubFolders_Settings), false);

            // A missing key gives -1. That and any other value not allowed here (process mode
            // needs app recording enabled) leave the API unchanged.
            Peru.Types.MediaAPI selectedAPI = (Peru.Types.MediaAPI)AppInfo.ValueStore.LoadInt(baseID.Replace("%SETTING%", Constants.Registry_Recording_Selected_MediaApi), -1);

            if (selectedAPI == MediaAPI.MA_WASAPI || (AppInfo.Features.EnableAppRecording && selectedAPI == MediaAPI.MA_PROCESS))
            {
                SelectedAPI = selectedAPI;
            }

            // Exclusions and the hidden-app flag are read only when the blacklist feature is on,
            // matching Store.
            if (AppInfo.Features.EnableAppRecordingBlacklist)
            {
                sFile = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Recording_UserExcludedProcesses), null);
                if (!string.IsNullOrEmpty(sFile))
                {
                    m_userExcludedProcesses.Clear();
                    // Rules are stored joined with '/'. Empty parts are dropped, so "a//b/" gives
                    // "a" and "b". Passing false avoids writing the same value back at once.
                    addUserExcludedProcesses(sFile.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries), false);
                }

                // Goes through the setter, so the app filter is updated for the loaded value.
                ShowHiddenApps = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Recording_ShowHiddenApps), false);
            }

            // Read from the per-project settings. An empty value leaves the current selection
            // alone.
            string sDevicePrefer = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Recording_Selected_AudioSource), "");

            if (!string.IsNullOrEmpty(sDevicePrefer))
            {
                // Try prefer a selected device from config
                if (AudioInDevice == null || AudioInDevice.DeviceID != sDevicePrefer)
                {
                    // An exact ID match, or the older app ID form, ends the load here.
                    if (doSelectDevice(sDevicePrefer))
                    {
                        log.Info("AudioInDevice: custom preselection to ID \"" + sDevicePrefer + "\"");

                        return; // Nothing more to do...
                    }
                    else
                    {
                        // A default is chosen only when nothing is selected. An existing selection
                        // is kept when the stored ID is not found.
                        if (AudioInDevice == null) // A default device...
                        {
                            log.Info("AudioInDevice == null. Preselect default");

                            // In process mode the first listed app is preferred. With no apps, the
                            // default loopback or capture device is selected, as for WASAPI.
                            if (m_selectedAPI == MediaAPI.MA_PROCESS && aAppList.Count > 0)
                            {
                                AudioInDevice = aAppList[0];

                                return; // Nothing more to do...
                            }
                            else if (m_bIsLoopBackProject) // Loopback project
                            {
                                doSelectDevice(Peru.Media.System.AudioInDevices.DefaultLoopBackDevice, true);
                            }
                            else // Normal project
                            {
                                doSelectDevice(Peru.Media.System.AudioInDevices.SystemDefault, true);
                            }
                        }
                    }
                }
                else // Restored preselection is the current device -> nothing more to do
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Writes every value that Load reads. The passed baseID is replaced by the project's own
        /// key prefixes.
        /// </summary>
        public override void Store(string baseID)
        {
            baseID = Constants.Registry_Output_Settings.Replace("%PROJECTID%", ID);

            if (AppInfo.Features.EnableRecordingFileChange && m_bIsLoopBackProject)
            {
                AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Recording_DoChangeFileOnSilence), DoChangeFileOnSilence);
                AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Recording_UseAudioSourceNameAsFilename), UseAudioSourceNameAsFilename);
            }

            // The filename is written as it is. Load cleans invalid characters when reading it
            // back.
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Filename), Filename);

            // An empty string is stored when no folder is set, and Load skips empty paths.
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            }
            else
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }

            // Project based settings
            baseID = Constants.Registry_Project_Settings.Replace("%PROJECTID%", ID);
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Mediathek_ReadSubFolders_Settings), DoReadSelectedSubFolders);

            // With a device selected, its ID goes into the project settings and its name into the
            // global key. The constructor matches that name during the initial load.
            if (AudioInDevice != null)
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Recording_Selected_AudioSource), AudioInDevice.DeviceID);
                // The API is taken from the device itself, so the restored mode matches the saved
                // source.
                AppInfo.ValueStore.StoreString(Constants.Registry_Recording_Selected_Device, AudioInDevice.Name);
                AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Recording_Selected_MediaApi), (int)AudioInDevice.MediaAPI);
            }
            else
            {
                // With nothing selected, the current API mode is stored instead.
                AppInfo.ValueStore.StoreInt(baseID.Replace("%SETTING%", Constants.Registry_Recording_Selected_MediaApi), (int)m_selectedAPI);
            }

            if (AppInfo.Features.EnableAppRecordingBlacklist)
            {
                // Rules are joined with '/', the same separator Load splits on.
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Recording_UserExcludedProcesses), String.Join("/", m_userExcludedProcesses));
                AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Recording_ShowHiddenApps), m_bShowHiddenApps);
            }
        }

        #endregion

        #region OutputPath

        public bool DisplayOuputFolderOnResultPage
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region ILoopBackProject Implementation

        public bool IsLoopBackProject
        {
            get
            {
                return m_bIsLoopBackProject;
            }
        }

        public int LoopBackDeviceCount
        {
            get
            {
                return m_nLoopBackDeviceCount;
            }
        }

        /// <summary>
        /// Return the count of markes user ignore items in the appentries list
        /// </summary>
        public int countMatchingApps(IEnumerable<string> exclusionRules)
        {
            // Counts the listed apps that match at least one of the given rules.
            return aAppList.Where(a => ((AudioRecordingApp)a).MatchingUserExcludeRules.Intersect(exclusionRules).Any()).Count();
        }

        /// <summary>
        /// Adds a user specified process that is not allowed to be listed as a recording source.
        /// </summary>
        /// <param name="exclusionRules">AudioRecordingApp exclusion rule strings</param>
        public void addUserExcludedProcesses(params string[] exclusionRules)
        {
            addUserExcludedProcesses(exclusionRules, true);
        }

        /// <summary>
        /// Null or empty rules and rules already present are skipped. Apps are updated, and the
        /// result stored if asked, only when at least one rule was added.
        /// </summary>
        public void addUserExcludedProcesses(string[] exclusionRules, bool bDoStore)
        {
            bool modified = false;
            foreach (string exclusionRule in exclusionRules)
            {
                if (!string.IsNullOrEmpty(exclusionRule)) // Entry should not be empty or null
                {
                    // This check keeps the list free of duplicates, so one Remove in
                    // removeUserExcludedProcesses is enough to drop a rule.
                    if (!m_userExcludedProcesses.Contains(exclusionRule))
                    {
                        m_userExcludedProcesses.Add(exclusionRule);
                        modified = true;
                    }
                }
            }

            if (modified) // If modified, update apps and add new exclusions
            {
                UpdateAppsAfterChangedUserExcludedProcesses(bDoStore); // Does bDoStore...
            }
        }

        /// <summary>
        /// Removes a user specified process, that should be allowed to be listed a recording source.
        /// </summary>
        /// <param name="exclusionRules">AudioRecordingApp exclusion rule strings</param>
        public void removeUserExcludedProcesses(string[] exclusionRules, bool bDoStore)
        {
            bool modified = false;
            foreach (string exclusionRule in exclusionRules)
            {
                // Rules that are not present are ignored. modified becomes true as soon as one
                // Remove succeeds.
                modified |= m_userExcludedProcesses.Remove(exclusionRule);
            }

            if (modified) // If modified, update apps and remove new exclusions
            {
                UpdateAppsAfterChangedUserExcludedProcesses(bDoStore); // Does bDoStore...
            }
        }

        /// <summary>
        /// Updates all AudioRecordingApp instances after changed the user defined App ignore filter.
        /// </summary>
        /// <param name="bDoStore">Whether to store the new filter or not.</param>
        private void UpdateAppsAfterChangedUserExcludedProcesses(bool bDoStore)
        {
            // The whole rule list is written, joined with '/' as in Store.
            if (bDoStore)
            {
                string baseID = Constants.Registry_Project_Settings.Replace("%PROJECTID%", ID);
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Recording_UserExcludedProcesses), String.Join("/", m_userExcludedProcesses));
            }

            // Each app's matching rules are worked out again, on up to four threads at once.
            Parallel.ForEach(aAppList, new ParallelOptions { MaxDegreeOfParallelism = 4 }, (a) => {
                ((AudioRecordingApp)a).updateMatchingUserExcludeRules(m_userExcludedProcesses);
            });

            // The filtered view is refreshed, so apps that became hidden or visible are shown
            // correctly.
            updateAppFilter();
        }

        #endregion ILoopBackProject Implementation

        #region WriteFileTag(s)

        /// <summary>
        /// The entry is stored under the source URI. A later call for the same URI replaces the
        /// earlier title and artist.
        /// </summary>
        internal void AddPendingRecordingMetadata(string sTrackSourceUri, string sTitle, string sArtist)
        {
            if (string.IsNullOrEmpty(sTrackSourceUri) && !string.IsNullOrEmpty(sTitle)) return;

            lock (m_RecordingMetadataMapLock)
            {
                // Locked, because the map is also read and cleared from OnTrackLoaded.
                m_aRecordingMetadataMap[sTrackSourceUri] = Tuple.Create(sTitle, sArtist);
            }
        }

        /// <summary>
        /// When a loaded track has pending metadata for its URI, the title and artist are applied
        /// and written to the file before the base handling runs.
        /// </summary>
        protected override bool OnTrackLoaded(MusicTrack track)
        {
            if(track.SupportsFileTags)
            {
                // The URI string is used as the key, the same way AddPendingRecordingMetadata
                // stores it.
                string sUriString = track.SourceURI.ToString(); // We need a fixed copy to ensure the reference identifierstring stays the same.
                Tuple<string, string> metadata = null;

                lock (m_RecordingMetadataMapLock)
                {
                    // The entry is removed while the lock is held, so each pending metadata entry
                    // is applied only once.
                    if (m_aRecordingMetadataMap.TryGetValue(sUriString, out metadata))
                    {
                        m_aRecordingMetadataMap.Remove(sUriString);
                    }
                }

                // An empty title means no tags are written. The entry has already been removed
                // anyway.
                if (metadata != null && !string.IsNullOrEmpty(metadata.Item1))
                {
                    log.Info("ADD Filetags to " + track.SourceURI.Filename + ": " + metadata.ToString());
                    // Write filetags back to file
                    track.Title = metadata.Item1;
                    track.Artist = metadata.Item2;

                    // The tag file is written only when setting title and artist changed the
                    // track's tags.
                    if(track.FileTagsChanged)
                    {
                        TrackFileTag fileTag = null;
                        try
                        {
                            fileTag = new TrackFileTag(track, track.SourceURI);
                            fileTag.Store(true);
                        }
                        catch (Exception ex)
                        {
                            log.Info("Exception while setting filetags for recording: " + sUriString);
                            log.Exception(ex);
                        }
                        finally
                        {
                            // The tag object is disposed on every path. A failed write is only
                            // logged and does not stop the track from loading.
                            fileTag?.Dispose(); fileTag = null;
                        }
                    }
                }
            }

            // The base result decides what the caller gets, also after tags were written.
            return base.OnTrackLoaded(track);
        }
        #endregion WriteFileTag(s)
        
        #region IDisposable Implementation

        /// <summary>
        /// Synchronized, so the finalizer and an explicit Dispose do not run this body at the same
        /// time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override void DisposeInstance()
        {
            if (!m_bIsDisposed)
            {
                // Removing the listener stops further device and process callbacks from queuing
                // work for this instance.
                Peru.Media.System.RemoveDeviceListChangedListener(this); // Stop listening to devices change events.

                // The load token is cancelled only while initialization is still running. Pending
                // dispatcher items then see the token and return early.
                if (!IsInitialized)
                {
                    m_LoadDevicesCTS?.Cancel();
                }
            }

            base.DisposeInstance();
        }

        /// <summary>
        /// Explicit disposal suppresses finalization, so the finalizer does not run DisposeInstance
        /// a second time.
        /// </summary>
        public override void Dispose()
        {
            DisposeInstance();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
