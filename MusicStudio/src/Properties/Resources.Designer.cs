using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static Bitmap GetBitmap(string name)
        {
            return (Bitmap)ResourceManager.GetObject(name, resourceCulture);
        }

        private static string GetText(string name)
        {
            return ResourceManager.GetString(name, resourceCulture);
        }

        public static Bitmap arrow_next { get { return GetBitmap("arrow_next"); } }
        public static Bitmap arrow_next_hover { get { return GetBitmap("arrow_next_hover"); } }
        public static Bitmap arrow_previous { get { return GetBitmap("arrow_previous"); } }
        public static Bitmap arrow_previous_hover { get { return GetBitmap("arrow_previous_hover"); } }
        public static Bitmap btn_help { get { return GetBitmap("btn_help"); } }
        public static Bitmap btn_help_down { get { return GetBitmap("btn_help_down"); } }
        public static Bitmap btn_help_hover { get { return GetBitmap("btn_help_hover"); } }
        public static Bitmap btn_home { get { return GetBitmap("btn_home"); } }
        public static Bitmap btn_home_down { get { return GetBitmap("btn_home_down"); } }
        public static Bitmap btn_home_hover { get { return GetBitmap("btn_home_hover"); } }
        public static Bitmap checkbox_checked { get { return GetBitmap("checkbox_checked"); } }
        public static Bitmap checkbox_unchecked { get { return GetBitmap("checkbox_unchecked"); } }
        public static string CheckBoxStyle { get { return GetText("CheckBoxStyle"); } }
        public static string ComboBoxStyle { get { return GetText("ComboBoxStyle"); } }
        public static string ContextMenuStyle { get { return GetText("ContextMenuStyle"); } }
        public static Bitmap dummy { get { return GetBitmap("dummy"); } }
        public static Bitmap ico_copy { get { return GetBitmap("ico_copy"); } }
        public static Bitmap ico_cut { get { return GetBitmap("ico_cut"); } }
        public static Bitmap ico_edit { get { return GetBitmap("ico_edit"); } }
        public static Bitmap ico_edit_dark { get { return GetBitmap("ico_edit_dark"); } }
        public static Bitmap ico_fade { get { return GetBitmap("ico_fade"); } }
        public static Bitmap ico_insert { get { return GetBitmap("ico_insert"); } }
        public static Bitmap ico_insert_crossfade { get { return GetBitmap("ico_insert_crossfade"); } }
        public static Bitmap ico_insert_mix_silence { get { return GetBitmap("ico_insert_mix_silence"); } }
        public static Bitmap ico_insert_silence { get { return GetBitmap("ico_insert_silence"); } }
        public static Bitmap ico_mix_crossfade { get { return GetBitmap("ico_mix_crossfade"); } }
        public static Bitmap ico_ok_hover { get { return GetBitmap("ico_ok_hover"); } }
        public static Bitmap ico_ok_normal { get { return GetBitmap("ico_ok_normal"); } }
        public static Bitmap ico_paste { get { return GetBitmap("ico_paste"); } }
        public static Bitmap ico_volume { get { return GetBitmap("ico_volume"); } }
        public static Bitmap icon_analyze_fail { get { return GetBitmap("icon_analyze_fail"); } }
        public static Bitmap icon_burn { get { return GetBitmap("icon_burn"); } }
        public static Bitmap icon_burn_menu_burnaudio { get { return GetBitmap("icon_burn_menu_burnaudio"); } }
        public static Bitmap icon_burn_menu_burnmix { get { return GetBitmap("icon_burn_menu_burnmix"); } }
        public static Bitmap icon_burn_menu_burnmp3 { get { return GetBitmap("icon_burn_menu_burnmp3"); } }
        public static Bitmap icon_burn_menu_burnwma { get { return GetBitmap("icon_burn_menu_burnwma"); } }
        public static Bitmap icon_burn_menu_copyaudio { get { return GetBitmap("icon_burn_menu_copyaudio"); } }
        public static Bitmap icon_button_cancel { get { return GetBitmap("icon_button_cancel"); } }
        public static Bitmap icon_button_ok { get { return GetBitmap("icon_button_ok"); } }
        public static Bitmap icon_cdcase { get { return GetBitmap("icon_cdcase"); } }
        public static Bitmap icon_codec_flac { get { return GetBitmap("icon_codec_flac"); } }
        public static Bitmap icon_codec_mp3 { get { return GetBitmap("icon_codec_mp3"); } }
        public static Bitmap icon_codec_ogg { get { return GetBitmap("icon_codec_ogg"); } }
        public static Bitmap icon_codec_opus { get { return GetBitmap("icon_codec_opus"); } }
        public static Bitmap icon_codec_wav { get { return GetBitmap("icon_codec_wav"); } }
        public static Bitmap icon_codec_wma { get { return GetBitmap("icon_codec_wma"); } }
        public static Bitmap icon_cover_search { get { return GetBitmap("icon_cover_search"); } }
        public static Bitmap icon_covereditor { get { return GetBitmap("icon_covereditor"); } }
        public static Bitmap icon_delete { get { return GetBitmap("icon_delete"); } }
        public static Bitmap icon_delete_dark { get { return GetBitmap("icon_delete_dark"); } }
        public static Bitmap icon_edit_menu_analyze { get { return GetBitmap("icon_edit_menu_analyze"); } }
        public static Bitmap icon_edit_menu_convert { get { return GetBitmap("icon_edit_menu_convert"); } }
        public static Bitmap icon_edit_menu_editfiles { get { return GetBitmap("icon_edit_menu_editfiles"); } }
        public static Bitmap icon_edit_menu_editfiletags { get { return GetBitmap("icon_edit_menu_editfiletags"); } }
        public static Bitmap icon_edit_menu_normalize { get { return GetBitmap("icon_edit_menu_normalize"); } }
        public static Bitmap icon_extract_cover_delete { get { return GetBitmap("icon_extract_cover_delete"); } }
        public static Bitmap icon_extract_cover_open { get { return GetBitmap("icon_extract_cover_open"); } }
        public static Bitmap icon_extract_cover_websearch { get { return GetBitmap("icon_extract_cover_websearch"); } }
        public static Bitmap icon_ffwd { get { return GetBitmap("icon_ffwd"); } }
        public static Bitmap icon_frwd { get { return GetBitmap("icon_frwd"); } }
        public static Bitmap icon_mic { get { return GetBitmap("icon_mic"); } }
        public static Bitmap icon_mic_small { get { return GetBitmap("icon_mic_small"); } }
        public static Bitmap icon_modify { get { return GetBitmap("icon_modify"); } }
        public static Bitmap icon_music_placeholder { get { return GetBitmap("icon_music_placeholder"); } }
        public static Bitmap icon_music_placeholder_dark { get { return GetBitmap("icon_music_placeholder_dark"); } }
        public static Bitmap icon_music_placeholder_small { get { return GetBitmap("icon_music_placeholder_small"); } }
        public static Bitmap icon_mute { get { return GetBitmap("icon_mute"); } }
        public static Bitmap icon_nomic { get { return GetBitmap("icon_nomic"); } }
        public static Bitmap icon_organize { get { return GetBitmap("icon_organize"); } }
        public static Bitmap icon_pause { get { return GetBitmap("icon_pause"); } }
        public static Bitmap icon_play { get { return GetBitmap("icon_play"); } }
        public static Bitmap icon_play_dark { get { return GetBitmap("icon_play_dark"); } }
        public static Bitmap icon_progress_aborted { get { return GetBitmap("icon_progress_aborted"); } }
        public static Bitmap icon_progress_success { get { return GetBitmap("icon_progress_success"); } }
        public static Bitmap icon_quality_awesome { get { return GetBitmap("icon_quality_awesome"); } }
        public static Bitmap icon_quality_fair { get { return GetBitmap("icon_quality_fair"); } }
        public static Bitmap icon_quality_good { get { return GetBitmap("icon_quality_good"); } }
        public static Bitmap icon_quality_poor { get { return GetBitmap("icon_quality_poor"); } }
        public static Bitmap icon_recording_selectdevice { get { return GetBitmap("icon_recording_selectdevice"); } }
        public static Bitmap icon_recording_start { get { return GetBitmap("icon_recording_start"); } }
        public static Bitmap icon_recording_stop { get { return GetBitmap("icon_recording_stop"); } }
        public static Bitmap icon_ripp { get { return GetBitmap("icon_ripp"); } }
        public static Bitmap icon_save_next { get { return GetBitmap("icon_save_next"); } }
        public static Bitmap icon_selectdrive_disc_common { get { return GetBitmap("icon_selectdrive_disc_common"); } }
        public static Bitmap icon_selectdrive_disc_common_selected { get { return GetBitmap("icon_selectdrive_disc_common_selected"); } }
        public static Bitmap icon_selectdrive_disc_notsupported { get { return GetBitmap("icon_selectdrive_disc_notsupported"); } }
        public static Bitmap icon_selectdrive_disc_notsupported_selected { get { return GetBitmap("icon_selectdrive_disc_notsupported_selected"); } }
        public static Bitmap icon_selectdrive_disc_ok { get { return GetBitmap("icon_selectdrive_disc_ok"); } }
        public static Bitmap icon_selectdrive_disc_ok_selected { get { return GetBitmap("icon_selectdrive_disc_ok_selected"); } }
        public static Bitmap icon_selectdrive_loading { get { return GetBitmap("icon_selectdrive_loading"); } }
        public static Bitmap icon_selectdrive_loading_selected { get { return GetBitmap("icon_selectdrive_loading_selected"); } }
        public static Bitmap icon_selectdrive_nodisc { get { return GetBitmap("icon_selectdrive_nodisc"); } }
        public static Bitmap icon_selectdrive_nodisc_selected { get { return GetBitmap("icon_selectdrive_nodisc_selected"); } }
        public static Bitmap icon_selectdrive_open_drive { get { return GetBitmap("icon_selectdrive_open_drive"); } }
        public static Bitmap icon_selectdrive_open_drive_selected { get { return GetBitmap("icon_selectdrive_open_drive_selected"); } }
        public static Bitmap icon_stereo { get { return GetBitmap("icon_stereo"); } }
        public static Bitmap icon_trackmix { get { return GetBitmap("icon_trackmix"); } }
        public static Bitmap icon_unmute { get { return GetBitmap("icon_unmute"); } }
        public static Bitmap icon_vid2music { get { return GetBitmap("icon_vid2music"); } }
        public static string ListViewStyle { get { return GetText("ListViewStyle"); } }
        public static Bitmap menu_help { get { return GetBitmap("menu_help"); } }
        public static Bitmap menu_language { get { return GetBitmap("menu_language"); } }
        public static Bitmap menu_mypelmerel { get { return GetBitmap("menu_mypelmerel"); } }
        public static Bitmap menu_settings { get { return GetBitmap("menu_settings"); } }
        public static Bitmap nav_redo { get { return GetBitmap("nav_redo"); } }
        public static Bitmap nav_undo { get { return GetBitmap("nav_undo"); } }
        public static string ProgressBarStyle { get { return GetText("ProgressBarStyle"); } }
        public static string RadioButtonStyle { get { return GetText("RadioButtonStyle"); } }
        public static string scrollbars { get { return GetText("scrollbars"); } }
        public static string skin { get { return GetText("skin"); } }
        public static string SliderStyle { get { return GetText("SliderStyle"); } }
        public static string TextBoxStyle { get { return GetText("TextBoxStyle"); } }
        public static Bitmap title { get { return GetBitmap("title"); } }
        public static Bitmap track_gripper { get { return GetBitmap("track_gripper"); } }
        public static Bitmap track_gripper_dark { get { return GetBitmap("track_gripper_dark"); } }
    }
}
