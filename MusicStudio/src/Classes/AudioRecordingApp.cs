/*
 * Represents one application's audio session as a recordable source and keeps its display name,
 * artist, title, icon, volume and mute state in step with the running process. The per-process
 * constructor picks the process whose windows supply titles: a mapped parent when a known helper
 * exe owns the audio, otherwise the session's own process. It loads that process's name and icon
 * and subscribes to its window title hook. Each title change then flows through the Name setter,
 * which splits it into artist and title and can rename the recording target file once a fuller
 * title appears. Volume and mute changes are pushed to the session through AudioProcess and
 * restored to their initial values on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Peru.Helpers;
using Peru.Media;
using Peru.Types;
using Common.Logging.Interfaces;

namespace MusicStudio.Classes
{
    public class AudioRecordingApp : AudioRecordingDevice
    {
        /// <summary>
        /// Session process id; stays 0 for instances built by the name-based constructor.
        /// </summary>
        private readonly int m_pid;
        /// <summary>
        /// Id of the mapped process that supplies window titles, or -1 when no mapping applies or
        /// no such process was found.
        /// </summary>
        private readonly int m_ppid = -1;
        private readonly int m_nMediaPID = -1;
        private AudioProcess m_process = null;
        public string ProcessExeName { get; protected set; } = string.Empty;
        public string ProcessName { get; protected set; } = string.Empty;
        private ImageSource m_icon = null;
        private readonly AudioRecordingAppTitle m_mainWindowTitleHandler;
        /// <summary>
        /// How many content parts the previous parsed title had; the Name setter compares against
        /// it to detect a fuller title.
        /// </summary>
        private int m_nLastTitleNumberOfContentParts = -1;
        /// <summary>
        /// Armed when recording starts (and, for browsers, after a target file update); one rename
        /// of the recording file is allowed while it is set.
        /// </summary>
        private bool m_updateRecordingFileWithNextBetterTitle = false;
        private ProcessWindowTitleHook m_processWindowTitleHook = null;
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Captured right after the first UpdateProperties so that Dispose can put the session back
        /// to its starting volume and mute state.
        /// </summary>
        private readonly bool m_bInitialWhatYouHearMuteState = false;
        private readonly double m_fInitialWhatYouHearVolume = 1.0;
        private List<string> m_matchingUserExcludeRules = new List<string>();
        /// <summary>
        /// Entries are compared by IsNotExcludedSystemProcess against the process id text and as
        /// case-insensitive prefixes of exe and display names; the current process's own name is
        /// included so this program never lists itself.
        /// </summary>
        protected static readonly List<string> m_aExcludedSystemProcesses = new List<string>
        {
            "0",
            "SystemSettings",
            Process.GetCurrentProcess().ProcessName,
            "VC10Play",
            "SpotifyWidgetProvider",
            "explorer.exe",
            "taskhostw.exe",
            "@%SystemRoot%\\System32\\AudioSrv.Dll",
            "msedgewebview2.exe",
        };

        /// <summary>
        /// Maps an audio exe name prefix to the name prefix of the process whose windows carry the
        /// track titles.
        /// </summary>
        private static readonly Dictionary<string, string> m_knownAppMappings = new Dictionary<string, string>
        {
            { "AMPLibraryAgent", "applemusic" }
        };


        /// <summary>
        /// Builds an entry without an AudioProcess, so volume, mute, peak level and properties stay
        /// inert. A user exclusion hides it at once, with its own name recorded as the matching
        /// rule.
        /// </summary>
        public AudioRecordingApp(string sName, AudioDeviceState state, bool bIsPlayingSound, bool bExcludedByUser = false) : base(sName, MediaAPI.MA_WASAPI, state)
        {
            IsPlayingSound = bIsPlayingSound;
            if (AppInfo.Features.EnableAppRecordingBlacklist)
                ShowHideVisibility = Visibility.Visible;
            if (bExcludedByUser)
            {
                m_matchingUserExcludeRules.Add(sName);
                IsHiddenByUser = true;
            }
        }

        /// <summary>
        /// A running application's audio session. Its name and icon come from the process that
        /// owns the audio (a helper exe is mapped to its player), artist and title from that
        /// process's window titles.
        /// </summary>
        public AudioRecordingApp(AudioProcess process, List<string> excludeRules) : base(process.DisplayName, MediaAPI.MA_PROCESS, AudioDeviceState.Active)
        {
            m_process = process;
            m_pid = process.ID;
            m_nMediaPID = process.MediaProcessID;
            ProcessExeName = process.ExeName;
            ProcessName = process.DisplayName;
            // The full exe path is preferred as device id; the bare exe name is used when no path
            // is known.
            m_sDeviceId = string.IsNullOrEmpty(process.ExePath) ? process.ExeName : process.ExePath;
            // Must run before the title pid is chosen below, because a found mapping redirects
            // title and icon lookup to that process.
            m_ppid = GetMappedParentProcessId(ProcessExeName);
            m_mainWindowTitleHandler = AudioRecordingAppTitle.GetByExeName(ProcessExeName);
            // Only titles known to change over time enable file changes on title change.
            MaybeSupportsNameChange = m_mainWindowTitleHandler?.IsKnownToHaveChangingTitles ?? false;
            DoChangeFileOnTitleChangeOnly = MaybeSupportsNameChange;

            // Example: a helper exe with pid 500 mapped to a player with pid 300 reads titles and
            // icon from 300; an unmapped process reads from 500.
            int nTitlePid = (m_ppid > 0) ? m_ppid : m_pid;
            LoadProcessProperties(nTitlePid, process.ExePath);
            m_processWindowTitleHook = new ProcessWindowTitleHook(nTitlePid);
            // The sort hook is attached only for browsers, which have many windows whose titles
            // must be ranked before one is chosen.
            if (m_mainWindowTitleHandler?.IsBrowser == true)
            {
                m_processWindowTitleHook.OnBeforeTitleListSort += processWindowTitleHook_OnBeforeTitleListSort;
            }
            m_processWindowTitleHook.OnCurrentTitleChanged += processWindowTitleHook_OnCurrentTitleChanged;

            // Reads the current volume and mute state first, so the captured initial values below
            // reflect the session rather than the field defaults.
            UpdateProperties();
            m_fInitialWhatYouHearVolume = m_fWhatYouHearVolume;
            m_bInitialWhatYouHearMuteState = m_bIsWhatYouHearMuted;

            if (AppInfo.Features.EnableAppRecordingBlacklist)
                ShowHideVisibility = Visibility.Visible;
            updateMatchingUserExcludeRules(excludeRules);
        }

        ~AudioRecordingApp()
        {
            Dispose();
        }

        /// <summary>
        /// Sets Name from the main window title and loads the icon, first from the process's main
        /// module and otherwise from the given path as a resource icon. Returns true when a name or
        /// an icon was set; a pid of 0 or below does nothing and returns false.
        /// </summary>
        private bool LoadProcessProperties(int nPid, string sIconPath)
        {
            if (nPid <= 0)
                return false;

            bool bRet = false;
            // The Process wrapper is disposed after use; a process that has exited yields null and
            // only the path fallback is tried.
            using (var process = TryGetProcess(nPid))
            {
                if (process != null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(process.MainWindowTitle))
                        {
                            log.Info("For: " + ProcessExeName + " - Set Name from process: " + process.MainWindowTitle);
                            Name = process.MainWindowTitle;
                            bRet = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Info("WARNING: Can not get MainWindowTitle (audio process: " + m_sName + " - " + m_sDeviceId + ")\n" + ex.Message + "\n" + ex.StackTrace);
                    }

                    try
                    {
                        // Access to the main module can throw Win32Exception for processes that
                        // cannot be inspected; that case is treated as simply having no icon.
                        using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(process.MainModule.FileName))
                        {
                            if (icon != null)
                            {
                                m_icon = Imaging.CreateBitmapSourceFromHIcon(
                                    icon.Handle,
                                    Int32Rect.Empty,
                                    BitmapSizeOptions.FromEmptyOptions());
                            }
                        }
                    }
                    catch (Win32Exception)
                    {
                        // Ignore error and process without icon
                    }
                    catch (Exception ex)
                    {
                        log.Info("WARNING: Can not get process icon (audio process: " + m_sName + " - " + m_sDeviceId + ")\n" + ex.Message + "\n" + ex.StackTrace);
                    }
                }
            }

            // The fallback runs only when the module lookup produced no icon.
            if (m_icon == null && !string.IsNullOrEmpty(sIconPath))
            {
                using (Peru.Uri iconUri = new Peru.Uri("winresicon", sIconPath, null, null, null, null, null))
                {
                    try
                    {
                        var icon = Common.Util.LoadIcon(iconUri, new System.Drawing.Size(64, 64));
                        if (icon != null)
                        {
                            // An image that is neither frozen nor freezable is wrapped in a new
                            // BitmapFrame, so the freeze step below has a chance to work on it.
                            if(!icon.IsFrozen && !icon.CanFreeze)
                                m_icon = BitmapFrame.Create(icon);
                            else
                                m_icon = icon;
                        }
                    }
                    catch (Exception)
                    {
                        m_icon = null;
                    }
                }
            }

            if (m_icon != null)
            {
                if (!m_icon.IsFrozen)
                {
                    try
                    {
                        // A frozen image can be used from other threads in WPF; if freezing fails
                        // the icon is dropped rather than kept unfrozen.
                        m_icon.Freeze();
                    }
                    catch (Exception)
                    {
                        log.Warning("Can not freeze icon for audio process: " + m_sName + " (" + (m_process?.ExePath ?? ProcessExeName) + ", id: " + m_sDeviceId +  "). Unset icon and continue...");
                        m_icon = null;
                    }
                }

                // Property change is raised only for an icon that survived freezing, so bindings
                // see either a frozen icon or the base icon.
                if(m_icon != null)
                {
                    OnPropertyChanged(nameof(Icon));
                    bRet = true;
                }
            }
            return bRet;
        }

        public int ProcessId
        {
            get { return m_pid; }
        }

        public int MediaProcessId
        {
            get { return m_nMediaPID; }
        }

        public int ParentProcessId
        {
            get { return m_ppid; }
        }

        /// <summary>
        /// Trims the value and ignores it when unchanged; null or empty is passed to the base
        /// setter and not parsed. A new name is parsed into artist and title by the title handler
        /// when one exists, otherwise it becomes the title as is.
        /// </summary>
        public override string Name
        {
            get { return m_sName; }
            set
            {
                string name = (value?.Trim());
                if (m_sName == name)
                    return;

                if (string.IsNullOrEmpty(name))
                {
                    base.Name = name;
                    return;
                }

                m_sName = name;
                // The track converter is told about the title change before listeners learn the
                // new name.
                if (DoChangeFileOnTitleChangeOnly)
					m_trackConverter?.NotifyTitleChanged();

				OnPropertyChanged(nameof(Name));

                if (m_mainWindowTitleHandler != null)
                {
                    var evResult = m_mainWindowTitleHandler.EvaluateWindowTitle(name);
                    if (evResult?.Count > 0)
                    {
                        CurrentArtist = evResult[AudioRecordingAppTitle.MainWindowTitleParts.CurrentArtist];
                        CurrentTitle = evResult[AudioRecordingAppTitle.MainWindowTitleParts.CurrentTitle];

						MusicStudio.Classes.Projects.RecordProject proj = AppInfo.GetProjectAs<MusicStudio.Classes.Projects.RecordProject>();
						// Renames the target file only while armed, for apps with changing titles,
						// when the project names files after the source, and when this title has
						// more content parts than the last. Example: last title gave 1 part, new
						// one gives 2, so the file is renamed once and the flag clears.
						if (m_updateRecordingFileWithNextBetterTitle
                            && MaybeSupportsNameChange
                            && proj?.UseAudioSourceNameAsFilename == true
                            && evResult.NumberOfContentParts > 0
                            && m_nLastTitleNumberOfContentParts < evResult.NumberOfContentParts
                            && m_trackConverter != null)
                        {
                            UpdateRecordTargetFile(m_recordTargetFile, proj);
                            m_updateRecordingFileWithNextBetterTitle = false;
                        }
                        // Stored even when no rename happened, so the next comparison is against
                        // this title.
                        m_nLastTitleNumberOfContentParts = evResult.NumberOfContentParts;
                    }
                    else
                    {
                        // An unparsable title counts as 0 parts, so any later parsed title with
                        // content counts as better.
                        CurrentTitle = name;
                        m_nLastTitleNumberOfContentParts = 0;
                    }
                }
                else
                {
                    CurrentTitle = name;
                }
            }
        }

        public override ImageSource Icon
        {
            get
            {
                // Falls back to the base icon when no process icon could be loaded.
                return (m_icon ?? base.Icon);
            }
        }

        public override double CurrentPeakVolume
        {
            get
            {
                // Design mode shows a fixed preview level; without a session or while silent the
                // meter reads 0.
                return BaseBindingItem.IsInDesignMode ? 0.65 : ((m_process == null || !m_bIsPlayingSound) ? 0.0 : m_process.CurrentPeakVolume);
            }
        }

        public List<string> MatchingUserExcludeRules
        {
            get { return m_matchingUserExcludeRules; }
        }

        public override double WhatYouHearVolume
        {
            get
            {
                return m_fWhatYouHearVolume;
            }
            set
            {
                // Without a session nothing can be changed, so the stored value is kept.
                if (m_process == null || Math.Abs(m_fWhatYouHearVolume - value) < Double.Epsilon)
                    return;

                // Setting a volume also unmutes the session, which is why the stored mute flag is
                // cleared on success; on failure neither stored value changes.
                if (m_process.SetVolume(value, false))
                {
                    base.WhatYouHearVolume = value;
                    base.IsWhatYouHearMuted = false;
                }
            }
        }

        public override bool IsWhatYouHearMuted
        {
            get { return m_bIsWhatYouHearMuted; }
            set
            {
                if (m_process == null || m_bIsWhatYouHearMuted == value)
                    return;

                // The current volume is resent with the new mute flag; the stored flag changes
                // only if the session accepted it.
                if (m_process.SetVolume(m_fWhatYouHearVolume, value))
                {
                    base.IsWhatYouHearMuted = value;
                }
            }
        }

        public override void UpdateProperties()
        {
            if (m_process == null)
                return;

            // Only an Active session counts as playing, which also zeroes CurrentPeakVolume
            // otherwise.
            IsPlayingSound = m_process.State == AudioProcess.SessionState.Active;
            bool bMuted = false;
            base.WhatYouHearVolume = m_process.GetVolume(out bMuted);
            base.IsWhatYouHearMuted = bMuted;

        }

        /// <summary>
        /// Keeps the rules that are case-insensitive prefixes of the exe name and hides the entry
        /// when any match. Example: rules ["play", "rec"] with exe "player.exe" keep ["play"]. Does
        /// nothing when the blacklist feature is off.
        /// </summary>
        public void updateMatchingUserExcludeRules(IEnumerable<string> excludeRules)
        {
            if (!AppInfo.Features.EnableAppRecordingBlacklist)
                return;

            bool bChanged = false;
            // Null or empty rule lists clear the matches; a change is reported only if something
            // was there before.
            if (excludeRules == null || !excludeRules.Any())
            {
                bChanged = m_matchingUserExcludeRules.Count > 0;
                m_matchingUserExcludeRules.Clear();
            }
            else
            {
                IEnumerable<string> matchingRules = excludeRules.Where(ex => ProcessExeName.StartsWith(ex, StringComparison.InvariantCultureIgnoreCase));
                // A change is reported when the counts differ or an old rule is no longer matched.
                bChanged = matchingRules?.Count() != m_matchingUserExcludeRules.Count || m_matchingUserExcludeRules.Except(matchingRules).Any();
                m_matchingUserExcludeRules = new List<string>(matchingRules);
            }

            if (bChanged)
            {
                OnPropertyChanged(nameof(MatchingUserExcludeRules));
            }

            // Set on every call that gets past the feature check, even when the matching rules did
            // not change.
            IsHiddenByUser = m_matchingUserExcludeRules.Count > 0;

        }

        private Process TryGetProcess()
        {
            return TryGetProcess(m_pid);
        }

        /// <summary>
        /// Returns null instead of throwing for a pid with no running process.
        /// </summary>
        internal static Process TryGetProcess(int pid)
        {
            try
            {
                return Process.GetProcessById(pid);
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// The app recorder is created lazily, on the first CanRecord check or recording start, and
        /// at most once while Device is set.
        /// </summary>
        private void ensureRecodingDevice()
        {
            if (m_process != null && Device == null)
                Device = m_process.CreateAppRecorder(true);
        }

        public override bool CanRecord
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return true;

                // CanRecord has to create the recorder first so that the base check has a device
                // to inspect.
                ensureRecodingDevice();
                return base.CanRecord;
            }
        }

        protected override bool StartRecordingWorker()
        {
            ensureRecodingDevice();

            if (base.StartRecordingWorker())
            {
                // Arms the one-time rename so that a fuller title arriving during this recording
                // can still name the file.
                m_updateRecordingFileWithNextBetterTitle = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Disarms the rename before the base completion runs, so no late title renames a finished
        /// file.
        /// </summary>
        protected override void m_recordingThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_updateRecordingFileWithNextBetterTitle = false;
            base.m_recordingThread_RunWorkerCompleted(sender, e);
        }

        protected override bool UpdateTrackConverterTargetFile(Peru.Uri newTargetUri)
        {
            if (base.UpdateTrackConverterTargetFile(newTargetUri))
            {
                // Browsers re-arm after each successful target update, because their chosen window
                // title can still improve; other apps stay disarmed.
                m_updateRecordingFileWithNextBetterTitle = m_mainWindowTitleHandler?.IsBrowser ?? false;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Orders titles that look like a browser audio app first; ties and missing handler or
        /// titles fall back to last update time ordering.
        /// </summary>
        private int WindowTitleBrowserSortFunction(ProcessWindowTitleHook.WindowTitle t1, ProcessWindowTitleHook.WindowTitle t2)
        {
            if(m_mainWindowTitleHandler != null && t1 != null && t2 != null)
            {
                bool bM1 = m_mainWindowTitleHandler.IsBrowserAudioAppWindowTitle(t1.Title);
                bool bM2 = m_mainWindowTitleHandler.IsBrowserAudioAppWindowTitle(t2.Title);
                if (bM1 != bM2)
                {
                    if (bM1) return -1;
                    return 1;
                }
                return ProcessWindowTitleHook.WindowTitleSortByLastUpdateTimeFunction(t1, t2);
            }
            return ProcessWindowTitleHook.WindowTitleSortByLastUpdateTimeFunction(t1, t2);
        }

        private bool processWindowTitleHook_OnBeforeTitleListSort(ProcessWindowTitleHook sender)
        {
            if (m_mainWindowTitleHandler?.IsBrowser == true)
            {
                //Sort before trying to find title that matches browser audio app
                var allTitles = sender.GetAllWindowTitles(false);
                allTitles.Sort(WindowTitleBrowserSortFunction);
                // Returns false once the list has been sorted here; non-browser handlers return
                // true.
                return false;
            }
            return true;
        }

        private void processWindowTitleHook_OnCurrentTitleChanged(object sender, ProcessWindowTitleHook.WindowTitle e)
        {
            // A null event or title becomes an empty name, which is logged and ignored rather than
            // applied.
            string name = e?.Title ?? "";
            if (!string.IsNullOrEmpty(name) && Name != name)
            {
                Name = name;
                log.Info("Audio process name changed: " + m_sName + " (pid: " + (e?.PID ?? -1).ToString() + ", id: " + m_sDeviceId + ")");
            }
            else
                log.Debug("IGNORED Audio process name changed: " + m_sName + " (pid: " + (e?.PID ?? -1).ToString() + ", id: " + m_sDeviceId + ", newTitle: " + name +")");
        }

        /// <summary>
        /// Unsubscribes from and disposes the title hook, then restores the initial volume and mute
        /// state.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (m_processWindowTitleHook != null)
            {
                if (m_mainWindowTitleHandler?.IsBrowser == true)
                {
                    m_processWindowTitleHook.OnBeforeTitleListSort -= processWindowTitleHook_OnBeforeTitleListSort;
                }
                m_processWindowTitleHook.OnCurrentTitleChanged -= processWindowTitleHook_OnCurrentTitleChanged;

                m_processWindowTitleHook.Dispose();
            }
            m_processWindowTitleHook = null;

            // Restoring must happen before the session is released below, because both setters do
            // nothing once the session reference is null.
            WhatYouHearVolume = m_fInitialWhatYouHearVolume;
            IsWhatYouHearMuted = m_bInitialWhatYouHearMuteState;

            m_process?.Dispose();
            m_process = null;
        }

        /// <summary>
        /// Returns true when no entry of the exclusion list matches. Example: any process whose exe
        /// or display name starts with "taskhostw.exe" is excluded.
        /// </summary>
        public static bool IsNotExcludedSystemProcess(AudioProcess process)
        {
            return m_aExcludedSystemProcesses.FirstOrDefault(ex => process.ID.ToString() == ex || process.ExeName.StartsWith(ex, StringComparison.InvariantCultureIgnoreCase) || process.DisplayName.StartsWith(ex, StringComparison.InvariantCultureIgnoreCase)) == null;
        }

        /// <summary>
        /// Returns the id of the first running process that matches the mapping for this exe name,
        /// or -1 when no mapping exists or no such process runs.
        /// </summary>
        protected internal int GetMappedParentProcessId(string sAudioProcessExeName)
        {
            // When nothing matches, the default pair has a null value, which the empty check below
            // turns into -1.
            var kvp = m_knownAppMappings.FirstOrDefault(k => sAudioProcessExeName.StartsWith(k.Key, StringComparison.InvariantCultureIgnoreCase));
            string sMappedProcessName = kvp.Value;
            if (!string.IsNullOrEmpty(sMappedProcessName))
            {
                // Spaces are stripped from candidate exe names before the prefix comparison, so a
                // name with spaces still matches a mapping value without them.
                using (var mappedProcess = Peru.SystemInformation.FindProcessFor(process => process.ExecutableName.Replace(" ", "").StartsWith(sMappedProcessName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    if(mappedProcess != null)
                    {
                        log.Debug("Map audio process: " + sAudioProcessExeName + " to " + mappedProcess.ExecutableName + " (PPID: " + mappedProcess.ProcessId + ")");

                        // The child process list is gathered only for the debug log and does not
                        // affect the returned id.
                        var childs = "Child-Processes: \n";
                        using (var proChildren = mappedProcess.GetChildProcesses())
                        {
                            while (proChildren.HasMore())
                            {
                                using (var childProcess = proChildren.GetNext())
                                {
                                    if (childProcess != null)
                                    {
                                        childs += "- " + childProcess.ExecutableName + "(ID: " + childProcess.ProcessId + ", PPID: " + childProcess.ParentProcessId + ")\n";
                                    }
                                }
                            }
                            log.Debug("\n" + childs);
                        }

                        return mappedProcess.ProcessId;
                    }
                }
            }
            return -1;
        }
    }
}
