/*
 * Dialog for audio CD burn settings that adds a track pause to the write-mode settings its base
 * constructor sets up; the pause comes from the project and is kept rounded and within the
 * slider's range.
 */
using Adav2.Interop.Types;
using MusicStudio.Classes.Projects;
using System;
using System.Windows;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for BurnAudioCdExtendedSettingsDialog.xaml
    /// </summary>
    public partial class BurnAudioCdExtendedSettingsDialog 
    {        
        double m_fTrackPauseSeconds;

        public BurnAudioCdExtendedSettingsDialog(Window owner, BurnAudioCDProject baseProject)
            : base(owner, baseProject)
        {
            // Must run before TrackPauseSeconds is set, because the setter reads
            // TrackPauseSecondsSlider's Minimum and Maximum.
            InitializeComponent();

            if(baseProject!=null)
                TrackPauseSeconds = baseProject.TrackPauseSeconds;
            else
                TrackPauseSeconds = 0;

            ProjectWriteModeBox.Focus();
        }

        public double TrackPauseSeconds
        {
            get
            {
                return m_fTrackPauseSeconds;
            }
            set
            {             
                // Rounds to one decimal and then clamps to the slider's range, e.g. 2.34 becomes
                // 2.3, and a value past Maximum becomes Maximum.
                m_fTrackPauseSeconds = Math.Round(value,1);

                if(m_fTrackPauseSeconds < TrackPauseSecondsSlider.Minimum)
                { 
                    m_fTrackPauseSeconds = TrackPauseSecondsSlider.Minimum;
                }
                else if(m_fTrackPauseSeconds > TrackPauseSecondsSlider.Maximum)
                {
                    m_fTrackPauseSeconds = TrackPauseSecondsSlider.Maximum;
                }

                firePropertyChanged("TrackPauseSeconds");
            }
        }
    }
}
