/*
 * Holds the settings for converting audio files: the codec, an output file-name pattern and a
 * target folder. Load and Store persist the pattern and the folder through AppInfo.ValueStore
 * under keys built from a base ID. CreateWorker hands the project to a ConvertAudioWorker.
 */
using System;
using Common;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using Ash_Lang2.Interop;
using Codeman;
using Ash_Inet;

namespace MusicStudio.Classes
{
    public class ConvertAudioProject : MusicTracksProject, IProject, ISelectedCodec, IOutputFormat
    {
        public ConvertAudioProject()
        {
            AshInetManager.AnalyticsManagerStartFeature(Features.MUSICSTUDIO_PROJECTS_CONVERTAUDIO);
            // This pattern applies until Load reads a stored one, and Load also falls back to it
            // when nothing is stored.
            OutputFormat = "%FILENAME%";
        }

        public override string ID
        {
            get { return "convertaudio"; }
        }

        public override void CleanUp()
        {
            base.CleanUp();
        }

        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            return base.CanLeavePage(nextPage, page);
        }

        public override IWorker CreateWorker()
        {
            return new ConvertAudioWorker(this);
        }

        public ICodec Codec
        {
            get;
            set;
        }

        public string OutputFormat
        {
            get;
            set;
        }

        public Uri SelectedFolder
        {
            get;
            set;
        }

        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.classes.convertaudioproject.TracklistDescription", "Please add files which will be converted."); }
        }

        public override void Load(string baseID)
        {
            // baseID is a key template; "%SETTING%" is replaced by the setting's constant to form
            // each key.
            OutputFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");

            string str = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            // An empty stored path, or one that new Uri rejects with UriFormatException (a
            // relative path, for example), leaves SelectedFolder null rather than failing.
            if (str.Length > 0)
            {
                try
                {
                    SelectedFolder = new Uri(str);
                }
                catch (UriFormatException)
                {
                    SelectedFolder = null;
                }
            }
            else
            {
                SelectedFolder = null;
            }
        }

        public override void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), OutputFormat);
            if (SelectedFolder != null)
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            }
            else
            {
                // A null folder is stored as an empty string, which Load reads back as null, so
                // the two methods round-trip.
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }
        }
    }
}
