/*
 * Binds the output page, where the user picks an output folder and a target filename, to a project
 * implementing ISelectedFilename. The folder is offered two ways: CurrentOutputFolder as a
 * Peru.Uri and SelectedOutputFolder as a display string. Both report nothing when the folder is
 * unset or missing on disk, and both write through the project's SetSelectedFolder. After outside
 * changes to the project, UpdateEnteredFilenameControl re-raises the bound properties.
 */
using System;
using System.Windows;

using Peru;

using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    public class OutputPageContext : BaseBindingItem
    {
        /// <summary>
        /// Holds the project only through ISelectedFilename; a project without that interface
        /// leaves this null, and every property falls back to its empty value.
        /// </summary>
        private Interfaces.ISelectedFilename m_project = null;

        // ---------------------------------------------

        public OutputPageContext()
        {
        }

        // ---------------------------------------------

        public void SetProject(Interfaces.IProject project)
        {
            // Compares the incoming project with the stored interface reference; setting the same
            // object twice raises nothing.
            if(project == m_project)
                return;

            m_project = project as Interfaces.ISelectedFilename;

            OnPropertyChanged(nameof(SelectedOutputFolder));
            OnPropertyChanged(nameof(EnteredFileName));
        }

        public Peru.Uri CurrentOutputFolder
        {
            get
            {
                // Returns null unless the folder is set and Peru.System.FolderExists finds it.
                if(m_project == null || m_project.SelectedFolder == null || !Peru.System.FolderExists(m_project.SelectedFolder))
                    return null;

                return m_project.SelectedFolder;
            }
            set
            {
                // A null or empty Uri passes null to SelectedOutputFolder; otherwise its string
                // form is written, so both properties share one write path.
                if(value == null || value.IsEmpty)
                {
                    this.SelectedOutputFolder = null;
                }
                else
                {
                    this.SelectedOutputFolder = value.ToString();
                }
            }
        }
        public string SelectedOutputFolder
        {
            get
            {
                if(IsInDesignMode)
                    return @"C:\The currently\selected\Path\";

                if(m_project == null || m_project.SelectedFolder == null || !Peru.System.FolderExists(m_project.SelectedFolder))
                    return "";

                return Utils.PeruUriToDisplayPath(m_project.SelectedFolder, true, true);
            }
            set
            {
                if(m_project == null || IsInDesignMode)
                    return;

                m_project.SetSelectedFolder(value);
                // All three folder properties are raised because they derive from the same project
                // value.
                OnPropertyChanged(nameof(SelectedOutputFolder));
                OnPropertyChanged(nameof(CurrentOutputFolder));
                OnPropertyChanged(nameof(HasSelectedFolder));
            }
        }
        public bool HasSelectedFolder
        {
            get
            {
                // Derived from the display string, so a folder missing on disk counts as not
                // selected; true in design mode because the sample path is not empty.
                return (SelectedOutputFolder.Length > 0);
            }
        }


        public string EnteredFileName
        {
            get
            {
                if(IsInDesignMode)
                    return "target-filename.ext";

                var file = m_project;
                if(m_project == null || file.Filename == null)
                    return "";

                return file.Filename;
            }
            set
            {
                if(m_project == null || IsInDesignMode)
                    return;

                // Writes the project's Filename; ignored without a project or in design mode.
                m_project.Filename = value;
                OnPropertyChanged(nameof(SelectedOutputFolder));
            }
        }

        public void UpdateEnteredFilenameControl()
        {
            OnPropertyChanged(nameof(SelectedOutputFolder));
            OnPropertyChanged(nameof(EnteredFileName));
        }
    }
}
