using System.Windows.Controls;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows;
using System;
using Ash_Lang2.Interop;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Pages
{
  public partial class OutputFilePage : WizardPage
  {
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    private Common.IWizardPage m_realPrevPage = null;
    private Common.IWizardPage m_realNextPage = null;

    /// <summary>
    /// The constructor loads the stored settings for the current project ID, so each project keeps
    /// its own naming choice across runs.
    /// </summary>
    public OutputFilePage()
    {
      InitializeComponent();

      PageTitle = Lang.@_("MusicStudio.Pages.OutputFilePage.Title", "Select the file naming");
      HelpTopic = Constants.HelpTopic_OutputFilePage;

      // Grab the output settings of the project and initialize the page data
      String sRegPath = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);
      // The custom pattern is loaded before the project settings, so it is available when OnEnter
      // decides whether the saved format is a preset or custom.
      PageProperties.LoadCustomOutputFormat(sRegPath);
      AppInfo.Project.Load(sRegPath);
      PageProperties.SetProject(AppInfo.Project);
    }

    private bool filterTrack(object obj)
    {
      MusicTrack mt = obj as MusicTrack;
      // Non-track items always pass, so only unchecked MusicTracks are hidden.
      return (mt == null || mt.IsChecked);
    }

    /// <summary>Returns if the user may leave the page.</summary>
    /// <param name="nextPage">Specifies if the user wants to go to the next or to the previous page.</param>
    /// <returns>TRUE if the user can leave the page, FALSE if the user must stay on the page.</returns>
    public override bool CanLeavePage(bool nextPage)
    {
      // The custom text is copied into OutputFileFormat before validation, because edits in the
      // box only change CustomOutputFormat and would otherwise be ignored.
      if (this.CustomFormatRadioBtn.IsChecked.Value)
      {
        this.PageProperties.OutputFileFormat = PageProperties.CustomOutputFormat;
      }

      if (base.CanLeavePage(nextPage) == false)
      {
        return false;
      }

      // Going back is always allowed, so an empty or incomplete format never traps the user on
      // this page.
      if (nextPage == false)
      {
        return true;
      }

      if (AppInfo.Project.CanLeavePage(nextPage, this) == false)
      {
        return false;
      }

      IOutputFormat outFormat = AppInfo.GetProjectAs<IOutputFormat>();
      if (outFormat != null)
      {
        // Both null and an empty string count as no format, including a custom box left blank.
        if ((outFormat.OutputFileFormat == null) || (outFormat.OutputFileFormat.Length == 0))
        {
          Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                                    Lang.@_("MusicStudio.Messages.Information.Caption",
                                                                                "Information"),
                                                    Lang.@_("MusicStudio.Pages.OutputFormatPage.Message.OutputFormatMissing.Text",
                                                                          "Please select an output format."),
                                                    false);
          return false;
        } //if (outFormat.OutputFileFormat == null)

        log.Info("Selected file format: " + outFormat.OutputFileFormat);
      } //if (outFormat != null)

      return true;
    }

    public override Common.IWizardPage Next
    {
      get
      {
        // The navigation helper decides the real next page from the stored neighbour, so the page
        // set by the wizard may be skipped or replaced.
        return OutputPageNavigationHelper.GetNextWizardPage(m_realNextPage);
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
        return OutputPageNavigationHelper.GetPrevWizardPage(m_realPrevPage);
      }
      set
      {
        m_realPrevPage = value;
      }
    }

    /// <summary>This method is called when the user enters the page.</summary>
    /// <param name="nextPage">Specifies if the user came from the next or the previous page.</param>
    public override void OnEnter(bool nextPage)
    {
      base.OnEnter(nextPage);
      if (AppInfo.GetProjectAs<RipAudioCDProject>() != null) {
        //rips only use checked tracks, so hide unchecked.
        System.Windows.Data.CollectionViewSource.GetDefaultView(TrackListView.Items).Filter = null;
        System.Windows.Data.CollectionViewSource.GetDefaultView(TrackListView.Items).Filter = filterTrack;
      }
      // The radio selection and preview are rebuilt only when coming forward, so values edited on
      // this page survive a return from a later page.
      if (nextPage == true)
      {
        /* do this here after filter is established to update display */
        PageProperties.TriggerUpdateForProperty("OutputFileFormat");
        PageProperties.TriggerUpdateForProperty("CustomOutputFormat");
        PageProperties.TriggerUpdateForProperty("Tracks");
        if (TrackListView.Items.Count > 0)
        {
          TrackListView.SelectedIndex = 0;
        }

        // Select the output file format
        string sFormat = PageProperties.OutputFileFormat;
        // The saved format is matched against the preset Tags by exact string; any other text,
        // even a preset with different spacing, is treated as custom.
        if ((string)RadionBtn1.Tag == sFormat)
        {
          RadionBtn1.IsChecked = true;
        }
        else if ((string)RadionBtn2.Tag == sFormat)
        {
          RadionBtn2.IsChecked = true;
        }
        else if ((string)RadionBtn3.Tag == sFormat)
        {
          RadionBtn3.IsChecked = true;
        }
        else if ((string)RadionBtn4.Tag == sFormat)
        {
          RadionBtn4.IsChecked = true;
        }
        else
        {
          // Format is not predefined - it's the custom format
          PageProperties.CustomOutputFormat = sFormat;
          CustomFormatRadioBtn.IsChecked = true;
        }

        // The preview is refreshed explicitly, because setting IsChecked does not raise Checked on
        // a button that is already checked.
        PageProperties.UpdateFormatToTracks(sFormat);
      }
    }

    /// <summary>This method is called when the user leaves the page.</summary>
    /// <param name="nextPage">Specifies if the user has went to the next or the previous page.</param>
    public override void OnLeave(bool nextPage)
    {
      base.OnLeave(nextPage);

      System.ComponentModel.ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(TrackListView.Items);
      if (view != null)
      {
        // The filter is removed on every leave so that other pages sharing the track collection
        // see all tracks again.
        view.Filter = null;   //remove filter imposed for rip project;
      }

      // Store the output settings
      String sRegPath = Constants.Registry_Output_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);
      AppInfo.Project.Store(sRegPath);
      PageProperties.StoreCustomOutputFormat(sRegPath);
    }

    private void AddPlaceHolderButton_Click(object sender, RoutedEventArgs e)
    {
      (sender as Button).ContextMenu.IsOpen = true;
    }
    private void AddPlaceholderButton_MenuItem_Click(object sender, RoutedEventArgs e)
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

      // Worked example: with text "AB|CD", the caret after "AB" and "CD" selected, inserting "%X%"
      // at 2 gives "AB%X%CD"; removing 2 characters at 2 + 3 drops "CD" and gives "AB%X%", so the
      // placeholder replaces the selection.
      int iInsert = CustomFormatBox.SelectionStart;
      int iInsertLen = CustomFormatBox.SelectionLength;
      int iResult = iInsert + sValue.Length;

      // Insert placeholder
      string sResult = PageProperties.CustomOutputFormat.Insert(iInsert, sValue);

      // Clear selection
      if (iInsertLen > 0)
      {
        sResult = sResult.Remove(iInsert + sValue.Length, iInsertLen);
      }

      // The new value goes through the bound property instead of the box text, so the binding and
      // the preview stay in step.
      PageProperties.CustomOutputFormat = sResult;

      // Focus textbox again
      CustomFormatBox.CaretIndex = iResult;
      CustomFormatBox.SelectionLength = 0;
      CustomFormatBox.Focus();

      // Force sample update
      PageProperties.UpdateFormatToTracks(sResult);
    }

    private void CustomFormatBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      PageProperties.UpdateCustomOutputFormatWhileTyping(CustomFormatBox.Text);
    }

    private void LockedToggleButton_Checked(object sender, RoutedEventArgs e)
    {
      Controls.LockedToggleButton lockedbtn = sender as Controls.LockedToggleButton;
      if (lockedbtn == null)
      {
        return;
      }
      String sMode = lockedbtn.Tag as String;
      if (sMode == null)
      {
        return;
      }

      // The two toggle buttons act as a pair: checking one unchecks the other, and the Tag of the
      // checked one selects the list style.
      if (sMode == "Output")
      {
        BtnOrigin.IsChecked = false;
      }
      else
      {
        BtnOutput.IsChecked = false;
      }

      PageProperties.SetTrackListViewStyleTo(sMode);
    }

    private void RadionBtn_Checked(object sender, RoutedEventArgs e)
    {
      RadioButton radioBtn = sender as RadioButton;
      if (radioBtn == null)
      {
        return;
      }

      String sFormat = radioBtn.Tag as String;
      if (sFormat == null)
      {
        return;
      }

      // CUSTOM is a marker Tag and is never stored as a format; the current custom text is used in
      // its place.
      if (sFormat != "CUSTOM")
      {
        PageProperties.OutputFileFormat = sFormat;
      }
      else if (sFormat == "CUSTOM")
      { //we are about to set CUSTOM as default - use the currently displayed CUSTOM format
        PageProperties.OutputFileFormat = PageProperties.CustomOutputFormat;
      }

      PageProperties.UpdateFormatToTracks(PageProperties.OutputFileFormat);
    }
  }
}
