using System;
using System.Windows.Controls;
using System.Windows;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Ash_Lang2.Interop;
using MusicStudio.Classes;
using MusicStudio.Interfaces;

using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace MusicStudio.Pages
{
  /// <summary>This class represents the output folder page.</summary>
  public partial class OutputFolderPage : WizardPage
  {
    /// <summary>
    /// The folder page keeps its subfolder pattern and the on/off flag in the value store under the
    /// project's settings path, next to the project's own output settings.
    /// </summary>
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    private Common.IWizardPage m_realPrevPage = null;
    private Common.IWizardPage m_realNextPage = null;


    // Places the caret at the end of the subfolder format only the first time the page is entered.
    private bool m_bDoSelectPathEndOnEnter = true;

    /// <summary>Default constructor.</summary>
    public OutputFolderPage()
    {
      InitializeComponent();

      PageTitle = Lang.@_("MusicStudio.Pages.OutputFolderPage.Title", "Select the target folder");
      HelpTopic = Constants.HelpTopic_OutputFolderPage;

      String sRegPath = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);
      // The default pattern is Artist\Album and the subfolder option defaults to off when nothing
      // is stored for this project.
      PageProperties.SubFolderFormat = AppInfo.ValueStore.LoadString(sRegPath.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFolder), @"%ARTIST%\%ALBUM%");
      PageProperties.DoCreateSubFolder = AppInfo.ValueStore.LoadBool(sRegPath.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), false);

      // Grab the output settings of the project and initialize the page data
      AppInfo.Project.Load(sRegPath);
      PageProperties.SetProject(AppInfo.Project);
    }

    /// <summary>Returns if the user may leave the page.</summary>
    /// <param name="nextPage">Specifies if the user wants to go to the next or to the previous page.</param>
    /// <returns>True if the user can leave the page, FALSE if the user must stay on the page.</returns>
    public override bool CanLeavePage(bool nextPage)
    {
      if (base.CanLeavePage(nextPage) == false)
      {
        return false;
      }

      if (nextPage == false)
      {
        return true;
      }

      if (AppInfo.Project.CanLeavePage(nextPage, this) == false)
      {
        return false;
      }

      // Validation runs only when the project supports output formats; other projects pass without
      // folder checks.
      IOutputFormat outFormat = AppInfo.GetProjectAs<IOutputFormat>();
      if (outFormat != null)
      {
        // Just update the correct CustomOutputFolder (in case user typed but didn't press Enter).
        if (PageProperties.DoCreateSubFolder)
        {
          // The subfolder is rebuilt from the pattern box here because typed text may not yet have
          // reached the project.
          outFormat.CustomSubfolder = Utils.CombineSubFolderAndFileFormatToSubPath(PageProperties.SubFolderFormat, @"");
          outFormat.updateHasOnlyOneCustomSubFolder();
        }
        else
        {
          // A subfolder taken over on an earlier pass is dropped once the box is cleared.
          outFormat.CustomSubfolder = "";
        }

        if (outFormat.SelectedFolder == null)
        {
          Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                                    Lang.@_("MusicStudio.Messages.Information.Caption",
                                                                                "Information"),
                                                    Lang.@_("MusicStudio.Pages.OutputPage.Message.FolderNotValid.Text",
                                                                          "The specified folder is invalid."), false);
          return false;
        }

        // The folder must exist already; this page never creates it.
        if (Peru.System.FolderExists(outFormat.SelectedFolder) == false)
        {
          Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                                    Lang.@_("MusicStudio.Messages.Information.Caption",
                                                                                "Information"),
                                                    Lang.@_("MusicStudio.Pages.OutputPage.Message.FolderDoesNotExist.text",
                                                                          "The selected folder does not exist."), false);
          return false;
        }

        // A null CustomSubfolder means no subfolder and skips all character checks.
        if (outFormat.CustomSubfolder != null)
        {
          string sCSF_Orig = outFormat.CustomSubfolder;
          // Backslashes become slashes before the check, so path separators are not reported as
          // invalid characters; only the remaining characters are tested.
          string sCSF_Mend = FilenameGenerator.MakeFormatFilesystemFriendly(sCSF_Orig, false);
          string sCSF_Fix = sCSF_Mend.Replace(@"\", @"/");

          // The invalid-character test applies only to local folders: an empty scheme, "file" or
          // "shellid". Other schemes accept the subfolder without this test.
          if (((outFormat.SelectedFolder.Scheme == null) ||
             (outFormat.SelectedFolder.Scheme.Length < 1) ||
             (outFormat.SelectedFolder.Scheme == "file") ||
             (outFormat.SelectedFolder.Scheme == "shellid")) &&
             (Peru.System.FixInvalidCharsInPath(sCSF_Fix) != sCSF_Fix))
          {
            log.Info("Invalid Customsubfolder warning: '" + sCSF_Fix + "' (original value: '" + sCSF_Orig + "').");
            Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                                      Lang.@_("MusicStudio.Messages.Information.Caption",
                                                                                  "Information"),
                                                      Lang.@_("MusicStudio.Pages.OutputPage.Message.FolderWithInvalidCharacters.text",
                                                                            "The folder name can not contain any of the following characters:\n < > : \" | ? *"), 
                                                      false);
            return false;
          }

          // A pattern that could be fixed automatically is replaced silently with the mended form
          // instead of blocking the user.
          if (outFormat.CustomSubfolder != sCSF_Mend)
          {
            log.Info("Auto-corrected CustomSubfolder from: '" + outFormat.CustomSubfolder + "' to: '" + sCSF_Mend + "'.");
            outFormat.CustomSubfolder = sCSF_Mend; // Update to corrected CSF value;
          }
        } //if (outFormat.CustomSubfolder != null)

        log.Info("Selected folder: " + outFormat.SelectedFolder.ToString());
        if (outFormat.CustomSubfolder != null)
        {
          log.Info("Selected subfolder: " + outFormat.CustomSubfolder);
        }
      } // if (outFormat != null)

      return true;
    }
    /// <summary>See Common.IWizardPage.</summary>
    public override Common.IWizardPage Next
    {
      get
      {
        return OutputPageNavigationHelper.GetNextWizardPage(m_realNextPage);
      }
      set
      {
        m_realNextPage = value;
      }
    }
    /// <summary>See Common.IWizardPage.</summary>
    public override Common.IWizardPage Prev
    {
      get
      {
        return OutputPageNavigationHelper.GetPrevWizardPage(m_realPrevPage);
      }
      set
      {
        m_realPrevPage = value;
      }
    }
    /// <summary>This method is called when the user enters the page.</summary>
    /// <param name="nextPage">Specifies if the user came from the next or the 
    /// previous page.</param>
    public override void OnEnter(bool nextPage)
    {
      base.OnEnter(nextPage);

      //Check and update SelectedFolder; default to the desktop.
      string sFolder = PageProperties.SelectedOutputFolder;
      // When no folder is set, the desktop is used, with a trailing separator added so that later
      // path joins produce a path under the desktop folder rather than a sibling name.
      if ((sFolder == null) || (sFolder.Length <= 0))
      {
        sFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        if ((sFolder.EndsWith(@"/") == false) &&
            (sFolder.EndsWith(@"\") == false))
        {
           sFolder += @"\";
        }
        PageProperties.SelectedOutputFolder = sFolder;
      }

      //always update for case of multiple CDs being ripped.
      PageProperties.TriggerUpdateForProperty("ProjectHasMusicTracks");

      //Check and update Subfolder.
      if (PageProperties.DoCreateSubFolder)
      {
        sFolder = PageProperties.SubFolderFormat;
        if ((sFolder == null) || (sFolder.Length <= 0))
        {
          // An empty pattern with subfolders switched on falls back to Artist\Album, the same as
          // the stored default.
          PageProperties.SubFolderFormat = System.IO.Path.Combine("%ARTIST%", @"%ALBUM%");
        }
        // Update to cover "Use CDDB info" flips.
        PageProperties.TriggerUpdateForProperty("Folders");
      }

      // The flag is cleared before the attempt, so a failure is not retried on later entries.
      if (m_bDoSelectPathEndOnEnter)
      {
        m_bDoSelectPathEndOnEnter = false;
        try
        {
          if ((SubFolderBox.Text != null) && (SubFolderBox.Text.Length > 0))
          {
            // SelectionStart is set to length minus one, so the caret lands before the last
            // character, not after it.
            SubFolderBox.SelectionStart = SubFolderBox.Text.Length - 1;
            SubFolderBox.SelectionLength = 0;
          }
        }
        catch (Exception ex)
        {
          // Any exception here is only logged, because caret placement has no effect on the
          // output.
          log.Warning("OutputFolderPage.OnEnter: " + ex.Message + " (" + ex.GetType().FullName + ")\n" + ex.StackTrace);

          if (ex.InnerException != null)
          {
            log.Warning("Inner Exception: " + ex.InnerException.Message + " (" + ex.InnerException.GetType().FullName + ")\n" + ex.InnerException.StackTrace);
          }
          // Only log and do not ask the user - this is cosmetic only
          log.Warning("OnEnter SubFolderBox value: " + ((SubFolderBox.Text != null) ? SubFolderBox.Text : "<null>"));
        }
      }
    }
    /// <summary>This method is called when the user leaves the page.</summary>
    /// <param name="nextPage">Specifies if the user has went to the next or
    /// the previous page.</param>
    public override void OnLeave(bool nextPage)
    {
      base.OnLeave(nextPage);

      // Store the output settings
      String sRegPath = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);
      AppInfo.Project.Store(sRegPath);

      AppInfo.ValueStore.StoreString(sRegPath.Replace("%SETTING%", Constants.Registry_Output_Setting_CustomFolder), PageProperties.SubFolderFormat);
      AppInfo.ValueStore.StoreBool(sRegPath.Replace("%SETTING%", Constants.Registry_Output_Setting_CreateSubfolder), PageProperties.DoCreateSubFolder);
    }

    /// <summary>Called when the selectfolder button is clicked.</summary>
    /// <param name="sender">Object that triggered the event.</param>
    /// <param name="e">See System.EventArgs.</param>
    private void SelectFolderButton_Click(object sender, EventArgs e)
    {
      IOutputFormat outFormat = AppInfo.GetProjectAs<IOutputFormat>();
      if (outFormat != null)
      {
        FolderBrowserDialog folderDlg = new FolderBrowserDialog();
        folderDlg.Description = Lang._("MusicStudio.pages.codecpage.dialogs.addfolder.select_folder.title",
                                       "Select Folder");
        if ((outFormat.SelectedFolder != null) &&
            Peru.System.FolderExists(outFormat.SelectedFolder))
        {
          // The preset path is used only for an existing folder, so the dialog never starts at a
          // missing location.
          folderDlg.SelectedPath = Peru.Pathes.UriToNativePath(outFormat.SelectedFolder);
        }

        if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          string selectedFolder = folderDlg.SelectedPath;
          // A trailing backslash is added to match the desktop default, so stored folders always
          // end in a separator.
          if (selectedFolder.EndsWith(@"\") == false)
          {
            selectedFolder += @"\";
          }
          PageProperties.SelectedOutputFolder = selectedFolder;
        }

        // The dialog is disposed after each use because it wraps a native Windows Forms dialog.
        folderDlg.Dispose();
        folderDlg = null;
      }
    }
    #region ___Subfolder building___

    /// <summary>Called when a button with a context menu is clicked.</summary>
    /// <param name="sender">Object that triggered the event.</param>
    /// <param name="e">See System.EventArgs.</param>
    private void ButtonWithContextmenu_Click(object sender, EventArgs e)
    {
      Button chooseButton = sender as Button;
      // Disabled buttons are ignored, so the menu stays closed while subfolders are off.
      if ((chooseButton == null) || (chooseButton.IsEnabled == false))
      {
        return;
      }
      chooseButton.ContextMenu.IsOpen = true;
    }
    private void PlaceholderButton_MenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      if (mi == null)
      {
        return;
      }
      String sValue = mi.Tag as String;
      doInsertInSubFolderBox(sValue);
    }
    private void doInsertInSubFolderBox(String sValue)
    {
      if ((sValue == null) || (sValue.Length < 1))
      {
        return;
      }

      // The insert arithmetic is the same as on the file page: the placeholder goes in at the
      // caret and replaces any selected text; the caret moves to just after it.
      int iInsert = SubFolderBox.SelectionStart;
      int iInsertLen = SubFolderBox.SelectionLength;
      int iResult = iInsert + sValue.Length;

      // Insert placeholder
      string sResult = PageProperties.SubFolderFormat.Insert(iInsert, sValue);

      // Clear selection
      if (iInsertLen > 0)
      {
        sResult = sResult.Remove(iInsert + sValue.Length, iInsertLen);
      }

      PageProperties.SubFolderFormat = sResult;

      // Focus textbox again
      SubFolderBox.CaretIndex = iResult;
      SubFolderBox.SelectionLength = 0;
      SubFolderBox.Focus();
    }

    /// <summary>Called when the TextBox containing the subfolder template is changed.</summary>
    /// <param name="sender">Object that triggered the event.</param>
    /// <param name="e">See TextChangedEventArgs.</param>
    private void SubFolderBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      PageProperties.UpdateSubFolderFormatWhileTyping(SubFolderBox.Text);
    }

    /// <summary>Called when the addsubfolder button is clicked.</summary>
    /// <param name="sender">Object that triggered the event.</param>
    /// <param name="e">See System.RoutedEventArgs.</param>
    private void AddSubfolderButton_Click(object sender, RoutedEventArgs e)
    {
      // A backslash adds one more folder level to the pattern.
      doInsertInSubFolderBox(@"\");
    }

    /// <summary>Called when one of the entries of the template menu is clicked.</summary>
    /// <param name="sender">Object that triggered the event.</param>
    /// <param name="e">See System.RoutedEventArgs.</param>
    private void SetTemplate_MenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      if (mi == null)
      {
        return;
      }
      String sValue = mi.Tag as String;
      if ((sValue == null) || (sValue.Length < 1))
      {
        return;
      }

      // A template replaces the whole pattern, not just the selection, and the caret is moved to
      // its end.
      PageProperties.SubFolderFormat = sValue;

      // Focus textbox again
      SubFolderBox.CaretIndex = sValue.Length;
      SubFolderBox.SelectionLength = 0;
      SubFolderBox.Focus();
    }
    #endregion
  }


}
