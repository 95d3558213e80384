/*
 * Wraps an Adav2 Drive as a WPF-bindable item that exposes path, disc state, medium title, track
 * list, selectable speeds and icon resources, raising PropertyChanged for each. The Drive-based
 * constructor clones the given drive and starts a reload. TriggerReload runs
 * worker_ReloadWorkerDoWork on a BackgroundWorker, which reads speeds and tracks into a
 * ReloadWorkerResult. worker_ReloadWorkerCompleted then passes that result to UpdateControls,
 * which rebuilds DriveSpeeds, restores the speed selection and sets the disc fields before
 * IsLoading returns to false. Setting IsLoading to true resets the disc fields and raises
 * OnLoadingStart, and setting it to false raises OnLoadingDone. Tray and lock calls go through the
 * cloned drive, and DisposeInstance waits for a running worker, unlocks, and disposes the clone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Adav2.Interop;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Types = Adav2.Interop.Types;

namespace MusicStudio.Classes
{
	/// <summary>
	/// Each setter feeding the UI also raises PropertyChanged for the computed properties that
	/// depend on it, such as DriveIcon and DriveIconBig.
	/// </summary>
	public class AdavDrive : BaseBindingItem, IDisposable
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Input captured for the worker: the drive, whether to call Drive.Reload first, and
		/// whether read or write speeds are queried.
		/// </summary>
		protected class ReloadWorkerParameter
		{
			public Drive Drive { get; set; }
			public bool DoReloadDrive { get; set; }
			public Types.DriveType DriveTypeSpeedToLoad { get; set; }
		}

		/// <summary>
		/// Output of the worker; DriveSpeeds starts as an empty list, so UpdateControls appends at
		/// least the Auto entry whenever a result exists, while TrackList stays null when no tracks
		/// were found.
		/// </summary>
		protected class ReloadWorkerResult
		{
			public ReloadWorkerResult (string sDrivePath)
			{
				DrivePath = sDrivePath;
				DriveSpeeds = new List<double>();
				TrackList = null;
			}

			public  string       DrivePath   { get; set; }
			public  List<double> DriveSpeeds { get; protected set; }
			public  List<MusicTrack> TrackList { get; set; }
		}


		/// <summary>
		/// Asked at the end of UpdateControls whether the drive, passed as this AdavDrive, suits
		/// the given mode; the returned value becomes IsDiscOk.
		/// </summary>
		public delegate bool DriveOkHandler(
			object driveToCheck,
			Types.DriveType driveMode
		);

		public event DriveOkHandler OnDriveOkCheck;
		public event EventHandler OnLoadingStart;
		public event EventHandler OnLoadingDone;

		/// <summary>
		/// Most recently started worker; the work method clears it when finished, and both the
		/// completion handler and DisposeInstance test it for null.
		/// </summary>
		BackgroundWorker     reloadWorker;
		bool                 m_bIsLoading;
		Types.DriveType      m_speedTypeToRead;
		DriveOkHandler       m_onDriveOkCheckCallback;
		string               m_sPath;
		string               m_sName;
		long                 m_nCapacityBytes;
		string               m_sMediumTitle;
		bool                 m_bHasDisc;
		List<MusicTrack>     m_trackList;
		ObservableCollection<DriveSpeed> m_driveSpeeds;
		/// <summary>
		/// -1 means no selection; the SelectedDriveSpeedIndex setter keeps m_selectedDriveSpeed in
		/// step with it.
		/// </summary>
		int                  m_nSelectedDriveSpeedIndex = -1;
		/// <summary>
		/// Held apart from m_driveSpeeds so the previous choice is still readable after
		/// UpdateControls clears the collection.
		/// </summary>
		DriveSpeed           m_selectedDriveSpeed;
		bool                 m_bIsDiscOk;
		bool                 m_bIsSelected;
		bool                 m_bIsLocked;
		bool                 m_bIsSourceDriveForProjectFile;
		Drive                m_drive;
		bool                 m_bIsDisposed;


		public AdavDrive(
			string sPath,
			string sName,
			long nCapacityBytes,
			string sMediumTitle,
			bool bIsLoading = false,
			bool bManySpeeds = false
		)
		{
			m_sPath = sPath;
			m_sName = sName;
			m_nCapacityBytes = nCapacityBytes;
			// For this constructor a negative capacity means no disc, while zero or more counts as
			// a disc present.
			if (nCapacityBytes >= 0)
				m_bHasDisc = true;
			m_sMediumTitle = sMediumTitle;
			m_bIsLoading = bIsLoading;

			m_driveSpeeds = new ObservableCollection<DriveSpeed>();

			// Sample speeds exist only in the designer; at run time this constructor leaves
			// DriveSpeeds empty and the index at -1.
			if (IsInDesignMode)
			{
				if (bManySpeeds)
				{
					m_driveSpeeds.Add(new DriveSpeed(1,  Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(2,  Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(4,  Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(6,  Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(8,  Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(10, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(12, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(14, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(16, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(18, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(20, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(22, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(24, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(26, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(28, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(30, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(32, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(34, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(36, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(38, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(40, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(42, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(44, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(46, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(48, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(50, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(52, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(54, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(56, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(58, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(60, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(62, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(64, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(66, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(68, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(0, "Auto"));
					// The list holds 1X, 2X, then 4X to 68X in steps of 2, so index k from 2
					// upward is 2k X: index 30 is 60X, and Auto sits at index 35.
					m_nSelectedDriveSpeedIndex = 30;
				}
				else
				{
					m_driveSpeeds.Add(new DriveSpeed(1, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(2, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(4, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(8, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(16, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(24, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(32, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(48, Adav2.Interop.Types.DriveSpeedUnits.X));
					m_driveSpeeds.Add(new DriveSpeed(0, "Auto"));
					// Index 5 selects the 24X entry; Auto is index 8.
					m_nSelectedDriveSpeedIndex = 5;
				}
			}
		}


		public AdavDrive (
			Drive drive,
			Types.DriveType speedTypeToRead,
			DriveOkHandler onDriveOkCheckCallback,
			bool bMakeFullReload = false
		)
		{
			m_speedTypeToRead        = speedTypeToRead;
			// This object works on its own clone, and DisposeInstance disposes that clone, not the
			// caller's drive.
			m_drive                  = (Drive)drive.Clone();
			m_driveSpeeds            = new ObservableCollection<DriveSpeed>();

			if (m_drive == null)
				return;

			// Assigned through the property setters so bound views receive PropertyChanged.
			Path = m_drive.Path;
			Name = m_drive.Name;
			if (onDriveOkCheckCallback != null)
			{
				m_onDriveOkCheckCallback = onDriveOkCheckCallback;
				// The handler is also stored in a field so DisposeInstance can unsubscribe it.
				this.OnDriveOkCheck += m_onDriveOkCheckCallback;
			}
			// With the default false the worker skips Drive.Reload and only rereads disc data.
			TriggerReload (bMakeFullReload);
		}



		~AdavDrive ()
		{
			// The finalizer goes through the same disposal path as an explicit Dispose call.
			Dispose();
		}


		public override string ToString()
		{
			// Path and name are joined with no separator.
			return m_sPath+m_sName;
		}

		public Types.DriveType SpeedTypeToRead
		{
			get
			{
				return m_speedTypeToRead;
			}
			set
			{
				// An unchanged value starts no reload; a change rereads speeds for the new mode
				// without a full Drive.Reload.
				if (m_speedTypeToRead == value)
					return;
				m_speedTypeToRead = value;
				TriggerReload (false);
			}
		}

		public string Path
		{
			get
			{
				return m_sPath;
			}
			set
			{
				m_sPath = value;
				OnPropertyChanged ("Path");
				// DriveLetter is derived from Path, so both are notified.
				OnPropertyChanged("DriveLetter");
			}
		}


		public string Name
		{
			get
			{
				return m_sName;
			}
			set
			{
				m_sName = value;
				OnPropertyChanged ("Name");
			}
		}


		public string DriveLetter
		{
			get
			{
				if (m_sPath == null)
					return null;
				// Takes the first character of the path, e.g. a path starting "E:" yields "E".
				return m_sPath.Substring (0,1);
			}
		}


		public bool HasDisc
		{
			get
			{
				return m_bHasDisc;
			}
			set
			{
				m_bHasDisc = value;
				OnPropertyChanged("HasDisc");
				// Both icon getters branch on HasDisc.
				OnPropertyChanged("DriveIcon");
				OnPropertyChanged("DriveIconBig");
			}
		}


		public Int64 CapacityBytes
		{
			get
			{
				return m_nCapacityBytes;
			}
			set
			{
				m_nCapacityBytes = value;
				OnPropertyChanged ("CapacityBytes");
			}
		}


		/// <summary>
		/// True for any non-null list, even an empty one; after UpdateControls only non-empty lists
		/// are stored, so it then matches HasAudioTracks.
		/// </summary>
		public bool IsAudioCd
		{
			get
			{
				return m_trackList != null;
			}
		}

		public bool HasAudioTracks
		{
			get
			{
				return m_trackList != null && m_trackList.Count > 0;
			}
		}

		public List<MusicTrack> TrackList
		{
			get
			{
				return m_trackList;
			}
			set
			{
				m_trackList = value;
				OnPropertyChanged("TrackList");
				OnPropertyChanged("IsAudioCd");
				OnPropertyChanged("TracksString");
			}
		}


		public string TracksString
		{
			get
			{
				int nCount = 0;
				if (m_trackList != null)
					nCount = m_trackList.Count;
				// The singular text is used only for exactly one track; zero or a null list gives
				// "0 Tracks" through the plural template.
				if (nCount == 1)
					return Lang._("MusicStudio.AdavDrive.AudioCd.OneTrack", "1 Track");
				// With 12 tracks the default template "%COUNT% Tracks" becomes "12 Tracks".
				return Lang._("MusicStudio.AdavDrive.AudioCd.XTracks", "%COUNT% Tracks").Replace("%COUNT%", nCount.ToString());
			}
		}


		public string MediumTitle
		{
			get
			{
				// A null or empty title falls back to "Unknown" in the designer, or otherwise to
				// the library's text for MediumType.NoMedium.
				if (m_sMediumTitle == null || m_sMediumTitle.Length < 1)
				{
					if (IsInDesignMode)
						return "Unknown";
					return Adav2.Interop.Utils.MediumTypeToString(Adav2.Interop.Types.MediumType.NoMedium);
				}
				return m_sMediumTitle;
			}
			set
			{
				m_sMediumTitle = value;
				OnPropertyChanged("MediumTitle");
			}
		}


		public bool AreDriveSpeedsSelectable
		{
			get
			{
				// Speeds can't be picked while a reload is rebuilding the collection.
				if (IsLoading)
					return false;
				if (m_driveSpeeds == null || m_driveSpeeds.Count <= 0)
					return false;
				return true;
			}
		}


		public ObservableCollection<DriveSpeed> DriveSpeeds
		{
			get
			{
				return m_driveSpeeds;
			}
		}


		public int SelectedDriveSpeedIndex
		{
			get
			{
				return m_nSelectedDriveSpeedIndex;
			}
			set
			{
				m_nSelectedDriveSpeedIndex = value;
				// Any out-of-range index, including -1, clears the selection instead of throwing.
				if (m_nSelectedDriveSpeedIndex >= 0 && m_nSelectedDriveSpeedIndex < m_driveSpeeds.Count)
					m_selectedDriveSpeed = m_driveSpeeds[m_nSelectedDriveSpeedIndex];
				else  m_selectedDriveSpeed = null;
				OnPropertyChanged("SelectedDriveSpeedIndex");
				OnPropertyChanged("SelectedDriveSpeed");
			}
		}


		public DriveSpeed SelectedDriveSpeed
		{
			get
			{
				return m_selectedDriveSpeed;
			}
		}


		public bool IsLoading
		{
			get
			{
				return m_bIsLoading;
			}
			set
			{
				// Only real transitions proceed, so repeating the current value raises no events.
				if (value == m_bIsLoading)
					return;
				m_bIsLoading = value;
				if (m_bIsLoading)
				{
					// Entering the loading state resets the disc fields through their setters so
					// views show the placeholder; UpdateControls sets them again when the reload
					// finishes.
					MediumTitle  = Lang._(
						"MusicStudio.AdavDrive.MediumTitle.Loading",
						"Loading..."
					);
					HasDisc      = false;
					IsDiscOk     = false;
					TrackList    = null;
					// -1 follows the same no-disc convention the first constructor uses.
					CapacityBytes = -1;

					if (OnLoadingStart != null)
					{
						this.OnLoadingStart (this, new EventArgs());
					}
				}
				// Raised on every transition to false, whether a reload completed or a tray
				// operation failed.
				if (!m_bIsLoading && this.OnLoadingDone != null)
				{
					this.OnLoadingDone (this, new EventArgs());
				}
				OnPropertyChanged("IsLoading");
				OnPropertyChanged("AreDriveSpeedsSelectable");
				OnPropertyChanged("DriveIcon");
				OnPropertyChanged("DriveIconBig");
			}
		}


		public Drive BaseDrive
		{
			get
			{
				return m_drive;
			}
		}


		public Adav2.Interop.Disc Disc
		{
			get
			{
				// Read from the live drive on each access; null in the designer, without a drive,
				// or without a disc.
				if (IsInDesignMode || m_drive == null || (!m_drive.HasDisc))
					return null;
				return m_drive.Disc;
			}
		}

		public string TrayButtonText
		{
			get
			{
				// HasOpenTray queries the drive at read time; UpdateControls notifies both
				// properties after each reload.
				if (HasOpenTray == true)
					return Lang._("MusicStudio.button.closetray", "Close Tray");
				else  return Lang._("MusicStudio.button.opentray", "Open Tray");
			}
		}

		public string SpeedLabelText
		{
			get
			{
				return Lang._("MusicStudio.pages.driveselectionpage.label.speed", "Speed:");
			}
		}







		//
		// Selectable state
		//
		public bool IsSelected
		{
			get
			{
				return m_bIsSelected;
			}
			set
			{
				// Only a changed value notifies, and of the two icons only DriveIcon has a
				// selected variant.
				if (value != m_bIsSelected)
				{
					m_bIsSelected = value;
					OnPropertyChanged("IsSelected");
					OnPropertyChanged("DriveIcon");
				}
			}
		}


		public bool IsDiscOk
		{
			get
			{
				return m_bIsDiscOk;
			}
			// Changed only by UpdateControls after the ok-check and by IsLoading when a reload
			// starts.
			protected set
			{
				if (m_bIsDiscOk == value)
					return;
				m_bIsDiscOk = value;
				OnPropertyChanged("IsDiscOk");
				OnPropertyChanged("DriveIcon");
				OnPropertyChanged("DriveIconBig");
			}
		}


		public ImageSource DriveIcon
		{
			get
			{
				string sResource = null;

				// Loading takes precedence, then a missing disc, then the result of the ok-check.
				if (IsLoading)
					sResource = "MusicStudio.Style.DriveSelectionPage.Drive.Loading";
				else if (!HasDisc)
					sResource = "MusicStudio.Style.DriveSelectionPage.Drive.NoDisc";
				else if (IsDiscOk)
					sResource = "MusicStudio.Style.DriveSelectionPage.Drive.Ok";
				else
					sResource = "MusicStudio.Style.DriveSelectionPage.Drive.NotOk";

				if (sResource != null && sResource.Length > 0)
				{
					// For example an ok, selected drive looks up
					// "MusicStudio.Style.DriveSelectionPage.Drive.Ok.Selected".
					if (IsSelected)
						sResource = sResource + ".Selected";
					// ResourceDictionary returns null for an unknown key, so a missing resource
					// yields a null icon.
					return (ImageSource)Application.Current.Resources[sResource];
				}
				return null;
			}
		}


		public ImageSource DriveIconBig
		{
			get
			{
				string sResource = null;

				if (IsLoading)
					sResource = "MusicStudio.Style.DriveSelectionPage.BigDrive.Loading";
				else if (!HasDisc)
					sResource = "MusicStudio.Style.DriveSelectionPage.BigDrive.NoDisc";
				else if (IsDiscOk)
					sResource = "MusicStudio.Style.DriveSelectionPage.BigDrive.Ok";
				else
					sResource = "MusicStudio.Style.DriveSelectionPage.BigDrive.NotOk";

				// The big icon ignores IsSelected.
				if (sResource != null && sResource.Length > 0)
				{
					return (ImageSource)Application.Current.Resources[sResource];
				}
				return null;
			}
		}


		public bool IsLocked
		{
			get
			{
				return m_bIsLocked;
			}
			protected set
			{
				// Without a drive the request is ignored and the state stays unlocked.
				if (m_drive == null)
					return;
				if (m_bIsLocked == value)
					return;
				// Failures from Lock or Unlock are swallowed and leave m_bIsLocked unchanged, so
				// the flag reflects the last call that succeeded.
				try
				{
					if (value == true)
					{
						m_drive.Lock();
						m_bIsLocked = true;
					}
					else
					{
						m_drive.Unlock();
						m_bIsLocked = false;
					}
				}
				catch (Exception)
				{
				}
			}
		}



		public bool IsSourceDriveForProjectFile
		{
			get
			{
				return m_bIsSourceDriveForProjectFile;
			}
			set
			{
				if (m_bIsSourceDriveForProjectFile == value)
					return;
				m_bIsSourceDriveForProjectFile = value;
				OnPropertyChanged("IsSourceDriveForProjectFile");
			}
		}



		public bool Lock()
		{
			this.IsLocked = true;
			// Reads the state back, since the setter may have failed silently.
			return this.IsLocked;
		}

		public bool UnLock()
		{
			this.IsLocked = false;
			// Also true when the drive was never locked.
			return (this.IsLocked == false);
		}




		public bool OpenTray()
		{
			Drive drive = m_drive;
			// A missing drive counts as success with nothing done.
			if (drive == null)  return true;

			// The loading state is entered before ejecting so views show it during the call.
			this.IsLoading = true;
			bool bResult = false;
			try
			{
				// UnLock swallows its own failures, so a failed unlock does not stop the open
				// attempt.
				UnLock();
				drive.Open();
				bResult = true;
			}
			catch (ADAVException aex)
			{
				log.Exception (aex);
				bResult = false;
			}
			catch (Exception ex)
			{
				log.Exception (ex);
				bResult = false;
			}
			finally
			{
				drive = null;
			}
			// On success a reload without Drive.Reload runs and ends the loading state on
			// completion; on failure loading ends here.
			if (bResult)
				TriggerReload (false);
			else  this.IsLoading = false;
			return bResult;
		}


		/// <summary>
		/// Follows the same pattern as OpenTray, but with no unlock step.
		/// </summary>
		public bool CloseTray()
		{
			Drive drive = m_drive;
			if (drive == null)  return true;

			this.IsLoading = true;
			bool bResult = false;
			try
			{
				drive.Close();
				bResult = true;
			}
			catch (ADAVException aex)
			{
				log.Exception (aex);
				bResult = false;
			}
			catch (Exception ex)
			{
				log.Exception (ex);
				bResult = false;
			}
			finally
			{
				drive = null;
			}
			if (bResult)
				TriggerReload (false);
			else  this.IsLoading = false;
			return bResult;
		}




		public bool HasOpenTray
		{
			get
			{
				Drive drive = m_drive;
				if (drive == null)  return false;
				// An open tray counts only when the drive reports it can close, so a drive that
				// can't close never shows "Close Tray".
				return (drive.CanClose() && drive.IsOpen());
			}
		}
		


		public bool IsOpen()
		{
			Drive drive = m_drive;
			if (drive == null)  return false;
			return drive.IsOpen();
		}

		public bool CanClose()
		{
			Drive drive = m_drive;
			if (drive == null)  return false;
			return drive.CanClose();
		}



		public void TriggerReload (bool bReloadDrive = true)
		{
			// Takes a local copy so the drive handed to the worker is fixed even if
			// DisposeInstance clears m_drive meanwhile.
			Drive drive = m_drive;
			if (drive == null)  return;

			// Parameters are captured now; a later change of SpeedTypeToRead starts its own reload
			// instead of altering this one.
			ReloadWorkerParameter args = new ReloadWorkerParameter();
			args.DoReloadDrive       = bReloadDrive;
			args.Drive               = drive;
			args.DriveTypeSpeedToLoad = m_speedTypeToRead; 

			// Each call replaces the field with a new worker, so the work method of an earlier
			// worker no longer finds itself in the field and leaves it set.
			this.reloadWorker = new BackgroundWorker();
			this.reloadWorker.DoWork += new DoWorkEventHandler(worker_ReloadWorkerDoWork);
			this.reloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_ReloadWorkerCompleted);
			// Loading starts on the calling thread before the work runs; if already loading, no
			// second OnLoadingStart is raised.
			this.IsLoading = true;
			this.reloadWorker.RunWorkerAsync(args);
		}



		/// <summary>
		/// Runs from the completion handler; it rebuilds the speeds, restores the selection, fills
		/// the disc fields, then asks OnDriveOkCheck.
		/// </summary>
		protected void UpdateControls (ReloadWorkerResult newDriveData)
		{
			Drive drive = m_drive;
			if (drive == null)  return;

			Path = drive.Path;
			Name = drive.Name;
			m_driveSpeeds.Clear();
			// The old selection is read after Clear(), which works because m_selectedDriveSpeed is
			// a separate field and is not reset when the collection changes or loading starts.
			DriveSpeed oldDriveSpeed = this.SelectedDriveSpeed;
			int nSpeedIndex = -1;

			if (newDriveData != null && newDriveData.DriveSpeeds != null)
			{
				// Example: with 16X selected before and new speeds 8, 16 and 24, the list becomes
				// 8X, 16X, 24X, Auto and the index is 1; had 48X been selected, no match occurs
				// and the index falls to 3, Auto.
				for (int i=0; i<newDriveData.DriveSpeeds.Count; i++)
				{
					double dSpeed = newDriveData.DriveSpeeds[i];
					m_driveSpeeds.Add(
						new DriveSpeed (dSpeed, Adav2.Interop.Types.DriveSpeedUnits.X)
					);
					if (oldDriveSpeed != null)
					{
						if (
							oldDriveSpeed.Speed == dSpeed
							&& oldDriveSpeed.DriveSpeedUnits == Adav2.Interop.Types.DriveSpeedUnits.X
						)
							nSpeedIndex = m_driveSpeeds.Count() - 1;
					}
				}
				// Auto, with value 0, is always appended last when a result exists and serves as
				// the fallback selection.
				m_driveSpeeds.Add (
					new DriveSpeed (
						0,
						Lang._("MusicStudio.drivespeed.auto", "Auto")
					)
				);
				if (nSpeedIndex < 0)
					nSpeedIndex = m_driveSpeeds.Count() - 1;
			}
			// Without a result the collection stays empty, so speeds become unselectable and the
			// index below is -1.
			OnPropertyChanged("AreDriveSpeedsSelectable");

			oldDriveSpeed = null;
			// Assigning through the property sets SelectedDriveSpeed and notifies both selection
			// properties.
			this.SelectedDriveSpeedIndex = nSpeedIndex;

			if (drive.HasDisc)
			{
				Adav2.Interop.Disc disc = m_drive.Disc;
				HasDisc = true;
				this.CapacityBytes = disc.CapacityBytes;

				//Get Medium and Tracklist
				List<MusicTrack> newTrackList = (newDriveData != null)? newDriveData.TrackList: new List<MusicTrack>();
				// A null result on a drive that now has a disc also lands here, through the empty
				// list built above.
				if (newTrackList == null || newTrackList.Count <= 0)
				{
					this.TrackList = null;
					string sMediumType = Adav2.Interop.Utils.MediumTypeToString (disc.MediumType);
					// NoMedium or a missing type text both give the unknown-disc title.
					if (disc.MediumType == Adav2.Interop.Types.MediumType.NoMedium
						|| sMediumType == null || sMediumType.Length < 1)
					{
						this.MediumTitle = Lang._(
							"MusicStudio.AdavDrive.MediumTitle.UnknownDiscType",
							"Unknown disc type");
					}
					else
					{
						string sTitle = "%DISC%";
						// For example, a writable empty disc whose type text is DVD-R becomes
						// "Empty DVD-R" with the default template.
						if (disc.IsWritable)
						{
							if (disc.IsEmpty)
								sTitle = Lang._(
									"MusicStudio.AdavDrive.MediumTitle.EmptyDisc",
									"Empty %DISC%"
								);
							else  sTitle = Lang._(
									"MusicStudio.AdavDrive.MediumTitle.ErasableDisc",
									"Writable %DISC%"
								);
						}
						else
						{
							sTitle = Lang._(
								"MusicStudio.AdavDrive.MediumTitle.NotWritableDisc",
								"%DISC% (Not writable)"
							);
						}
						this.MediumTitle = sTitle.Replace("%DISC%", sMediumType);
					}
				}
				else
				{
					//Audio CD
					this.TrackList = newTrackList;
					this.MediumTitle = Lang._(
				 		"MusicStudio.AdavDrive.MediumTitle.AudioCd",
						"Audio CD"
					);
				}
			}
			else
			{
				//No disc
				HasDisc = false;
				this.TrackList = null;
				this.CapacityBytes = -1;
				// A null title makes the MediumTitle getter show the NoMedium text.
				this.MediumTitle = null;
			}
			OnPropertyChanged ("HasOpenTray");
			OnPropertyChanged ("TrayButtonText");

			// Without any subscriber a disc is never considered ok.
			if (this.OnDriveOkCheck != null)
			{
				// The wrapper itself, not the Drive, is passed as the object to check.
				this.IsDiscOk = this.OnDriveOkCheck (this, m_speedTypeToRead);
			}
			else  this.IsDiscOk = false;
		}



		//
		// Worker of reload thread
		//
		void worker_ReloadWorkerCompleted (object sender, RunWorkerCompletedEventArgs e)
		{
			// A reload started after this one is still running: its result comes later.
			if (m_bIsDisposed || this.reloadWorker != null)  return;
			if (e.Error != null)  log.Exception (e.Error);
			// Reading e.Result after a worker error would rethrow, so errors pass a null result to
			// UpdateControls instead.
			ReloadWorkerResult result = (e.Error == null)? e.Result as ReloadWorkerResult: null;
			UpdateControls (result);
			// Loading ends after UpdateControls so OnLoadingDone handlers see the new data.
			this.IsLoading = false;
		}



		/// <summary>
		/// Runs on a background thread and writes only into the ReloadWorkerResult, never into
		/// bound properties.
		/// </summary>
		void worker_ReloadWorkerDoWork (object sender, DoWorkEventArgs e)
		{
			try
			{
				ReloadWorkerParameter workerParams = e.Argument as ReloadWorkerParameter;
				// A null result stands for no disc or bad parameters; UpdateControls then leaves
				// the speeds empty.
				e.Result = null;
				if (workerParams != null && workerParams.Drive != null)
				{
					Drive drive = workerParams.Drive;
					ReloadWorkerResult result = new ReloadWorkerResult (drive.Path);

					if (workerParams.DoReloadDrive == true)
						drive.Reload();
					// Without a disc no result is produced at all.
					if (drive.HasDisc == true)
					{
						//Load speeds
						ReadOnlyCollection<double> roSpeeds = null;
						// READ asks for read speeds for the disc's medium type; WRITE asks the
						// disc only when it is writable or erasable; any other mode leaves the
						// speed list empty.
						if (workerParams.DriveTypeSpeedToLoad == Types.DriveType.READ)
							roSpeeds = drive.GetReadSpeeds (drive.Disc.MediumType, Adav2.Interop.Types.DriveSpeedUnits.X);
						else if (workerParams.DriveTypeSpeedToLoad == Types.DriveType.WRITE)
						{
							if (drive.Disc.IsWritable || drive.Disc.IsErasable)
								roSpeeds = drive.Disc.GetWriteSpeeds (Adav2.Interop.Types.DriveSpeedUnits.X);
						}
						if (roSpeeds != null && roSpeeds.Count > 0)
						{
							result.DriveSpeeds.AddRange (roSpeeds);
						}

						//Load TrackList
						List<AdavHelper.TrackOnCd> tracks = AdavHelper.GetTrackListFromDrive (this);
						// A null or empty track list leaves TrackList null in the result.
						if (tracks != null && tracks.Count > 0)
						{
							List<MusicTrack> newTrackList = new List<MusicTrack>();
							foreach (AdavHelper.TrackOnCd track in tracks)
							{
								newTrackList.Add (new MusicTrack(track));
							}
							result.TrackList = newTrackList;
						}
						e.Result = result;
					}
				}
				else
				{
					if (workerParams == null)
						log.Warning ("AdavDrive.worker_DoWork: workerParams==null");
					if (workerParams != null && workerParams.Drive == null)
						log.Warning ("AdavDrive.worker_DoWork: workerParams.Drive = null");
				}
			}
			finally
			{
				// Clearing the worker reference is what lets the wait loop in DisposeInstance stop, so
				// it is the last step of the work method, also when it throws. A reload started
				// meanwhile keeps its own reference.
				Interlocked.CompareExchange (ref this.reloadWorker, null, sender as BackgroundWorker);
			}
		}





		//
		// Dispose
		//
		[MethodImpl (MethodImplOptions.Synchronized)]
		protected void DisposeInstance()
		{
			// Synchronized on the instance, so concurrent Dispose calls run one after another.
			if (m_bIsDisposed == false)
			{
				//Wait for reloadWorker to end
				if (m_bIsLoading)
				{
					// Blocks the calling thread, polling every 50 ms, until the work method clears
					// reloadWorker.
					if (reloadWorker != null)
					{
						while (reloadWorker != null)
						{
							Thread.Sleep (50);
						}
					}
					m_bIsLoading = false;
				}

				// Unlocks through the clone before disposing it.
				UnLock();
				if (m_onDriveOkCheckCallback != null)
				{
					this.OnDriveOkCheck -= m_onDriveOkCheckCallback;
				}
				m_onDriveOkCheckCallback = null;
				if (m_drive != null)  m_drive.Dispose();
				m_drive = null;
				// DriveSpeeds becomes null afterwards; AreDriveSpeedsSelectable checks for that.
				m_driveSpeeds = null;
			}
		}

		public void Dispose()
		{
			DisposeInstance();
			// After explicit disposal the finalizer is no longer needed.
			GC.SuppressFinalize (this);
		}
	}
}
