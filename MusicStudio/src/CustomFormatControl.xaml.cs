/*
 * Lets the user turn on a custom pattern for output filenames, and shows the name it produces for
 * the current track as the checkbox caption. The text box stays disabled until the box is checked.
 * Each edit of the text and each track change builds the preview again through FilenameGenerator.
 * The pattern is read from and written to the value store under a %SETTING%-templated key, and the
 * checkbox's Checked event is passed on to this control's listeners.
 */
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using Common.Logging.Interfaces;
using System;
using Common.Logging.Classes;
using MusicStudio;
using MusicStudio.Interfaces;
using MusicStudio.Classes;

namespace MusicStudio
{
    public partial class CustomFormatControl : UserControl, IOutputFormatControl
    {
        MusicTrack track = null;
        public event RoutedEventHandler Checked;
        public CustomFormatControl()
        {
            InitializeComponent();
            FormatText.IsEnabled = false;
            FormatCheckBox.Checked += new RoutedEventHandler(FormatCheckBox_Checked);
            FormatCheckBox.Unchecked += new RoutedEventHandler(FormatCheckBox_Unchecked);
            FormatText.TextChanged += new TextChangedEventHandler(FormatText_TextChanged);
            FormatText.DataContext = AppInfo.Project;

        }

        public void Load(string baseID)
        {
            // When nothing is stored, the pattern defaults to artist and title placeholders.
            // Setting Text raises TextChanged, so the preview refreshes.
            FormatText.Text = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFormat), "%ARTIST% - %TITLE%");
        }

        public void Store(string baseID)
        {
            if (FormatText != null)
            {
                AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFormat), FormatText.Text);
            }
        }

        private void FormatCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            FormatText.IsEnabled = false;
        }
        private void updatePreview()
        {
            // With no track there is nothing to preview, so the caption is cleared.
            if (track != null)
            {
                FormatCheckBox.Content = MusicStudio.Classes.FilenameGenerator.Generate(track, FormatText.Text);
            }
            else
            {
                FormatCheckBox.Content = "";
            }
        }
        private void FormatText_TextChanged(object sender, TextChangedEventArgs e)
        {
            updatePreview();
        }
        private void FormatCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Listeners are told about the check before the text box is enabled.
            if (Checked != null)
            {
                Checked(this, e);
            }
            FormatText.IsEnabled = true;
        }

        public string OutputFormat
        {
            get
            {
                return FormatText.Text;
            }
        }

        public bool IsChecked
        {
            get
            {
                // An indeterminate (null) state counts as unchecked.
                return FormatCheckBox.IsChecked.GetValueOrDefault() == true;
            }
            set
            {
                // Setting true also raises the checkbox's Checked event, and through it this
                // control's Checked event. The explicit IsEnabled covers the false case as well.
                FormatCheckBox.IsChecked = value;
                FormatText.IsEnabled = value;
            }
        }

        public MusicTrack Track
        {
            get { return track; }
            set { track = value; updatePreview(); }
        }
    }
}
