/*
 * Implements a project that converts audio tracks into a chosen codec. It holds the target codec,
 * an output folder and a file name pattern with an optional subfolder, and hands the conversion to
 * a worker built from itself. The defaults are the pattern "%FILENAME%", no subfolder, keeping all
 * output settings, and loading unique files from playlists. The output folder is a disposable
 * Peru.Uri that SetSelectedFolder replaces and CleanUp releases. Load and Store save the pattern,
 * the folder and the subfolder flag in the application value store, under keys built from a
 * template ID.
 */
using System;
using System.Windows;
using Ash_Lang2.Interop;
using LangID2.Interop;
using Playlist.Interop;
using MusicStudio.Codecs;
using MusicStudio.Dialogs;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;
using MusicStudio.Pages;
using Common;
using Peru;
using Peru.Interop;


namespace MusicStudio.Classes.Projects
{
    public class ConvertAudioProject : MusicTracksProject, IProject, ISelectedCodec, IOutputFormat, IOutputPageSelection, IExtendedProjectSettings
    {
        #region Members

        /// <summary>
        /// Owned by the project: it is disposed when replaced in SetSelectedFolder and in CleanUp.
        /// </summary>
        private Peru.Uri m_selectedFolder = null;
        
        #endregion

        public ConvertAudioProject()
            : base()
        {
            this.OutputFileFormat = "%FILENAME%";
            this.CustomSubfolder = "";
            this.CreateSubfolder = false;
            this.HasOnlyOneCustomSubFolder = true;
            this.OutputPageSelection = OutputPagesChangeOptions.KeepAll;
            this.AllowKeepAllOutputSettings = true;
            this.HandlePlaylists = PlaylistHandling.LoadUniqueFiles;
        }

        public override string ID
        {
            get { return "convertaudio"; }
        }

        public override void CleanUp()
        {
            base.CleanUp();
            
            this.Codec = null;
            
            // The Uri is disposed and then set to null, so a second CleanUp does not dispose it
            // again.
            if (this.m_selectedFolder != null) this.m_selectedFolder.Dispose();
            this.m_selectedFolder = null;
                        
        }

        /// <summary>
        /// Moving back is always allowed; moving forward depends only on the base checks.
        /// </summary>
        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            if (!nextPage)
            {
                //back
                return true;
            }

            if (!base.CanLeavePage(nextPage, page))
            {
                return false;
            }

            return true;
        }


        public override IWorker CreateWorker()
        {
            return new ConvertAudioWorker(this);
        }

        #region ISelectedCodec Members

        public ICodec Codec
        {
            get;
            set;
        }

        #endregion

        #region IOutputFormat Members

        /// <summary>
        /// Not stored: it is rebuilt on each read from CustomSubfolder and OutputFileFormat, so
        /// changing either changes the result.
        /// </summary>
        public string OutputFormat
        {
            get
            {
                return Utils.CombineSubFolderAndFileFormatToSubPath(CustomSubfolder, OutputFileFormat);
            }
        }

        public string OutputFileFormat { get; set; }
        
        public string CustomSubfolder { get; set; }

        public bool HasOnlyOneCustomSubFolder { get; set; }
        public bool CreateSubfolder { get; set; }

        /// <summary>
        /// Passes the project itself to the helper, then always raises change notification for
        /// HasOnlyOneCustomSubFolder so that bound controls read it again.
        /// </summary>
        public void updateHasOnlyOneCustomSubFolder()
        {
            OutputFormatProjectHelper.updateHasOnlyOneCustomSubFolder(this, this.CreateSubfolder, this.CustomSubfolder, BaseBindingItem.IsInDesignMode);
            this.OnPropertyChanged("HasOnlyOneCustomSubFolder");
        }

        public Peru.Uri SelectedFolder
        {
            get { return this.m_selectedFolder; }
        }

        #endregion

        /// <summary>
        /// Disposes the previous Uri before creating the new one, and always reports success.
        /// </summary>
        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            if (this.m_selectedFolder != null) this.m_selectedFolder.Dispose();
            this.m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri, false);
            return true;
        }

        public override object TracklistDescription
        {
            get { return Lang._("MusicStudio.classes.convertaudioproject.TracklistDescription", "Please add files which will be converted."); }
        }

        #region Load/Store

        public override void Load(string baseID)
        {           
            // Each key is baseID with its "%SETTING%" placeholder replaced by a setting name; for
            // example, a baseID of "a.%SETTING%" and a name "b" give "a.b". When nothing is
            // stored, the defaults are "%FILENAME%", an empty path and false.
            this.OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");
            string outputpath = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            // Goes through SetSelectedFolder so that any folder already held is disposed first.
            this.SetSelectedFolder(outputpath);
            this.CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
        }


        public override void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), this.OutputFileFormat);
            // A null or empty folder is stored as an empty string, which Load later passes back to
            // SetSelectedFolder.
            if (this.SelectedFolder != null && !this.SelectedFolder.IsEmpty)
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), this.SelectedFolder.ToString());
            }
            else
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }
            // Only the same three values that Load reads are saved; CustomSubfolder,
            // DeleteOriginalFiles and Codec are not persisted.
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), CreateSubfolder);
        }

        #endregion

        #region IOutputPageSelection Members

        public OutputPagesChangeOptions OutputPageSelection { get; set; }

        /// <summary>
        /// Its setter is protected, and the constructor sets it to true.
        /// </summary>
        public bool AllowKeepAllOutputSettings { get; protected set; }

        #endregion

        /// <summary>
        /// Starts false and is not saved by Store.
        /// </summary>
        public bool DeleteOriginalFiles
        {
            get;
            set;
        }


        #region IOutputPageSelection Members


        /// <summary>
        /// Always true, so the result page always offers the output folder.
        /// </summary>
        public bool DisplayOuputFolderOnResultPage
        {
            get { return true; }
        }

        #endregion

        #region IExtendedProjectSettings Members

        public bool HasExtendedSettings
        {
            get { return true; }
        }

        /// <summary>
        /// The dialog receives the project instance, and the result of HandleShowModal is ignored,
        /// so nothing is copied back here, unlike in the burn projects.
        /// </summary>
        public void ShowExtendedSettingsDialog()
        {
            ConvertFilesExtendedSettingsDialog dlg = new ConvertFilesExtendedSettingsDialog(AppInfo.MainWindow, this);
            if (dlg != null) dlg.HandleShowModal();
            dlg = null;
        }

        #endregion
    }
}
