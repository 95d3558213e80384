/*
 * Lets the user edit a conversion project's "delete original files" option. The constructor copies
 * the project's value into the dialog's own property, and XAML binds to that property because the
 * dialog is its own DataContext. The CanClose handler writes the value back to the project only
 * when the dialog closes without being aborted.
 */
using System.Windows;
using System.Windows.Controls;

using Common.Logging.Interfaces;

using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Interop;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for ConvertFilesExtendedSettingsDialog.xaml
    /// </summary>
    public partial class ConvertFilesExtendedSettingsDialog : NotifyPropertyChangedDialog
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private Classes.Projects.ConvertAudioProject m_project = null;
        public ConvertFilesExtendedSettingsDialog (Window owner, Classes.Projects.ConvertAudioProject baseProject)
        {
            InitializeComponent();

            this.Owner = owner;
            this.m_project = baseProject;
            // Edits are committed to the project in this handler, so cancelling leaves the project
            // unchanged.
            this.CanClose += ConvertFilesExtendedSettingsDialog_CanClose;

            this.DataContext = this;

            // With a null project the option keeps its default of true and is never written back.
            if (m_project != null)
            {
                this.DeleteOriginalFiles = m_project.DeleteOriginalFiles;
            }
                
        }

        bool ConvertFilesExtendedSettingsDialog_CanClose (bool bIsAborted)
        {
            // An aborted close also returns true, so closing is never blocked; abort only skips
            // the write-back.
            if(bIsAborted)
                return true;

            if (m_project != null)
            {
                m_project.DeleteOriginalFiles = this.DeleteOriginalFiles;
            }

            return true;
        }


        private bool m_DeleteOriginalFiles = true;
        public bool DeleteOriginalFiles
        {
            get
            {
                return m_DeleteOriginalFiles;
            }
            set
            {
                m_DeleteOriginalFiles = value;
                firePropertyChanged("DeleteOriginalFiles");
            }
        }


    }
}
