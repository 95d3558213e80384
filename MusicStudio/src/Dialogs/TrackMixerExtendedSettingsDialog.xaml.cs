/*
 * A dialog for mix settings that binds to itself. The constructor copies the fade,
 * intelligent-mix, speed-adjust and cue-sheet settings from a TrackMixerProject into the dialog's
 * own properties, and also copies the project's maximum fade duration to the slider. Each property
 * setter raises firePropertyChanged, the notification from NotifyPropertyChangedDialog, so bound
 * controls update. Without a project, the settings keep their defaults of false and 0. The
 * cue-sheet checkbox is collapsed when the feature flag is off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common.Logging.Classes;
using MusicStudio.Classes.Projects;


namespace MusicStudio.Dialogs
{
    public partial class TrackMixerExtendedSettingsDialog : NotifyPropertyChangedDialog
    {
        #region Constructor

        public TrackMixerExtendedSettingsDialog(Window owner, TrackMixerProject baseProject)
        {
            InitializeComponent();

            this.Owner = owner;

            m_project = baseProject;

            // Points the XAML bindings at this dialog's properties rather than at the project.
            this.DataContext = this;

            m_bDoAdjustTrackSpeeds = false;
            m_bDoCreateCueSheet = false;

            // Only the checkbox is hidden. DoCreateCueSheet is still copied from the project
            // below.
            if ( !AppInfo.Features.EnableCueSheetPlaylists )
            {
                ChkCusSheetPlaylist.Visibility = Visibility.Collapsed;
            }

            // The setters raise change notifications, so the controls bound to them show the
            // project's values.
            if ( m_project != null )
            {
                this.DoFirstFadeIn = m_project.DoFirstFadeIn;
                this.DoLastFadeOut = m_project.DoLastFadeOut;
                this.FadeDuration = m_project.FadeDuration;
                // The slider's upper bound comes from the project rather than from the XAML.
                this.FadeDurationSlider.Maximum = m_project.MaxFadeDuration;
                this.IsIntelligentMix = m_project.DoIntelligentMix;
                this.DoAdjustTrackSpeeds = m_project.DoAdjustTrackSpeeds;
                this.DoCreateCueSheet = m_project.DoCreateCueSheet;
            }
            else
            {
                this.IsIntelligentMix = false;
            }

            // Puts keyboard focus on the fade slider when the dialog opens.
            FadeDurationSlider.Focus();
        }
        #endregion

        #region Member Variables
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        TrackMixerProject m_project;
        bool m_bDoFirstFadeIn;
        bool m_bDoLastFadeOut;
        double m_fFadeDuration;
        bool m_bIsIntelligentMix;
        bool m_bDoAdjustTrackSpeeds;
        bool m_bDoCreateCueSheet;
        #endregion

        #region Member Properties
        public bool DoFirstFadeIn
        {
            get { return m_bDoFirstFadeIn; }
            set
            {
                m_bDoFirstFadeIn = value;
                firePropertyChanged("DoFirstFadeIn");
            }
        }

        public bool DoLastFadeOut
        {
            get { return m_bDoLastFadeOut; }
            set
            {
                // Raises a notification only when the value actually changes. The other setters
                // with this guard behave the same way.
                if ( m_bDoLastFadeOut == value )
                {
                    return;
                }

                m_bDoLastFadeOut = value;
                firePropertyChanged("DoLastFadeOut");
            }
        }

        public double FadeDuration
        {
            get { return m_fFadeDuration; }
            set
            {
                // Stores the duration at one decimal place, so a slider value of 3.47 is kept and
                // reported as 3.5.
                m_fFadeDuration = Math.Round(value, 1);
                firePropertyChanged("FadeDuration");
            }
        }

        public bool IsIntelligentMix
        {
            get { return m_bIsIntelligentMix; }
            set
            {
                if ( m_bIsIntelligentMix == value )
                {
                    return;
                }

                m_bIsIntelligentMix = value;
                firePropertyChanged("IsIntelligentMix");
            }
        }

        public bool DoAdjustTrackSpeeds
        {
            get { return m_bDoAdjustTrackSpeeds; }
            set
            {
                if ( m_bDoAdjustTrackSpeeds == value )
                {
                    return;
                }

                m_bDoAdjustTrackSpeeds = value;
                firePropertyChanged("DoAdjustTrackSpeeds");
            }
        }

        public bool DoCreateCueSheet
        {
            get { return m_bDoCreateCueSheet; }
            set
            {
                if ( m_bDoCreateCueSheet == value )
                {
                    return;
                }

                m_bDoCreateCueSheet = value;
                firePropertyChanged("DoCreateCueSheet");
            }
        }
        #endregion
    }
}
