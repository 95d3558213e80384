/*
 * Edits the cover art of a MusicTrack that can hold several cover types, one of them current at a
 * time. The assigned Track becomes the DataContext, so the XAML bindings read from it.
 * Context-menu choices replace the artwork of the current type through Track.CurrentCover. The
 * previous and next buttons move Track.CurrentCoverType, and the edit and add buttons open
 * EditCoverArtsDialog. After the dialog is confirmed, the changed covers are merged back into the
 * track and the current type is switched or a change notification is fired.
 */
using MusicStudio.Classes;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Peru;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MusicStudio.Controls
{
	public partial class CoverImageEditorControl : UserControl
	{
		public CoverImageEditorControl()
		{
			InitializeComponent();
			// Hidden until a non-null CoverSearchDataProvider is assigned.
			InternetSearchMenuItem.Visibility = System.Windows.Visibility.Collapsed;
		}

		public event System.EventHandler CoverChanged;

		public static readonly DependencyProperty TrackProperty =
			 DependencyProperty.Register("Track", typeof(MusicTrack), typeof(CoverImageEditorControl),
										 new FrameworkPropertyMetadata(null,
										 new PropertyChangedCallback(OnControlledTrackChanged)));
		public static void OnControlledTrackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CoverImageEditorControl targetCoverImage = (CoverImageEditorControl)d;
			// Clearing Track also clears the DataContext, so the bindings show nothing.
			targetCoverImage.DataContext = e.NewValue as MusicTrack;
		}
		[System.ComponentModel.Description("Gets or sets the MusicTrack for which the cover art works should be changed.")]
		[System.ComponentModel.Category("Layout")]
		public MusicTrack Track
		{
			get { return (MusicTrack)GetValue(TrackProperty); }
			set { SetValue(TrackProperty, value); }
		}

		public static readonly DependencyProperty CoverSearchDataProviderProperty =
			 DependencyProperty.Register("CoverSearchDataProvider", typeof(ICoverSearchDataProvider), typeof(CoverImageEditorControl),
										 new FrameworkPropertyMetadata(null,
										 new PropertyChangedCallback(OnCoverSearchDataProviderChanged)));
		private static void OnCoverSearchDataProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CoverImageEditorControl target = (CoverImageEditorControl)d;
			target.InternetSearchMenuItem.Visibility = e.NewValue == null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
		}
		[System.ComponentModel.Description("Gets or sets the initial artist name for the cover internet search.")]
		[System.ComponentModel.Category("Layout")]
		public ICoverSearchDataProvider CoverSearchDataProvider
		{
			get { return (ICoverSearchDataProvider)GetValue(CoverSearchDataProviderProperty); }
			set 
			{ 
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

		private void CoverImageEditorControl_Clicked(object sender, RoutedEventArgs e)
		{
			if (!IsEnabled)
				return;
			System.Windows.Controls.Button _Button = sender as System.Windows.Controls.Button;
			_Button.ContextMenu.IsOpen = true;
		}
		/// <summary>
		/// Works like the single-cover control, but each new artwork is built for
		/// Track.CurrentCoverType and is stored through Track.CurrentCover, so it replaces only the
		/// cover type that is being shown.
		/// </summary>
		private void CoverImageEditorControlButton_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (!IsEnabled || Track == null)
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
				newCoverArtWork = TrackCoverArtWork.CreateFromLoadedFile(MusicStudio.Classes.Utils.FindAnchestor<Window>(this, false), Track.CurrentCoverType);
			}
			else if (sType == "inet")
			{
				newCoverArtWork = TrackCoverArtWork.CreateFromInternetSearch(MusicStudio.Classes.Utils.FindAnchestor<Window>(this, false), CoverSearchDataProvider, Track.CurrentCoverType);
			}
			else if (sType == "clear")
			{
				newCoverArtWork = new TrackCoverArtWork(Track.CurrentCoverType,true);
			}
			if (newCoverArtWork != null)
			{
				Track.CurrentCover = newCoverArtWork;
			}
		}

		private void CoverChangeGrid_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			if (!LayoutRoot.IsEnabled)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// COVERARTTYPE_ERROR serves as the "nothing to move to" value. The null-conditional with
		/// ?? turns a missing Track into that same value, so Track is dereferenced only when it
		/// exists.
		/// </summary>
		private void PrevCoverButton_Click(object sender, RoutedEventArgs e)
		{
			Interop.Classes.CoverArtWork.Types next = Track?.PrevAvailableCoverType ?? Interop.Classes.CoverArtWork.Types.COVERARTTYPE_ERROR;
			if (next != Interop.Classes.CoverArtWork.Types.COVERARTTYPE_ERROR)
			{
				Track.CurrentCoverType = next;
			}
		}

		/// <summary>
		/// Mirrors PrevCoverButton_Click, using NextAvailableCoverType.
		/// </summary>
		private void NextCoverButton_Click(object sender, RoutedEventArgs e)
		{
			Interop.Classes.CoverArtWork.Types next = Track?.NextAvailableCoverType ?? Interop.Classes.CoverArtWork.Types.COVERARTTYPE_ERROR;
			if (next != Interop.Classes.CoverArtWork.Types.COVERARTTYPE_ERROR)
			{
				Track.CurrentCoverType = next;
			}
		}

		private void EditCurrentCoverButton_Click(object sender, RoutedEventArgs e)
		{
			if (!IsEnabled || Track == null)
				return;

			OpenEditCoverArtsDialog(false);
		}

		/// <summary>
		/// Same path as editing, but the dialog opens in add mode.
		/// </summary>
		private void AddCoverButton_Click(object sender, RoutedEventArgs e)
		{
			if (!IsEnabled || Track == null)
				return;

			OpenEditCoverArtsDialog(true);
		}

		/// <summary>
		/// Changes are applied only when HandleShowModal returns true and the dialog supplies
		/// CoverArts. Entries are written through the collection returned by Track.CoverArts.
		/// </summary>
		private void OpenEditCoverArtsDialog(bool bIsInAddMode)
		{
			EditCoverArtsDialog CoverArtsDialog = new EditCoverArtsDialog(MusicStudio.Classes.Utils.FindAnchestor<Window>(this, false),
				CoverSearchDataProvider, Track, bIsInAddMode);

			if (CoverArtsDialog.HandleShowModal())
			{
				var trackCoverArts = CoverArtsDialog.CoverArts;
				if (trackCoverArts != null)
				{
					var newCoverArts = Track.CoverArts;
					// if any changes
					bool bCoverArtsChanged = false;

					// check if any of the covers have changed.
					foreach (var trackCoverArtRec in trackCoverArts)
					{
						// Keeps an entry only if its type is not ERROR, the track supports that
						// type, and the artwork exists and reports HasChanged. For example, if the
						// front cover was edited and the back cover was left alone, only the front
						// cover is written and FileTagsChanged is set.
						if (trackCoverArtRec.Key != Interop.Classes.CoverArtWork.Types.COVERARTTYPE_ERROR &&
							Track.SupportedCoverTypes.ContainsKey(trackCoverArtRec.Key) &&
							trackCoverArtRec.Value != null && trackCoverArtRec.Value.HasChanged)
						{
							newCoverArts[trackCoverArtRec.Key] = trackCoverArtRec.Value;
							bCoverArtsChanged = true;
						}
					}
					// FileTagsChanged is only ever set to true here; when nothing changed it keeps
					// its earlier value.
					if (bCoverArtsChanged)
	                {
					    Track.FileTagsChanged = true;
	                }
					Interop.Classes.CoverArtWork.Types newCoverArtType = CoverArtsDialog.CurrentCoverType;
					// The dialog's selected type becomes current only if usable artwork exists for
					// it and it differs from the current type. Otherwise
					// FireCurrentCoverChanged(false) is called, for example when the shown type
					// stayed the same but its artwork was edited.
					if (newCoverArts.ContainsKey(newCoverArtType) && newCoverArts[newCoverArtType] != null &&
						newCoverArts[newCoverArtType].IsOk && Track.CurrentCoverType != newCoverArtType)
					{
						Track.CurrentCoverType = newCoverArtType;
					}
					else
					{
						Track.FireCurrentCoverChanged(false);
					}
				}
			}
		}
	}
}
