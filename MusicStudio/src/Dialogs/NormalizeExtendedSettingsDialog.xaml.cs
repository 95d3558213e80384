/*
 * Lets the user set a normalization target volume and whether original files are deleted, starting
 * from a project's values. The dialog binds to itself, and both properties raise change
 * notifications so bound controls follow them. The target volume is rounded and kept within the
 * slider's range. The project is only read here, so callers take the results from the properties.
 */
using MusicStudio.Classes.Projects;

using System;
using System.Windows;
using System.Windows.Controls;
using Common.Logging.Interfaces;
using Common.Logging.Classes;


namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for NormalizeExtendedSettingsDialog.xaml
    /// </summary>
    public partial class NormalizeExtendedSettingsDialog : NotifyPropertyChangedDialog
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private NormalizeProject m_project;

        /// <summary>
        /// These defaults stay in place when no project is given.
        /// </summary>
        private bool m_DeleteOriginalFiles = true;
        private double m_ftargetVolume;

        public NormalizeExtendedSettingsDialog(System.Windows.Window owner, NormalizeProject baseProject)
        {
            this.InitializeComponent();
            this.Owner = owner;
            m_project = baseProject;
            this.DataContext = this;

            if (m_project != null)
            {
                TargetVolume = m_project.TargetVolumeDB;
                DeleteOriginalFiles = m_project.DeleteOriginalFiles;
            }

            TargetVolumeSlider.Focus();
        }

        public double TargetVolume
        {
            get
            {
                return m_ftargetVolume;
            }
            set
            {
                // Rounds to one decimal, then clamps to the slider range; e.g. with a range of -20
                // to 0, a value of 0.46 becomes 0.5 and then 0.
                m_ftargetVolume = Math.Round(value, 1);

                if (m_ftargetVolume < TargetVolumeSlider.Minimum)
                    m_ftargetVolume = TargetVolumeSlider.Minimum;
                else if (m_ftargetVolume > TargetVolumeSlider.Maximum)
                    m_ftargetVolume = TargetVolumeSlider.Maximum;

                firePropertyChanged("TargetVolume");
            }
        }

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
