using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using MusicStudio.Interfaces;
using MusicStudio.Pages;
using Ash_Lang2.Interop;
using System.Runtime.CompilerServices;
using MusicStudio.Classes.Worker;
using Peru;
using Common;

namespace MusicStudio.Classes.Projects
{
	/// <summary>
	/// This type of project has no target directory but a filename template, as the audio
	/// output files are written back to tracks on a music disc.
	/// </summary>
	public class EditTracksProject : IProject, ISelectedFilename, ISelectedCodec
	{
        #region Private Data Members
        private Peru.Uri m_selectedFolder;
        private bool m_bIsDisposed = false;
        #endregion

        #region Constructor
        public EditTracksProject() {
            CloseAppWithoutMessage = true;
        }
        
        ~EditTracksProject()
        {
            // The finalizer runs Dispose, so CleanUp also runs when the object is only collected;
            // DisposeInstance guards against a second run.
            this.Dispose();
        }
        #endregion

        #region Public Properties
        public string ID {
            get { return "edittracks"; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The wizard calls this method to cleanup the memory when the project (wizard) closes,
        /// either on success or abort.
        /// </summary>
        public void CleanUp()
        {
            if (m_selectedFolder != null) {
                m_selectedFolder.Dispose();
            }
            m_selectedFolder = null;
            Codec = null;
            TrackXml = null;
        }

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

        /// <summary>
        /// Creates the worker that executes the project.
        /// </summary>
        public IWorker CreateWorker()
        {
            return new EditTracksWorker(this);
        }

        /// <summary>
        /// This is the main filename changed by the user (main is the one where
        /// the other filenames are derived from).
        /// </summary>
        public string Filename {
            get; set;
        }

        /// <summary>
        /// The output folder, set by SetSelectedFolder().
        /// </summary>
        public Peru.Uri SelectedFolder {
			get { return m_selectedFolder; }
		}
		
		public bool SetSelectedFolder(string newFolderPathOrUri)
		{
			// The old Uri is disposed before the new one is assigned, so callers must not keep a
			// reference to the previous value.
			if (m_selectedFolder != null) {
				m_selectedFolder.Dispose();
			}
			m_selectedFolder = Utils.PeruUriFromString(newFolderPathOrUri, false);
			return true;
		}

        /// <summary>
        /// The codec used for the conversion.
        /// </summary>
        public ICodec Codec {
            get; set;
        }

        public Peru.Uri SourceUriForFileTags {
            get; set;
        }

        /// <summary>
        /// The XML playlist of the tracks.
        /// </summary>
        public string TrackXml {
            get; set;
        }
        #endregion

        #region Save/Restore settings
        public void Load(string baseID)
        {
            // Same settings keys and default name as the cut-room projects, with invalid
            // characters replaced by "_".
            Filename = Peru.System.FixInvalidCharsInFilename(
                AppInfo.ValueStore.LoadString(
                    baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), 
                    Lang.@_("MusicStudio.Classes.EditTracksProject.MyNewOutput", "My new output")),
                    "_");
            
            string str = AppInfo.ValueStore.LoadString(
                baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path),
                ""); 
            // An empty stored path is passed on as well, so the folder may come back empty but not
            // null.
            SetSelectedFolder(str);
        }
        
        public void Store(string baseID)
        {
            AppInfo.ValueStore.StoreString(
                baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format),
                Filename);
            // An empty or unset folder is written as an empty string rather than left out.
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
        public virtual void Dispose()
        {
            DisposeInstance();
            // After an explicit Dispose the finalizer is suppressed, so CleanUp does not run again
            // on collection.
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
