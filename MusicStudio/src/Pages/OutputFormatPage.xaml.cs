/*
 * Wizard page where the user chooses an output filename format and target folder and previews the
 * resulting names on the tracks to be processed. The constructor builds the placeholder legend and
 * the format list, then loads the custom format and the current project's settings from a key
 * built from the project ID; OnLeave writes both back under the same key. On forward entry the
 * page refills the preview list with the checked tracks, the collection-change handler selects the
 * first one, and each selection change feeds that track to Formats for the preview. CanLeavePage
 * blocks forward navigation until a format and an existing folder are set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Common;

using System.Windows.Threading;

using MusicStudio.Classes;
using MusicStudio.Dialogs;
using MusicStudio.Pages;
using MusicStudio.Codecs;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;
using Ash_Lang2.Interop;


using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Pages
{
    /// <summary>
    ///   Interaction logic for OutputFormatPage.xaml
    /// </summary>
    public partial class OutputFormatPage : System.Windows.Controls.UserControl, IWizardPage
    {
        /// <summary>
        /// Set on each forward entry and cleared once the first preview track has been selected.
        /// Only that first add changes the selection; later adds leave the user's choice alone.
        /// </summary>
        private bool selectFirstItem = true;
        private ObservableCollection<MusicTrack> previewTracks = new ObservableCollection<MusicTrack>();
        private CustomFormatControl customFormatControl;

        public OutputFormatPage()
        {
            this.InitializeComponent();

            StackPanelPlaceholders.Children.Add(new PlaceholderControl("%ARTIST%", Lang._("MusicStudio.outputpage.placeholder.artist", "Artist")));
            StackPanelPlaceholders.Children.Add(new PlaceholderControl("%TITLE%", Lang._("MusicStudio.outputpage.placeholder.title", "Title")));
            StackPanelPlaceholders.Children.Add(new PlaceholderControl("%ALBUM%", Lang._("MusicStudio.outputpage.placeholder.album", "Album")));
            StackPanelPlaceholders.Children.Add(new PlaceholderControl("%YEAR%", Lang._("MusicStudio.outputpage.placeholder.year", "Year")));
            StackPanelPlaceholders.Children.Add(new PlaceholderControl("%TRACK%", Lang._("MusicStudio.outputpage.placeholder.track", "Track number")));
            StackPanelPlaceholders.Children.Add(new PlaceholderControl("%GENRE%", Lang._("MusicStudio.outputpage.placeholder.genre", "Genre")));
            StackPanelPlaceholders.Children.Add(new PlaceholderControl("%FORMAT%", Lang._("MusicStudio.outputpage.placeholder.format", "Format")));

            // add known formats to the listbox
            Formats.Add(new FormatControl("%ARTIST% - %TITLE%"));
            Formats.Add(new FormatControl("%TRACK%.) %ARTIST% - %TITLE%"));
            Formats.Add(new FormatControl("%TRACK%.) %ARTIST% - %TITLE% (%YEAR%)"));
            Formats.Add(new FormatControl("%FILENAME%"));

            // Kept in a field because, unlike the fixed formats, its pattern is loaded and stored
            // with the page settings.
            customFormatControl = new CustomFormatControl();
            Formats.Add(customFormatControl);

            // load selected format
            string baseID = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);

            // The custom format is loaded before the project, and Formats.Update runs after both,
            // so the list reflects the saved state.
            customFormatControl.Load(baseID);
            AppInfo.Project.Load(baseID);

            Formats.Update();

            GridView view = TrackListView.View as GridView;

            // The filename column is dropped only for the CD-ripping project; every other project
            // keeps it.
            if (AppInfo.Project is Classes.Projects.RipAudioCDProject)
            {
                // remove 'Filename' column if we are ripping an audio cd
                view.Columns.Remove(columnFilename);
            }

            if (AppInfo.Project is IOutputFormat)
            {
                IOutputFormat project = AppInfo.Project as IOutputFormat;

                if (project.SelectedFolder != null)
                {
                    // A saved folder fills the text box only if it still exists on disk. The
                    // project keeps the folder either way, and CanLeavePage checks it again later.
                    // The native URI wrapper is disposed after the check.
                    Peru.Uri folderUri = Utils.PeruUriFromString(project.SelectedFolder.ToString());
                    if (Peru.System.FolderExists(folderUri))
                    {
                        SelectedFolder.Text = Peru.Pathes.UriToNativePath(project.SelectedFolder);
                    }
                    folderUri.Dispose();
                }
            }

            if (AppInfo.Project is IMusicTracks)
            {
                // MusicTracksProject
                IMusicTracks project = AppInfo.Project as IMusicTracks;

                // The list shows previewTracks rather than the project's own list, so only checked
                // tracks appear and editing is off. The handlers are attached once here and serve
                // every later entry.
                TrackListView.Editable = false;
                TrackListView.ItemsSource = previewTracks;

                previewTracks.CollectionChanged += new NotifyCollectionChangedEventHandler(Tracks_CollectionChanged);
                TrackListView.SelectionChanged += new SelectionChangedEventHandler(TrackListView_SelectionChanged);
            }
        }

        void Tracks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (AppInfo.Project is IMusicTracks)
            {
                // MusicTracksProject
                IMusicTracks project = AppInfo.Project as IMusicTracks;

                // Example: OnEnter clears the list (count 0, nothing selected) and adds three
                // checked tracks. The first add selects track 0 and clears the flag; the next two
                // adds change nothing.
                if (selectFirstItem == true)
                {
                    if (previewTracks.Count > 0)
                    {
                        TrackListView.SelectedItem = previewTracks[0];
                        selectFirstItem = false;
                    }
                }
            }
        }

        #region IWizardPage members


        #region Properties

        /// <summary>
        /// Gets or sets the next IWizardPage.
        /// </summary>
        /// <value>The next page.</value>
        public IWizardPage Next { get; set; }

        /// <summary>
        /// Gets or sets the previous IWizardPage.
        /// </summary>
        /// <value>The prev page.</value>
        public IWizardPage Prev { get; set; }

        #endregion


        #region Methods

        /// <summary>
        /// Returns wether it is allowed to leave the page or not
        /// </summary>
        /// <param name="nextPage">wether the next page button has been pressed.</param>
        /// <returns>true if the page may be left, false if not</returns>
        public bool CanLeavePage(bool nextPage)
        {
            // Going back is always allowed, with none of the checks below.
            if (nextPage == false)
            {
                return true;
            }

            // let the project check as well
            if (AppInfo.Project.CanLeavePage(nextPage, this) == false)
            {
                return false;
            }

            if (AppInfo.Project is IOutputFormat)
            {
                IOutputFormat project = AppInfo.Project as IOutputFormat;

                // check if there is a format
                if (project.OutputFormat.Length == 0)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputFormatPage.Message.OutputFormatMissing.Text", "Please select an output format."));

                    return false;
                }

                // check if a folder has been selected
                if (project.SelectedFolder == null)
                {
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputFormatPage.Message.FolderNotValid.Text", "The specified folder is invalid."));

                    return false;
                }

                Peru.Uri selectedFolderUri = Utils.PeruUriFromString(project.SelectedFolder.ToString());

                // Existence is checked at leave time, so a folder deleted after it was selected is
                // still caught.
                if (Peru.System.FolderExists(selectedFolderUri) == false)
                {
                    selectedFolderUri.Dispose();
                    MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputFormatPage.Message.folderdoesnotexist.text", "The selected folder does not exist."));

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called when (before) the page is entered
        /// </summary>
        /// <param name="nextPage">wether the next page button has been pressed.</param>
        public void OnEnter(bool nextPage)
        {
            // Fill in filenames
            if (nextPage == true)
            {
                // Only forward entry rebuilds the preview, so coming back from a later page keeps
                // the list and its selection.
                if (AppInfo.Project is IMusicTracks)
                {
                    // MusicTracksProject
                    previewTracks.Clear();
                    selectFirstItem = true;
                    IMusicTracks project = AppInfo.Project as IMusicTracks;
                    foreach (MusicTrack track in project.Tracks)
                    {
                        if (track.IsChecked == true)
                        {
                            previewTracks.Add(track);
                        }
                    }
                }

                // By this point the collection-change handler has selected the first checked
                // track, if there is one, so the preview uses it.
                UpdateFormatPreview();
            }
        }

        /// <summary>
        /// Updates the format preview.
        /// </summary>
        private void UpdateFormatPreview()
        {
            // Update placeholders based on selected track
            MusicTrack track = TrackListView.SelectedItem as MusicTrack;
            // With no selection, the previous preview track stays in Formats.
            if (track != null)
            {
                Formats.Track = track;
            }
        }

        private void TrackListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFormatPreview();
        }

        /// <summary>
        /// Called when (before) the page is left
        /// </summary>
        /// <param name="nextPage">wether the next page button has been pressed.</param>
        public void OnLeave(bool nextPage)
        {
            // Same key as in the constructor, so the values stored here are the ones loaded next
            // time.
            string baseID = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);

            // Saving happens on every leave, in both directions, and OnLeave does no validation of
            // its own.
            AppInfo.Project.Store(baseID);

            customFormatControl.Store(baseID);
        }

        #endregion


        #endregion

        private void SelectFolderButton_Click(object sender, EventArgs e)
        {
            if (AppInfo.Project is IOutputFormat)
            {
                IOutputFormat project = AppInfo.Project as IOutputFormat;

                System.Windows.Forms.FolderBrowserDialog folderBrowser = new System.Windows.Forms.FolderBrowserDialog();

                folderBrowser.Description = Lang._("MusicStudio.pages.codecpage.dialogs.addfolder.select_folder.title", "Select Folder");

                // The dialog starts at the current folder only when that folder still exists.
                if (project.SelectedFolder != null)
                {
                    if (System.IO.Directory.Exists(Peru.Pathes.UriToNativePath(project.SelectedFolder)) == true)
                    {
                        folderBrowser.SelectedPath = Peru.Pathes.UriToNativePath(project.SelectedFolder);
                    }
                }

                if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string folder = folderBrowser.SelectedPath;
                    // The text box shows the native path; only the project receives the URI form
                    // built below.
                    SelectedFolder.Text = folder;

                    // add backslash
                    if (folder.EndsWith("\\") == false)
                    {
                        folder += @"\";
                    }

                    // add protocol
                    if (folder.StartsWith("file:///") == false)
                    {
                        folder = "file:///" + folder;
                    }

                    // replace backslashes with direct slashes
                    folder = folder.Replace(@"\", "/");

                    // create project uri
                    project.SetSelectedFolder(folder);
                }
            }
        }

        public void OnEntered(bool nextPage)
        {
            // do nothing
        }

        public string HelpTopic
        {
            get
            {
                return Constants.HelpTopic_OutputPage;
            }
        }
    }
}
