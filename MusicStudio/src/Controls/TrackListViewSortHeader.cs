/*
 * A GridView column header that stores sorting metadata as dependency properties: the property
 * name to sort by, a default and a current direction, and whether the list is currently sorted by
 * this column. It contains no sorting logic. The values are plain storage for the code and styles
 * that read or bind to them, and the static constructor ties the header to a style keyed by its
 * own type.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Controls {
	public class TrackListViewSortHeader : GridViewColumnHeader {
		#region Dependency properties
		/// <summary>
		/// The type is a non-nullable enum, so the Description's "null" state cannot be stored
		/// here; IsActiveSortHeader tells whether the list is sorted by this column.
		/// </summary>
		public static readonly DependencyProperty SortDirectionProperty =
			DependencyProperty.Register(nameof(SortDirection), typeof(System.ComponentModel.ListSortDirection),
				typeof(TrackListViewSortHeader), new UIPropertyMetadata(System.ComponentModel.ListSortDirection.Ascending));

		/// <summary>
		/// Defaults to false, so a new header is treated as not sorting until it is set explicitly.
		/// </summary>
		public static readonly DependencyProperty IsActiveSortHeaderProperty =
			DependencyProperty.Register(nameof(IsActiveSortHeader), typeof(bool),
				typeof(TrackListViewSortHeader), new UIPropertyMetadata(false));

		/// <summary>
		/// Defaults to null; the Description states that null or empty values have no effect.
		/// </summary>
		public static readonly DependencyProperty SortByProperty =
			DependencyProperty.Register(nameof(SortBy), typeof(string),
				typeof(TrackListViewSortHeader), new UIPropertyMetadata(null));

		/// <summary>
		/// Kept separate from SortDirection so a header can remember which direction to start from
		/// while SortDirection holds the current one.
		/// </summary>
		public static readonly DependencyProperty DefaultDirectionProperty =
			DependencyProperty.Register(nameof(DefaultDirection), typeof(System.ComponentModel.ListSortDirection),
				typeof(TrackListViewSortHeader), new UIPropertyMetadata(System.ComponentModel.ListSortDirection.Ascending));
		#endregion

		#region Public properties
		[System.ComponentModel.Description("Gets or sets the current sort direction. 'null' means not sorted against this column.")]
		[System.ComponentModel.Category("Appearance")]
		public ListSortDirection SortDirection {
			// The cast cannot fail for values stored through this property, since it was
			// registered as ListSortDirection.
			get { return (ListSortDirection)this.GetValue(SortDirectionProperty); }
			set { SetValue(SortDirectionProperty, value); }
		}

		[System.ComponentModel.Description("Gets or sets whether this SortHeader is that one the TrackListView is currently sorted by.")]
		[System.ComponentModel.Category("Appearance")]
		public bool IsActiveSortHeader {
			get { return (bool)this.GetValue(IsActiveSortHeaderProperty); }
			set { SetValue(IsActiveSortHeaderProperty, value); }
		}

		[System.ComponentModel.Description("Gets or sets the name of the Property to be used for sorting. 'null' or empty values doesn't have any effect.")]
		[System.ComponentModel.Category("Behavior")]
		public string SortBy {
			get { return (string)GetValue(SortByProperty); }
			set { SetValue(SortByProperty, value); }
		}

		[System.ComponentModel.Description("Gets or sets default sort direction.")]
		[System.ComponentModel.Category("Behavior")]
		public ListSortDirection DefaultDirection {
			get { return (ListSortDirection)GetValue(DefaultDirectionProperty); }
			set { SetValue(DefaultDirectionProperty, value); }
		}
		#endregion

		#region Constructor / Destructor
		// Defining the default style of the TrackListViewSortHeader
		static TrackListViewSortHeader() {
			// Without this override the inherited GridViewColumnHeader style would be used instead
			// of the one keyed by this type.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
				typeof(TrackListViewSortHeader),
				new FrameworkPropertyMetadata(typeof(TrackListViewSortHeader)));
		}
		#endregion
	}
}
