/*
 * Holds the settings for a normalize job: an output folder, a file-name format with an optional
 * subfolder pattern, a codec, a target level in dB and a flag for deleting the originals. Load and
 * Store persist the format, folder, subfolder flag and target level through AppInfo.ValueStore.
 * Each key is built by replacing %SETTING% in the base ID passed in. The extended settings dialog
 * is the other place that changes the target level and the delete flag. CreateWorker hands the
 * project to a NormalizeWorker, and CleanUp releases the folder URI and drops the codec.
 */
using System;
using Peru;
using Ash_Lang2.Interop;
using MusicStudio.Interfaces;
using Common;

namespace MusicStudio.Classes.Projects
{
    public class NormalizeProject : MusicTracksProject, ISelectedCodec, IOutputFormat, IExtendedProjectSettings
    {
        /// <summary>
        /// Owned by this project: SetSelectedFolder disposes the old value before replacing it, and
        /// CleanUp disposes it at the end.
        /// </summary>
        private Peru.Uri m_selectedFolder;

        public NormalizeProject()
            : base()
        {
            // Default values
            this.CreateSubfolder = false;
            this.HasOnlyOneCustomSubFolder = false;
            // 89 dB is the starting target, and Load falls back to the same value when no stored
            // setting exists, so a fresh install and a new project agree.
            this.TargetVolumeDB = 89d;
			HandlePlaylists = PlaylistHandling.LoadUniqueFiles;
        }

        public override string ID
        {
            get { return "normalize"; }
        }

        public override void CleanUp()
        {
            base.CleanUp();

			// SelectedFolder
			if (m_selectedFolder != null) m_selectedFolder.Dispose();
			// Cleared after disposal so that a later SetSelectedFolder or CleanUp finds null and
			// does not dispose the same URI a second time.
			m_selectedFolder = null;

            // Codec
            this.Codec = null;
        }

        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            // Only the base checks apply; normalizing adds no page condition of its own.
            if (!base.CanLeavePage(nextPage, page)) return false;

            return true;
        }

        public override IWorker CreateWorker()
        {
            return new Classes.Worker.NormalizeWorker(this);
        }

        #region normalize settings

        public double TargetVolumeDB
        {
            get;
            set;
        }

        #endregion normalize settings

        #region Codec specific

        public ICodec Codec
        {
            get;
            set;
        }

        public string OutputFormat
        {
            get
            {
                // Built on every read from CustomSubfolder and OutputFileFormat by the shared
                // utility, so changing either property changes this value at once; nothing is
                // cached.
                return Utils.CombineSubFolderAndFileFormatToSubPath(CustomSubfolder, OutputFileFormat);
            }
        }

        public string OutputFileFormat
        {
            get;
            set;
        }

        public string CustomSubfolder
        {
            get;
            set;
        }

        public bool HasOnlyOneCustomSubFolder
        {
            get;
            set;
        }

        public bool CreateSubfolder
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputes HasOnlyOneCustomSubFolder from the current tracks and subfolder settings
        /// through the helper, which writes the property back onto this project. It then raises the
        /// change notification by name so bound views refresh.
        /// </summary>
        public void updateHasOnlyOneCustomSubFolder()
        {
            // update HasOnlyOneCustomSubFolder
            OutputFormatProjectHelper.updateHasOnlyOneCustomSubFolder(this, CreateSubfolder, CustomSubfolder, BaseBindingItem.IsInDesignMode);
            OnPropertyChanged("HasOnlyOneCustomSubFolder");
        }

        public Peru.Uri SelectedFolder
        {
            get
            {
                return m_selectedFolder;
            }
        }

        /// <summary>
        /// Accepts either a path or a URI string. The previous URI is disposed before the parsed
        /// one replaces it, and the result is always true.
        /// </summary>
        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            // cleanup
            if( m_selectedFolder != null ) m_selectedFolder.Dispose();

            m_selectedFolder = Utils.PeruUriFromString( newFolderPathOrUri );

            return true;
        }
        #endregion Codec specific

		public override object TracklistDescription
		{
			get
			{
				return Lang._("MusicStudio.classes.NormalizeProject.TracklistDescription", "Please add files to be normalized.");
			}
		}

        public override void Load(string baseID)
        {
            // output settings
            this.OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");
            // The stored path is handed on as it is; no substitute folder is chosen when it is
            // empty.
            string str = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            this.SetSelectedFolder( str );
            this.CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
			// normalize settings
			this.TargetVolumeDB = AppInfo.ValueStore.LoadDouble(baseID.Replace("%SETTING%", Constants.Registry_Normalize_TargetVolumeDB), 89d);
        }

        public override void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), this.OutputFileFormat);
            // A null or empty folder is written as an empty string, which Load reads back and
            // passes to SetSelectedFolder.
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            }
            else
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), this.CreateSubfolder);
			// normalize settings
			AppInfo.ValueStore.StoreDouble(baseID.Replace("%SETTING%", Constants.Registry_Normalize_TargetVolumeDB), TargetVolumeDB);
        }

        #region IExtendedProjectSettings

        public bool DeleteOriginalFiles
        {
            get;
            set;
        }

        public bool DisplayOuputFolderOnResultPage
        {
            get
            {
                return true;
            }
        }

        public bool HasExtendedSettings
        {
            get
            {
                // normalize extended settings are always present
                return true;
            }
        }

        public void ShowExtendedSettingsDialog()
        {
            // Modal dialog owned by the main window and given this project. Only a confirmed
            // result, HandleShowModal returning true, copies the target volume and the delete flag
            // back; a cancelled dialog leaves both unchanged.
            MusicStudio.Dialogs.NormalizeExtendedSettingsDialog normalizeExtendedSettingsDialog = new MusicStudio.Dialogs.NormalizeExtendedSettingsDialog(AppInfo.MainWindow, this);
            if (normalizeExtendedSettingsDialog.HandleShowModal())
            {
                TargetVolumeDB = normalizeExtendedSettingsDialog.TargetVolume;
                DeleteOriginalFiles = normalizeExtendedSettingsDialog.DeleteOriginalFiles;
            }
            normalizeExtendedSettingsDialog = null;
        }

        #endregion IExtendedProjectSettings
    }

}
