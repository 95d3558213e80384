/*
 * Holds all state for ripping an audio CD: the drive list and chosen source drive, album tags,
 * codec, output folder and format, optional playlist creation and the eject setting. The wizard
 * calls OnEnterPage, CanLeavePage and OnLeavePage around the rip page. Leaving that page forward
 * requires an audio CD in the source drive and locks the tray, and entering it unlocks the tray
 * again. In quick-rip mode the constructor loads the stored output settings and codec at once,
 * leaving the rip page stores them back, and IsQuickRipReady checks that they are complete.
 * CleanUp releases the folder URI, the tray lock, the drive callback and every drive object.
 */
using System;
using Peru;
using String = System.String;
using Ash_Lang2.Interop;
using Adav2.Interop;
using System.Collections.ObjectModel;
using MusicStudio.Pages;
using MusicStudio.Interfaces;
using MusicStudio.Classes.Worker;
using Common;
using System.Windows;

namespace MusicStudio.Classes.Projects
{
    public class RipAudioCDProject : MusicTracksProject, ISelectedSourceDrive, IAlbumInformation, ISelectedCodec, IOutputFormat, IExtendedProjectSettings, IPlaylistSettings, ISelectedPlaylistExtension
    {
        private bool isCompilation = false;

        /// <summary>
        /// When bIsQuickRipMode is true, the constructor loads the stored settings and codec
        /// immediately, using this project's ID in the settings keys.
        /// </summary>
        public RipAudioCDProject(bool bIsQuickRipMode)
            : base()
        {
            // Created empty here. Drives exposes this same collection, and CleanUp disposes its
            // items and clears it.
            m_driveList = new ObservableCollection<AdavDrive>();

            // output settings
            this.OutputFileFormat = "%TRACK%. %ARTIST% - %TITLE%";
            this.CustomSubfolder = "";
            this.CreateSubfolder = false;
            this.HasOnlyOneCustomSubFolder = true;
            // project settings
            this.TrackListViewItemStyle = Application.Current.Resources["MusicStudio.Style.TrackListViewItem.RipAudioCd"] as Style;
            this.editFileTags = true; // allow file tags
            // cd settings
            this.EjectSourceDiscAfterReading = true;
            // playlist creation
            this.DoCreatePlaylist = false;
            this.PlaylistFileName = "My playlist";

            m_bIsQuickRip = bIsQuickRipMode;
            // In quick-rip mode the stored values replace the defaults set above, because Load
            // runs after them.
            if (m_bIsQuickRip)
            {
                // Base key for this project's output settings; Load then fills in %SETTING% for
                // each value.
                string baseId = Constants.Registry_Output_Settings.Replace("%PROJECTID%", ID);
                this.Load(baseId);

                // Codec
                ICodec codec = CodecFactory.FindCodecById( AppInfo.ValueStore.LoadString(Constants.Registry_Codec_Selected.Replace("%PROJECTID%", ID), "") );
                if (codec != null)
                {
                    codec.Load( Constants.Registry_Codec_Settings.Replace("%PROJECTID%", ID).Replace("%CODECID%", codec.ID) );
                }
                Codec = codec;
                // output settings CustomSubfolder
                if (CreateSubfolder)
                {
                    CustomSubfolder = Utils.CombineSubFolderAndFileFormatToSubPath(AppInfo.ValueStore.LoadString(baseId.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFolder), "%ARTIST%\\%ALBUM%"), "");
                }

                // update HasOnlyOneCustomSubFolder
                updateHasOnlyOneCustomSubFolder();
            }
        }

        /// <summary>
        /// True only in quick-rip mode with a non-empty folder URI that is a folder and a file-name
        /// format containing at least one %. When a playlist is wanted, a playlist name and an
        /// extension are also required. Outside quick-rip mode the result is always false.
        /// </summary>
        public bool IsQuickRipReady()
        {
            if (m_bIsQuickRip)
            {
                if (m_selectedFolder == null || m_selectedFolder.IsEmpty || !m_selectedFolder.IsFolder || String.IsNullOrEmpty(OutputFileFormat) || !OutputFileFormat.Contains("%"))
                {
                    return false;
                }
                if (DoCreatePlaylist)
                {
                    if (String.IsNullOrEmpty(PlaylistFileName) || PlaylistExtension == null)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        private bool m_bIsQuickRip = false;

        public override string ID
        {
            get { return "ripaudiocd"; }
        }

        public override void CleanUp()
        {
            // Base cleanup runs first; this project's resources are released afterwards.
            base.CleanUp();

            // DriveChangedCallback
            DriveChangedCallback = null;

			if (m_selectedFolder != null) m_selectedFolder.Dispose();
			m_selectedFolder = null;

            Codec = null;

            // The tray lock is released before the reference is dropped. Setting null through the
            // property also clears the old drive's IsSelected flag.
            if (SelectedSourceDrive != null) SelectedSourceDrive.UnLock();
            SelectedSourceDrive = null;

            // Each drive in the list is disposed, and then the list is emptied.
            foreach (AdavDrive gui_drive in m_driveList)
            {
                gui_drive.Dispose();
            }
            m_driveList.Clear();
        }


        public override IWorker CreateWorker()
        {
            return new RipAudioCDWorker(this);
        }

        #region 

        private AdavDrive m_selectedSourceDrive = null;
        private Adav2.Interop.ADAV.DriveChangedCallback _driveChangedCallback;
        private Peru.Uri m_selectedFolder;

        #endregion 

        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            // Going back is always allowed, even before the base checks run.
            if (!nextPage) return true;
            if (!base.CanLeavePage(nextPage, page)) return false;

            // Going forward from the rip page also needs AdavHelper to confirm that the project's
            // source drive holds an audio CD.
            if ((page is RipAudioCDPage) && !AdavHelper.IsProjectSourceDriveAnAudioCd(true)) return false;
            return true;
        }

        #region IPage Methods

        public override void OnEnterPage(bool nextPage, IWizardPage page)
        {
            base.OnEnterPage(nextPage, page);

            // unlock cd tray if needed
            if (page is RipAudioCDPage && SelectedSourceDrive != null) SelectedSourceDrive.UnLock();
        }

        public override void OnLeavePage(bool nextPage, IWizardPage page)
        {
            base.OnLeavePage(nextPage, page);

            // Only a forward move from the rip page locks the tray. In quick-rip mode it also
            // recomputes the subfolder flag and saves the output settings under the same key the
            // constructor loaded from.
            if (page is RipAudioCDPage && nextPage)
            {
                // lock cd tray if needed
                if (SelectedSourceDrive != null) SelectedSourceDrive.Lock();

                if (m_bIsQuickRip)
                {
                    // update HasOnlyOneCustomSubFolder
                    updateHasOnlyOneCustomSubFolder();

                    // anyway store settings
                    string baseId = Constants.Registry_Output_Settings.Replace("%PROJECTID%", ID);
                    Store(baseId);
                }
            }
        }

        #endregion IPage Methods

        #region OutputFileFormat
		
		public string OutputFormat
		{
			get
			{
				return Utils.CombineSubFolderAndFileFormatToSubPath( CustomSubfolder, OutputFileFormat );
			}
		}

		#region Codec specific

		public string OutputFileFormat
		{
			get;
			set;
		}
		#endregion Codec specific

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

        public void updateHasOnlyOneCustomSubFolder()
        {
            // update HasOnlyOneCustomSubFolder
            OutputFormatProjectHelper.updateHasOnlyOneCustomSubFolder(this, CreateSubfolder, CustomSubfolder, BaseBindingItem.IsInDesignMode);
            OnPropertyChanged("HasOnlyOneCustomSubFolder");
        }

		#endregion

		#region SourceDrive

		public AdavDrive SelectedSourceDrive
        {
            get
            {
                return m_selectedSourceDrive;
            }
            set
            {
                // Assigning the same drive does nothing. Otherwise the old drive's IsSelected is
                // cleared, the new one's is set and a change is raised; null simply deselects.
                if (m_selectedSourceDrive == value) return;
                if (m_selectedSourceDrive != null) m_selectedSourceDrive.IsSelected = false;
                m_selectedSourceDrive = value;
                if (m_selectedSourceDrive != null) m_selectedSourceDrive.IsSelected = true;
                OnPropertyChanged("SelectedSourceDrive");
            }
        }

        /// <summary>
        /// Defaults to true both in the constructor and when Load finds no stored value.
        /// </summary>
        public bool EjectSourceDiscAfterReading
        {
            get;
            set;
        }

        public ADAV.DriveChangedCallback DriveChangedCallback
        {
            get { return _driveChangedCallback; }
            set
            {
                // The field changes only when ADAV.SetDriveChangedCallback reports success. On
                // failure the previously registered callback stays recorded.
                if (_driveChangedCallback != value)
                {
                    if (ADAV.SetDriveChangedCallback(value))
                    {
                        _driveChangedCallback = value;
                    }
                }
            }
        }

        #endregion SourceDrive

        #region Drive Settings

        private ObservableCollection<AdavDrive> m_driveList;

        public ObservableCollection<AdavDrive> Drives
        {
            get { return m_driveList; }
        }

        /// <summary>
        /// Accepts only AdavDrive objects that report a disc and whose disc is an AudioCDDisc or a
        /// MixedModeDisc; any other object or disc type gives false.
        /// </summary>
        public virtual bool IsDriveOk(object driveToCheck, Types.DriveType driveMode)
        {
            AdavDrive gui_drive = driveToCheck as AdavDrive;
            if (gui_drive == null || !gui_drive.HasDisc || gui_drive.Disc == null) return false;

            if ((gui_drive.Disc as AudioCDDisc) != null || (gui_drive.Disc as MixedModeDisc) != null) return true;

            return false;
        }

        #endregion Drive Settings

        #region Codec Settings

        public ICodec Codec
        {
            get;
            set;
        }

        #endregion Codec Settings

        #region Filename of the new file

        public string Filename
        {
            get;
            set;
        }

        #endregion Filename of the new file

        #region Outputpath

        public Peru.Uri SelectedFolder
        {
            get
            {
                return m_selectedFolder;
            }
        }

        /// <summary>
        /// Accepts a path or a URI string and disposes the previous URI before storing the new one.
        /// Always returns true.
        /// </summary>
        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            // cleanup
            if (m_selectedFolder != null) m_selectedFolder.Dispose();

            m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri);

            return true;
        }

        #endregion Outputpath
		
		public override object TracklistDescription
		{
			get
			{
				return Lang._("MusicStudio.classes.RipAudioCDProject.TracklistDescription", "Please insert an Audio CD.");
			}
		}

		#region 

		#region IProject

		/// <summary>
		/// Also called from the constructor in quick-rip mode. Every value has a fallback, so a
		/// missing key still gives a usable setting.
		/// </summary>
		public override void Load(string baseID)
		{
			// output settings
			this.OutputFileFormat = AppInfo.ValueStore.LoadString( baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%TRACK%.) %ARTIST% - %TITLE%" );
			string str = AppInfo.ValueStore.LoadString( baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "" );
			this.SetSelectedFolder( str );
			this.CreateSubfolder = AppInfo.ValueStore.LoadBool( baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false );
			// cd settings
			EjectSourceDiscAfterReading = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Drive_Setting_EjectDiscIfFinished), true);
			// playlist creation
			DoCreatePlaylist = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_DoCreatePlaylist), false);
			PlaylistFileName = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_PlaylistFileName), "");
			string sPlaylistExtension = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_PlaylistExtension), "");
			// The stored extension ID is resolved through the factory. A null result leaves no
			// extension, which IsQuickRipReady rejects when a playlist is wanted.
			this.PlaylistExtension = PlaylistExtensionFactory.FindPlaylistExtensionById(sPlaylistExtension);
		}

		public override void Store(string baseID)
		{
			AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), this.OutputFileFormat);
			if (SelectedFolder != null && !SelectedFolder.IsEmpty)
			{
				AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), this.SelectedFolder.ToString());
			}
			else
			{
				AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
			}
			AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), this.CreateSubfolder);
			// cd settings
			AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Drive_Setting_EjectDiscIfFinished), this.EjectSourceDiscAfterReading);
			// playlist creation
			AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_DoCreatePlaylist), DoCreatePlaylist);
			AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_PlaylistFileName), PlaylistFileName);
			// A null extension is written as an empty ID, which Load passes back to the factory.
			AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_PlaylistExtension), this.PlaylistExtension == null ? "" : this.PlaylistExtension.ID);
		}

		#endregion IProject

		#endregion

		#region IAlbumInformation

		/// <summary>
		/// Each album field raises its own change notification when set, so bound editors refresh.
		/// </summary>
		private string albumName = "";
		public string AlbumName
		{
			get { return albumName; }
			set { 
				albumName = value;
				OnPropertyChanged("AlbumName");
			}
		}

		private string artist = "";
		public string Artist
		{
			get { return artist; }
			set { 
				artist = value; 
				OnPropertyChanged("Artist");
			}
		}

		private string genre = "";
		public string Genre
		{
			get { return genre; }
			set { 
				genre = value; 
				OnPropertyChanged("Genre");
			}
		}

		private string year = "";
		public string Year
		{
			get { return year; }
			set {
				year = value;
				OnPropertyChanged("Year");
			}
		}

		private string discnumber = "";

		public string DiscNumber
		{
			get { return discnumber; }
			set
			{
				discnumber = value;
				OnPropertyChanged("DiscNumber");
			}
		}

		public bool IsCompilation
		{
			get { return isCompilation; }
			set {
				isCompilation = value;
				OnPropertyChanged("IsCompilation");
			}
		}

		/// <summary>
		/// Clears name, artist, genre, year and the compilation flag through their setters, so each
		/// one raises its notification.
		/// </summary>
		public void Reset()
		{
			AlbumName = "";
			Artist = "";
			Genre = "";
			Year = "";
			IsCompilation = false;
		}

		#endregion

		#region IPlaylistSettings

		public bool DoCreatePlaylist
		{
			get;
			set;
		}

		public string PlaylistFileName
		{
			get;
			set;
		}

		public IExtension PlaylistExtension
		{
			get;
			set;
		}

		#endregion IPlaylistSettings

		#region IExtendedProjectSettings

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
				// Always true, so the extended settings dialog is always offered for this project.
				return true;
			}
		}

		public void ShowExtendedSettingsDialog()
		{
			// The dialog receives this project. The result of HandleShowModal is ignored, so
			// nothing is copied back here, unlike the normalize dialog.
			MusicStudio.Dialogs.RipAudioCdExtendedSettingsDialog ripAudioCdExtendedSettingsDialog = new MusicStudio.Dialogs.RipAudioCdExtendedSettingsDialog(AppInfo.MainWindow, this);
			if (ripAudioCdExtendedSettingsDialog != null)
			{
				ripAudioCdExtendedSettingsDialog.HandleShowModal();
			}
			ripAudioCdExtendedSettingsDialog = null;
		}

		#endregion IExtendedProjectSettings
	}

}
