using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Peru;

using Adav2.Interop;

using Common.Logging.Classes;

using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Dialogs;

using Ash_Lang2.Interop;
using Utils = Adav2.Interop.Utils;

namespace MusicStudio.Pages
{
	/// <summary>
	/// Interaction logic for DriveSelectionPage.xaml
	/// </summary>
	public partial class DriveSelectionPage : WizardPage
	{
		/// <summary>
		/// logger
		/// </summary>
		private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Default constructor - Needed for XAML in project template
		/// </summary>
		public DriveSelectionPage()
		{
			this.InitializeComponent();

			this.init(Types.DriveType.READ);
		}

		/// <summary>
		/// Create object
		/// </summary>
		/// <param name="mode"></param>
		public DriveSelectionPage(Types.DriveType mode)
		{
			this.InitializeComponent();

			this.init(mode);
		}

		/// <summary>
		/// Common initialization.
		/// </summary>
		/// <param name="selectionMode"></param>
		private void init(Types.DriveType selectionMode)
		{
			this.HelpTopic = Constants.HelpTopic_DriveSelectionPage;

			this.PageProperties.SelectionMode = selectionMode;
			this.PageTitle = this.PageProperties.PageTitle;

			// hide CD title grid by default
			if (!AppInfo.IsDesignMode)
			{
				// Collapsed at run time only, so the designer still shows the title row; the
				// Loaded handler shows it again for burn projects in write mode.
				this.cdTitleGrid.Visibility = Visibility.Collapsed;
			}

			// The ADAV layer must be ready before the page queries drives in OnEntered.
			AdavHelper.EnsureAdavIsInitialized();

			this.Loaded += this.DriveSelectionPage_Loaded;
		}

		/// <summary>
		/// Get current mode of this page
		/// </summary>
		public Types.DriveType Mode
		{
			get { return this.PageProperties.SelectionMode; }
		}


		/// <summary>
		/// Loaded, enable cd title for project
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void DriveSelectionPage_Loaded(object sender, RoutedEventArgs e)
		{
			// show edit title on project file selection
			if (PageProperties.SelectionMode == Types.DriveType.WRITE && AppInfo.Project is Classes.Projects.BurnFormatProject)
			{
				this.cdTitleGrid.Visibility = Visibility.Visible;	
			}
		}

		/// <summary>
		/// Triggered callback function on ADAV drive state changes (open, close)
		/// </summary>
		/// <param name="ADAVDrive"></param>
		/// <param name="nStatus"></param>
		public void DriveChangedCallbackFunc(System.IntPtr ADAVDrive, ADAV.DriveChangeStatus nStatus)
		{
			// The native handle is wrapped only to read its path and is disposed at the end of the
			// callback.
			using (Drive drive = new Drive(ADAVDrive))
			{
				// new drive selected? -> reset erase state when project for target selectio
				if (this.PageProperties.SelectionMode == Types.DriveType.WRITE && 
					AppInfo.Project is ISelectedTargetDrive)
				{
					(AppInfo.Project as ISelectedTargetDrive).Erase = false;
				}

				// get drive by path
				AdavDrive d = this.GetAdavDriveByPath(drive.Path);
				if (d != null)
				{
					// Closing a tray only marks the entry as loading, which makes CanLeavePage
					// refuse; any other status reloads the drive.
					if (nStatus == ADAV.DriveChangeStatus.kDriveCloseStart)
					{
						d.IsLoading = true;
					}
					else
					{
						// reload drive content and data
						d.TriggerReload(true);
					}
				}
			}
		}

		/// <summary>
		/// Determine AdavDrive by path
		/// </summary>
		/// <param name="sPath"></param>
		/// <returns></returns>
		private AdavDrive GetAdavDriveByPath(string sPath)
		{
			// An empty or null path never matches, which also covers a command parameter that is
			// not a string.
			if (sPath == null || sPath.Length < 1)
			{
				return null;
			}

			// for each drive
			foreach (AdavDrive drive in PageProperties.Drives)
			{
				if (drive.Path == sPath)
				{
					return drive;
				}
			}

			return null;
		}

		/// <summary>
		/// Query page if wzard can leave
		/// </summary>
		/// <param name="nextPage">true = forward, false = backwards</param>
		/// <returns></returns>
		public override bool CanLeavePage(bool nextPage)
		{
			// call baseclass method
			if (!base.CanLeavePage(nextPage))
			{
				return false;
			}

			if (!nextPage)
			{
				return true;
			}

			// get selected drive
			AdavDrive drive = PageProperties.SelectedDrive;
			if (drive == null)
			{
				MusicStudioMessagebox.ShowMessage(
					AppInfo.MainWindow,
					Lang._("MusicStudio.Messages.Information.Caption", "Information"),
					Lang._( "MusicStudio.Pages.DriveSelectionPage.Message.NoSelectedDrive.Text", "No drive selected. Please select a drive."),
					false
				);
				return false;
			}
			
			if (drive != null && drive.IsLoading)
			{
				MusicStudioMessagebox.ShowMessage(
					AppInfo.MainWindow,
					Lang._("MusicStudio.Messages.Information.Caption", "Information"),
					Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsLoading.Text", "The selected drive is currently loading. Please wait until this process is completed."),
					false
				);
				return false;
			}

			if (drive.IsSourceDriveForProjectFile)
			{
				MusicStudioMessagebox.ShowMessage(
					AppInfo.MainWindow,
					Lang._("MusicStudio.Messages.Information.Caption", "Information"),
					Lang._("MusicStudio.Pages.DriveSelectionPage.Message.IsSourceFileDrive.Text", "The selected drive contains a disc with at least one file you want to burn. Please select another disc drive or rip the disc to a hard disk before trying again."),
					false
				);
				return false;
			}

			// check disc
			if (!drive.HasDisc)
			{			
				MusicStudioMessagebox.ShowMessage(
					AppInfo.MainWindow,
					Lang._("MusicStudio.Messages.Information.Caption", "Information"),
					Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DriveIsEmpty.Text", "The drive is empty. Please insert a disc."),
					false
				);
				return false;
			}

			// check that a speed is selected
			if (drive.SelectedDriveSpeed == null)
			{
				MusicStudioMessagebox.ShowMessage(
					AppInfo.MainWindow,
					Lang._("MusicStudio.Messages.Information.Caption", "Information"),
					Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDriveSpeedSelected.Text", "No drive speed selected. Please select a drive speed."),
					false
				);
				return false;
			}

			// additional checks for write mode
			if (this.PageProperties.SelectionMode == Types.DriveType.WRITE)
			{
				// get target project
				ISelectedTargetDrive project = AppInfo.GetProjectAs<ISelectedTargetDrive>();
				Disc disc = drive.Disc;

				// unwritable? - not writable or reusable for multi session?
				if ((!disc.IsWritable && !disc.IsErasable) || (disc.IsWritable && !disc.IsEmpty && !disc.IsErasable))
				{
					MusicStudioMessagebox.ShowMessage(
						AppInfo.MainWindow,
						Lang._("MusicStudio.Messages.Information.Caption", "Information"),
						Lang._("MusicStudio.Pages.DriveSelectionPage.Message.DiscNotWritable.Text", "The disc is not writable. Please insert a writable disc."),
						false
					);
					return false;
				}

				// non-empty and erasable medium? -> ask for erase
				else if (disc.IsErasable && !disc.IsEmpty)
				{
					string sMediumType = Utils.MediumTypeToString(disc.MediumType);
					string sMessage = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.EraseMedium.Text", "Would you like to erase the %MEDIUMTYPE%?");
					sMessage = sMessage.Replace("%MEDIUMTYPE%", sMediumType);

					string sTitle = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.EraseMedium.Caption", "There is data available on the %MEDIUMTYPE%");
					sTitle = sTitle.Replace("%MEDIUMTYPE%", sMediumType);

					if (MusicStudioMessagebox.ShowMessage(
						AppInfo.MainWindow,
						sTitle,
						sMessage,
						true))
					{
						// Erase is only ever set to true here; DriveChangedCallbackFunc resets it
						// to false on any drive state change in write mode, so a disc swapped
						// after confirming must be confirmed again.
						project.Erase = true;
					}
					// clicked "No"
					else
					{
						return false;
					}
				}

				// check if medium capacity is bigger than needed size (not checked for DVD-RAM)
				if (disc.CapacityBytes <= project.DesiredSize && disc.MediumType != Adav2.Interop.Types.MediumType.DVD_RAM)
				{
					string sMediumType = Utils.MediumTypeToString(disc.MediumType);
					string sMessage = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NotEnoughSpace.Text", "There is not enough space on the %MEDIUMTYPE%.\nPlease remove some files or use a medium with more space.");
					sMessage = sMessage.Replace("%MEDIUMTYPE%", sMediumType);
					
					string sTitle = Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NotEnoughSpace.Caption", "Not enough space");

					MusicStudioMessagebox.ShowMessage(
						AppInfo.MainWindow,
						sTitle,
						sMessage,
						false
					);
					return false;
				}
			}

			// The project gets the last word only after every drive and disc check above has
			// passed.
			return AppInfo.Project.CanLeavePage(nextPage, this);
		}

		/// <summary>
		/// On enter page
		/// </summary>
		/// <param name="nextPage">true = forward, false = backwards</param>
		public override void OnEnter(bool nextPage)
		{
			base.OnEnter(nextPage);

			// check project class
			if (!this.PageProperties.HasProjectForSelectionMode)
			{
				// Entering with a project that lacks the interface needed for the selection mode
				// is treated as a programming error and aborts the wizard step.
				throw new Exception("DriveSelectionPage: Project does not implement right interface");
			}
		}

		/// <summary>
		/// On leave page
		/// </summary>
		/// <param name="nextPage">true = forward, false = backwards</param>
		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			// remove callback
			this.PageProperties.DriveChangedCallback = null;

			// Undoes the Lock and source flag set in OnEntered so drives holding project files are
			// not left locked after the page is left.
			if (this.PageProperties.ExcludeTargetDrivesOfSourceTracks)
			{
				foreach (AdavDrive drive in PageProperties.Drives)
				{
					drive.UnLock();
					drive.IsSourceDriveForProjectFile = false;
				}
			}

			// Title and drive path are stored only when moving forward; CanLeavePage has then
			// ensured a selected drive, which the lines below dereference without a check.
			if (nextPage)
			{
				// project selection mode and title bar visible
				if (this.cdTitleGrid.Visibility == Visibility.Visible)
				{
					ISelectedTargetDrive targetDrive = AppInfo.GetProjectAs<ISelectedTargetDrive>();
					if (targetDrive == null)
					{
						DriveSelectionPage.log.Warning("DriveSelectionPage: CD Title visible but ISelectedTargetDrive project missing!");
					}
					else
					{
						DriveSelectionPage.log.Info("Setting disc title: "+ this.editTitle.Text);
						targetDrive.DiscTitle = this.editTitle.Text;
					}
				}

				// store selected device
				string key = Constants.Registry_Drive_Settings.Replace(
					"%PROJECTID%", 
					AppInfo.Project.ID
				);

				if (PageProperties.SelectionMode == Types.DriveType.READ)
				{
					AppInfo.ValueStore.StoreString(
						key.Replace("%SETTING%", Constants.Registry_Drive_Setting_SelectedSource),
						this.PageProperties.SelectedDrive.Path
					);
				}
				else
				{
					AppInfo.ValueStore.StoreString(
						key.Replace("%SETTING%", Constants.Registry_Drive_Setting_SelectedTarget),
						this.PageProperties.SelectedDrive.Path
					);
				}

				DriveSelectionPage.log.Info("Selected drive: " + this.PageProperties.SelectedDrive.ToString() + " @ " + PageProperties.SelectedSpeed.ToString() + " (" + this.PageProperties.SelectionMode + ")");
			}
		}

		/// <summary>
		/// Page was entered
		/// </summary>
		/// <param name="nextPage">true = forward, false = backwards</param>
		public override void OnEntered(bool nextPage)
		{
			base.OnEntered(nextPage);

			// get current count
			int nDrives = 0;
			try
			{
				nDrives = ADAV.DriveCount;
			}
			catch (Exception e)
			{
				DriveSelectionPage.log.Exception(e);
			}

			// preselect path from last configuration
			string preselectedDrivePath = null;
			if (PageProperties.SelectedDrive != null)
			{
				preselectedDrivePath = PageProperties.SelectedDrive.Path;
			}
			else
			{
				// load stored key
				string key = Constants.Registry_Drive_Settings.Replace(
					"%PROJECTID%", 
					AppInfo.Project.ID
				);

				// load last configuration
				if (PageProperties.SelectionMode == Types.DriveType.READ)
				{
					preselectedDrivePath = AppInfo.ValueStore.LoadString(
						key.Replace("%SETTING%", Constants.Registry_Drive_Setting_SelectedSource),
						""
					);
				}
				else
				{
					preselectedDrivePath = AppInfo.ValueStore.LoadString(
						key.Replace("%SETTING%", Constants.Registry_Drive_Setting_SelectedTarget),
						""
					);
				}
			}

			// still no preselect? -> Select first drive with data
			if (string.IsNullOrEmpty(preselectedDrivePath) && nDrives > 0)
			{
				try
				{
					using (Drive d = ADAV.GetDrive(0))
					{
						preselectedDrivePath = d.Path;
					}
				}
				catch (ADAVException e)
				{
					DriveSelectionPage.log.Info("OnEntered: Error while preselecting first adav drive");
					DriveSelectionPage.log.Exception(e);
					DriveSelectionPage.log.Error(ADAV.LogText);
				}
			}


			// register callback for changes
			this.PageProperties.DriveChangedCallback = this.DriveChangedCallbackFunc;

			// iterate drives and update list view
			List<string> disallowedPaths = new List<string>();

			// determine all top folders out of selection
			if ( this.PageProperties.ExcludeTargetDrivesOfSourceTracks)
			{
				if (AppInfo.GetProjectAs<IMusicTracks>() != null)
				{
					IMusicTracks project = AppInfo.GetProjectAs<IMusicTracks>();
				
					// for each source track, determine parent folder until we reach the drive root
					foreach (MusicTrack track in project.Tracks)
					{
						Peru.Uri sourceUri = track.TempSourceURI != null ? track.TempSourceURI : track.SourceURI;
						if (sourceUri == null)
						{
							continue;
						}

						if (!sourceUri.IsFolder)
						{
							sourceUri = sourceUri.FolderURI;
						}

						// for each parent folder
						while (true)
						{
							// Climbs until the parent is null, empty or a root, leaving sourceUri
							// at the top folder below the root, not the root itself. Stopping one
							// level early keeps the root path out of the disallowed list, so not
							// every drive gets excluded.
							Peru.Uri parentFolder = sourceUri.ParentFolderURI;
					
							// drive root reached?
							if (parentFolder == null || parentFolder.IsEmpty || parentFolder.IsRoot)
							{
								// we don't go any further up to the root - because we don't want exclude all CD-Rs!
								break;
							}
							sourceUri = parentFolder;
						}

						string drive = sourceUri.ToString();
						if (!disallowedPaths.Contains(drive))
						{
							disallowedPaths.Add(drive);
						}

					}
				}
			}

			// update drives
			DriveSelectionPage.log.Info("Updating drive list");

			Types.DriveType selectionMode = PageProperties.SelectionMode;

			// drives start with 0
			for (int n = 0; n < nDrives; n++)
			{
				Drive drive = null;

				try
				{
					// query drive 
					drive = ADAV.GetDrive(n);
					DriveSelectionPage.log.Info("Drive " + drive.ToString());
					
					// drive is used first time? -> Add to drive list
					AdavDrive d = this.GetAdavDriveByPath(drive.Path);
					if (d == null)
					{
						d = new AdavDrive(
							drive,
							selectionMode,
							new AdavDrive.DriveOkHandler(PageProperties.DriveOkCheckCallback),
							true
						);
						PageProperties.Drives.Add(d);
					}
					// The wrapper from ADAV.GetDrive is disposed as soon as the AdavDrive exists;
					// setting it to null keeps the finally block from disposing it a second time.
					// The AdavDrive keeps its own BaseDrive.
					drive.Dispose();
					drive = null;

					// dereference this source drive for writing tracks?
					if (d.BaseDrive != null && disallowedPaths.Contains(d.BaseDrive.URI.ToString()))
					{
						d.IsSourceDriveForProjectFile = true;
						d.Lock();
					}
					// else -> select mode, still containing project source tracks
					else
					{
						d.IsSourceDriveForProjectFile = false;
					}

					// preselected path found?
					if (preselectedDrivePath != null && d.Path == preselectedDrivePath)
					{
						d.IsSelected = true;

						// update drive (when not updated via SelectionChanged)
						if (this.PageProperties.SelectedDrive != d)
						{
							PageProperties.SelectedDrive = d;
						}

						Debug.WriteLine("-> DriveSelectionPage: Drive reload ("+ d.Path + ") @ OnEntered");
						d.TriggerReload(true);
					}

				}
				catch (ADAVException e)
				{
					DriveSelectionPage.log.Info("OnEntered: Error while updating drive list entry");
					DriveSelectionPage.log.Exception(e);
					DriveSelectionPage.log.Error(ADAV.LogText);
				}
				catch (Exception e)
				{
					DriveSelectionPage.log.Info("OnEntered: Error while updating drive list entry");
					DriveSelectionPage.log.Exception(e);
				}
				finally
				{
					if (drive != null) drive.Dispose();
					drive = null;
				}
			}

			DriveSelectionPage.log.Info("Updating drive list -> end");

			// Get user confirmation to enable extended search
			if (nDrives == 0 && !AppInfo.ValueStore.LoadBool(Constants.Registry_Drive_Setting_ExtendedSearch, false))
			{
				string sMessage	= Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDriveFound.Text", "No drives were found. Activate extended drive search?\nYou have to restart Music Studio if you confirm this setting.");
				string sTitle	= Lang._("MusicStudio.Pages.DriveSelectionPage.Message.NoDriveFound.Caption", "No drives were found");

				if (MusicStudioMessagebox.ShowMessage(
					AppInfo.MainWindow,
					sTitle,
					sMessage,
					true))
				{
					AppInfo.ValueStore.StoreBool(Constants.Registry_Drive_Setting_ExtendedSearch, true);
					DriveSelectionPage.log.Info("-> Enabled extended search");
				}
			}
		}

		/// <summary>
		/// Selection in drive list has been chenged, update variables
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DriveListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// combobox selected indices changed -> do not react!
			if (e.OriginalSource is ComboBox)
			{
				return;
			}

			// Deselection alone keeps the previous SelectedDrive, since only added items change
			// it.
			if (e.AddedItems != null && e.AddedItems.Count > 0)
			{
				AdavDrive d = null;

				if (e.AddedItems != null && e.AddedItems.Count > 0)
				{
					d = e.AddedItems[0] as AdavDrive;

					if (d != null)
					{
						DriveSelectionPage.log.Info("Selected source drive: " + d.ToString());
					}
				}

				PageProperties.SelectedDrive = d;
			}
		}

		/// <summary>
		/// Open/close tray of drive by click on button in drive list
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OpenTrayClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			AdavDrive d = GetAdavDriveByPath(e.Parameter as string);
			// A drive holding project source files is not ejected; the user is told why.
			if (d != null && d.IsSourceDriveForProjectFile)
			{
				MusicStudioMessagebox.ShowMessage(
					AppInfo.MainWindow,
					Lang._("MusicStudio.Messages.Information.Caption", "Information"),
					Lang._("MusicStudio.Pages.DriveSelectionPage.Message.CanNotOpenSourceFileDrive.Text", "Could not eject the disc, because it contains at least one file you want to burn. Please select another disc drive or rip the disc to a hard disk before trying again."),
					false
				);
				return;
			}
		    if (d != null && d.BaseDrive != null)
		    {
			    // close?
			    if (d.IsOpen())
			    {
				    // When the tray is open but cannot be closed, nothing happens and no message
				    // is shown.
				    if (d.CanClose())
				    {
						if (false == d.CloseTray())
				        {
							MusicStudioMessagebox.ShowMessage(
								AppInfo.MainWindow,
								Lang._("MusicStudio.Messages.Information.Caption", "Information"),
								Lang._("MusicStudio.Pages.DriveSelectionPage.Message.CanNotCloseDrive.Text", "Could not close the drive. Maybe this function is not supported by the drive type."),
								false
							);
				            return;
				        }
				    }
			    }

			    // open
			    else
			    {
				    if (false == d.OpenTray())
				    {
						MusicStudioMessagebox.ShowMessage(
							AppInfo.MainWindow,
							Lang._("MusicStudio.Messages.Information.Caption", "Information"),
							Lang._("MusicStudio.Pages.DriveSelectionPage.Message.CanNotOpenDrive.Text", "Could not eject the disc. Maybe the drive is currently locked or used by another application."),
							false
						);
				    }
			    }
		    }
		}

		/// <summary>
		/// Query Open/close tray of drive by click on button in drive list
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OpenTrayClicked_CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Marks the command handled so it does not route further; the default allows every
			// eject button.
			e.Handled = true;
			e.CanExecute = true;

			// A locked source drive keeps the button enabled; the executed handler shows the
			// message once per click instead of on every command state re-evaluation.
		}
	}
}
