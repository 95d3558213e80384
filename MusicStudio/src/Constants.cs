/*
 * Gathers the string keys the program looks things up by: help topic ids, entry names in the
 * settings value store, and a few numeric limits. A store name is either fixed, usually with a
 * feature prefix such as "Recording.", or a template in which a project id, a codec id and a
 * setting name are filled in. Filling in the project id gives one project's settings their own
 * entries under a shared setting suffix such as "Path". The short suffix constants follow the
 * template they are grouped with.
 */
namespace MusicStudio
{
    /// <summary>
    /// Value store entry names and help topic ids. Entries of the form "...%PROJECTID%...%SETTING%"
    /// are templates whose placeholders the callers replace.
    /// </summary>
    public static class Constants
    {
        #region Help topics
        /// <summary>
        /// Each help topic id is the constant's name without the HelpTopic_ prefix, in most cases
        /// the name of a page or dialog.
        /// </summary>
        public const string HelpTopic_AnalyzeFilesPage = "AnalyzeFilesPage";
        public const string HelpTopic_BurnSelectionPage = "BurnSelectionPage";
        public const string HelpTopic_ChangePitchDialog = "ChangePitchDialog";
        public const string HelpTopic_ChangeSpeedDialog = "ChangeSpeedDialog";
        public const string HelpTopic_ChangeTempoDialog = "ChangeTempoDialog";
        public const string HelpTopic_CodecPage = "CodecPage";
        public const string HelpTopic_CutRoomEditorPage = "CutRoomEditorPage";
        public const string HelpTopic_CutStartEndEditorPage = "CutStartEndEditorPage";
        public const string HelpTopic_DragDropCoverSearchDialog = "DragDropCoverSearchDialog";
        public const string HelpTopic_DriveSelectionPage = "DriveSelectionPage";
        public const string HelpTopic_EditTracksPage = "EditTracksPage";
        public const string HelpTopic_EqualizerDialog = "EqualizerDialog";
        public const string HelpTopic_MainMenuPage = "MainMenuPage";
        public const string HelpTopic_ModifyPage = "ModifyPage";
        public const string HelpTopic_OutputFilePage = "OutputFilePage";
        public const string HelpTopic_OutputFolderPage = "OutputFolderPage";
        public const string HelpTopic_OutputPage = "OutputPage";
        public const string HelpTopic_OutputSelectionPage = "OutputSelectionPage";
        public const string HelpTopic_PlaylistFormatPage = "PlaylistFormatPage";
        public const string HelpTopic_ProgressPage = "ProgressPage";
        public const string HelpTopic_RecordPage = "RecordPage";
        public const string HelpTopic_ResultPage = "ResultPage";
        public const string HelpTopic_RipAudioCDPage = "RipAudioCDPage";
        public const string HelpTopic_SelectAudioInputDevicePage = "SelectAudioInputDevicePage";
        public const string HelpTopic_SelectFilesPage = "SelectFilesPage";
        public const string HelpTopic_ServiceMenuPage = "ServiceMenuPage";
        public const string HelpTopic_UninstallInstructions = "UninstallInstructions";

        /// <summary>
        /// It sits in the help topics region, but its name marks it as a link target, and its value
        /// names no page or dialog.
        /// </summary>
        public const string LinkTarget_ControlledFolderAccessDialog = "ControlledFolderAccess";
        #endregion

        #region Value store entries
        /// <summary>
        /// These names have no placeholder, so they are shared by the whole program rather than
        /// kept per project.
        /// </summary>
        public const string Registry_Theme = "Theme";
        public const string Registry_LanguageId = "LanguageId";
        public const string Registry_VerboseLogging = "VerboseLogging";
        /// <summary>
        /// The main window's position and size take four separate entries, and its maximized state
        /// a fifth.
        /// </summary>
        public const string Registry_MainWindowX = "MainWindow.X";
        public const string Registry_MainWindowY = "MainWindow.Y";
        public const string Registry_MainWindowWidth = "MainWindow.Width";
        public const string Registry_MainWindowHeight = "MainWindow.Height";
        public const string Registry_MainWindowMaximized = "MainWindow.Maximized";

        // Every "don't show again" entry contains Registry_ShowMessage_ID, so they can all be reset.
        public const string Registry_ShowMessage_ID = "ShowMessage";
        /// <summary>
        /// Each of these values starts with "ShowMessage." and differs from the others only in the
        /// message suffix after the dot.
        /// </summary>
        public const string Registry_ShowMessage_WarnMinResolution = "ShowMessage.WarnMinResolution";
        public const string Registry_ShowMessage_ControlledFolderAccess = "ShowMessage.ControlledFolderAccess";
        public const string Registry_ShowMessage_DeleteTracks = "ShowMessage.DeleteTracks";

        /// <summary>
        /// Names a sub store rather than a single entry.
        /// </summary>
        public const string Registry_SubStore_MainMenu = "MainMenu";
        /// <summary>
        /// Filling %SETTING% with Registry_NewMarker_FeedbackButton gives
        /// "DisplayNewMarker.FeedbackButton".
        /// </summary>
        public const string Registry_DisplayNewMarker_Entry = "DisplayNewMarker.%SETTING%";
        public const string Registry_NewMarker_FeedbackButton = "FeedbackButton";

        /// <summary>
        /// With project id P and setting S this becomes "P.S", so all settings of one project share
        /// the prefix "P.".
        /// </summary>
        public const string Registry_Project_Settings = "%PROJECTID%.%SETTING%";
        /// <summary>
        /// Filling in P and Registry_Output_Setting_Path gives "P.Output.Path". Two projects with
        /// different ids therefore get different output entries for the same setting.
        /// </summary>
        public const string Registry_Output_Settings = "%PROJECTID%.Output.%SETTING%";
        public const string Registry_Output_Setting_Path = "Path";
        public const string Registry_Output_Setting_Format = "Format";
        public const string Registry_Output_Setting_Filename = "Filename";
        public const string Registry_Output_Setting_CustomFormat = "CustomFormat";
        public const string Registry_Output_Setting_CustomFolder = "CustomFolder";
        public const string Registry_Output_Setting_CreateSubfolder = "CreateSubfolder";
        public const string Registry_Output_Setting_DoCreatePlaylist = "DoCreatePlaylist";
        public const string Registry_Output_Setting_PlaylistExtension = "PlaylistExtension";
        public const string Registry_Output_Setting_PlaylistFileName = "PlaylistFileName";

        /// <summary>
        /// Holds one value per project, which is why it has no %CODECID% placeholder.
        /// </summary>
        public const string Registry_Codec_Selected = "%PROJECTID%.Codec.Selected";
        /// <summary>
        /// Filling in project P, codec id C and Registry_Codec_Setting_SampleRate gives
        /// "P.Codec.C.SampleRate". Each codec therefore keeps its own settings within each project.
        /// </summary>
        public const string Registry_Codec_Settings = "%PROJECTID%.Codec.%CODECID%.%SETTING%";
        public const string Registry_Codec_Setting_SampleRate = "SampleRate";
        public const string Registry_Codec_Setting_Channels = "Channels";
        public const string Registry_Codec_Setting_BytesPerSample = "BytesPerSample";
        public const string Registry_Codec_Setting_KBitRateNominal = "KBitRateNominal";

        /// <summary>
        /// Filling in P and Registry_Drive_Setting_SelectedSource gives "P.Drive.SelectedSource".
        /// </summary>
        public const string Registry_Drive_Settings = "%PROJECTID%.Drive.%SETTING%";
        public const string Registry_Drive_Setting_SelectedSource = "SelectedSource";
        public const string Registry_Drive_Setting_SelectedTarget = "SelectedTarget";
        public const string Registry_Drive_Setting_EjectDiscIfFinished = "EjectDiscIfFinished";
        /// <summary>
        /// Unlike the three drive suffixes above, this value already starts with "Drive." and holds
        /// no placeholder.
        /// </summary>
        public const string Registry_Drive_Setting_ExtendedSearch = "Drive.ExtendedSearch";

        /// <summary>
        /// Fixed names; they are not kept per project.
        /// </summary>
        public const string Registry_ResetCDInformation_SelectedTracks = "ResetCDInformation.SelectedTracks";
        public const string Registry_ResetCDInformation_CdInfo = "ResetCDInformation.CdInfo";
        public const string Registry_ResetCDInformation_CoverImage = "ResetCDInformation.CoverImage";

        /// <summary>
        /// Recording entries carry their own "Recording." prefix instead of a project placeholder.
        /// </summary>
        public const string Registry_Recording_Selected_Device = "Recording.SelectedDevice";
        public const string Registry_Recording_Selected_MediaApi = "Recording.SelectedMediaApi";
        public const string Registry_Recording_Selected_AudioSource = "Recording.SelectedAudioSource";
        public const string Registry_Recording_ShowHiddenApps = "Recording.ShowHiddenApps";
        public const string Registry_Recording_ShowLoopBackInRecording = "Recording.ShowLoopBackInRecording";
        public const string Registry_Recording_DoChangeFileOnSilence = "Recording.DoChangeFileOnSilence";
        public const string Registry_Recording_UseAudioSourceNameAsFilename = "Recording.UseAudioSourceNameAsFilename";
        public const string Registry_Recording_UserExcludedProcesses = "Recording.UserExcludedProcesses";
        public const string Registry_Mediathek_ReadSubFolders_Settings = "Mediathek.ReadSubFolders";

        /// <summary>
        /// Mixer, normalizing and cutting settings also use fixed names, each with its feature as a
        /// prefix.
        /// </summary>
        public const string Registry_TrackMixer_Setting_FadeDuration = "TrackMixer.FadeDuration";
        public const string Registry_TrackMixer_Setting_AdjustTrackSpeeds = "TrackMixer.AdjustTrackSpeeds";
        public const string Registry_TrackMixer_Setting_DoCreateCueSheet = "TrackMixer.DoCreateCueSheet";
        public const string Registry_Normalize_TargetVolumeDB = "Normalize.TargetVolumeDB";
        public const string Registry_CutRoom_AutoCutLength = "CutRoom.AutoCutLength";
        public const string Registry_CutRoom_AutoCutVolLevel = "CutRoom.AutoCutVolLevel";
        public const string Registry_Audio_Splitter_AutoCut = "AudioSplitter.AutoCut";

        /// <summary>
        /// One remembered open-file path per page or editor, so each keeps its own entry.
        /// </summary>
        public const string Registry_Pages_SelectFilesPage_OpenFilePath = "Pages.SelectFilesPage.OpenFilePath";
        public const string Registry_Pages_Editor_EditTracks_OpenFilePath = "Pages.Editor.EditTracks.OpenFilePath";
        public const string Registry_Pages_CoverImage_OpenFilePath = "Pages.CoverImage.OpenFilePath";
        #endregion

        #region Limits
        /// <summary>
        /// Bounds of the pitch factor: 2.0 doubles the frequency, one octave up, and 0.5 halves it,
        /// one octave down.
        /// </summary>
        public const double MIN_ALLOWED_PITCH_FACTOR = 0.5;
        public const double MAX_ALLOWED_PITCH_FACTOR = 2.0;
        /// <summary>
        /// The limit for covers read from file tags is 500, half the 1000 allowed for covers loaded
        /// online.
        /// </summary>
        public const int MAX_TAG_LOADED_COVER_SIZE = 500;
        public const int MAX_ONLINE_LOADED_COVER_SIZE = 1000;
        #endregion

        // Appended to a target file name while it is being written.
        public const string MusicStudioTempExtension = ".mstmp";
    }
}
