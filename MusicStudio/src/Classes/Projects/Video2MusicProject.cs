/*
 * Holds the settings for a wizard project that extracts music from a video: output filename,
 * output folder, codec and track XML. CreateWorker hands the project to a Video2MusicWorker. Only
 * the output folder is persisted, and the wizard page hooks do nothing and never block navigation.
 * Disposal runs CleanUp at most once, whether through Dispose or the finalizer.
 */
using System;
using Common;
using MusicStudio.Interfaces;
using Peru;

namespace MusicStudio.Classes.Projects
{
    public class Video2MusicProject 
        : IProject
        , ISelectedFilename
        , ISelectedCodec
        {
        private Peru.Uri m_selectedFolder;
        private bool m_bIsDisposed;

        public Video2MusicProject()
        {
            CloseAppWithoutMessage = true;
        }

        /// <summary>
        /// The finalizer runs Dispose. Dispose then suppresses finalization, so cleanup does not
        /// run a second time through this path.
        /// </summary>
        ~Video2MusicProject()
        {
            Dispose();
        }

        public string ID
        {
            get
            {
                return "video2music";
            }
        }

        public void CleanUp()
        {
            // The null check lets CleanUp run again after the folder has already been released,
            // for example when called directly and then again through Dispose.
            if( ( m_selectedFolder != null ) )
            {
                m_selectedFolder.Dispose();
            }
            m_selectedFolder = null;
            Codec = null;
            TrackXml = null;
        }

        public bool CanLeavePage( bool nextPage, IWizardPage page )
        {
            return true;
        }

        public void OnEnterPage( bool nextPage, IWizardPage page )
        {
        }

        public void OnEnteredPage( bool nextPage, IWizardPage page )
        {
        }

        public void OnLeavePage( bool nextPage, IWizardPage page )
        {
        }

        public Interfaces.IWorker CreateWorker()
        {
            return new Worker.Video2MusicWorker( this );
        }

        public string Filename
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
        /// Disposes the previous folder before replacing it and always returns true.
        /// </summary>
        public bool SetSelectedFolder( string newFolderPathOrUri )
        {
            if( m_selectedFolder != null )
            {
                m_selectedFolder.Dispose();
            }
            m_selectedFolder = Utils.PeruUriFromString( newFolderPathOrUri, false );
            return true;
        }

        public ICodec Codec
        {
            get;
            set;
        }

        public string TrackXml
        {
            get;
            set;
        }

        public void Load( string baseID )
        {
            // The filename is never loaded, so each run starts with an empty name; only the folder
            // comes from the store.
            Filename = "";
            string outputPath = AppInfo.ValueStore.LoadString( baseID.Replace( "%SETTING%", Constants.Registry_Output_Setting_Path ), "" );
            SetSelectedFolder( outputPath );
        }

        public void Store( string baseID )
        {
            // A null or empty folder is stored as an empty string, and the filename is not stored
            // at all.
            if( ( SelectedFolder != null ) && ( !SelectedFolder.IsEmpty ) )
            {
                AppInfo.ValueStore.StoreString( baseID.Replace( "%SETTING%", Constants.Registry_Output_Setting_Path ),
                                                   SelectedFolder.ToString() );
            }
            else
            {
                AppInfo.ValueStore.StoreString( baseID.Replace( "%SETTING%", Constants.Registry_Output_Setting_Path ),
                                                   "" );
            }
        }

        /// <summary>
        /// Synchronized makes the whole method run under a lock on this instance, so concurrent
        /// calls cannot both pass the flag check and run CleanUp twice.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
        protected void DisposeInstance()
        {
            if( !m_bIsDisposed )
            {
                CleanUp();
            }
            m_bIsDisposed = true;
        }

        public virtual void Dispose()
        {
            DisposeInstance();
            GC.SuppressFinalize( this );
        }

        public bool CloseAppWithoutMessage { get; set; }
        public bool DisplayOuputFolderOnResultPage
        {
            get
            {
                return true;
            }
        }

    }
}
