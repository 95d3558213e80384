using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MusicStudio
{
    /// <summary>
    /// Pack = 1 with one-byte booleans makes every flag exactly one byte with no padding, so field
    /// order and count must match the native structure exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct FeaturesStruct
    {
        /// <summary>
        /// Set Size to the marshalled size of this struct before passing it: 4 bytes for the int
        /// plus one byte per flag.
        /// </summary>
        public int Size;

        /// <summary>MP3</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableMp3Support;

        /// <summary>WMA</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableWmaSupport;

        /// <summary>WAV</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableWavSupport;

        /// <summary>OGG</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableOggSupport;

        /// <summary>FLAC</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableFlacSupport;

        /// <summary>OPUS</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableOpusSupport;

        /// <summary>AAC</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableAacSupport;

        /// <summary>APE</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableApeSupport;

        /// <summary>Enable audio playback on other devices</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableDeviceFormats;

        /// <summary>Enable audio splitter module</summary>
        [MarshalAs(UnmanagedType.I1)] public bool ModuleAudioSplitter;

        /// <summary>Enable playlist generator module</summary>
        [MarshalAs(UnmanagedType.I1)] public bool ModulePlaylistGenerator;

        /// <summary>Enable CUE sheet playlist support</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableCueSheetPlaylists;

        /// <summary>Advanced track mixer</summary>
        [MarshalAs(UnmanagedType.I1)] public bool ModuleAdvTrackmixerDisabled;

        /// <summary>Loopback Recording (Audio)</summary>
        [MarshalAs(UnmanagedType.I1)] public bool ModuleLoopbackRecordingDisabled;

        /// <summary>Quick rip</summary>
        [MarshalAs(UnmanagedType.I1)] public bool ModuleQuickRipDisabled;

        /// <summary>Edit: 3 track support</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EditThreeTrackSupport;

        /// <summary>Edit: Soundtouch effects support</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EditSoundtouchEffectsSupport;

        /// <summary>Analyze feature: automatic voice detection and noise repair</summary>
        [MarshalAs(UnmanagedType.I1)] public bool AnalyzeAutoRepairSupport;

        /// <summary>Display new marker button in toolbar</summary>
        [MarshalAs(UnmanagedType.I1)] public bool DisplayNewMarkerInMainMenu;

        /// <summary>Do not enable playlist randomize/shuffle button</summary>
        [MarshalAs(UnmanagedType.I1)] public bool DisableTracklistShuffle;

        /// <summary>Enable audio source cutting at start and end (3rd track required)</summary>
        [MarshalAs(UnmanagedType.I1)] public bool ModuleCutAudioStartEnd;

        /// <summary>Enable cover search by using drag and drop</summary>
        [MarshalAs(UnmanagedType.I1)] public bool HasDragAndDropCoverSearch;

        /// <summary>Keep metadata when re-encoding other formats as WAV</summary>
        [MarshalAs(UnmanagedType.I1)] public bool KeepMetadata;

        /// <summary>Enable playback loop</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnablePlaybackloop;

        /// <summary>Enable app audio recording feature</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableAppRecording;

        /// <summary>Enable recording file change</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableRecordingFileChange;

        /// <summary>Enable application blacklist for recording</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableAppRecordingBlacklist;

        /// <summary>Enable track name/number in recording segment volume level window header</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableAppRecordingWYHVolume;

        /// <summary>Enable recording file change at title change</summary>
        [MarshalAs(UnmanagedType.I1)] public bool EnableRecordingFileChangeAtTitleChange;
    }
}
