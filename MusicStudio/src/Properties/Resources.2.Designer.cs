namespace MusicStudio.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MusicStudio.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static byte[] app {
            get {
                object obj = ResourceManager.GetObject("app", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static System.Drawing.Bitmap arrow_next {
            get {
                object obj = ResourceManager.GetObject("arrow_next", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap arrow_next_hover {
            get {
                object obj = ResourceManager.GetObject("arrow_next_hover", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap arrow_previous {
            get {
                object obj = ResourceManager.GetObject("arrow_previous", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap arrow_previous_hover {
            get {
                object obj = ResourceManager.GetObject("arrow_previous_hover", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap btn_help {
            get {
                object obj = ResourceManager.GetObject("btn_help", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap btn_help_down {
            get {
                object obj = ResourceManager.GetObject("btn_help_down", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap btn_help_hover {
            get {
                object obj = ResourceManager.GetObject("btn_help_hover", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap btn_home {
            get {
                object obj = ResourceManager.GetObject("btn_home", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap btn_home_down {
            get {
                object obj = ResourceManager.GetObject("btn_home_down", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap btn_home_hover {
            get {
                object obj = ResourceManager.GetObject("btn_home_hover", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap checkbox_checked {
            get {
                object obj = ResourceManager.GetObject("checkbox_checked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap checkbox_unchecked {
            get {
                object obj = ResourceManager.GetObject("checkbox_unchecked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string CheckBoxStyle {
            get {
                return ResourceManager.GetString("CheckBoxStyle", resourceCulture);
            }
        }
        
        internal static string ComboBoxStyle {
            get {
                return ResourceManager.GetString("ComboBoxStyle", resourceCulture);
            }
        }
        
        internal static string ContextMenuStyle {
            get {
                return ResourceManager.GetString("ContextMenuStyle", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap dummy {
            get {
                object obj = ResourceManager.GetObject("dummy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_copy {
            get {
                object obj = ResourceManager.GetObject("ico_copy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_cut {
            get {
                object obj = ResourceManager.GetObject("ico_cut", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_delete {
            get {
                object obj = ResourceManager.GetObject("ico_delete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_edit {
            get {
                object obj = ResourceManager.GetObject("ico_edit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_edit_dark {
            get {
                object obj = ResourceManager.GetObject("ico_edit_dark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_fade {
            get {
                object obj = ResourceManager.GetObject("ico_fade", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_insert {
            get {
                object obj = ResourceManager.GetObject("ico_insert", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_insert_crossfade {
            get {
                object obj = ResourceManager.GetObject("ico_insert_crossfade", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_insert_mix_silence {
            get {
                object obj = ResourceManager.GetObject("ico_insert_mix_silence", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_insert_silence {
            get {
                object obj = ResourceManager.GetObject("ico_insert_silence", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_mix_crossfade {
            get {
                object obj = ResourceManager.GetObject("ico_mix_crossfade", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_ok_hover {
            get {
                object obj = ResourceManager.GetObject("ico_ok_hover", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_ok_normal {
            get {
                object obj = ResourceManager.GetObject("ico_ok_normal", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_paste {
            get {
                object obj = ResourceManager.GetObject("ico_paste", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ico_volume {
            get {
                object obj = ResourceManager.GetObject("ico_volume", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_analyze_fail {
            get {
                object obj = ResourceManager.GetObject("icon_analyze_fail", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_burn {
            get {
                object obj = ResourceManager.GetObject("icon_burn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_burn_menu_burnaudio {
            get {
                object obj = ResourceManager.GetObject("icon_burn_menu_burnaudio", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_burn_menu_burnmix {
            get {
                object obj = ResourceManager.GetObject("icon_burn_menu_burnmix", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_burn_menu_burnmp3 {
            get {
                object obj = ResourceManager.GetObject("icon_burn_menu_burnmp3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_burn_menu_burnwma {
            get {
                object obj = ResourceManager.GetObject("icon_burn_menu_burnwma", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_burn_menu_copyaudio {
            get {
                object obj = ResourceManager.GetObject("icon_burn_menu_copyaudio", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_button_cancel {
            get {
                object obj = ResourceManager.GetObject("icon_button_cancel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_button_ok {
            get {
                object obj = ResourceManager.GetObject("icon_button_ok", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_cdcase {
            get {
                object obj = ResourceManager.GetObject("icon_cdcase", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_codec_flac {
            get {
                object obj = ResourceManager.GetObject("icon_codec_flac", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_codec_mp3 {
            get {
                object obj = ResourceManager.GetObject("icon_codec_mp3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_codec_ogg {
            get {
                object obj = ResourceManager.GetObject("icon_codec_ogg", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_codec_opus {
            get {
                object obj = ResourceManager.GetObject("icon_codec_opus", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_codec_wav {
            get {
                object obj = ResourceManager.GetObject("icon_codec_wav", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_codec_wma {
            get {
                object obj = ResourceManager.GetObject("icon_codec_wma", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_cover_search {
            get {
                object obj = ResourceManager.GetObject("icon_cover_search", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_covereditor {
            get {
                object obj = ResourceManager.GetObject("icon_covereditor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_delete {
            get {
                object obj = ResourceManager.GetObject("icon_delete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_delete_dark {
            get {
                object obj = ResourceManager.GetObject("icon_delete_dark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_edit_menu_analyze {
            get {
                object obj = ResourceManager.GetObject("icon_edit_menu_analyze", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_edit_menu_convert {
            get {
                object obj = ResourceManager.GetObject("icon_edit_menu_convert", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_edit_menu_editfiles {
            get {
                object obj = ResourceManager.GetObject("icon_edit_menu_editfiles", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_edit_menu_editfiletags {
            get {
                object obj = ResourceManager.GetObject("icon_edit_menu_editfiletags", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_edit_menu_normalize {
            get {
                object obj = ResourceManager.GetObject("icon_edit_menu_normalize", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_extract_cover_delete {
            get {
                object obj = ResourceManager.GetObject("icon_extract_cover_delete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_extract_cover_open {
            get {
                object obj = ResourceManager.GetObject("icon_extract_cover_open", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_extract_cover_websearch {
            get {
                object obj = ResourceManager.GetObject("icon_extract_cover_websearch", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_ffwd {
            get {
                object obj = ResourceManager.GetObject("icon_ffwd", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_frwd {
            get {
                object obj = ResourceManager.GetObject("icon_frwd", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_mic {
            get {
                object obj = ResourceManager.GetObject("icon_mic", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_mic_small {
            get {
                object obj = ResourceManager.GetObject("icon_mic_small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_modify {
            get {
                object obj = ResourceManager.GetObject("icon_modify", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_music_placeholder {
            get {
                object obj = ResourceManager.GetObject("icon_music_placeholder", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_music_placeholder_dark {
            get {
                object obj = ResourceManager.GetObject("icon_music_placeholder_dark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_music_placeholder_small {
            get {
                object obj = ResourceManager.GetObject("icon_music_placeholder_small", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_mute {
            get {
                object obj = ResourceManager.GetObject("icon_mute", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_nomic {
            get {
                object obj = ResourceManager.GetObject("icon_nomic", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_organize {
            get {
                object obj = ResourceManager.GetObject("icon_organize", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_pause {
            get {
                object obj = ResourceManager.GetObject("icon_pause", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_play {
            get {
                object obj = ResourceManager.GetObject("icon_play", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_play_dark {
            get {
                object obj = ResourceManager.GetObject("icon_play_dark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_progress_aborted {
            get {
                object obj = ResourceManager.GetObject("icon_progress_aborted", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_progress_success {
            get {
                object obj = ResourceManager.GetObject("icon_progress_success", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_quality_awesome {
            get {
                object obj = ResourceManager.GetObject("icon_quality_awesome", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_quality_fair {
            get {
                object obj = ResourceManager.GetObject("icon_quality_fair", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_quality_good {
            get {
                object obj = ResourceManager.GetObject("icon_quality_good", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_quality_poor {
            get {
                object obj = ResourceManager.GetObject("icon_quality_poor", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_recording_selectdevice {
            get {
                object obj = ResourceManager.GetObject("icon_recording_selectdevice", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_recording_start {
            get {
                object obj = ResourceManager.GetObject("icon_recording_start", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_recording_stop {
            get {
                object obj = ResourceManager.GetObject("icon_recording_stop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_ripp {
            get {
                object obj = ResourceManager.GetObject("icon_ripp", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_save_next {
            get {
                object obj = ResourceManager.GetObject("icon_save_next", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_disc_common {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_disc_common", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_disc_common_selected {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_disc_common_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_disc_notsupported {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_disc_notsupported", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_disc_notsupported_selected {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_disc_notsupported_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_disc_ok {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_disc_ok", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_disc_ok_selected {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_disc_ok_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_loading {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_loading", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_loading_selected {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_loading_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_nodisc {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_nodisc", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_nodisc_selected {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_nodisc_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_open_drive {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_open_drive", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_selectdrive_open_drive_selected {
            get {
                object obj = ResourceManager.GetObject("icon_selectdrive_open_drive_selected", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_stereo {
            get {
                object obj = ResourceManager.GetObject("icon_stereo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_trackmix {
            get {
                object obj = ResourceManager.GetObject("icon_trackmix", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_unmute {
            get {
                object obj = ResourceManager.GetObject("icon_unmute", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_vid2music {
            get {
                object obj = ResourceManager.GetObject("icon_vid2music", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ListViewStyle {
            get {
                return ResourceManager.GetString("ListViewStyle", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap menu_exit {
            get {
                object obj = ResourceManager.GetObject("menu_exit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap menu_help {
            get {
                object obj = ResourceManager.GetObject("menu_help", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap menu_language {
            get {
                object obj = ResourceManager.GetObject("menu_language", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap menu_maximize {
            get {
                object obj = ResourceManager.GetObject("menu_maximize", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap menu_maxmin {
            get {
                object obj = ResourceManager.GetObject("menu_maxmin", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap menu_minimize {
            get {
                object obj = ResourceManager.GetObject("menu_minimize", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap menu_mypelmerel {
            get {
                object obj = ResourceManager.GetObject("menu_mypelmerel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap menu_settings {
            get {
                object obj = ResourceManager.GetObject("menu_settings", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap nav_redo {
            get {
                object obj = ResourceManager.GetObject("nav_redo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap nav_undo {
            get {
                object obj = ResourceManager.GetObject("nav_undo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ProgressBarStyle {
            get {
                return ResourceManager.GetString("ProgressBarStyle", resourceCulture);
            }
        }
        
        internal static string RadioButtonStyle {
            get {
                return ResourceManager.GetString("RadioButtonStyle", resourceCulture);
            }
        }
        
        internal static string scrollbars {
            get {
                return ResourceManager.GetString("scrollbars", resourceCulture);
            }
        }
        
        internal static string skin {
            get {
                return ResourceManager.GetString("skin", resourceCulture);
            }
        }
        
        internal static string SliderStyle {
            get {
                return ResourceManager.GetString("SliderStyle", resourceCulture);
            }
        }
        
        internal static string TextBoxStyle {
            get {
                return ResourceManager.GetString("TextBoxStyle", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap title {
            get {
                object obj = ResourceManager.GetObject("title", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap track_gripper {
            get {
                object obj = ResourceManager.GetObject("track_gripper", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap track_gripper_dark {
            get {
                object obj = ResourceManager.GetObject("track_gripper_dark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
