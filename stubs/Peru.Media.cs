// Stand-in for the audio device part of the maker's Peru library (Peru.Media, not rebuilt): the system has no audio devices and no recordable apps.
using System;
using System.Collections.Generic;
using Peru.Interfaces;
using Peru.Types;

namespace Peru.Types
{
    /// <summary>The audio API a device is reached through.</summary>
    public enum MediaAPI
    {
        MA_WASAPI = 1,
        MA_PROCESS = 2
    }
}

namespace Peru.Interfaces
{
    [Flags]
    public enum AudioDeviceListChangeTypes
    {
    }

    public enum AudioProcessChangeType
    {
        Added,
        Removed,
        Changed,
        ChangedAndStatistics
    }

    /// <summary>Told about audio device and audio process changes (possibly on another thread).</summary>
    public interface IAudioSystemListener
    {
        void OnAudioDeviceListChanged(AudioDeviceListChangeTypes changeTypes);

        void OnAudioDeviceHasActiveSessionsChanged(string deviceId, bool newValue);

        void OnAudioProcessChanged(int nProcessId, AudioProcessChangeType changeType);
    }
}

namespace Peru.Media
{
    public enum AudioDeviceState
    {
        Active = 1
    }

    /// <summary>A sample format a device can record in.</summary>
    public class AudioFormat : BaseObject
    {
        public AudioFormat() : base(IntPtr.Zero) { }
    }

    /// <summary>A recording input (microphone, line in, playback loopback or one app's sound).</summary>
    public class AudioInDevice : BaseObject
    {
        public AudioInDevice(IntPtr handle, string id, string name, MediaAPI api, bool isLoopBack) : base(handle)
        {
            ID = id;
            Name = name;
            MediaAPI = api;
            IsLoopBack = isLoopBack;
        }

        public string ID { get; }

        public string Name { get; }

        public MediaAPI MediaAPI { get; }

        public bool IsLoopBack { get; }

        public AudioDeviceState State => AudioDeviceState.Active;

        public AudioFormat FindBestFittingAudioFormat(int sampleRate, int channels, int bytesPerSample) => new AudioFormat();

        public bool Open(AudioFormat format) => false;
    }

    /// <summary>A mixer line (input source) of a device.</summary>
    public class AudioInDeviceMixerLine : BaseObject
    {
        public AudioInDeviceMixerLine(IntPtr handle, string name) : base(handle)
        {
            Name = name;
        }

        public string Name { get; }

        public bool Enabled { get; set; }

        public double Volume { get; set; }
    }

    /// <summary>A process that plays sound, as the system's audio sessions see it.</summary>
    public class AudioProcess : BaseObject
    {
        public enum SessionState
        {
            Inactive = 0,
            Active = 1
        }

        private double m_volume = 1.0;
        private bool m_muted;

        public AudioProcess(IntPtr handle, int id, string exePath, string displayName) : base(handle)
        {
            ID = id;
            MediaProcessID = id;
            ExePath = exePath ?? string.Empty;
            ExeName = global::System.IO.Path.GetFileName(ExePath);
            DisplayName = displayName ?? ExeName;
        }

        public int ID { get; }

        public int MediaProcessID { get; }

        public string ExeName { get; }

        public string ExePath { get; }

        public string DisplayName { get; }

        public SessionState State => SessionState.Inactive;

        public double CurrentPeakVolume => 0.0;

        public double GetVolume(out bool bMuted)
        {
            bMuted = m_muted;
            return m_volume;
        }

        public bool SetVolume(double volume, bool bMute)
        {
            m_volume = volume;
            m_muted = bMute;
            return true;
        }

        /// <summary>Recording one app's sound needs the engine: there is no recorder.</summary>
        public AudioInDevice CreateAppRecorder(bool bLoopBack) => null;
    }

    /// <summary>The inputs of the system, in list order. The stand-in has none.</summary>
    public class AudioInDeviceList
    {
        private readonly List<AudioInDevice> m_devices = new List<AudioInDevice>();

        public int Count => m_devices.Count;

        public AudioInDevice this[int index] => m_devices[index];

        public AudioInDevice SystemDefault => m_devices.Find(d => !d.IsLoopBack);

        public AudioInDevice DefaultLoopBackDevice => m_devices.Find(d => d.IsLoopBack);
    }

    /// <summary>The system's audio devices and audio processes: none, and none appear.</summary>
    public static class System
    {
        private static readonly List<IAudioSystemListener> s_listeners = new List<IAudioSystemListener>();

        public static AudioInDeviceList AudioInDevices { get; } = new AudioInDeviceList();

        public static bool IsAppRecordingSupported => false;

        public static TypedEnum<AudioProcess> GetRecordableApps() => new TypedEnum<AudioProcess>(new List<AudioProcess>());

        public static AudioProcess GetRecordableAppByProcessId(int nProcessId, bool bIncludeInactive) => null;

        public static void AddDeviceListChangedListener(IAudioSystemListener listener)
        {
            lock (s_listeners) s_listeners.Add(listener);
        }

        public static void RemoveDeviceListChangedListener(IAudioSystemListener listener)
        {
            lock (s_listeners) s_listeners.Remove(listener);
        }
    }
}

namespace Peru.Helpers
{
    /// <summary>
    /// Follows the window titles of a process. Window hooks belong to the engine, so the stand-in
    /// knows no titles and raises no event.
    /// </summary>
    public class ProcessWindowTitleHook : IDisposable
    {
        public class WindowTitle
        {
            public WindowTitle(int pid, string title, long lastUpdateTime)
            {
                PID = pid;
                Title = title;
                LastUpdateTime = lastUpdateTime;
            }

            public int PID { get; }

            public string Title { get; }

            public long LastUpdateTime { get; }
        }

        public delegate bool BeforeTitleListSortHandler(ProcessWindowTitleHook sender);

        private readonly List<WindowTitle> m_titles = new List<WindowTitle>();

        public ProcessWindowTitleHook(int nProcessId) { }

        public event EventHandler<WindowTitle> OnCurrentTitleChanged { add { } remove { } }

        public event BeforeTitleListSortHandler OnBeforeTitleListSort { add { } remove { } }

        public List<WindowTitle> GetAllWindowTitles(bool bOnlyVisible) => m_titles;

        /// <summary>Newest update first.</summary>
        public static int WindowTitleSortByLastUpdateTimeFunction(WindowTitle t1, WindowTitle t2) =>
            t2.LastUpdateTime.CompareTo(t1.LastUpdateTime);

        public void Dispose() { }
    }
}
