/*
 * Two wizard pages that decide where output files go. OutputPage shows a folder tree and mirrors
 * the selected tree item into PageProperties.CurrentOutputFolder. Before moving forward it checks
 * the filename, the folder and the free disk space. It loads the per-project output settings from
 * the registry when constructed and stores them whenever the page is left. OutputSelectionPage
 * turns two checkboxes into OutputPagesChangeOptions flags held by the project. When left forward
 * it resets the folder or filename format for each unchecked option; when left backward it reloads
 * the stored settings. The flag m_bDoUpdateProjectFolderOnSelect decides whether tree selection
 * events are allowed to change the project's folder.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Peru;
using Peru.FileSystems;

using Common.FilesystemTreeview;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using Uri = Peru.Uri;
using Utils = MusicStudio.Classes.Utils;
using String = System.String;

namespace MusicStudio.Pages
{
	/// <summary>
	/// Interaction logic for OutputPage.xaml
	/// </summary>
	public partial class OutputPage : MusicStudio.Classes.WizardPage, ITreeviewEventListener
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		#region local members

		/// <summary>
		/// Created in UserControl_Loaded and set to null in WizardPage_Unloaded, so every use below
		/// checks it for null first.
		/// </summary>
		private IFolderTreeControl m_FolderTreeControl;
		/// <summary>
		/// When true, tree selection changes are written to PageProperties.CurrentOutputFolder. It
		/// is set true only in OnEntered and right after the tree refresh in
		/// CreateFolderButton_Click; everywhere else it is set false.
		/// </summary>
		private bool m_bDoUpdateProjectFolderOnSelect;
		/// <summary>
		/// Enables the relative-path checkbox and its two-way sync with the project's playlist
		/// extension in OnEntered and OnLeave.
		/// </summary>
		private bool m_playlistOption;

		#endregion

		#region Constructor(s)

		/// <summary>
		/// With viewFilename false the filename grid is hidden and the folder-only title is used;
		/// with playlistOption false the relative-path checkbox is hidden.
		/// </summary>
		public OutputPage(bool playlistOption = false, bool viewFilename = true)
		{
			this.InitializeComponent();

			if (viewFilename)
			{
				PageTitle = Lang._("MusicStudio.Pages.OutputPage.Title", "Set target file and folder");
			}
			else
			{
				PageTitle = Lang._("MusicStudio.Pages.OutputFolderPage.Title", "Select the target folder");
				this.FilenameGrid.Visibility = Visibility.Collapsed;
			}

			HelpTopic = Constants.HelpTopic_OutputPage;

			m_playlistOption = playlistOption;

			// load output settings from persistent registry
			string sRegistryPath = Constants.Registry_Output_Settings;
			// The %PROJECTID% placeholder is replaced with the project ID, so each project keeps
			// its own stored output settings. OnLeave and OutputSelectionPage.OnLeave build the
			// same path.
			sRegistryPath = sRegistryPath.Replace("%PROJECTID%", AppInfo.Project.ID);
			AppInfo.Project.Load(sRegistryPath);
			// Tree selections made before the page is entered must not overwrite the loaded
			// folder.
			m_bDoUpdateProjectFolderOnSelect = false;

			PageProperties.SetProject(AppInfo.Project);

			if (!playlistOption)
			{
				AddRelativeToPlaylist.Visibility = Visibility.Collapsed;
			}
		}

		#endregion

		#region Helper

		/// <summary>
		/// Going back is allowed once the base class and the project agree. Going forward runs
		/// these checks in order: project veto, ISelectedFilename support, non-empty filename,
		/// valid and existing folder, filename characters, free space. The first check that fails
		/// shows its message and returns false. On success the filename may have been trimmed in
		/// place.
		/// </summary>
		public override bool CanLeavePage(bool nextPage)
		{
			if (base.CanLeavePage(nextPage) == false)
				return false;

			if (nextPage == false)
				return true;

			if (AppInfo.Project.CanLeavePage(nextPage, this) == false)
				return false;

			MusicStudio.Interfaces.ISelectedFilename ISelectedFilenameProject = AppInfo.GetProjectAs<MusicStudio.Interfaces.ISelectedFilename>();
			// A project that does not expose ISelectedFilename can never move forward past this
			// page.
			if (ISelectedFilenameProject == null)
				return false;

			if ((ISelectedFilenameProject.Filename == null) || (ISelectedFilenameProject.Filename.Length == 0))
			{
				MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputPage.Message.FilenameMissing.text", "Please enter a filename."));
				return false;
			}

			// check if output location is not buggy
			if ((ISelectedFilenameProject.SelectedFolder == null) || ISelectedFilenameProject.SelectedFolder.IsEmpty || (ISelectedFilenameProject.SelectedFolder.IsFolder == false))
			{
				MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputPage.Message.FolderNotValid.Text", "The specified folder is invalid."));
				return false;
			}
			if (Peru.System.FolderExists(ISelectedFilenameProject.SelectedFolder) == false)
			{
				MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputPage.Message.FolderDoesNotExist.text", "The selected folder does not exist."));
				return false;
			}

			// check if filename is not buggy
			if ((ISelectedFilenameProject.SelectedFolder.Scheme == null) || (ISelectedFilenameProject.SelectedFolder.Scheme.Length < 1) || (ISelectedFilenameProject.SelectedFolder.Scheme == "file") || (ISelectedFilenameProject.SelectedFolder.Scheme == "shellid"))
			{
				// This check runs only for an empty scheme, "file" or "shellid". Leading spaces
				// and trailing spaces or dots are removed, so "  song. " becomes "song". If
				// FixInvalidCharsInFilename would still change the trimmed name, the name is
				// rejected rather than silently repaired.
				string sCorrected = ISelectedFilenameProject.Filename.TrimStart(new char[] { ' ' }).TrimEnd(new char[] { ' ', '.' });
				if (sCorrected != Peru.System.FixInvalidCharsInFilename(sCorrected, "_"))
				{
					log.Info("Invalid filename warning: '" + sCorrected + "' (original value: '" + ISelectedFilenameProject.Filename + "').");
					string msg = Lang._("MusicStudio.Pages.OutputPage.Message.FilenameWithInvalidCharacters.text", "The file name can not contain any of the following characters:" + "\n" + " < > : \" \\ / | ? *");
					MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), msg);
					return false;
				}

				// At this point the names can differ only by the trimmed spaces and dots, so the
				// correction is stored without asking the user.
				if (ISelectedFilenameProject.Filename != sCorrected)
				{
					log.Info("Auto-corrected Filename from: '" + ISelectedFilenameProject.Filename + "' to: '" + sCorrected + "'.");
					ISelectedFilenameProject.Filename = sCorrected;
				}
			}

			// check for enough space on target folder
			string pathRoot = Peru.Pathes.UriToNativePath(ISelectedFilenameProject.SelectedFolder).Substring(0, 3);

			// pathRoot holds the first three characters of the native path, e.g. "C:\" for
			// "C:\Music\Out", and is compared with DriveInfo.Name. If no ready drive matches,
			// availableBytes stays 0.
			long availableBytes = 0;
			foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
			{
				if (drive.IsReady && drive.Name == pathRoot)
				{
					availableBytes = drive.TotalFreeSpace;
					break;
				}
			}

			// check for enough space on target location. Only done if an MusicTracksProject exists
			if (AppInfo.GetProjectAs<MusicStudio.Classes.Projects.MusicTracksProject>() != null)
			{
                // The estimate is refreshed before it is read so it matches the current track
                // selection. With availableBytes still 0, any positive estimate fails this check.
                var mtp = AppInfo.GetProjectAs<MusicStudio.Classes.Projects.MusicTracksProject>();
                mtp.updateEstimatedSize();

                long neededSpace = mtp.EstimatedSize;

                if (availableBytes < neededSpace)
				{
                    MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputPage.Message.NotEnoughSpace.text", "Your selected folder has not enough free space."));
					return false;
				}
			}

			log.Info("Selected Output location: " + ISelectedFilenameProject.SelectedFolder.ToString() + " + Filename: " + ISelectedFilenameProject.Filename);
			return true;
		}

		/// <summary>
		/// Runs in both directions. It stops tree updates, persists settings under the per-project
		/// registry path, and copies the checkbox state into the playlist extension.
		/// </summary>
		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			m_bDoUpdateProjectFolderOnSelect = false;

			// store output settings to persistent registry
			string sRegistryPath = Constants.Registry_Output_Settings;
			sRegistryPath = sRegistryPath.Replace("%PROJECTID%", AppInfo.Project.ID);
			AppInfo.Project.Store(sRegistryPath);

			// apply settings for playlist
			if (m_playlistOption)
			{
				MusicStudio.Interfaces.ISelectedPlaylistExtension IPlaylistProject = AppInfo.GetProjectAs<MusicStudio.Interfaces.ISelectedPlaylistExtension>();
				if (IPlaylistProject != null)
				{
					IPlaylistProject.PlaylistExtension.IsRelativePath = AddRelativeToPlaylist.IsChecked.Value;
				}
			}
		}

		/// <summary>
		/// Tree updates are re-enabled before the tree selection below, so selection events raised
		/// from here on reach the project folder.
		/// </summary>
		public override void OnEntered(bool nextPage)
		{
			base.OnEntered(nextPage);
			m_bDoUpdateProjectFolderOnSelect = true;

			// apply settings for playlist
			if (m_playlistOption)
			{
				MusicStudio.Interfaces.ISelectedPlaylistExtension IPlaylistProject = AppInfo.GetProjectAs<MusicStudio.Interfaces.ISelectedPlaylistExtension>();
				if (IPlaylistProject != null)
				{
					AddRelativeToPlaylist.IsChecked = IPlaylistProject.PlaylistExtension.IsRelativePath;
				}
			}

			if (nextPage)
			{
				// The filename control is refreshed only when arriving forward; returning from a
				// later page keeps what was entered.
				PageProperties.UpdateEnteredFilenameControl();
			}

			// get the selected output location
			Uri outputLocation = PageProperties.CurrentOutputFolder;

			// update the tree view
			if (m_FolderTreeControl != null)
			{
				// If there is no stored folder or the tree cannot select it, the first folder is
				// selected instead.
				if ((outputLocation == null) || (m_FolderTreeControl.SelectFolder(outputLocation) == false))
				{
					m_FolderTreeControl.SelectFirstFolder();
				}
			}
		}

		#endregion

		#region Event handler

		/// <summary>
		/// Needs a current output folder. It asks for a name in a dialog validated by
		/// inputFolderNameDlg_OnValidateInputText, combines that name with the current folder and
		/// creates the folder. Then it refreshes the tree and selects the new folder. Every failure
		/// ends in the message at the bottom.
		/// </summary>
		private void CreateFolderButton_Click(object sender, EventArgs e)
		{
			// get output root folder
			Uri rootFolder = PageProperties.CurrentOutputFolder;
			if ((rootFolder == null) || rootFolder.IsEmpty)
			{
				MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputPage.Message.SelectFolderFirst.text", "Please select a folder first."));
				return;
			}

			// input foldername
			MusicStudio.Dialogs.EnterTextDialog inputFolderNameDlg = new MusicStudio.Dialogs.EnterTextDialog(AppInfo.MainWindow, 
				Lang._("MusicStudio.Pages.OutputPage.InputFolderNameDialog.Title", "Enter the folder name"),
				Lang._("MusicStudio.Pages.OutputPage.InputFolderNameDialog.InputBoxLabel", "Please enter the name of the new folder:")
			);
			inputFolderNameDlg.OnValidateInputText += new MusicStudio.Dialogs.EnterTextDialog.ValidateInputTextHandler(inputFolderNameDlg_OnValidateInputText);
            // HandleShowModal returns a nullable bool, so both cancel and null abort here.
            if (inputFolderNameDlg.HandleShowModal() != true)
            {
                return;
            }

			#region create the new folder

			string folderName = inputFolderNameDlg.InputText;

			// create a valid folder uri
			Uri relativeNewFolder = Utils.getRelativePeruUriFromString(folderName, true);
			// A null result aborts silently because the validator already rejected such names with
			// a message.
			if (relativeNewFolder == null)
			{
				return;
			}

			bool bFolderCreated = false;
			Uri newFolder = null;
			try
			{
				// extend it to the target location
				newFolder = new Uri(PageProperties.CurrentOutputFolder, relativeNewFolder);

				// now create the folder
				if (newFolder != null)
				{
					// folderName is replaced by the full display path so the log entry and the
					// failure message show the whole location.
					folderName = Utils.PeruUriToDisplayPath(newFolder, true, true);
					Peru.System.CreateFolder(newFolder, false);
					bFolderCreated = Peru.System.FolderExists(newFolder);

					if (bFolderCreated == true)
					{
						// refresh the folder tree control
						if (m_FolderTreeControl != null)
						{
							// The refresh runs with updates off so the rebuild cannot overwrite
							// the project folder. Updates are turned back on before SelectFolder
							// so selecting the new folder does update the project.
							m_bDoUpdateProjectFolderOnSelect = false;
							m_FolderTreeControl.Refresh();
							m_bDoUpdateProjectFolderOnSelect = true;

							// select the new folder in the tree control
							m_FolderTreeControl.SelectFolder(newFolder);
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Info("OutputPage.CreateFolderButton_Click: Create folder failed" +
					"\n-> " + folderName +
					"\n-> Exception-Type: " + ex.GetType().ToString() +
					"\n-> Message: " + ex.Message
				);
			}
			finally
			{
				// Both Uris are disposed on every path, including exceptions. After an exception
				// bFolderCreated stays false, so the message below is shown.
				if (newFolder != null)
				{
					newFolder.Dispose();
					newFolder = null;
				}

				if (relativeNewFolder != null)
				{
					relativeNewFolder.Dispose();
					relativeNewFolder = null;
				}
			}

			// report a folder that could not be created
			if (bFolderCreated == false)
			{
				string msg = Lang._("MusicStudio.Pages.OutputPage.Message.FolderNotCreated.text",
					"Could not create the folder '%FOLDER%'. Do you have the permission to create folders at the selected location?");
				msg = msg.Replace("%FOLDER%", Utils.PeruUriToDisplayPath(folderName, true, true));
				MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), msg);
			}

            #endregion
		}

		/// <summary>
		/// Returning false keeps the dialog open. Through the ref parameter, inputText may be
		/// replaced with the trimmed name. The checks run in order: empty input, trimming, URI
		/// creation, invalid characters, resulting path, existing folder.
		/// </summary>
		private bool inputFolderNameDlg_OnValidateInputText(object sender, ref string inputText)
		{
			// empty input
			if (String.IsNullOrEmpty(inputText))
			{
				MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputPage.Message.MissingFolderName.text", "Please enter a folder name."));
				return false;
			}

			// cleanup and validate folder name
			string foldername = inputText.TrimStart(new char[] { ' ' }).TrimEnd(new char[] { ' ', '.' });
			// For example " Demo. " becomes "Demo". The user is told about the change, and
			// inputText is updated so the dialog returns the corrected name.
			if (foldername != inputText)
			{
				log.Info("Auto-corrected input foldername from: '" + inputText + "' to: '" + foldername + "'.");
				string msg = Lang._("MusicStudio.Message.AutoCorrectedNotAllowedCharacters.text",
					"Your input violated the naming conventions of your system. We have automatically corrected this for you." + '\n' +
					"Your input: '%INPUT%'" + '\n' +
					"Corrected value: '%CORRECTED%'"
				);
				msg = msg.Replace("%INPUT%", inputText);
				msg = msg.Replace("%CORRECTED%", foldername);
				MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), msg);
				inputText = foldername;
			}

			// create a valid folder uri
			Uri relativeNewFolder = Utils.getRelativePeruUriFromString(foldername, true);
			if (relativeNewFolder == null)
			{
				MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), Lang._("MusicStudio.Pages.OutputPage.Message.MissingFolderName.text", "Please enter a folder name."));
				return false;
			}

			// store some values in case of errors
			string newFolderName = Utils.PeruUriToString(relativeNewFolder);
			// rootFolder is used without a null check. This handler is subscribed only after
			// CreateFolderButton_Click has confirmed the folder is neither null nor empty.
			Uri rootFolder = PageProperties.CurrentOutputFolder;

			// check the path for invalid characters
			if ((rootFolder.Scheme == null) || (rootFolder.Scheme.Length < 1) || (rootFolder.Scheme == "file") || (rootFolder.Scheme == "shellid"))
			{
				// This uses the path variant of the fixer, and its message lists no slashes,
				// unlike the filename check in CanLeavePage. It applies only to an empty scheme,
				// "file" or "shellid".
				if (Peru.System.FixInvalidCharsInPath(foldername, "_", false) != foldername)
				{
					log.Info("Invalid foldername warning: '" + foldername + "' (original value: '" + inputText + "').");
					string msg = Lang._("MusicStudio.Pages.OutputPage.Message.FolderWithInvalidCharacters.text", "The folder name can not contain any of the following characters:" + "\n" + " < > : \" | ? *");
					MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), msg);
					return false;
				}
			}

			// create a valid folder uri to check the new folder details
			bool bNewFolderIsInvalid = false;
			bool bNewFolderAlreadyExists = false;
			Uri validNewFolder = null;

			try
			{
				// extend it to the target location
				validNewFolder = new Uri(rootFolder, relativeNewFolder);
				if (validNewFolder == null)
				{
					bNewFolderIsInvalid = true;
				}
				else
				{
					if (validNewFolder.IsEmpty || (validNewFolder.IsFolder == false))
					{
						bNewFolderIsInvalid = true;
						// An invalid combined Uri is reported by its raw string; a valid one by
						// its display path.
						newFolderName = validNewFolder.ToString();
					}
					else
					{
						bNewFolderIsInvalid = false;
						newFolderName = Utils.PeruUriToDisplayPath(validNewFolder, true, true);

						bNewFolderAlreadyExists = Peru.System.FolderExists(validNewFolder);
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception while combining or inspecting the Uri counts as an invalid path.
				log.Info("inputFolderNameDlg_OnValidateInputText WARNING: " + ex.Message);
				bNewFolderIsInvalid = true;
			}
			finally
			{
				if (validNewFolder != null)
				{
					validNewFolder.Dispose();
					validNewFolder = null;
				}

				if (relativeNewFolder != null)
				{
					relativeNewFolder.Dispose();
					relativeNewFolder = null;
				}
			}

			// check if the new folder is valid
			if (bNewFolderIsInvalid == true)
			{
				string msg = Lang._("MusicStudio.Pages.OutputPage.Message.InvalidPath.text",
					"Your input results in the invalid path '%FOLDER%' for the new folder. Please enter another folder name.");
				msg = msg.Replace("%FOLDER%", Utils.PeruUriToDisplayPath(newFolderName, true, true));
				MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), msg);
				return false;
			}

			// check if the new folder already exists
			if (bNewFolderAlreadyExists == true)
			{
				// An existing name is rejected, so the create step never targets a folder that is
				// already there.
				string msg = Lang._("MusicStudio.Pages.OutputPage.Message.FolderAlreadyExist.text",
					"The folder '%FOLDER%' already exists.");
				msg = msg.Replace("%FOLDER%", Utils.PeruUriToDisplayPath(newFolderName, true, true));
				MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), msg);
				return false;
			}

			return true;
		}

		#endregion

		#region implement ITreeviewEventListener

		/// <summary>
		/// Intentionally empty; only selection changes matter to this page.
		/// </summary>
		public void onTreeViewItemClicked(Common.FilesystemTreeview.TreeViewItemEx treeviewItemEx)
		{
			// called by a click event on the tree view item
		}

		/// <summary>
		/// Ignored while updates are disabled. Otherwise the item's Uri becomes the project's
		/// current output folder, and it becomes null when the item has no Uri, cannot be converted
		/// or is rejected by the playlist check.
		/// </summary>
		public void onTreeViewItemSelected(Common.FilesystemTreeview.TreeViewItemEx treeviewItemEx)
		{
			// called by a selection change event in the tree view
			if (m_bDoUpdateProjectFolderOnSelect == false)
				return;

			Uri target = treeviewItemEx.uri;
			if (target == null)
			{
				PageProperties.SelectedOutputFolder = null;
				return;
			}

			// make sure we do not get anything with schema 'shellid'
			if (target.Scheme == "shellid")
			{
				// A "shellid" Uri is converted to a file Uri. A null result clears the target. If
				// the conversion throws, the error is only logged and target keeps the shellid
				// Uri.
				using (FileSystemWin32 fsw32 = new FileSystemWin32())
				{
					if (fsw32 != null)
					{
						try
						{
							Uri fileUri = fsw32.ToFileUri(target);
							if (fileUri != null)
							{
								target = fileUri;
							}
							else
							{
								target = null;
							}
						}
						catch (Exception ex)
						{
							log.Warning("OutputPage.onTreeViewItemSelected - Error: " + ex.Message);
						}
					}
				}
			}
			
			// check for playlist
			if (AppInfo.GetProjectAs<MusicStudio.Interfaces.ISelectedPlaylistExtension>() != null &&  target != null)
			{
				// For playlist projects the folder must have the same scheme and fragment as the
				// first track's source Uri; otherwise the current folder is cleared.
				Uri source = AppInfo.GetProjectAs<MusicStudio.Interfaces.IMusicTracks>().Tracks[0].SourceURI;
				if (!source.Scheme.Equals(target.Scheme) || !source.Fragment.Equals(target.Fragment))
				{
					target = null;
				}
			}


			PageProperties.CurrentOutputFolder = target;
		}

		#endregion

		#region event handler

		/// <summary>
		/// The tree is built once per control lifetime, with updates disabled while it is
		/// constructed.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			m_bDoUpdateProjectFolderOnSelect = false;

			if (m_FolderTreeControl == null)
			{
				// display a foldertree
				m_FolderTreeControl = new FolderTreeControl(FileSystemTreeview, this, Peru.System.UserFilesFolderTypes.OutputFolders);
			}
		}

		/// <summary>
		/// Updates are disabled and the tree is dropped, so the next Loaded event builds a new one.
		/// </summary>
		private void WizardPage_Unloaded(object sender, RoutedEventArgs e)
		{
			m_bDoUpdateProjectFolderOnSelect = false;

			if (m_FolderTreeControl != null)
			{
				m_FolderTreeControl = null;
			}
		}

		#endregion
	}

	/// <summary>
	/// Interaction logic for OutputSelectionPage.xaml
	/// </summary>
	public partial class OutputSelectionPage : MusicStudio.Classes.WizardPage
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		#region constructor

		/// <summary>
		/// The title is empty. The file-move warning grid stays visible only when
		/// doShowFileMoveWarning is true.
		/// </summary>
		public OutputSelectionPage(bool doShowFileMoveWarning = false)
		{
			this.InitializeComponent();

			PageTitle = "";
			HelpTopic = Constants.HelpTopic_OutputSelectionPage;

			if (doShowFileMoveWarning == false)
			{
				// show this warning only if it is required to move already existing files to a new location   
				this.warningGrid.Visibility = Visibility.Collapsed;
			}
		}

		#endregion

		#region Helper

		/// <summary>
		/// Forward only. The selection is written into the project before the checks run, so a
		/// rejected attempt still leaves the new selection stored. When AllowKeepAllOutputSettings
		/// is false, having no box checked (KeepAll) is rejected.
		/// </summary>
		public override bool CanLeavePage(bool nextPage)
		{
			if (base.CanLeavePage(nextPage) == false)
				return false;

			if (nextPage == false)
				return true;

			// apply selection
			MusicStudio.Interfaces.IOutputPageSelection OutputPageSelectionProject = AppInfo.GetProjectAs<MusicStudio.Interfaces.IOutputPageSelection>();
			OutputPageSelectionProject.OutputPageSelection = this.Selection;

			if (OutputPageSelectionProject.AllowKeepAllOutputSettings == false)
			{
				if (this.Selection == MusicStudio.Interfaces.OutputPagesChangeOptions.KeepAll)
				{
					string msg = Lang._("MusicStudio.Pages.OutputSelectionPage.Message.NoOptionSelected.text", "No option selected. Please select at least one option.");
					MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Lang._("MusicStudio.Messages.Information.Caption", "Information"), msg);
					return false;
				}
			}

			if (AppInfo.Project.CanLeavePage(nextPage, this) == false)
				return false;

			log.Info("Selection: " + this.Selection.ToString());
			return true;
		}

		public MusicStudio.Interfaces.OutputPagesChangeOptions Selection
		{
			get
			{
				// Starts from KeepAll and ORs in one flag per checked box. Both checked gives
				// ChangeFolders|ChangeFilenames; neither checked gives exactly KeepAll, which is
				// what CanLeavePage compares against.
				MusicStudio.Interfaces.OutputPagesChangeOptions outputOption = MusicStudio.Interfaces.OutputPagesChangeOptions.KeepAll;

				if (cbChangeFolders.IsChecked == true)
				{
					outputOption |= MusicStudio.Interfaces.OutputPagesChangeOptions.ChangeFolders;
				}
				if (cbChangeFilenames.IsChecked == true)
				{
					outputOption |= MusicStudio.Interfaces.OutputPagesChangeOptions.ChangeFilenames;
				}

				return outputOption;
			}
			set
			{
				// Each checkbox shows whether its own bit is set; any other bits in value are
				// ignored.
				cbChangeFolders.IsChecked = ((value & MusicStudio.Interfaces.OutputPagesChangeOptions.ChangeFolders) != 0);
				cbChangeFilenames.IsChecked = ((value & MusicStudio.Interfaces.OutputPagesChangeOptions.ChangeFilenames) != 0);
			}

		}

		/// <summary>
		/// The wizard's real neighbours are stored here, but the Next and Prev getters return
		/// whatever OutputPageNavigationHelper picks for them.
		/// </summary>
		private Common.IWizardPage m_realPrevPage;
		private Common.IWizardPage m_realNextPage;

		public override Common.IWizardPage Next
		{
			get
			{
				return MusicStudio.Classes.OutputPageNavigationHelper.GetNextWizardPage(m_realNextPage);
			}
			set
			{
				m_realNextPage = value;
			}
		}

		public override Common.IWizardPage Prev
		{
			get
			{
				return MusicStudio.Classes.OutputPageNavigationHelper.GetPrevWizardPage(m_realPrevPage);
			}
			set
			{
				m_realPrevPage = value;
			}
		}

		/// <summary>
		/// Loads the project's current selection into the checkboxes so an earlier choice is shown
		/// again.
		/// </summary>
		public override void OnEnter(bool nextPage)
		{
			base.OnEnter(nextPage);
			MusicStudio.Interfaces.IOutputPageSelection projectOutputPageSelection = AppInfo.GetProjectAs<MusicStudio.Interfaces.IOutputPageSelection>();
			Selection = projectOutputPageSelection.OutputPageSelection;
		}

		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			// Going back reloads the output settings from the same per-project registry path that
			// OutputPage.OnLeave stores to.
			if (nextPage == false)
			{
				// restore previous settings from persistent registry
				string sRegistryPath = Constants.Registry_Output_Settings;
				sRegistryPath = sRegistryPath.Replace("%PROJECTID%", AppInfo.Project.ID);
				AppInfo.Project.Load(sRegistryPath);

				return;
			}



			MusicStudio.Interfaces.IOutputPageSelection projectOutputPageSelection = AppInfo.GetProjectAs<MusicStudio.Interfaces.IOutputPageSelection>();
			MusicStudio.Interfaces.IOutputFormat projectOutputFormat = AppInfo.GetProjectAs<MusicStudio.Interfaces.IOutputFormat>();

			// clear output folder if Selection option is not set
			if (projectOutputFormat != null)
			{
				// Going forward, an unchecked folder option clears the selected folder, and an
				// unchecked filename option resets the format to "%FILENAME%". Both are skipped
				// for projects without IOutputFormat.
				if (!projectOutputPageSelection.OutputPageSelection.HasFlag(MusicStudio.Interfaces.OutputPagesChangeOptions.ChangeFolders))
				{
					projectOutputFormat.SetSelectedFolder(null);
				}
				// set to default if ChangeFilename is not set
				if (!projectOutputPageSelection.OutputPageSelection.HasFlag(MusicStudio.Interfaces.OutputPagesChangeOptions.ChangeFilenames))
				{
					projectOutputFormat.OutputFileFormat = "%FILENAME%";
				}
			}
		}

		#endregion
	}
}
