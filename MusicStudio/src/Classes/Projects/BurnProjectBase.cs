/*
 * Provides the shared base of the burn projects. It holds the chosen target drive, the erase flag,
 * the disc title, the write mode and the list of drives the project owns. The write-mode setter
 * also derives the trackPause flag. A drive-changed callback is stored only after ADAV accepts it.
 * CleanUp unregisters the callback, clears the selection and disposes every listed drive.
 * IsDriveOk holds the general disc rules that subclasses narrow, and the extended settings dialog
 * changes only the write mode, and only when it is confirmed.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Windows;
using Adav2.Interop;
using Peru.Interop;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using Common;

namespace MusicStudio.Classes.Projects
{
    abstract public class BurnProjectBase : MusicTracksProject, IProject, ISelectedTargetDrive, ISelectedDrive, IExtendedProjectSettings
    {
        #region Members
        /// <summary>
        /// The list owns its drives: CleanUp disposes each one before emptying the list. The field
        /// is readonly, so bindings to Drives always see the same collection.
        /// </summary>
        readonly private ObservableCollection<AdavDrive> m_driveList;
        /// <summary>
        /// On by default and only readable from outside through ExcludeDrivesOfSourceTracks;
        /// subclasses may change it because it is protected.
        /// </summary>
        protected bool m_bExcludeDrivesOfSourceTracks = true;
        private ADAV.DriveChangedCallback _driveChangedCallback = null; 
        #endregion

        #region Constructor
        public BurnProjectBase():base()
        {
            this.m_driveList = new ObservableCollection<AdavDrive>();
            this.Erase = false;
            this.ProjectWriteMode = Adav2.Interop.Types.WriteModes.NOT_SET;
        }
        #endregion

        #region Cleanup
        public override void CleanUp()
        {
            base.CleanUp();
            
            // Assigning null goes through the property setter, so ADAV is asked to clear the
            // callback. If ADAV refuses, the old callback stays stored.
            this.DriveChangedCallback = null;

            this.SelectedTargetDrive = null;
            this.Erase = false;

            //clean up drives
            foreach (AdavDrive drive in m_driveList)
            {
                drive.Dispose();
            }
            m_driveList.Clear();
        }
        #endregion

        #region IProject Members
        #region ISelectedTargetDrive Members
        public AdavDrive SelectedTargetDrive { get; set; }

        public virtual long DesiredSize
        {
            // long.MaxValue puts no limit on the size; subclasses override this with their own
            // estimate.
            get { return long.MaxValue; }
            }

        #endregion

        public bool Erase { get; set; }

        public virtual string DiscTitle { get; set; }
		#endregion

        public ADAV.DriveChangedCallback DriveChangedCallback
        {
            get { return this._driveChangedCallback; }
            set
            {
                // Assigning the same delegate again does nothing. The field changes only when
                // ADAV.SetDriveChangedCallback succeeds, so the getter returns the last callback
                // that was accepted.
                if (this._driveChangedCallback != value)
                {
                    if (ADAV.SetDriveChangedCallback(value))
                    {
                        this._driveChangedCallback = value;
                    }
                }
            }
        }

        #region ISelectedDrive Members

        public ObservableCollection<AdavDrive> Drives
        {
            get { return this.m_driveList; }
        }
        public bool ExcludeDrivesOfSourceTracks
        {
            get { return this.m_bExcludeDrivesOfSourceTracks; }
        }

        #endregion

        Adav2.Interop.Types.WriteModes writeMode = Adav2.Interop.Types.WriteModes.NOT_SET;
        /// <summary>
        /// The setter is protected, so only the project or its extended settings code can change
        /// the mode, and each change updates trackPause.
        /// </summary>
        public Adav2.Interop.Types.WriteModes ProjectWriteMode 
        {
            get { return writeMode; }
            protected set
            {
                writeMode = value;
                //Handle burn speed means track pause - which is true if value = disk at once
                if (writeMode == Adav2.Interop.Types.WriteModes.ADAV_WM_WriteModeDiskAtOnce_CDROM) this.trackPause = true;
                else this.trackPause = false;
            }           
        }

        #region IProject Member

        /// <summary>
        /// Needs a drive object with a disc present. For writing, the disc must be writable or
        /// erasable, and a writable disc that already holds data must also be erasable. For
        /// example, a writable, non-empty, non-erasable disc is refused; an empty writable disc
        /// passes; an erasable disc passes either way.
        /// </summary>
        public virtual bool IsDriveOk(object driveToCheck, Types.DriveType driveMode)
        {
            AdavDrive drive = driveToCheck as AdavDrive;
            if (drive == null || !drive.HasDisc)
            {
                return false;
            }

            if (driveMode == Types.DriveType.WRITE)
            {
                if (drive.Disc == null)
                {
                    return false;
                }

                if (!drive.Disc.IsWritable && !drive.Disc.IsErasable)
                {
                    return false;
                }

                if (drive.Disc.IsWritable && !drive.Disc.IsEmpty && !drive.Disc.IsErasable)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region IExtendedProjectSettings Members

        public bool HasExtendedSettings
        {
            get { return true; }
        }

        /// <summary>
        /// Virtual so that projects with more settings can show their own dialog. Here the write
        /// mode is copied back only when the dialog returns true.
        /// </summary>
        public virtual void ShowExtendedSettingsDialog()
        {
            BurnBaseExtendedSettingsDialog dlg = new BurnBaseExtendedSettingsDialog(AppInfo.MainWindow, this);
            if (dlg.HandleShowModal())
            {
                this.ProjectWriteMode = dlg.ProjectWriteMode;
            }
        }

        #endregion
    }
}
