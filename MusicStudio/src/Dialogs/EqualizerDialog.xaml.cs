/*
 * Edits the equalizer of one track with ten band sliders and a preset list, and previews the
 * result in an embedded player. The dialog works on a clone of the given track. On load it finds
 * or adds an equalizer modifier in the clone, puts its values on the sliders and preset selection,
 * and gives the player a single-track source built from the clone. Slider moves, preset choices
 * and the first position report after each play push all ten band values to both the modifier and
 * the player. The m_IsAutoSet flag keeps slider and selection changes made by the code from
 * feeding back into these handlers. Callers read the outcome through SelectedEqualizer,
 * GetDBValues and GetPresetFilterIndex.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Controls;
using MusicStudio.Interop.Classes;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;

namespace MusicStudio.Dialogs
{
    public partial class EqualizerDialog : BaseDialog
    {
        private EqualizerFactory m_Factory = new EqualizerFactory();
        /// <summary>
        /// True while the code itself sets sliders or the preset index; the handlers do nothing
        /// while it is set.
        /// </summary>
        private bool m_IsAutoSet;
        /// <summary>
        /// Band values last taken from a preset or from the track's equalizer on load; slider moves
        /// write to the modifier's DBValues instead.
        /// </summary>
        private double[] m_aDBValues = new double[10];
        private Track m_track;
        private TrackModifierEqualizer m_selectedEqualizer;
        /// <summary>
        /// Last position reported by the player; used as the start of an equalizer modifier created
        /// on load.
        /// </summary>
        private double m_currentTimestamp;
        /// <summary>
        /// Set at construction and on each play click; the next position report pushes the slider
        /// values to the player and clears it.
        /// </summary>
        private bool m_bFirstPlay;

        public EqualizerDialog(Track track, string helpTopic) : base(helpTopic)
        {
            this.InitializeComponent();
            this.Owner = AppInfo.MainWindow;

            // All edits in this dialog go to the object returned by Clone, not to the track passed
            // in; the edited equalizer is exposed through SelectedEqualizer.
            m_track = (Track)track.Clone();

            // Raised while the slider grid and preset list are set up, so change events raised
            // during setup are ignored.
            m_IsAutoSet = true;
            m_currentTimestamp = 0;

            createEqualizerControlGrid();

            // The equalizer filter factory
            m_Factory.Init();
            PresetComboBox.DataContext = m_Factory;

            m_IsAutoSet = false;

            Player.AudioSource = null;
            Player.SetTitleAndAlbumVisibility(false);
            Player.SetTitleAndAlbum(null, null);
            Player.DoAllowTracklistNavigation = false;
            Player.DoAllowRepeatSection = false;
            Player.PlayerPosition += Player_PlayerPosition;
            Player.PlayButtonClick += Player_PlayButtonClick;

            m_bFirstPlay = true;

            this.Loaded += new RoutedEventHandler(EqualizerDialog_Loaded);
            this.Unloaded += new RoutedEventHandler(EqualizerDialog_Unloaded);
        }

        void EqualizerDialog_Loaded(object sender, RoutedEventArgs e)
        {
            int index = 0;

            // If the clone has no equalizer, a flat one (every band 0 dB) spanning the whole track
            // is created and added to it, and preset index 0 is selected. Otherwise the sliders
            // and preset list are set from the existing band values.
            m_selectedEqualizer = m_track.GetFirstTrackModifierOfType<TrackModifierEqualizer>();

            if (m_selectedEqualizer == null)
            {
                for (int i = 0; i < m_aDBValues.Length; i++)
                    m_aDBValues[i] = 0.0;

                m_selectedEqualizer = new TrackModifierEqualizer(m_aDBValues, -1);
                m_selectedEqualizer.Duration = m_track.Duration;
                m_selectedEqualizer.Timestamp = m_currentTimestamp;
                m_track.TrackModifier.Add(m_selectedEqualizer);
            }
            else
                index = updatePresetFilter(m_selectedEqualizer.DBValues);

            PresetComboBox.SelectedIndex = index;
            // Subscribing only after the initial index is set keeps that assignment from running
            // the preset handler.
            PresetComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(PresetComboBox_SelectionChanged);

            // Builds the first preview source, which also sends the current band values to the
            // player.
            updateAudioSource();
        }

        void EqualizerDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            // The source is cleared under AppInfo.PlayerLock, the same lock updateAudioSource
            // holds when it sets the source.
            Player.Stop();
            Player.ReleasePlayer();
            lock (AppInfo.PlayerLock)
                Player.AudioSource = null;
        }

        /// <summary>
        /// Puts dbValues on the ten sliders and into m_aDBValues and selects the matching preset.
        /// When FitInPresetsFilter returns a negative index, the last list entry is selected
        /// instead. dbValues must hold at least ten values, and the flag keeps the handlers from
        /// reacting meanwhile.
        /// </summary>
        private int updatePresetFilter(double[] dbValues)
        {
            this.m_IsAutoSet = true;
            
            int index = 0;
            int nPresetIndex = m_Factory.FitInPresetsFilter(dbValues);

            if (nPresetIndex >= 0)
                index = PresetComboBox.SelectedIndex = nPresetIndex;
            else
                index = PresetComboBox.SelectedIndex = PresetComboBox.Items.Count - 1;

            for (int i = 0; i < 10; i++)
            {
                double fValue = dbValues[i];
                ((EqualizeControl)EqualizerControlGrid.Children[i]).Value = fValue;
                m_aDBValues[i] = fValue;
            }

            this.m_IsAutoSet = false;

            return index;
        }

        void Player_PlayerPosition(Player sender, double fCurrentPosition, double fDuration)
        {
            if (m_bFirstPlay)
            {
                updateEqualizerBasedOnSliders(false);
                m_bFirstPlay = false;
            }

            m_currentTimestamp = fCurrentPosition;
        }

        private bool updateAudioSource()
        {
            updateEqualizerBasedOnSliders(false);
            // The track clone is serialized to tracklist XML as a one-item list and wrapped in a
            // new source. The player is stopped and given that source under the shared player
            // lock.
            MusicStudio.Interop.Classes.AudioSource source = new MusicStudio.Interop.Classes.AudioSource(TrackXmlWriter.createXmlFromTracklist(new System.Collections.Generic.List<Track> { m_track }), 44100, 2, 2);
            lock (AppInfo.PlayerLock)
            {
                Player.Stop();                
                Player.AudioSource = source;
            }
            return true;
        }

        private bool Player_PlayButtonClick(Player sender)
        {
            // Arms the next position report to resend the band values to the player.
            this.m_bFirstPlay = true;
            return true;
        }

        private void createEqualizerControlGrid()
        {
            for (int i = 0; i < 10; i++)
            {
                EqualizerControlGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                // Each control gets its band index and its own grid column, so Children[i] is band
                // i everywhere else in the dialog.
                EqualizeControl control = new EqualizeControl(i);
                control.ValueSliderChanged += new EqualizeControl.EqualizeSliderChanged(control_ValueSliderChanged);
                System.Windows.Controls.Grid.SetColumn(control, i);
                EqualizerControlGrid.Children.Add(control);
            }
        }

        private void control_ValueSliderChanged()
        {
            this.updateEqualizerBasedOnSliders(true);
        }

        /// <summary>
        /// Requires m_selectedEqualizer, which is set on load. Each slider value is rounded to one
        /// decimal (e.g. 2.46 becomes 2.5), stored in band i of the modifier, and sent to the
        /// player as a SetEqualizerValueCommand for band i. With resetPreset, the list moves to
        /// index PresetAudioToolsCount, the entry just past the presets, since hand-set values no
        /// longer match one.
        /// </summary>
        private void updateEqualizerBasedOnSliders(bool resetPreset)
        {
            if (!this.m_IsAutoSet)
            {
                for (int i = 0; i < 10; i++)
                {
                    double fDB = Math.Round(((EqualizeControl)EqualizerControlGrid.Children[i]).Value, 1);
                    m_selectedEqualizer.DBValues[i] = fDB;
                    using (SetEqualizerValueCommand cmd = new SetEqualizerValueCommand("", 0, i, fDB))
                        Player.ProcessCommand(cmd);
                }

                if (resetPreset)
                {
                    this.m_IsAutoSet = true;
                    PresetComboBox.SelectedIndex = m_Factory.PresetAudioToolsCount;
                    this.m_IsAutoSet = false;
                }
            }
        }

        private void PresetComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!this.m_IsAutoSet)
            {
                this.m_IsAutoSet = true;
                int nPresetCount = m_Factory.PresetAudioToolsCount;
                int index = PresetComboBox.SelectedIndex;

                // Indices below PresetAudioToolsCount are presets, and their band values are
                // copied to the sliders and to m_aDBValues; any other entry keeps the current
                // sliders. Either way the values are then sent to the player without changing the
                // selection again.
                if (index < nPresetCount)
                {
                    m_Factory.SetEqualizerFilter((EqualizerFactory.Preset)index);

                    int nFilterCount = m_Factory.GetFilterCount();
                    for (int i = 0; i < nFilterCount; i++)
                    {
                        double fValue = m_Factory.GetDB(i);
                        ((EqualizeControl)EqualizerControlGrid.Children[i]).Value = fValue;
                        m_aDBValues[i] = fValue;
                    }
                }

                this.m_IsAutoSet = false;

                updateEqualizerBasedOnSliders(false);
            }
        }

        /// <summary>
        /// Returns the internal array itself, so later changes in the dialog show through it.
        /// </summary>
        public double[] GetDBValues()
        {
            return m_aDBValues;
        }

        /// <summary>
        /// May be the entry past the presets when the values were set by hand or match no preset.
        /// </summary>
        public int GetPresetFilterIndex()
        {
            return PresetComboBox.SelectedIndex;
        }

        public ITrackModifier SelectedEqualizer
        {
            get { return m_selectedEqualizer; }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            AppInfo.WizardNavigation.DoClickHelp(this);
        }
    }
}
