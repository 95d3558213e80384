/*
 * Shared base for burn settings dialogs, which binds its XAML to its own properties and loads the
 * project's write mode when it opens. The mode is offered in two forms: the enum itself, and an
 * index shifted by one for a selection box. Setting either form updates the other and raises
 * change notifications for both.
 */
using Adav2.Interop.Types;
using MusicStudio.Classes.Projects;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for BurnBaseExtendedSettingsDialog.xaml
    /// </summary>
    public partial class BurnBaseExtendedSettingsDialog : BurnBaseExtendedSettingsDialogBase
    {
        public BurnBaseExtendedSettingsDialog(Window owner, BurnProjectBase baseProject)
            : base(owner, baseProject)
        {
            InitializeComponent();
            ProjectWriteModeBox.Focus();
        }
    }

    public class BurnBaseExtendedSettingsDialogBase : NotifyPropertyChangedDialog
    {
        private BurnProjectBase m_project;

        public BurnBaseExtendedSettingsDialogBase()
        {

        }

        public BurnBaseExtendedSettingsDialogBase(Window owner, BurnProjectBase baseProject)            
        {
            this.Owner = owner;
            m_project = baseProject;
            // Lets bindings in the XAML resolve ProjectWriteMode and SelectedWriteModeIndex on
            // this dialog.
            this.DataContext = this;

            if(m_project!=null)
                ProjectWriteMode = m_project.ProjectWriteMode;
            else
                ProjectWriteMode = WriteModes.NOT_SET;
        }        

        Adav2.Interop.Types.WriteModes m_writeMode;
        public Adav2.Interop.Types.WriteModes ProjectWriteMode
        {
            get
            { 
                return m_writeMode; 
            }
            set
            {
                // Skipping an unchanged value avoids a loop of notifications between this property
                // and SelectedWriteModeIndex.
                if (m_writeMode == value)
                    return;

                m_writeMode = value;
                firePropertyChanged("ProjectWriteMode");
                firePropertyChanged("SelectedWriteModeIndex");
            }
        }

        public int SelectedWriteModeIndex
        {
            get
            {
                // Shifted up by one, so the enum value 0 maps to index 1 and the value -1 maps to
                // index 0.
                return ((int)ProjectWriteMode) + 1;
            }
            set
            {
                // Undoes the shift, e.g. index 3 gives the string "2", which Enum.Parse reads as
                // the numeric WriteModes value 2.
                ProjectWriteMode = (WriteModes)Enum.Parse(typeof(WriteModes), (value - 1).ToString());
            }
        }       
    }
}
