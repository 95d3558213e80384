/*
 * Holds the settings of an edit-tracks project: the filename pattern, output folder and codec. It
 * persists the pattern and folder through AppInfo.ValueStore under keys made by replacing
 * %SETTING% in a base ID. Load and Store must be given the same base ID to round-trip; a null
 * folder is stored as an empty string, which Load turns back into null.
 */
using System;

using MusicStudio.Interfaces;

using Ash_Inet.Misc;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Classes
{
    public class EditTracksProject : IProject, ISelectedFilename, ISelectedCodec
    {
        public EditTracksProject()
        {
            Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_EDITTRACKS);
        }

        #region IProject Members

        public string ID
        {
            get
            {
                // Fixed identifier; OutputFormatPage substitutes it for %PROJECTID% to build this
                // project's settings key.
                return "edittracks";
            }
        }

        public void CleanUp()
        {
            
        }

        /// <summary>
        /// Imposes no checks of its own, so whether a wizard page may be left is decided by the
        /// page alone.
        /// </summary>
        public bool CanLeavePage(bool nextPage, Common.IWizardPage page)
        {
            return true;
        }

        public IWorker CreateWorker()
        {
            // A new worker bound to this project is created on each call.
            return new EditTracksWorker(this);
        }

        #endregion

        #region ISelectedFilename Members

        public string Filename { get; set; }

        #endregion

        #region IOutputFormat Members

        public System.Uri SelectedFolder { get; set; }

        #endregion

        #region ISelectedCodec Members

        public ICodec Codec { get; set; }

        #endregion

        public string TrackXml { get; set; }

        public void Load(string baseID)
        {
            // A missing setting yields the localized default name.
            Filename = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), Ash_Lang2.Interop.Lang._("MusicStudio.Classes.EditTracksProject.MyNewOutput", "My new output"));

            string folder = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");

            if (folder.Length > 0)
            {
                try
                {
                    // A stored string that cannot be parsed as a URI is treated like an empty one
                    // and leaves no folder selected.
                    SelectedFolder = new Uri(folder);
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

        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), Filename);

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
