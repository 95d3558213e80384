/*
 * Holds the settings for turning a video's audio into a music file: codec, output filename, target
 * folder, and the track XML that describes the source. Only the target folder is persisted through
 * Load and Store, so the filename and track XML must be set before the Video2MusicWorker from
 * CreateWorker executes.
 */
using System;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes {
    public class Video2MusicProject : IProject, ISelectedFilename, ISelectedCodec {

		public Video2MusicProject() {
			Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_VIDEO2MUSIC);
		}

        #region IProject
        public string ID {
            get { return "video2music"; }
        }

        public void CleanUp() {
        }

        /// <summary>
        /// No page checks are made, so navigation is always allowed.
        /// </summary>
        public bool CanLeavePage(bool nextPage, Common.IWizardPage page) {
            return true;
        }
        
        public IWorker CreateWorker() {
            return new Video2MusicWorker(this);
        }

        public string Filename {
            get;
            set;
        }

        public Uri SelectedFolder {
            get;
            set;
        }

        #endregion
        #region ISelectedCodec Members
        public ICodec Codec {
            get;
            set;
        }

        public string TrackXml {
            get;
            set;
        }

        #endregion

        #region IStorable Members
        /// <summary>
        /// An empty or invalid stored path yields a null folder; Filename is not loaded here.
        /// </summary>
        public void Load(string baseID) {
            string v = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            if (v.Length > 0) {
                try {
                    SelectedFolder = new Uri(v);
                }
                catch (UriFormatException ) {
                    SelectedFolder = null;
                }
            }
            else {
                SelectedFolder = null;
            }
        }

        public void Store(string baseID) {
            // A null folder is saved as an empty string, which Load restores as null.
            if (SelectedFolder != null) {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            } else {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }
        }
        #endregion
    }
}
