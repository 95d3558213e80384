/*
 * Holds the settings for an organize job: a file-name format, an optional subfolder pattern and a
 * target folder, with no codec. Its output pages allow changing folders and filenames. Load and
 * Store persist the format, folder and subfolder flag through AppInfo.ValueStore, using keys built
 * from the base ID. When no folder was stored, Load takes the user's music folder instead.
 * CreateWorker hands the project to an OrganizeWorker, and CleanUp disposes the folder URI.
 */
using System;
using Ash_Lang2.Interop;
using Peru;
using String = System.String;
using MusicStudio.Interfaces;
using Common;

namespace MusicStudio.Classes.Projects
{
	internal class OrganizeProject : MusicTracksProject, IOutputFormat, IOutputPageSelection
	{
		/// <summary>
		/// Owned by this project: disposed before each replacement and in CleanUp.
		/// </summary>
		private Peru.Uri m_selectedFolder;

		public OrganizeProject()
			: base()
		{
			// Default config
			OutputFileFormat = "%TRACK% - %ARTIST% - %TITLE%";
			CustomSubfolder = "";
			CreateSubfolder = false;
			HasOnlyOneCustomSubFolder = false;
			// The flags combine, so both the folder page and the filename page allow changes.
			OutputPageSelection = OutputPagesChangeOptions.ChangeFolders | OutputPagesChangeOptions.ChangeFilenames;
			// Starts false. The setter is protected, so only this class or a subclass can turn it
			// on.
			AllowKeepAllOutputSettings = false;
			HandlePlaylists = PlaylistHandling.LoadUniqueFiles;
		}

		public override string ID
		{
			get { return "organize"; }
		}

		public override void CleanUp()
		{
			base.CleanUp();

			// SelectedFolder
			if( m_selectedFolder != null ) m_selectedFolder.Dispose();
			// Cleared so that a later CleanUp or folder change does not dispose the same URI
			// again.
			m_selectedFolder = null;
		}

		public override bool CanLeavePage(bool nextPage, IWizardPage page)
		{
			if (!base.CanLeavePage(nextPage, page)) return false;

			// Only the base checks decide whether a page can be left.
			return true;
		}

        public override IWorker CreateWorker()
        {
            return new Classes.Worker.OrganizeWorker(this);
        }

		#region Codec specific

		public string OutputFormat
		{
			get
			{
				// Recombined on every read from CustomSubfolder and OutputFileFormat.
				return Utils.CombineSubFolderAndFileFormatToSubPath( CustomSubfolder, OutputFileFormat );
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

        public void updateHasOnlyOneCustomSubFolder()
        {

        }

		public Peru.Uri SelectedFolder
		{
			get
			{
				return m_selectedFolder;
			}
		}

        public bool SetSelectedFolder(string newFolderPathOrUri)
        {
            // cleanup
            if (m_selectedFolder != null) m_selectedFolder.Dispose();

            return setSelectedFolderUri(Utils.PeruUriFromString(newFolderPathOrUri));
        }

        /// <summary>
        /// Takes ownership of an already parsed URI, after disposing the current one. Load also
        /// uses it directly to install the music folder without parsing a string. Always returns
        /// true.
        /// </summary>
        private bool setSelectedFolderUri(Peru.Uri newFolderPathOrUri)
        {
            // cleanup
            if (m_selectedFolder != null) m_selectedFolder.Dispose();

            m_selectedFolder = newFolderPathOrUri;

            return true;
        }

		#endregion Codec specific

		public override object TracklistDescription
		{
			get
			{
				return Lang._("MusicStudio.classes.OrganizeProject.TracklistDescription", "Please add files to be organized.");
			}
		}

		public override void Load( string baseID )
		{
			// output settings
			this.OutputFileFormat = AppInfo.ValueStore.LoadString( baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%" );

			string str = AppInfo.ValueStore.LoadString( baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "" );
			// An empty or missing stored path is replaced by the user's Music folder, so the
			// project never starts without an output folder here, unlike the other projects.
			if (String.IsNullOrEmpty(str)) // take the standard output dir
			{
				setSelectedFolderUri(Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.Music));
			}
			else
				this.SetSelectedFolder(str);

			this.CreateSubfolder = AppInfo.ValueStore.LoadBool( baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false );
		}

        public override void Store( string baseID )
        {
            AppInfo.ValueStore.StoreString( baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), this.OutputFileFormat );
			// A null or empty folder is written as an empty string. The next Load turns that back
			// into the Music folder.
			if (SelectedFolder != null && !SelectedFolder.IsEmpty)
			{
				AppInfo.ValueStore.StoreString( baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), SelectedFolder.ToString() );
			}
			else
			{
				AppInfo.ValueStore.StoreString( baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "" );
			}
            AppInfo.ValueStore.StoreBool(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), this.CreateSubfolder );
        }

		#region IOutputPageSelection

		/// <summary>
		/// Flag set that chooses which output pages let the user change settings; the constructor
		/// enables folders and filenames.
		/// </summary>
		public OutputPagesChangeOptions OutputPageSelection
		{
			get;
			set;
		}

		public bool AllowKeepAllOutputSettings
		{
			get;
			protected set;
		}

		#endregion IOutputPageSelection

		public bool DisplayOuputFolderOnResultPage
		{
			get
			{
				return true;
			}
		}
	} // public class OrganizeProject : IProject

}
