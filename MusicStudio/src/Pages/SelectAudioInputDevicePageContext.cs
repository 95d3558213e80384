using System.Collections;
using System.ComponentModel;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Binding context of the recording source list: the record project's sources, its selected
    /// source and whether apps the user hid are listed.
    /// </summary>
    public class SelectAudioInputDevicePageContext : BaseBindingItem
    {
        private RecordProject m_project;

        public RecordProject Project
        {
            get { return m_project; }
        }

        /// <summary>
        /// Follows the given project; anything but a record project leaves the list empty.
        /// </summary>
        public void SetProject(IProject project)
        {
            if (m_project == project)
            {
                return;
            }

            if (m_project != null)
            {
                m_project.PropertyChanged -= project_PropertyChanged;
            }

            m_project = project as RecordProject;

            if (m_project != null)
            {
                m_project.PropertyChanged += project_PropertyChanged;
            }

            OnPropertyChanged(nameof(Project));
            OnPropertyChanged(nameof(Devices));
            OnPropertyChanged(nameof(SelectedDevice));
            OnPropertyChanged(nameof(ShowHiddenApps));
        }

        public IEnumerable Devices
        {
            get { return m_project?.Devices; }
        }

        public AudioRecordingDevice SelectedDevice
        {
            get { return m_project?.AudioInDevice; }
            set
            {
                // The list drops its selection when it shows other sources (devices or apps); the
                // project keeps its device then.
                if (m_project != null && value != null)
                {
                    m_project.AudioInDevice = value;
                }
            }
        }

        public bool ShowHiddenApps
        {
            get { return m_project != null && m_project.ShowHiddenApps; }
            set
            {
                if (m_project != null)
                {
                    m_project.ShowHiddenApps = value;
                }
            }
        }

        private void project_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Devices": OnPropertyChanged(nameof(Devices)); break;
                case "AudioInDevice": OnPropertyChanged(nameof(SelectedDevice)); break;
                case "ShowHiddenApps": OnPropertyChanged(nameof(ShowHiddenApps)); break;
            }
        }
    }
}
