/*
 * Presents drive selection for either a read (source) step or a write (target) step by forwarding
 * to a matching project interface obtained from AppInfo. Setting SelectionMode keeps at most one
 * of the two project references, the source one for READ and the target one for WRITE, and clears
 * the other. Every other property then reads from or writes to that project, checking the source
 * project first. Because all bound values derive from the chosen project, the mode setter raises
 * change notices for all of them. Until SelectionMode is assigned the page holds no project, so
 * drives, selection and callbacks are null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using MusicStudio.Interop;
using MusicStudio.Interfaces;

using Ash_Lang2.Interop;

using System.Collections.ObjectModel;

using Adav2.Interop;

using static Adav2.Interop.ADAV;
using Peru;
using Adav2.Interop.Types;

namespace MusicStudio.Classes
{
    public class DriveSelectionPageContext : BaseBindingItem
    {
        #region Variables
        /// <summary>
        /// Starts as READ, but no project is fetched until the SelectionMode setter runs.
        /// </summary>
        private Types.DriveType m_selectionMode;
        private ISelectedSourceDrive m_srcProject;
        private ISelectedTargetDrive m_targetProject;
        #endregion

        #region Constructor/Destructor
        public DriveSelectionPageContext()
        {
            m_selectionMode = Types.DriveType.READ;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each get builds a new delegate bound to the active project's IsDriveOk; it is null when
        /// no project is set.
        /// </summary>
        public AdavDrive.DriveOkHandler DriveOkCheckCallback
        {
            get
            {
                if(m_srcProject != null)
                {
                    return new AdavDrive.DriveOkHandler(m_srcProject.IsDriveOk);
                }
                if(m_targetProject != null)
                {
                    return new AdavDrive.DriveOkHandler(m_targetProject.IsDriveOk);
                }
                return null;
            }
        }

        public string PageTitle
        {
            get
            {
                // Only READ gets the source title; any other mode, including WRITE, gets the
                // target title.
                if(m_selectionMode == Types.DriveType.READ)
                {
                    return Lang._("MusicStudio.Pages.DriveSelectionPage.Title.SourceDrive", "Select the source drive");
                }
                return Lang._("MusicStudio.Pages.DriveSelectionPage.Title.TargetDrive", "Select the target drive");
            }
        }

        public Types.DriveType SelectionMode
        {
            get
            {
                return m_selectionMode;
            }
            set
            {
                // Work is skipped only when the mode is unchanged and a project is already held.
                // Assigning READ right after construction therefore still fetches the project,
                // because the constructor set the mode but no project.
                if(m_selectionMode == value && HasProjectForSelectionMode)
                {
                    return;
                }
                m_selectionMode = value;
                // The project references are set before the drive loop and the notices, because
                // Drives and every notified property read them. A mode other than READ or WRITE
                // leaves both references null.
                m_srcProject = value == Types.DriveType.READ ? AppInfo.GetProjectAs<ISelectedSourceDrive>() : null;
                m_targetProject = value == Types.DriveType.WRITE ? AppInfo.GetProjectAs<ISelectedTargetDrive>() : null;
                // Drives is null without a project, so an empty collection is iterated instead and
                // the loop does nothing. Otherwise each drive is given the new mode through
                // SpeedTypeToRead.
                foreach (AdavDrive drv in Drives ?? new ObservableCollection<AdavDrive>())
                {
                    drv.SpeedTypeToRead = value;
                }
                // Each of these properties derives from the new project or mode, so each is
                // announced so that bindings refresh.
                OnPropertyChanged("Drives");
                OnPropertyChanged("HasProjectForSelectionMode");
                OnPropertyChanged("ExcludeTargetDrivesOfSourceTracks");
                OnPropertyChanged("SelectedDrive");
                OnPropertyChanged("SelectedSpeed");
                OnPropertyChanged("DriveChangedCallback");
                OnPropertyChanged("PageTitle");
                OnPropertyChanged("DriveOkCheckCallback");
            }
        }

        /// <summary>
        /// This is true once SelectionMode has found a project for its mode, and the setter's early
        /// return depends on it.
        /// </summary>
        public bool HasProjectForSelectionMode
        {
            get
            {
                if(m_srcProject != null || m_targetProject != null)
                {
                    return true;
                }
                return false;
            }
        }
        public bool ExcludeTargetDrivesOfSourceTracks
        {
            get
            {
                // True only in WRITE mode with a target project whose ExcludeDrivesOfSourceTracks
                // is set.
                if(m_selectionMode == Types.DriveType.WRITE && m_targetProject != null && m_targetProject.ExcludeDrivesOfSourceTracks)
                {
                    return true;
                }
                return false;
            }
        }
        public AdavDrive SelectedDrive
        {
            get
            {
                if(m_srcProject != null)
                {
                    return m_srcProject.SelectedSourceDrive;
                }
                if(m_targetProject != null)
                {
                    return m_targetProject.SelectedTargetDrive;
                }
                return null;
            }
            // Like the getter, this writes to the source project when one is present. It raises no
            // change notice and does nothing without a project.
            set
            {
                if (m_srcProject != null)
                {
                    m_srcProject.SelectedSourceDrive = value;
                }
                else if (m_targetProject != null)
                {
                    m_targetProject.SelectedTargetDrive = value;
                }
            }
        }

        public DriveSpeed SelectedSpeed
        {
            get
            {
                // The speed is taken from the selected drive itself, so it is null when no drive
                // is selected.
                if(m_srcProject != null && m_srcProject.SelectedSourceDrive != null)
                {
                    return m_srcProject.SelectedSourceDrive.SelectedDriveSpeed;
                }
                if (m_targetProject != null && m_targetProject.SelectedTargetDrive != null)
                {
                    return m_targetProject.SelectedTargetDrive.SelectedDriveSpeed;
                }
                return null;
            }
        }

        public DriveChangedCallback DriveChangedCallback
        {
            get
            {
                if (m_srcProject != null)
                {
                    return m_srcProject.DriveChangedCallback;
                }
                if (m_targetProject != null)
                {
                    return m_targetProject.DriveChangedCallback;
                }
                return null;
            }
            // Assigning when no project is held drops the callback silently.
            set
            {
                if (m_srcProject != null)
                {
                    m_srcProject.DriveChangedCallback = value;
                }
                else if (m_targetProject != null)
                {
                    m_targetProject.DriveChangedCallback = value;
                }
            }
        }

        public ObservableCollection<AdavDrive> Drives
        {
            get
            {
                // Designer data: four sample drives, the third with a disc and three tracks, built
                // fresh on each get.
                if (IsInDesignMode)
                {
                    ObservableCollection<AdavDrive> vResult = new ObservableCollection<AdavDrive>
                    {
                        new AdavDrive("D:", "Bla Bla Bla", 1234567890L, "Test-CD", false, true),
                        new AdavDrive("E:", "Bli Bli Bli", -1L, "Unbekannt (loading)", true, false)
                    };

                    AdavDrive drive = new AdavDrive("F:", "Dummy Device", -1L, "Audio", false, false);
                    List<MusicTrack> aMusicTrackList = new List<MusicTrack>();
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
                    track.Length = 123;
                    aMusicTrackList.Add(track);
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
                    track.Length = 234;
                    aMusicTrackList.Add(track);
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
                    track.Length = 456;
                    aMusicTrackList.Add(track);
                    drive.TrackList = aMusicTrackList;
                    drive.HasDisc = true;

                    vResult.Add(drive);
                    vResult.Add(new AdavDrive("T:", "Any drive name", 234567890L, "Test-DVD", false, false));

                    return vResult;
                }
                // Outside the designer the collection belongs to the active project, so changes
                // the project makes to it reach the page as collection change events.
                if (m_srcProject != null)
                {
                    return m_srcProject.Drives;
                }
                if (m_targetProject != null)
                {
                    return m_targetProject.Drives;
                }
                return null;
            }
        }
        #endregion
    }
}
