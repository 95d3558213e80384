/*
 * Shows one front-cover image for a track and lets the user replace it through the button's
 * context menu. Assigning CoverArt raises CoverChanged and, unless
 * m_bDoUpdateImageSourceOnNewCoverArt is false, reloads the displayed image; changing
 * MaxThumbnailWidth also reloads it. The image comes from the first source that works: a
 * placeholder resource when there is no usable artwork, then the image data behind the artwork's
 * Uri, then the artwork's own thumbnail. Menu choices build a new TrackCoverArtWork and assign it
 * to CoverArt, so they go through the same change callback.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Peru;
using MusicStudio.Dialogs;
using Common.Logging.Interfaces;

namespace MusicStudio.Controls
{
	public partial class CoverImageControl : UserControl
	{
		private static ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
		public CoverImageControl()
		{
			InitializeComponent();
            // The provider defaults to null and its callback runs only on a change, so the entry
            // starts hidden here.
            InternetSearchMenuItem.Visibility = System.Windows.Visibility.Collapsed;
        }

		public event System.EventHandler CoverChanged;

		/// <summary>
		/// Read only by OnCoverArtChanged; when false, a new CoverArt still raises CoverChanged but
		/// the displayed image is left as it was.
		/// </summary>
		protected bool m_bDoUpdateImageSourceOnNewCoverArt = true;

		/// <summary>
		/// The value is the maximum width passed to byteArrayToBitmap when the image is loaded from
		/// the artwork's Uri; it does not limit the thumbnail fallback.
		/// </summary>
		public static readonly DependencyProperty MaxThumbnailWidthProperty =
			DependencyProperty.Register("MaxThumbnailWidth", typeof(int), typeof(CoverImageControl),
												new UIPropertyMetadata(Constants.MAX_ONLINE_LOADED_COVER_SIZE,
												new PropertyChangedCallback(OnMaxThumbnailWidthPropertyChanged)));
		public int MaxThumbnailWidth
		{
			get { return (int)GetValue(MaxThumbnailWidthProperty); }
			set { SetValue(MaxThumbnailWidthProperty, value); }
		}
		public static void OnMaxThumbnailWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CoverImageControl targetCoverImage = (CoverImageControl)d;
			targetCoverImage.UpdateDisplayedCoverImageSource();
		}

		public static readonly DependencyProperty CoverArtProperty =
			 DependencyProperty.Register("CoverArt", typeof(TrackCoverArtWork), typeof(CoverImageControl),
										 new FrameworkPropertyMetadata(null,
										 new PropertyChangedCallback(OnCoverArtChanged)));
		/// <summary>
		/// CoverChanged is raised before the image is refreshed, so handlers see the new CoverArt
		/// while the old image is still shown.
		/// </summary>
		public static void OnCoverArtChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CoverImageControl targetCoverImage = (CoverImageControl)d;
			if (targetCoverImage.CoverChanged != null)
			{
				targetCoverImage.CoverChanged(targetCoverImage, new System.EventArgs());
			}
			if (targetCoverImage.m_bDoUpdateImageSourceOnNewCoverArt)
			{
				targetCoverImage.UpdateDisplayedCoverImageSource();
			}
		}
		[System.ComponentModel.Description("Gets or sets the cover art work.")]
		[System.ComponentModel.Category("Layout")]
		public TrackCoverArtWork CoverArt
		{
			get { return (TrackCoverArtWork)GetValue(CoverArtProperty); }
			set { SetValue(CoverArtProperty, value); }
		}

		public static readonly DependencyProperty CoverSearchDataProviderProperty =
			 DependencyProperty.Register("CoverSearchDataProvider", typeof(ICoverSearchDataProvider), typeof(CoverImageControl),
										 new FrameworkPropertyMetadata(null,
										 new PropertyChangedCallback(OnCoverSearchDataProviderChanged)));
		/// <summary>
		/// Runs for every change of the property, including binding and styling, not only the CLR
		/// setter.
		/// </summary>
		private static void OnCoverSearchDataProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CoverImageControl targetCoverImage = (CoverImageControl)d;
			targetCoverImage.InternetSearchMenuItem.Visibility = e.NewValue == null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
		}
		[System.ComponentModel.Description("Gets or sets the initial artist name for the cover internet search.")]
		[System.ComponentModel.Category("Layout")]
		public ICoverSearchDataProvider CoverSearchDataProvider
		{
			get { return (ICoverSearchDataProvider)GetValue(CoverSearchDataProviderProperty); }
			set

			{
				// The menu entry's visibility follows the property value, whether it is set
				// through this CLR setter or through binding or styling.
				SetValue(CoverSearchDataProviderProperty, value);
				if (value == null)
				{
					InternetSearchMenuItem.Visibility = System.Windows.Visibility.Collapsed;
				}
				else
				{
					InternetSearchMenuItem.Visibility = System.Windows.Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// For example, artwork with IsOk true and an empty Uri skips the loading step and shows
		/// CoverImageThumbnail. Artwork that is null or not ok shows the application's audio CD
		/// resource.
		/// </summary>
		private void UpdateDisplayedCoverImageSource()
		{
			if (CoverArt == null || !CoverArt.IsOk)
			{
                CoverImage.Source = (ImageSource)Application.Current.Resources["MusicStudio.Style.AudioCDCoverImage"];
			}
			else
			{
				bool bIsSet = false;
				if (CoverArt.Uri != null && CoverArt.Uri.Length > 0)
				{
					Peru.Uri artUri = MusicStudio.Classes.Utils.PeruUriFromString(CoverArt.Uri, false);
					// Only a non-empty Uri that names a file is loaded; a null result, an empty
					// Uri or a folder falls through to the thumbnail.
					if (artUri != null && !artUri.IsEmpty && !artUri.IsFolder)
					{
						// The raw image data is read through the Uri and decoded to a bitmap no
						// wider than MaxThumbnailWidth.
						CoverImage.Source = MusicStudio.Classes.ImageHelper.byteArrayToBitmap(MusicStudio.Interop.Classes.CoverArtWork.loadImageData(artUri), MaxThumbnailWidth);
						bIsSet = true;
						artUri.Dispose();
					}
					artUri = null;
				}
				// Reached when the Uri was missing, empty, unparsable or a folder.
				if (!bIsSet && CoverArt != null)
				{
					CoverImage.Source = CoverArt.CoverImageThumbnail;
				}
			}
        }

		/// <summary>
		/// A click opens the button's context menu instead of running a command; a disabled control
		/// ignores it.
		/// </summary>
		private void CoverImageControl_Clicked(object sender, RoutedEventArgs e)
		{
			if (!IsEnabled)
				return;
			System.Windows.Controls.Button _Button = sender as System.Windows.Controls.Button;
			_Button.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// The menu item's Tag selects the source: "file" loads an image file, "inet" runs an
		/// internet search with CoverSearchDataProvider, "clear" builds a new front-cover artwork.
		/// Any other tag, or a null result, leaves CoverArt unchanged.
		/// </summary>
		private void CoverImageControlButton_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (!IsEnabled)
				return;
			System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
			if (mi == null)
			{
				return;
			}
			string sType = mi.Tag as string;
			if (sType == null || sType.Length < 1)
				return;
		
			TrackCoverArtWork newCoverArtWork = null;
			if (sType == "file")
			{
				newCoverArtWork = TrackCoverArtWork.CreateFromLoadedFile(MusicStudio.Classes.Utils.FindAnchestor<Window>(this,false), MusicStudio.Interop.Classes.CoverArtWork.Types.COVERARTTYPE_FRONTCOVER);
			}
			else if (sType == "inet")
			{
				newCoverArtWork = TrackCoverArtWork.CreateFromInternetSearch(MusicStudio.Classes.Utils.FindAnchestor<Window>(this, false), CoverSearchDataProvider, MusicStudio.Interop.Classes.CoverArtWork.Types.COVERARTTYPE_FRONTCOVER);
			}
			else if (sType == "clear")
			{
				newCoverArtWork = new TrackCoverArtWork(MusicStudio.Interop.Classes.CoverArtWork.Types.COVERARTTYPE_FRONTCOVER,false);
			}
			if (newCoverArtWork != null)
			{
				// Assigning the property runs OnCoverArtChanged, which raises CoverChanged and
				// refreshes the image.
				CoverArt = newCoverArtWork;
			}
		}

		/// <summary>
		/// Marking the event handled stops the tooltip from opening while LayoutRoot is disabled.
		/// </summary>
		private void CoverChangeGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			if (!LayoutRoot.IsEnabled)
			{
				e.Handled = true;
			}
		}
	}
}
