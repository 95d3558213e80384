/*
 * Searches the web for cover art with a chosen provider, then waits for the user to drop an image.
 * Pressing the mouse on a provider row saves the query and queues the work on the dispatcher. The
 * work opens the provider's search in the default browser and shows a nested drop dialog. If the
 * browser fails, a message is shown and this dialog stays open. Otherwise the drop result sets
 * DialogResult and Result, and the dialog closes itself. CoverUriString then returns the dropped
 * image's URI only when Result is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common.Logging.Interfaces;

using Ash_Lang2.Interop;

using MusicStudio.Classes;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for DragDropCoverSearchDialog.xaml
    /// </summary>
    public partial class DragDropCoverSearchDialog : BaseDialog, Interfaces.ICoverSearchDialog
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public DragDropCoverSearchDialog(Window owner, String initialSearchString)
            : base(Constants.HelpTopic_DragDropCoverSearchDialog)
        {
            InitializeComponent();

            Owner = owner;
            // The OK button is hidden because the drop flow closes the dialog instead.
            ShowOkButton = false;

            PageProperties.CurrentSearchString = initialSearchString;

            log.Info("Created DragDropCoverSearchDialog");
        }


        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (m_BottomPanel != null)
            {
                m_BottomPanel.HorizontalAlignment = HorizontalAlignment.Right;    //Right align buttons
            }
        }

        #region interface Interfaces.ICoverSearchDialog implementation

        /// <summary>
        /// This forwards the interface member to Window.DialogResult, so callers using the
        /// interface see the value set in the drop flow.
        /// </summary>
        bool? Interfaces.ICoverSearchDialog.DialogResult => base.DialogResult;

        public string CoverUriString
        {
            get
            {
                // A cancelled search yields null regardless of any URI still stored.
                if (!this.Result)
                {
                    return null;
                }

                String resultUriString = this.PageProperties.CurrentSelectedCoverUriString;
                if ((resultUriString == null) || (resultUriString.Length < 0))
                {
                    return null;
                }

                return resultUriString;
            }
        }

        #endregion interface Interfaces.ICoverSearchDialog


        #region eventhandlers - accessible from XAML

        private void ListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The hit-test finds the row under the pointer; a press on empty space stays unhandled
            // and reaches the ListView as usual.
            var lvItem = MusicStudio.Classes.Utils.GetItemAtPosition<ListViewItem>(ProviderList, e.GetPosition(ProviderList), true);
            if (lvItem != null)
            {
                Classes.DragDropCoverSearchProvider entry = (Classes.DragDropCoverSearchProvider)ProviderList.ItemContainerGenerator.ItemFromContainer(lvItem);
                if (entry != null)
                {
                    // Marking the press handled stops the ListView from also acting on it.
                    e.Handled = true;

                    // remember data
                    PageProperties.CurrentSearchString = SearchTextBox.Text;
                    // BeginInvoke lets the mouse handler return before the browser launch and the
                    // modal drop dialog run. The query and the dialog are passed in as arguments
                    // when the work is queued.
                    Application.Current.Dispatcher.BeginInvoke(
                        new System.Action<string, DragDropCoverSearchDialog>((_currentSearchString, dlg) =>
                        {
                            log.Info("DragDropCoverSearchDialog - search for: " + _currentSearchString);

                            // search for image
                            if (entry.searchWithDefaultBrowser(_currentSearchString) == false)
                            {
                                // The search reports failure through its return value; any details
                                // come from GetLastException.
                                Exception internalException = MusicStudio.Interop.MusicStudio.GetLastException();
                                if (internalException != null)
                                {
                                    log.Exception(internalException);
                                }
                                log.Error("Abort cover search, because browser did not open.");
                                MusicStudioMessagebox.ShowMessage(MusicStudio.Classes.Utils.FindAnchestor<Window>(this),
                                    Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                    Lang._("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.InvalidSearchString", "Could not search for cover artwork. This may happen if the entered query text contains invalid characters. Please rephrase your query and try again."), false);
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                // The dialog stays open and takes focus back, so the user can
                                // change the query and try again.
                                dlg.Focus();
                            }
                            else
                            {
                                // now wait for the dropping of an image
                                DragDropCoverSearchDropDialog dropDlg = new DragDropCoverSearchDropDialog(this, 1024);
                                // Help requests from the drop dialog are rerouted so they show the
                                // topic that dialog asks for.
                                dropDlg.onHelpClick += DropDialog_onHelpClick;

                                if (dropDlg.HandleShowModal())
                                {
                                    PageProperties.CurrentSelectedCoverUriString = dropDlg.CoverUriString;
                                    log.Info("DragDropCoverSearchDialog - result file from D&D Frame: " + PageProperties.CurrentSelectedCoverUriString);
                                }
                                else
                                {
                                    // A cancelled drop clears any earlier URI, so the result below
                                    // becomes false.
                                    PageProperties.CurrentSelectedCoverUriString = "";
                                }
                                dropDlg = null;
                                GC.Collect();
                                GC.WaitForPendingFinalizers();

                                // re-show dialog to our (modal method) caller
                                bool bHasDroppedImage = !string.IsNullOrEmpty(PageProperties.CurrentSelectedCoverUriString);
                                dlg.DialogResult = bHasDroppedImage;
                                dlg.Result = bHasDroppedImage;
                                dlg.Close();
                            }

                        }), PageProperties.CurrentSearchString, this);
                }
            }
        }

        private void DropDialog_onHelpClick(string helpTopic)
        {
            //Don't show DragDrop Cover Search Dialog Help Page. Show the wanted one instead.
            String origTopic = AppInfo.WizardNavigation.HelpTopic;
            // The shared help topic is swapped only for the DoClickHelp call, then restored so
            // later help clicks show this dialog's topic again.
            AppInfo.WizardNavigation.HelpTopic = helpTopic;
            AppInfo.WizardNavigation.DoClickHelp(this);
            AppInfo.WizardNavigation.HelpTopic = origTopic;
        }

        #endregion eventhandlers - accessible from XAML
    }
}
