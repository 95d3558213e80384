/*
 * Binds the output-file page to the current project, which must be passed in through SetProject
 * first. The project's output filename format is read and written through IOutputFormat, and its
 * track list is exposed through IMusicTracks. The project is cast on every access, so a project
 * lacking either interface yields null values. A second, custom format lives only in this object.
 * It is loaded from and stored to AppInfo.ValueStore under a key built from a caller-supplied id,
 * and while the user types it is applied to every track's TargetFilename. In design mode the
 * properties return fixed sample values so the page can be previewed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using Peru;

namespace MusicStudio.Classes
{
    class OutputFilePageContext : BaseBindingItem
    {
        /// <summary>
        /// Held as the base interface and cast per access to IOutputFormat or IMusicTracks; null
        /// until SetProject is called.
        /// </summary>
        private Interfaces.IProject m_project = null;
        private MusicTrack m_currentTrack = null;
        /// <summary>
        /// Kept only here, not in the project; persisted through LoadCustomOutputFormat and
        /// StoreCustomOutputFormat.
        /// </summary>
        private string m_sCustomOutputFormat = "";

        /// <summary>
        /// Suffix of the resource key looked up by TrackListViewItemStyle; the default 'Output'
        /// yields the key 'MusicStudio.Style.TrackListViewItem.OutputFilePage.Output'.
        /// </summary>
        private string m_sTrackListViewStyleName = "Output";

        // ---------------------------------------------

        public OutputFilePageContext()
        {
        }

        // ---------------------------------------------

        public void SetProject(Interfaces.IProject project)
        {
            // Reference comparison: passing the same project again raises nothing.
            if(project == m_project)
                return;

            m_project = project;

            // Only the project-backed properties are refreshed; the custom format and the selected
            // track stay as they were.
            OnPropertyChanged(nameof(OutputFileFormat));
            OnPropertyChanged(nameof(Tracks));
            OnPropertyChanged(nameof(TrackListViewItemStyle));
        }

        public void TriggerUpdateForProperty(string sPropertyName)
        {
            try
            {
                // GetProperty searches the public properties of the runtime type, so only names
                // that exist on this class raise a change. A null name makes GetProperty throw,
                // and the empty catch swallows that along with any other error.
                var propInfo = GetType().GetProperty(sPropertyName);
                if(propInfo != null)
                {
                    OnPropertyChanged(sPropertyName);
                }
            }
            catch(Exception)
            {
            }
        }

        // ---------------------------------------------

        public string OutputFileFormat
        {
            get
            {
                if(IsInDesignMode)
                    return "%TRACK%.) %ARTIST% - %TITLE% (%YEAR%)";

                // Projects that do not implement IOutputFormat give null here, and the setter
                // below silently ignores writes for them.
                var format = m_project as Interfaces.IOutputFormat;
                return (format != null ? format.OutputFileFormat : null);
            }
            set
            {
                var format = m_project as Interfaces.IOutputFormat;
                if(format == null)
                    return;

                format.OutputFileFormat = value;
                // The change is raised even when the new value equals the old one.
                OnPropertyChanged(nameof(OutputFileFormat));
            }
        }

        public string CustomOutputFormat
        {
            get
            {
                if(IsInDesignMode)
                    return "%TRACK%.) %ARTIST% - %TITLE% (%YEAR%)";

                return m_sCustomOutputFormat;
            }
            set
            {
                // Plain string equality, so null and the empty string count as different values.
                if(m_sCustomOutputFormat == value)
                    return;

                m_sCustomOutputFormat = value;
                // Unlike UpdateCustomOutputFormatWhileTyping, assigning here does not regenerate
                // the tracks' target filenames.
                OnPropertyChanged(nameof(CustomOutputFormat));
            }
        }

        /// <summary>
        /// Stores the text without raising CustomOutputFormat, then rebuilds every track's
        /// TargetFilename from it; unchanged text does neither.
        /// </summary>
        public void UpdateCustomOutputFormatWhileTyping(string newValue)
        {
            if(m_sCustomOutputFormat == newValue)
                return;

            m_sCustomOutputFormat = newValue;
            UpdateFormatToTracks(newValue);
        }

        public void LoadCustomOutputFormat(string baseId)
        {
            // The '%SETTING%' placeholder in baseId is replaced by the custom-format key constant,
            // so baseId must not be null. With no stored value the default '%ARTIST% - %TITLE%' is
            // used. Assigning through the property raises the change but leaves the tracks
            // untouched.
            CustomOutputFormat = AppInfo.ValueStore.LoadString(baseId.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFormat), "%ARTIST% - %TITLE%");
        }

        public void StoreCustomOutputFormat(string baseId)
        {
            // Uses the same key derivation as LoadCustomOutputFormat so the two round-trip; a null
            // format is written as an empty string.
            AppInfo.ValueStore.StoreString(baseId.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFormat), m_sCustomOutputFormat ?? "");
        }

        // ---------------------------------------------

        public ObservableCollection<MusicTrack> Tracks
        {
            get
            {
                // Each read in design mode builds a new collection of three sample tracks, of
                // which only the first is checked.
                if(IsInDesignMode)
                {
                    ObservableCollection<MusicTrack> tracks = new ObservableCollection<MusicTrack>();
                    MusicTrack track = new MusicTrack();
                    track.Title = "Track Title 1";
                    track.Album = "Album 1";
                    track.AlbumArtist = "AlbumArtist 1";
                    track.Artist = "Artist 1";
                    track.Filename = "Filename 1";
                    track.Year = "1999";
                    track.FileSize = 123456789;
                    track.TrackNumber = "23";
                    track.Genre = "Genre 1";
                    track.IsChecked = true;
                    track.Length = 123.0;
                    tracks.Add(track);

                    track = new MusicTrack();
                    track.Title = "Track Title 2";
                    track.Album = "Album 2";
                    track.AlbumArtist = "AlbumArtist 2";
                    track.Artist = "Artist 2";
                    track.Filename = "Filename 2";
                    track.Year = "2013";
                    track.FileSize = 23456789;
                    track.TrackNumber = "14";
                    track.Genre = "Genre 2";
                    track.IsChecked = false;
                    track.Length = 234.0;
                    tracks.Add(track);

                    track = new MusicTrack();
                    track.Title = "Track Title 3";
                    track.Album = "Album 3";
                    track.AlbumArtist = "AlbumArtist 3";
                    track.Artist = "Artist 3";
                    track.Filename = "Filename 3";
                    track.Year = "1987";
                    track.FileSize = 34567890;
                    track.TrackNumber = "06";
                    track.Genre = "Genre 3";
                    track.IsChecked = false;
                    track.Length = 456.0;
                    tracks.Add(track);

                    return tracks;
                }

                var project = m_project as Interfaces.IMusicTracks;
                // Null when the project does not implement IMusicTracks.
                return (project != null ? project.Tracks : null);
            }
        }

        public void UpdateFormatToTracks(string sNewFormat)
        {
            var project = m_project as Interfaces.IMusicTracks;
            if(project == null)
                return;

            // Enumerates under the project's TracksLock, the same lock PlayerControlContext takes
            // when it counts checked tracks.
            lock(project.TracksLock)
            {
                var tracks = project.Tracks;
                // A missing or empty list returns without doing anything.
                if(tracks == null || tracks.Count <= 0)
                    return;

                foreach(var track in tracks)
                {
                    if(track == null)
                        continue;

                    // FilenameGenerator.Generate builds the name from the track's values and the
                    // format; FireItSelfChanged then lets bound rows refresh that track.
                    track.TargetFilename = FilenameGenerator.Generate(track, sNewFormat);
                    track.FireItSelfChanged();
                }
            }
        }

        public MusicTrack SelectedTrack
        {
            get
            {
                // Design mode returns the first sample track from a freshly built list.
                if(IsInDesignMode)
                    return Tracks[0];

                return m_currentTrack;
            }
            set
            {
                if(m_currentTrack == value)
                    return;

                m_currentTrack = value;
                OnPropertyChanged(nameof(SelectedTrack));
            }
        }

        public Style TrackListViewItemStyle
        {
            get
            {
                // A null or empty name yields no style.
                if(m_sTrackListViewStyleName == null || m_sTrackListViewStyleName.Length < 1)
                    return null;

                var sStyleName = "MusicStudio.Style.TrackListViewItem.OutputFilePage." + m_sTrackListViewStyleName;
                // Returns null when the key is missing from the application resources or the
                // resource is not a Style.
                return Application.Current.Resources[sStyleName] as System.Windows.Style;
            }
        }
        public void SetTrackListViewStyleTo(string sName)
        {
            // Null or empty names are ignored, so the style cannot be cleared through this method.
            if(sName == null || sName.Length <= 0)
                return;

            if(m_sTrackListViewStyleName == sName)
                return;

            this.m_sTrackListViewStyleName = sName;
            OnPropertyChanged(nameof(TrackListViewItemStyle));
        }
    }
}
