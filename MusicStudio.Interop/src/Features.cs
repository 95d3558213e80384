namespace MusicStudio
{
    /// <summary>
    /// Features that are enabled or disabled in the app depending on a customer's specific version.
    /// </summary>
    public class Features
    {
        private FeaturesStruct features;

        /// <summary>
        /// Given a FeatureStruct, determines the available features in the application.
        /// </summary>
        /// <param name="features">A FeaturesStruct describing the features desired in the application.</param>
        internal Features(FeaturesStruct features)
        {
            // Keeps a private copy of the struct, so callers' later changes to their own value do
            // not reach this object.
            this.features = features;
            // Forced on for every edition, whatever the passed struct held;
            // HasDragAndDropCoverSearch therefore always returns true.
            this.features.HasDragAndDropCoverSearch = true;
        }

        /// <summary>
        /// Defines if support of mp3 files is enabled
        /// </summary>
        public bool EnableMp3Support { get { return features.EnableMp3Support; } }

        /// <summary>
        /// Defines if support of wma files is enabled
        /// </summary>
        public bool EnableWmaSupport { get { return features.EnableWmaSupport; } }

        /// <summary>
        /// Defines if support of wav files is enabled
        /// </summary>
        public bool EnableWavSupport { get { return features.EnableWavSupport; } }

        /// <summary>
        /// Defines if support of Ogg files is enabled
        /// </summary>
        public bool EnableOggSupport { get { return features.EnableOggSupport; } }

        /// <summary>
        /// Defines if support of Flac files is enabled
        /// </summary>
        public bool EnableFlacSupport { get { return features.EnableFlacSupport; } }

        /// <summary>
        /// Defines if support of Opus files is enabled
        /// </summary>
        public bool EnableOpusSupport { get { return features.EnableOpusSupport; } }

        /// <summary>
        /// Defines if support of Aac files is enabled
        /// </summary>
        public bool EnableAacSupport { get { return features.EnableAacSupport; } }

        /// <summary>
        /// Defines if support of ape files is enabled
        /// </summary>
        public bool EnableApeSupport { get { return features.EnableApeSupport; } }

        /// <summary>
        /// Defines if support of iPhone and iPod file formats is enabled
        /// </summary>
        public bool EnableDeviceFormats { get { return features.EnableDeviceFormats; } }

        /// <summary>
        /// Defines if module Audio Splitter is enabled
        /// </summary>
        public bool ModuleAudioSplitter { get { return features.ModuleAudioSplitter;  } }

        /// <summary>
        /// Defines if module Playlist Generator is enabled
        /// </summary>
        public bool ModulePlaylistGenerator { get { return features.ModulePlaylistGenerator; } }

        /// <summary>
        /// Defines if cue sheet playlist extension is enabled
        /// </summary>
        public bool EnableCueSheetPlaylists { get { return features.EnableCueSheetPlaylists; } }

        /// <summary>
        /// Defines if module Advanced Trackmixer is disabled
        /// </summary>
        public bool ModuleAdvTrackmixerDisabled { get { return features.ModuleAdvTrackmixerDisabled; } }

        /// <summary>
        /// Defines if module Loopback Recording is disabled
        /// </summary>
        public bool ModuleLoopbackRecordingDisabled { get { return features.ModuleLoopbackRecordingDisabled; } }

        /// <summary>
        /// Defines if module Quick Rip is disabled
        /// </summary>
        public bool ModuleQuickRipDisabled { get {return features.ModuleQuickRipDisabled; } }

        /// <summary>
        /// Defines if module Edit Three Track is enabled
        /// </summary>
        public bool EditThreeTrackSupport { get { return features.EditThreeTrackSupport; } }

        /// <summary>
        /// Defines if module Edit Speed/Pitch is enabled
        /// </summary>
        public bool EditSoundtouchEffectsSupport { get { return features.EditSoundtouchEffectsSupport; } }

        /// <summary>
        /// Reports the struct's AnalyzeAutoRepairSupport flag unchanged; the value is fixed once
        /// the object is built.
        /// </summary>
        public bool AnalyzeAutoRepairSupport { get { return features.AnalyzeAutoRepairSupport; } }

        public bool DisplayNewMarkerInMainMenu { get { return features.DisplayNewMarkerInMainMenu; } }

        /// <summary>
        /// Inverted sense: true turns shuffle off, unlike the Enable flags, where true turns a
        /// feature on.
        /// </summary>
        public bool DisableTracklistShuffle { get { return features.DisableTracklistShuffle; } }

        public bool ModuleCutAudioStartEnd { get { return features.ModuleCutAudioStartEnd; } }

        /// <summary>
        /// Returns if drag and drop in active in the app and cover search
        /// </summary>
        public bool HasDragAndDropCoverSearch { get {return features.HasDragAndDropCoverSearch; } }

        public bool KeepMetadata { get { return features.KeepMetadata; } }

        public bool EnablePlaybackloop { get { return features.EnablePlaybackloop; } }

        public bool EnableAppRecording { get { return features.EnableAppRecording; } }

        public bool EnableRecordingFileChange { get { return features.EnableRecordingFileChange; } }

        public bool EnableAppRecordingBlacklist { get { return features.EnableAppRecordingBlacklist; } }

        /// <summary>
        /// Public name differs from the struct field it reads, EnableAppRecordingWYHVolume.
        /// </summary>
        public bool EnableAppRecordingWhatYouHearVolume { get { return features.EnableAppRecordingWYHVolume; } }

        public bool EnableRecordingFileChangeAtTitleChange { get { return features.EnableRecordingFileChangeAtTitleChange; } }
    }
}
