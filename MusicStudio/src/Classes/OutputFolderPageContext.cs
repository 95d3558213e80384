/*
 * Binds the output-folder page to the current project. It covers the selected output folder,
 * whether tracks are sorted into subfolders, and a preview tree of the subfolders a format string
 * would produce. Any change that can alter the preview raises Folders, and the overridden
 * OnPropertyChanged turns that into a rebuild instead of an immediate notification. The rebuild
 * runs synchronously when subfolders are off or in design mode, and otherwise on an
 * OutputFolderTreeWorker, after cancelling and waiting for the previous worker under a mutex. The
 * Folders notification is raised only once the new tree is stored, and IsUpdatingFolders and
 * IsFolderListEnabled report the rebuild's state to the view.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Peru;

using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;

using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    public class OutputFolderPageContext : BaseBindingItem
    {
        private Interfaces.IProject m_project = null;

        // ---------------------------------------------

        public OutputFolderPageContext()
        {
            // In design mode the subfolder format gets a sample so the preview tree has something
            // to show.
            if(IsInDesignMode)
            {
                this.m_bDoCreateSubFolder = false;
                this.m_sSubFolderFormat = @"%ARTIST%\%YEAR%\%ALBUM%";
            }
        }

        // ---------------------------------------------

        public void SetProject(Interfaces.IProject project)
        {
            if(project == m_project)
                return;

            m_project = project;

            // The project's CreateSubfolder is copied into the field because the folder-tree
            // rebuild and IsFolderListEnabled read the field, not the project.
            var projOutputFormat = (m_project as Interfaces.IOutputFormat);
            if(projOutputFormat != null)
            {
                projOutputFormat.updateHasOnlyOneCustomSubFolder();
                m_bDoCreateSubFolder = projOutputFormat.CreateSubfolder;
            }

            OnPropertyChanged(nameof(SelectedOutputFolder));
            OnPropertyChanged(nameof(ProjectHasMusicTracks));
            // Raising Folders starts a rebuild for the new project rather than notifying the view
            // directly.
            OnPropertyChanged(nameof(Folders));
        }

        public void TriggerUpdateForProperty(string sPropertyName)
        {
            try
            {
                // Passing 'Folders' here goes through the override below and starts a rebuild.
                // Unknown names are dropped, and any exception, such as the one GetProperty throws
                // for a null name, is swallowed.
                var propInfo = GetType().GetProperty(sPropertyName);
                if(propInfo != null)
                {
                    OnPropertyChanged(sPropertyName);
                }
            }
            catch(Exception)
            {
            }
        }

        // ---------------------------------------------

        public string SelectedOutputFolder
        {
            get
            {
                if(IsInDesignMode)
                    return @"C:\The currently\selected\Path\";

                var format = (m_project as Interfaces.IOutputFormat);
                // An unset folder, or one that Peru.System.FolderExists no longer finds, shows as
                // an empty string.
                if(format == null || format.SelectedFolder == null || !Peru.System.FolderExists(format.SelectedFolder))
                    return "";

                return Utils.PeruUriToDisplayPath(format.SelectedFolder, true, true);
            }
            set
            {
                var format = (m_project as Interfaces.IOutputFormat);
                // Writes are dropped without an IOutputFormat project or in design mode.
                if(format == null || IsInDesignMode)
                    return;

                format.SetSelectedFolder(value);
                OnPropertyChanged(nameof(SelectedOutputFolder));
            }
        }

        // ---------------------------------------------

        private bool m_bDoCreateSubFolder = false;
        /// <summary>
        /// Mirrors the project's CreateSubfolder when a project is set and falls back to the field
        /// otherwise; the setter keeps both in sync.
        /// </summary>
        public bool DoCreateSubFolder
        {
            get
            {
                var format = (m_project as Interfaces.IOutputFormat);
                if(format != null)
                    return format.CreateSubfolder;

                return m_bDoCreateSubFolder;
            }
            set
            {
                // The compare is against the effective value, which is the project's value when a
                // project is set.
                if(DoCreateSubFolder == value)
                    return;

                var format = (m_project as Interfaces.IOutputFormat);
                if(format != null)
                    format.CreateSubfolder = value;

                // The field is updated even with a project, since startUpdateFolderTree and
                // IsFolderListEnabled read only the field.
                m_bDoCreateSubFolder = value;
                OnPropertyChanged(nameof(DoCreateSubFolder));
                // Raising Folders here starts a rebuild with the new setting.
                OnPropertyChanged(nameof(Folders));
                OnPropertyChanged(nameof(IsFolderListEnabled));
            }
        }

        /// <summary>
        /// Not stored in the project; starts null, and the constructor sets a sample only in design
        /// mode.
        /// </summary>
        private string m_sSubFolderFormat = null;
        public string SubFolderFormat
        {
            get
            {
                return m_sSubFolderFormat;
            }
            set
            {
                if(m_sSubFolderFormat == value)
                    return;

                m_sSubFolderFormat = value;
                OnPropertyChanged(nameof(SubFolderFormat));
                OnPropertyChanged(nameof(Folders));
            }
        }
        /// <summary>
        /// Used while the user types: changes the format and rebuilds the tree without raising
        /// SubFolderFormat itself.
        /// </summary>
        public void UpdateSubFolderFormatWhileTyping(string newValue)
        {
            if(m_sSubFolderFormat == newValue)
                return;

            m_sSubFolderFormat = newValue;
            OnPropertyChanged(nameof(Folders));
        }

        // ---------------------------------------------

        public bool ProjectHasMusicTracks
        {
            get
            {
                if(IsInDesignMode)
                    return true;

                var tracksProj = (m_project as Interfaces.IMusicTracks);
                // True only when the project implements IMusicTracks and has at least one track.
                return (tracksProj != null && tracksProj.Tracks != null && tracksProj.Tracks.Count > 0);
            }
        }

        // ---------------------------------------------

        Classes.Projects.OutputFormatProjectHelper.OutputFolderTreeWorker m_getFolderWorker = null;
        /// <summary>
        /// Last completed tree, which is what Folders returns; null until the first rebuild
        /// finishes.
        /// </summary>
        List<TreeFolderItem> m_folders = null;
        /// <summary>
        /// Starts true, so IsFolderListEnabled is false until the first tree is built.
        /// </summary>
        bool m_bIsUpdatingFolders = true;
        /// <summary>
        /// Serialises startUpdateFolderTree so only one caller cancels and replaces the worker at a
        /// time. Both paths release it on the thread that acquired it, as a Mutex requires.
        /// </summary>
        Mutex m_folderTaskMutex = new Mutex();

        // used internally when the binding for the TreeView gets updated,
        // so it starts the updating tasks in the background.
        protected override void OnPropertyChanged(string name)
        {
            // Folders is never raised directly: the request becomes a rebuild, and the base
            // notification comes from startUpdateFolderTree or the worker callback once the tree
            // is ready.
            if(name == nameof(Folders))
            {
                startUpdateFolderTree(true);
                return;
            }

            base.OnPropertyChanged(name);
        }

        private void startUpdateFolderTree(bool bFirePropertyChanged)
        {
            // Set before taking the mutex, so the view shows the busy state and disables the list
            // at once. This name is not Folders, so it passes through the override to the base.
            IsUpdatingFolders = true;

            m_folderTaskMutex.WaitOne();

            if(m_getFolderWorker != null)
            {
                m_getFolderWorker.CancelAsync();
                // The old worker is cancelled and then polled every 20 ms until it reports
                // HasFinished, blocking the calling thread meanwhile, so its result cannot replace
                // the newer tree.
                while(!m_getFolderWorker.HasFinished)
                    System.Threading.Thread.Sleep(20);
            }

            // With subfolders off, or in design mode, the tree is built inline with no worker and
            // null user data.
            if(!m_bDoCreateSubFolder || IsInDesignMode)
            {
                m_getFolderWorker = null;
                // Reads the field m_bDoCreateSubFolder, so SetProject and the DoCreateSubFolder
                // setter must update it before raising Folders.
                m_folders = Classes.Projects.OutputFormatProjectHelper.CreateOutputFolderTree(m_bDoCreateSubFolder, m_project as Interfaces.IMusicTracks, m_sSubFolderFormat, IsInDesignMode, null);
                IsUpdatingFolders = false;

                if(bFirePropertyChanged)
                    base.OnPropertyChanged(nameof(Folders));

                m_folderTaskMutex.ReleaseMutex();
                return;
            }

            // The bFirePropertyChanged flag travels as the worker's user data and comes back to
            // the callback as an object that is unboxed.
            m_getFolderWorker = new Classes.Projects.OutputFormatProjectHelper.OutputFolderTreeWorker(m_bDoCreateSubFolder, m_project as Interfaces.IMusicTracks, m_sSubFolderFormat, IsInDesignMode, bFirePropertyChanged);
            m_getFolderWorker.OnNewOutputFolderTree += (worker, newFolderList, userData) =>
            {
                // Results from a cancelled worker, or a null list, are dropped without touching
                // m_folders.
                if(worker.CancellationPending || newFolderList == null)
                    return;

                bool bFirePropertyChanged_ = (bool)userData;

                m_folders = newFolderList;
                IsUpdatingFolders = false;

                // Calls the base directly, because going through the override would start another
                // rebuild.
                if(bFirePropertyChanged_)
                    base.OnPropertyChanged(nameof(Folders));
            };

            // The mutex is released right after the worker starts, not when it finishes, so a
            // later call may cancel this worker.
            m_getFolderWorker.RunWorkerAsync();
            m_folderTaskMutex.ReleaseMutex();
        }

        public List<TreeFolderItem> Folders
        {
            get
            {
                // Design mode builds a fresh tree on every read instead of using the background
                // path.
                if(IsInDesignMode)
                {
                    return Classes.Projects.OutputFormatProjectHelper.CreateOutputFolderTree(m_bDoCreateSubFolder, m_project as Interfaces.IMusicTracks, m_sSubFolderFormat, IsInDesignMode, null);
                }
                return m_folders;
            }
        }

        public bool IsUpdatingFolders
        {
            get
            {
                if(IsInDesignMode)
                    return true;

                return m_bIsUpdatingFolders;
            }
            set
            {
                if(m_bIsUpdatingFolders == value)
                    return;

                m_bIsUpdatingFolders = value;
                OnPropertyChanged(nameof(IsUpdatingFolders));
                OnPropertyChanged(nameof(IsFolderListEnabled));
            }
        }

        public bool IsFolderListEnabled
        {
            get
            {
                // Enabled only when subfolders are on, as read from the field, and no rebuild is
                // in progress.
                return m_bDoCreateSubFolder && !m_bIsUpdatingFolders;
            }
        }

        // ---------------------------------------------
    }
}
