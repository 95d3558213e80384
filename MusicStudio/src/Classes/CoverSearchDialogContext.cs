/*
 * Holds the bindable state of a cover search dialog and runs its two slow jobs, a release search
 * and a cover image download, on a BackgroundWorker. Both jobs share m_LoadingWorker, so only one
 * runs at a time, and a start call made while it is set returns without doing anything. Each
 * DoWork handler clears m_LoadingWorker itself. Each completed handler then copies its result into
 * SearchResults or CurrentCoverImage. IsLoading, m_isLoadingReleases and CurrentCoverImageSize
 * together decide the status text that CurrentCoverImageSizeText returns.
 */
using System;
using System.Windows.Media;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using Peru;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using static MusicStudio.Classes.DiscInfoHelper;
using MusicStudio.Interop.Classes;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
	internal class CoverSearchDialogContext : BaseBindingItem
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		#region --- Fields ---

		private string m_currentSearchString;
		
		private bool m_isLoading; 
		/// <summary>
		/// True while the release search runs and false while an image loads; it picks which busy
		/// text CurrentCoverImageSizeText shows.
		/// </summary>
		private bool m_isLoadingReleases;
		private ImageSource m_currentCoverImage;
		/// <summary>
		/// Size.Empty stands for no loaded image and makes the status text read "No image".
		/// </summary>
		private Size m_currentCoverImageSize = Size.Empty;
		private ObservableCollection<DiscogsResult> m_searchResults;

		/// <summary>
		/// Shared by both jobs; while it is non-null, both start methods return early.
		/// </summary>
		private BackgroundWorker m_LoadingWorker;

		#endregion

		#region --- Constructors ---

		public CoverSearchDialogContext() : base()
		{
			this.m_searchResults = new ObservableCollection<DiscogsResult>();
			this.CurrentSelectedCoverUriString = null;

			// The designer gets sample text and the busy state so the layout can be previewed.
			if (BaseBindingItem.IsInDesignMode == true)
			{
				this.CurrentSearchString = "Artist Album name";
				this.m_isLoadingReleases = false;
				this.IsLoading = true;
			}
		}

		~CoverSearchDialogContext()
		{
			if (this.m_LoadingWorker != null)
			{
				this.m_LoadingWorker.CancelAsync();
				// A running worker keeps this context reachable, so a worker still set here has
				// already stopped and is only released.
				this.m_LoadingWorker.Dispose();
				this.m_LoadingWorker = null;
			}

			this.m_currentCoverImage = null;
			this.m_currentCoverImageSize = Size.Empty;
			this.m_searchResults = null;
		}

		#endregion

		#region --- Public Properties ---

		public string CurrentSearchString
		{
			get
			{
				return this.m_currentSearchString;
			}
			set
			{
				this.m_currentSearchString = value;
				this.OnPropertyChanged("CurrentSearchString");
			}
		}

		public bool IsLoading
		{
			get
			{
				return this.m_isLoading;
			}
			set
			{ 
				// Equal values return early, so the change notifications below are not raised
				// again.
				if (this.m_isLoading == value)
				{
					return;
				}

				this.m_isLoading = value;

				// Starting a load drops the old image and the selected URI, so the placeholder
				// shows and CoverUriString returns null until a new cover arrives.
				if (value == true)
				{
					this.m_currentCoverImage = null;
					this.CurrentSelectedCoverUriString = null;
				}

				this.OnPropertyChanged("IsLoading");
				
				// Image and status text both depend on m_isLoading, so they are refreshed here
				// even though their own setters were not called.
				this.OnPropertyChanged("CurrentCoverImage");
				this.OnPropertyChanged("CurrentCoverImageSizeText");
			}
		}

		public ImageSource CurrentCoverImage
		{
			get
			{
				// With no image, or in the designer, the getter falls back to the application's
				// placeholder cover resource.
				if (this.m_currentCoverImage == null || BaseBindingItem.IsInDesignMode == true)
				{
					return (ImageSource)System.Windows.Application.Current.Resources["MusicStudio.Style.AudioCDCoverImage"];
				}

				return this.m_currentCoverImage;
			}
			set
			{
				if (value == this.m_currentCoverImage)
				{
					return;
				}

				this.m_currentCoverImage = value;
				this.OnPropertyChanged("CurrentCoverImage");
			}
		}

		public Size CurrentCoverImageSize
		{
			get
			{
				return this.m_currentCoverImageSize;
			}
			set
			{
				if (this.m_currentCoverImageSize == value)
				{
					return;
				}

				this.m_currentCoverImageSize = value;
				this.OnPropertyChanged("CurrentCoverImageSize");
				this.OnPropertyChanged("CurrentCoverImageSizeText");
			}
		}

		public string CurrentCoverImageSizeText
		{
			get
			{
				// The busy texts are checked first, so a stale size is never shown during a load.
				if (this.m_isLoading == true)
				{
					if (this.m_isLoadingReleases == true)
					{
						return Lang.@_("MusicStudio.Dialogs.CoverSearchDialog.Label.SearchingReleases", "Searching...");
					}

					return Lang.@_("MusicStudio.Dialogs.CoverSearchDialog.Label.LoadingImage", "Loading image...");
				}

				if (this.m_currentCoverImageSize.IsEmpty == true)
				{
					return Lang.@_("MusicStudio.Dialogs.CoverSearchDialog.Label.NoImage", "No image");
				}

				// For a 600 by 600 image the default text becomes "Size: 600 x 600"; F0 prints
				// whole numbers without decimals.
				return
					Lang.@_("MusicStudio.Dialogs.CoverSearchDialog.Label.Size", "Size: %WIDTH% x %HEIGHT%").
					Replace("%WIDTH%", string.Format("{0:F0}", this.m_currentCoverImageSize.Width)).
					Replace("%HEIGHT%", string.Format("{0:F0}", this.m_currentCoverImageSize.Height));
			}
		}

		public ObservableCollection<DiscogsResult> SearchResults
		{
			get
			{
				// Each read in the designer adds three more sample rows, since nothing clears them
				// first.
				if (BaseBindingItem.IsInDesignMode == true)
				{
					this.m_searchResults.Add(new DiscogsResult("Search Result 1", ""));
					this.m_searchResults.Add(new DiscogsResult("Search Result 2", ""));
					this.m_searchResults.Add(new DiscogsResult("Search Result 3", ""));
				}
				return this.m_searchResults;
			}
		}

		public string CurrentSelectedCoverUriString { get; set; }
		public string CurrentCoverToLoad { get; set; }
		public string CurrentLoadedCover { get; set; }


		#endregion

		#region --- Events ---

		public delegate void WorkerErrorEventHandler(
			object sender,
			string errorMessage
			);

		public event WorkerErrorEventHandler OnWorkerError;

		#endregion

		#region --- Public Methods ---

		/// <summary>
		/// Clears the list, marks the search as the running job and starts the worker with this
		/// context as its argument.
		/// </summary>
		public void DoLoadSearchResultsAsync()
		{
			if (this.m_LoadingWorker != null)
			{
				return;
			}

			this.m_LoadingWorker = new BackgroundWorker();
			this.m_LoadingWorker.WorkerSupportsCancellation = true;
			this.m_LoadingWorker.DoWork += new DoWorkEventHandler(this.LoadSearchResults_DoWork);
			this.m_LoadingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.LoadSearchResults_RunWorkerCompleted);

			this.m_searchResults.Clear();

			this.m_isLoadingReleases = true;
			// The size is emptied before IsLoading changes, so the status text that IsLoading
			// raises reflects the search state.
			this.CurrentCoverImageSize = Size.Empty;
			this.IsLoading = true;
			this.m_LoadingWorker.RunWorkerAsync(this);
		}

		private void LoadSearchResults_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = null; //reset result!

			CoverSearchDialogContext context = e.Argument as CoverSearchDialogContext;
			if (context == null)
			{
				throw new Exception("Missing context in LoadSearchResults worker");
			}

			string searchString = context.CurrentSearchString;
			// An empty search raises OnWorkerError from the worker thread, clears m_LoadingWorker
			// and returns.
			if (searchString == null || searchString.Length < 1)
			{
				if (context.OnWorkerError != null)
				{
					context.OnWorkerError(sender, Lang.@_("MusicStudio.CoverSearchDialog.Message.EnterArtistOrAlbumName.Text", "Please enter at least the searched artist or album name."));
				}
				this.m_LoadingWorker.Dispose();
				this.m_LoadingWorker = null;
				return;
			}

			// The returned list goes to the completed handler through e.Result.
			e.Result = QueryDiscogsForReleases(searchString);

			GC.Collect();
			GC.WaitForPendingFinalizers();

			// Clearing the field before RunWorkerCompleted runs lets the completed handler start
			// another job straight away.
			this.m_LoadingWorker.Dispose();
			this.m_LoadingWorker = null;
		}

		private void LoadSearchResults_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled == true)
			{
				return;
			}

			// This runs for every run that is not cancelled, including the empty-search case whose
			// Result is null, so the busy text always ends there.
			this.IsLoading = false;
			this.m_isLoadingReleases = false;

			List<DiscogsResult> discogsResults = e.Result as List<DiscogsResult>;
			if (discogsResults == null)
			{
				return;
			}
			this.m_searchResults.Clear();
			foreach (DiscogsResult discogsResult in discogsResults)
			{
				// Null entries in the returned list are dropped.
				if (discogsResult != null)
				{
					this.m_searchResults.Add(discogsResult);
				}
			}
			discogsResults = null;

			GC.Collect();
			GC.WaitForPendingFinalizers();
		}


		/// <summary>
		/// Starts a download of one cover; CurrentCoverToLoad must be set by the caller so the
		/// completed handler can tell whether this cover is still wanted.
		/// </summary>
		public void DoGetSelectedCoverImageAsync(string sCoverUriToLoad)
		{
			if (this.m_LoadingWorker != null)
			{
				return;
			}

			this.m_LoadingWorker = new BackgroundWorker();
			this.m_LoadingWorker.WorkerSupportsCancellation = true;
			this.m_LoadingWorker.DoWork += new DoWorkEventHandler(this.GetSelectedCoverImage_DoWork);
			this.m_LoadingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.GetSelectedCoverImage_RunWorkerCompleted);

			this.m_isLoadingReleases = false;
			this.CurrentCoverImageSize = Size.Empty;
			this.IsLoading = true;
			// Records which URI this run fetches, for comparison with CurrentCoverToLoad when the
			// download completes.
			this.CurrentLoadedCover = sCoverUriToLoad;
			this.m_LoadingWorker.RunWorkerAsync(sCoverUriToLoad);
		}

		private void GetSelectedCoverImage_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = null; //reset result!

			string coverUriToLoad = (string)e.Argument;

			// The string result is read later as the location of the downloaded image.
			e.Result = DownloadCoverImageToCache(coverUriToLoad);

			GC.Collect();
			GC.WaitForPendingFinalizers();

			this.m_LoadingWorker.Dispose();
			this.m_LoadingWorker = null;
		}

		private void GetSelectedCoverImage_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled == true)
			{
				return;
			}

			// A newer selection made during the download makes these differ, and this result is
			// skipped. Example: the user picks A, then B while A loads; B's call returns early
			// because the worker is busy, so on A's completion A differs from B, no image is
			// shown, and the reload at the end fetches B.
			if (this.CurrentLoadedCover == this.CurrentCoverToLoad)
			{ 
				Peru.Uri coverCacheFileUri = null;
				try
				{
					this.CurrentSelectedCoverUriString = e.Result as string;
					// No downloaded location means there is nothing to show; loading ends here
					// without the reload check below.
					if (this.CurrentSelectedCoverUriString == null)
					{
						this.IsLoading = false;
						return;
					}

					coverCacheFileUri = new Peru.Uri(this.CurrentSelectedCoverUriString);
					// Only a non-empty URI that is not a folder is read as image data.
					if (coverCacheFileUri != null && coverCacheFileUri.IsEmpty == false && coverCacheFileUri.IsFolder == false)
					{
						byte[] coverImageData = CoverArtWork.loadImageData(coverCacheFileUri);
						// The bitmap is limited by the maximum online cover size, and the
						// displayed size is read back from it and truncated to whole pixels.
						this.CurrentCoverImage = ImageHelper.byteArrayToBitmap(coverImageData, Constants.MAX_ONLINE_LOADED_COVER_SIZE);
						this.CurrentCoverImageSize = new Size((int)this.CurrentCoverImage.Width, (int)this.CurrentCoverImage.Height);
						coverImageData = null;
					}
				}
				catch (Exception ex)
				{
					log.Info("Exception in GetSelectedCoverImage_RunWorkerCompleted");
					log.Exception(ex);
				}
				finally
				{
					if (coverCacheFileUri != null)
					{
						coverCacheFileUri.Dispose();
						coverCacheFileUri = null;
					}
				}
			}

			this.IsLoading = false;

			GC.Collect();
			GC.WaitForPendingFinalizers();

			// Fetches the cover selected most recently, now that m_LoadingWorker has been cleared.
			if (this.CurrentLoadedCover != this.CurrentCoverToLoad)
			{
				log.Info("GetSelectedCoverImage_RunWorkerCompleted: Reload other release cover");
				this.DoGetSelectedCoverImageAsync(this.CurrentCoverToLoad);
			}
		}
		#endregion
	}
}
