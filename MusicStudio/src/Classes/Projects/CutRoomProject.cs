using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using MusicStudio.Interfaces;
using MusicStudio.Pages;
using Ash_Lang2.Interop;
using Adav2.Interop;
using System.Runtime.CompilerServices;
using MusicStudio.Classes.Worker;
using Common;

namespace MusicStudio.Classes.Projects
{
	/// <summary>
	/// This type of project has no target directory but a filename template, as the audio
	/// output files are written back to tracks on a music disc.
	/// </summary>
	public class CutRoomProject : IProject, ISelectedFilename, ISelectedCodec
	{
		#region Private Data Members
		private bool m_bIsDisposed = false;
		private bool m_bIsCutStartEnd = false;
        private Peru.Uri m_selectedFolder;
		#endregion
		
		#region Constructor
		public CutRoomProject(bool bIsCutStartEnd)
		{
			m_bIsCutStartEnd = bIsCutStartEnd;
			// The application closes without a confirmation message while this project is active.
			CloseAppWithoutMessage = true;
		}
		#endregion
		
		#region Public methods
		public void CleanUp()
		{
			if (m_selectedFolder != null) {
				m_selectedFolder.Dispose();
			}
			m_selectedFolder = null;
			Codec = null;
			TrackXmlList = null;
		}
		
		public string ID
		{
			// One class serves two wizards; the constructor flag selects the ID and so the
			// settings keys.
			get { if (m_bIsCutStartEnd) { return "cutstartend"; } else { return "cutroom"; } }
		}

		/// <summary>
		/// List of XML strings for all tracks added by the user.
		/// The CutRoomWorker executes the project based on the tracks in this list.
		/// </summary>
		public List<string> TrackXmlList {
			get; set;
		}
		
		/// <summary>
		/// Creates the worker that executes the project.
		/// </summary>
		public IWorker CreateWorker()
		{
			return new CutRoomWorker(this);
		}

		/// <summary>
		/// This is the main filename changed by the user (main is the one where
		/// the other filenames are derived from).
		/// </summary>
		public string Filename {
			get; set;
		}

		/// <summary>
		/// The URI the playlist was loaded from.
		/// </summary>
		public Peru.Uri SourceUri {
			get; set;
		}

		/// <summary>
		/// The output folder, set by SetSelectedFolder().
		/// </summary>
		public Peru.Uri SelectedFolder
		{
			get { return m_selectedFolder; }
		}
		
		public bool SetSelectedFolder(string newFolderPathOrUri)
		{
			// The previous Uri is disposed before it is replaced; SetSelectedFolder always reports
			// success.
			if (m_selectedFolder != null) {
				m_selectedFolder.Dispose();
			}
			m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri, false);
			return true;
		}

		/// <summary>
		/// The codec that gets set by the cut-room from the invoking program.
		/// </summary>
		public ICodec Codec {
			get; set;
		}
		#endregion

		#region Save/Restore settings
		public void Load(string baseID)
		{
			// The stored filename may be typed freely, so invalid filename characters are replaced
			// with "_"; a missing value falls back to the localized default.
			Filename = Peru.System.FixInvalidCharsInFilename(
				AppInfo.ValueStore.LoadString(
					baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), 
					Lang.@_("MusicStudio.Classes.EditTracksProject.MyNewOutput", "My new output")),
				    "_");

			string str = AppInfo.ValueStore.LoadString(
				baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path),
				""); 
			// An empty stored path is still passed on, so SelectedFolder holds whatever
			// Utils.PeruUriFromString returns for an empty string.
			SetSelectedFolder(str);
		}
		
		public void Store(string baseID)
		{
			AppInfo.ValueStore.StoreString(
				baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format),
				Filename);
			// A null or empty folder is stored as an empty string, so Load reads back a defined
			// value.
			if (SelectedFolder != null && !SelectedFolder.IsEmpty) {
				AppInfo.ValueStore.StoreString(
					baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path),
					SelectedFolder.ToString());
			}
			else {
				AppInfo.ValueStore.StoreString(
					baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path),
					"");
			}
		}
		#endregion

		#region Wizard page events
		/// <summary>
		/// No specific checks implemented.
		/// </summary>
		public bool CanLeavePage(bool nextPage, IWizardPage page)
		{
			return true;
		}
		
		/// <summary>
		/// No specific events handled.
		/// </summary>
		public void OnEnterPage(bool nextPage, IWizardPage page)
		{
		}
		
		public void OnEnteredPage(bool nextPage, IWizardPage page)
		{
		}

		/// <summary>
		/// No specific actions executed.
		/// </summary>
		public void OnLeavePage(bool nextPage, IWizardPage page)
		{
		}
		#endregion

		#region Destructor
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void DisposeInstance()
		{
			// Just double-checking so that there won't something wrong when
			// both system- and user-triggered disposing occurs.
			if (m_bIsDisposed == false) {
				CleanUp();
			}

			m_bIsDisposed = true;
		}

		/// <summary>
		/// When the object gets disposed, the finishing
		/// of the process is triggered.
		/// </summary>
		public void Dispose()
		{
			DisposeInstance();
			// No finalizer is declared here, so this call only matters for derived types.
			GC.SuppressFinalize(this);
		}
		#endregion

		#region IApplicationClosingMessage Implementation
		public bool CloseAppWithoutMessage {
			get; set;
		}
		#endregion

		#region IOutputFormat implementation
		public bool DisplayOuputFolderOnResultPage {
			get { return true; }
		}
		#endregion
	}
}
