/*
 * Code-behind of the cover search dialog, which hands all search and loading work to its
 * PageProperties context. The search button starts a release search, and picking a result records
 * its cover URI as the one wanted and starts loading it. After the dialog closes, CoverUriString
 * reads back the chosen cover's location.
 */
using System;
using System.Windows;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using MusicStudio.Interfaces;

namespace MusicStudio.Dialogs
{
	public partial class CoverSearchDialog : BaseDialog, ICoverSearchDialog
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		#region --- Constructors ---

		public CoverSearchDialog(Window owner, string initialSearchString) : base()
		{
			this.InitializeComponent();
			this.Owner = owner;

			// The caller's text fills the search box, but no search starts until the button is
			// clicked.
			this.PageProperties.CurrentSearchString = initialSearchString;

			log.Info("Created CoverSearchDialog");
		}
		#endregion

		#region --- Public Properties ---

		Nullable<bool> ICoverSearchDialog.DialogResult
		{
			get
			{
				return base.DialogResult;
			}
		}
		public string CoverUriString
		{
			get
			{
				// Unless Result is false, the context's selected URI is returned, which is null
				// while a cover loads or if loading failed.
				if (this.Result == false)
				{
					return null;
				}

				string sCoverUriString = this.PageProperties.CurrentSelectedCoverUriString;

				if (sCoverUriString == null
					|| sCoverUriString.Length < 0)
				{
					return null;
				}

				return sCoverUriString;
			}
		}

		#endregion

		#region --- Private Methods ---

		private void ResultsListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			MusicStudio.Classes.DiscInfoHelper.DiscogsResult selectedItem = null;

			if (e.AddedItems.Count > 0)
			{
				selectedItem = e.AddedItems[0] as MusicStudio.Classes.DiscInfoHelper.DiscogsResult;
			}

			if (selectedItem == null)
			{
				return;
			}

			// Set before the load call even if that call returns early because a job is running;
			// the context then fetches this cover once the current download completes.
			this.PageProperties.CurrentCoverToLoad = selectedItem.OnlineCoverImage;
			this.PageProperties.DoGetSelectedCoverImageAsync(selectedItem.OnlineCoverImage);
		}
		private void SearchButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.searchButton.IsFocused == false)
			{
				this.searchButton.Focus();
			}

			this.PageProperties.DoLoadSearchResultsAsync();
		}
		private void CoverSearchDialog_Loaded(object sender, RoutedEventArgs e)
		{
			this.setOkButtonAsDefault(false);
		}

		#endregion
	}
}
