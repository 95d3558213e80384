/*
 * A recording project for the wizard. On construction it reports the recording feature to
 * analytics. It then sorts each audio input device the media system reports into MMSystem,
 * DirectShow and WASAPI collections, which are exposed for device selection. The chosen device,
 * codec, filename and folder are held in plain properties, and the device is handed to a
 * RecordWorker when the worker is created. Load and Store keep the filename and folder in the
 * value store under keys built from a base ID. CleanUp disposes the collected devices after the
 * base cleanup.
 */
using System;
using System.Collections.ObjectModel;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Peru.Media;
using MusicStudio.Interfaces;
using Ash_Inet;
using Peru.Types;
using Codeman;

namespace MusicStudio.Classes
{
    public class RecordProject : MusicTracksProject, ISelectedCodec, IAudioInDevice, ISelectedFilename
    {
        private static ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        ObservableCollection<AudioInDevice> mmSytemDevices = new ObservableCollection<AudioInDevice>();
        ObservableCollection<AudioInDevice> directShowDevices = new ObservableCollection<AudioInDevice>();
        ObservableCollection<AudioInDevice> wasapiDevices = new ObservableCollection<AudioInDevice>();

        public RecordProject()
        {
            AshInetManager.AnalyticsManagerStartFeature(Features.MUSICSTUDIO_PROJECTS_RECORD);
            log.Info("Collecting recording devices");

            // A device whose API is none of the three is neither logged nor kept, so it never
            // shows up in these collections and CleanUp does not dispose it.
            for (int i = 0; i < Peru.Media.System.AudioInDevices.Count; i++)
            {
                AudioInDevice device = Peru.Media.System.AudioInDevices[i];
                if(device.MediaAPI == MediaAPI.MMSystem)
                {
                    logDevice(device, "MMSystem");
                    mmSytemDevices.Add(device);
                }
                else if (device.MediaAPI == MediaAPI.DirectShow)
                {
                    logDevice(device, "DirectShow");
                    directShowDevices.Add(device);
                }
                else if (device.MediaAPI == MediaAPI.WASAPI)
                {
                    logDevice(device, "WASAPI");
                    wasapiDevices.Add(device);
                }
            }
        }

        private void logDevice(AudioInDevice device, string apiLayer)
        {
            // Produces lines such as "[WASAPI] " followed by the device name.
            log.Info("[" + apiLayer + "] " + device.Name);
        }

        public override string ID
        {
            get { return "record"; }
        }

        public override void CleanUp()
        {
            // The base cleanup runs first, then the devices are disposed. The collections are not
            // cleared afterwards, so they still list the disposed devices.
            base.CleanUp();

            for (int i = 0; i < mmSytemDevices.Count; i++)
            {
                AudioInDevice device = mmSytemDevices[i];
                device.Dispose();
                device = null;
            }
            for (int i = 0; i < directShowDevices.Count; i++)
            {
                AudioInDevice device = directShowDevices[i];
                device.Dispose();
                device = null;
            }
            for (int i = 0; i < wasapiDevices.Count; i++)
            {
                AudioInDevice device = wasapiDevices[i];
                device.Dispose();
                device = null;
            }
        }
        public override bool CanLeavePage(bool nextPage, Common.IWizardPage page)
        {
             // Adds no checks of its own, so the answer is always the base project's answer.
             if (!base.CanLeavePage(nextPage,page))
            {
                return false;
            }
            return true;
        }

        public override IWorker CreateWorker()
        {
            // Passes whatever device is selected at this moment, which is null if none has been
            // set.
            return new RecordWorker(this, AudioInDevice);
        }

        #region ISelectedCodec Members

        public MusicStudio.Interfaces.ICodec Codec
        {
            get;
            set;
        }

        #endregion

        #region IAudioInDevice Members

        public ObservableCollection<AudioInDevice> MMSystemDevices
        {
            get
            {
                return mmSytemDevices;
            }
        }
        public ObservableCollection<AudioInDevice> DirectShowDevices
        {
            get
            {
                return directShowDevices;
            }
        }
        public ObservableCollection<AudioInDevice> WASAPIDevices
        {
            get
            {
                return wasapiDevices;
            }
        }

        public AudioInDevice AudioInDevice
        {
            get;
            set;
        }

        #endregion
        
        #region IAudioInDevice Members
        public int AudioInIndex { get; set; }
        #endregion

        #region ISelectedFilename Members

        public string Filename { get; set; }
        public Uri SelectedFolder { get; set; }

        #endregion

        public override object TracklistDescription
        {
            get { return Ash_Lang2.Interop.Lang._("MusicStudio.classes.RecordProject.TracklistDescription", "Please record some tracks."); }
        }

        public override void Load(string baseID)
        {
            // baseID is a key template: its %SETTING% token is replaced by each setting's name, so
            // one base ID gives both the filename key and the path key. If nothing is stored, the
            // filename falls back to a localized default name.
            Filename = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Filename), Ash_Lang2.Interop.Lang._("MusicStudio.Classes.RecordProject.DefaultFilename","My New Record"));
            string pathStr = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            // An empty stored path (which Store writes when no folder is set) and a string that is
            // not a valid URI both leave no folder, so neither case raises an error.
            if (pathStr.Length > 0)
            {
                try
                {
                    SelectedFolder = new Uri(pathStr);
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
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Filename), Filename);
            // Writing an empty string when there is no folder lets Load read it back as null.
            if (SelectedFolder != null)
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            }
            else
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }
        }
    }
}
