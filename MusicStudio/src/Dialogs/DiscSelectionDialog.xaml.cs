/*
 * Shows a list of audio CD records and lets the user pick one. The two constructors differ only in
 * the record type they pass to PageProperties.InitAlbumList. Each selection change stores the list
 * view's index in PageProperties, and SelectedAlbumId reads it back for the caller after the
 * dialog returns.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Common.Logging.Interfaces;

using MusicStudio.Classes;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for DiscSelectionDialog.xaml
    /// </summary>
    public partial class DiscSelectionDialog : BaseDialog
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public DiscSelectionDialog(Window owner, List<CdInfoBackgroundWorker.AudioCdInfo> albumlist)
        {
            InitializeComponent();

            Owner = owner;

            PageProperties.InitAlbumList(albumlist);

            log.Info("Created DiscSelectionDialog");
        }

        public DiscSelectionDialog(Window owner, List<CdInfo.Interop.AudioCDInfo> albumlist)
        {
            InitializeComponent();

            Owner = owner;

            PageProperties.InitAlbumList(albumlist);

            log.Info("Created DiscSelectionDialog");
        }

        public int SelectedAlbumId
        {
            get { return PageProperties.SelectedAlbumId; }
        }

        private void ResultsListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // This is the row position in the list view, not an identifier taken from the album
            // record; WPF reports -1 when nothing is selected.
            PageProperties.SelectedAlbumId = AlbumListView.SelectedIndex;
        }

        private void DiscSelectionDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
			setOkButtonAsDefault(true);
        }
    }
}
