/*
 * Holds the settings of a track-mix project: the selected codec, output filename and target
 * folder, on top of the track list from MusicTracksProject. Construction reports the feature start
 * and allows tracks to be reordered, and CreateWorker hands the project to a TrackMixerWorker.
 * Load and Store persist the filename and folder in the value store, under keys made by replacing
 * %SETTING% in the given base ID.
 */
using System;
using MusicStudio.Interfaces;
using MusicStudio.Codecs;
using Ash_Inet;
using Common;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes {
    public class TrackMixerProject : MusicTracksProject, IProject, ISelectedCodec, ISelectedFilename {
        public TrackMixerProject() {
			Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MUSICSTUDIO_PROJECTS_TRACKMIXER);
            // Inherited flag that lets the user reorder tracks in this project.
            canReorderTracks = true;
        }

        public override string ID {
            get { return "trackmixer"; }
        }

        public override void CleanUp() {
            base.CleanUp();
        }

        /// <summary>
        /// Adds no checks of its own; the page can be left exactly when the base project allows it.
        /// </summary>
        public override bool CanLeavePage(bool nextPage, IWizardPage page) {
            if (!base.CanLeavePage(nextPage, page)) {
                return false;
            }

            return true;
        }

        public override IWorker CreateWorker() {
            return new TrackMixerWorker(this);
        }

        #region ISelectedCodec Members
        public ICodec Codec {
            get;
            set;
        }

        #endregion

        #region ISelectedFilename Members
        public string Filename {
            get;
            set;
        }

        public Uri SelectedFolder {
            get;
            set;
        }

        #endregion

        #region IMusicTracksProject Members
        public override Object TracklistDescription {
            get {
				return Lang._("MusicStudio.classes.TrackMixerProject.TracklistDescription","Please add files to your track mix");
            }
        }
        #endregion

        #region IStorable Members
        public override void Load(string baseID) {
            // A missing filename setting falls back to a localized default name.
            Filename = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), Lang._("MusicStudio.Classes.TrackMixerProject.DefaultFilename","My new Trackmix"));
            string v = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            // An empty or unparsable stored path leaves SelectedFolder null instead of throwing.
            if (v.Length > 0)
            {
                try
                {
                    SelectedFolder = new Uri(v);
                }
                catch(UriFormatException)
                {
                    SelectedFolder = null;
                }
            }
            else
            {
                SelectedFolder = null;
            }
        }

        public override void Store(string baseID) {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), Filename);
            // A null folder is stored as an empty string, which Load maps back to null.
            if (SelectedFolder != null) {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            } else {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }
        }
        #endregion

    }
}
