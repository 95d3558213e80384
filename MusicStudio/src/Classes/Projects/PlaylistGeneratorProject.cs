/*
 * Holds the settings for building a playlist from the tracks the user adds: a playlist file name
 * and extension, an output folder, and a file-name format with an optional subfolder. Reordering
 * and shuffling the track list are enabled, and CreateWorker passes the project to a
 * PlaylistGeneratorWorker. Load and Store persist only the format, the folder and the subfolder
 * flag, using keys built by replacing %SETTING% in the base ID. Filename and PlaylistExtension are
 * set elsewhere and are not saved here.
 */
using System;
using Peru;
using Ash_Lang2.Interop;
using MusicStudio.Interfaces;
using MusicStudio.Classes;
using Common;
using System.Windows;

namespace MusicStudio.Classes.Projects
{
    public class PlaylistGeneratorProject : MusicTracksProject, ISelectedFilename, ISelectedPlaylistExtension
    {
        /// <summary>
        /// Owned by this project; SetSelectedFolder disposes it before replacing it.
        /// </summary>
        private Peru.Uri m_selectedFolder;

        public PlaylistGeneratorProject()
            : base()
        {
			// output settings
			this.OutputFileFormat = "%FILENAME%";
			this.CustomSubfolder = "";
			this.CreateSubfolder = false;

			// project settings
			canReorderTracks = true;
			AllowShuffleTracks = true;
        }

		public string Filename
		{
			get;
			set;
		}

		public IExtension PlaylistExtension
		{
			get;
			set;
		}

		#region OutputFileFormat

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

		public bool CreateSubfolder
		{
			get;
			set;
		}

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
			if( m_selectedFolder != null ) m_selectedFolder.Dispose();

			m_selectedFolder = Utils.PeruUriFromString( newFolderPathOrUri );
			
			return true;
		}

		#endregion OutputFileFormat

		public override object TracklistDescription
		{
			get
			{
				return Lang._("MusicStudio.classes.playlistgeneratorproject.TracklistDescription", "Please add files which will be added to the playlist.");
			}
		}

		public override string ID
		{
			get { return "playlistgenerator"; }
		}

		#region AddFilenameProject

		public override IWorker CreateWorker()
		{
			return new Worker.PlaylistGeneratorWorker(this);
		}

		#endregion

		#region IProject

		public override void Load(string baseID)
		{
            // A missing format setting falls back to %FILENAME%, the same as the constructor
            // default.
            OutputFileFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");
            string str = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            // Passed on even when empty; no fallback folder is chosen here.
            SetSelectedFolder( str );
            CreateSubfolder = AppInfo.ValueStore.LoadBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);
        }

		public override void Store(string baseID)
		{
            AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), OutputFileFormat);
            // A null or empty folder is written as an empty string, which Load later passes back
            // to SetSelectedFolder.
            if (SelectedFolder != null && !SelectedFolder.IsEmpty)
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString());
            }
            else
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
            }
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), CreateSubfolder);
        }

		public bool DisplayOuputFolderOnResultPage
		{
			get
			{
				return true;
			}
		}

		#endregion IProject
	}
}
