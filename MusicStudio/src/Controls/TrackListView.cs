/*
 * Shows the tracks of an ObservableCollection<MusicTrack> in a ListView whose containers are
 * TrackListViewItems. The view subscribes to each container's edit, delete, check and double click
 * events when the container is prepared, drops them when it is cleared, and passes them on as its
 * own events, filtered by the Allow* switches. A left press on a row arms a drag, and a mouse move
 * past the system drag distance starts a synchronous DoDragDrop that carries the dragged tracks.
 * OnDragOver, OnDrop and the DragAdorner then mark the target row and move the block. Sorting and
 * reordering both rearrange the bound collection with Move calls, and a manual move clears the
 * active sort header.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MusicStudio.Classes;

// The default styles of the controls that name their own default style key are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace MusicStudio.Controls {
	/// <summary>
	/// The track list of the list pages: its TrackListViewItems show edit, delete, check and
	/// reorder controls as the Allow* switches say; tracks are reordered by drag and drop, files
	/// dropped from outside are handed on, and a click on a TrackListViewSortHeader sorts the
	/// track collection itself (so list and project indices stay the same).
	/// </summary>
	public class TrackListView : ListView {
		#region Events and Delegates
		/// <summary>
		/// Handlers get the index of the item's container in the list and the container itself.
		/// </summary>
		public delegate void ItemEditHandler(TrackListView sender, int itemIndex, TrackListViewItem item);
		public delegate void ItemDoubleClickHandler(TrackListView sender, int itemIndex);
		public delegate void ItemDeleteHandler(TrackListViewItem item);
		/// <summary>
		/// Handlers get the total number of items in the list, not the number of checked ones.
		/// </summary>
		public delegate void ItemCheckedHandler(int trackListCount);
		/// <summary>
		/// nMoveBy is the change in the index of the first moved track: positive when the block
		/// went down the list, negative when it went up.
		/// </summary>
		public delegate void ItemsMovedHandler(TrackListView sender, IList<MusicTrack> movedItems, int nMoveBy);

		public event ItemEditHandler OnItemEdit;
		public event ItemDoubleClickHandler OnItemDoubleClick;
		public event ItemDeleteHandler OnItemDelete;
		public event ItemCheckedHandler OnItemChecked;
		public event ItemsMovedHandler OnItemsMoved;

		/// <summary>
		/// Carries the paths of files dropped from outside the list; it is raised as
		/// OnFileDropEvent, which bubbles up to parent elements.
		/// </summary>
		public class FileDropRoutedEventArgs : RoutedEventArgs {
			public FileDropRoutedEventArgs(RoutedEvent routedEvent, object source, string[] droppedPaths)
				: base(routedEvent, source) {
				DroppedPaths = droppedPaths;
			}

			public string[] DroppedPaths { get; private set; }
		}

		public delegate void FileDropRoutedEventHandler(object sender, FileDropRoutedEventArgs e);

		public static readonly RoutedEvent OnFileDropEvent = EventManager.RegisterRoutedEvent(
			nameof(OnFileDrop), RoutingStrategy.Bubble, typeof(FileDropRoutedEventHandler), typeof(TrackListView));

		public event FileDropRoutedEventHandler OnFileDrop {
			add { AddHandler(OnFileDropEvent, value); }
			remove { RemoveHandler(OnFileDropEvent, value); }
		}
		#endregion

		#region Dependency Properties
		/// <summary>
		/// Edit, delete, reorder and the drag picture are on by default; unchecking is off.
		/// </summary>
		public static readonly DependencyProperty AllowEditTracksProperty =
			DependencyProperty.Register(nameof(AllowEditTracks), typeof(bool), typeof(TrackListView), new UIPropertyMetadata(true));
		public static readonly DependencyProperty AllowDeleteTracksProperty =
			DependencyProperty.Register(nameof(AllowDeleteTracks), typeof(bool), typeof(TrackListView), new UIPropertyMetadata(true));
		public static readonly DependencyProperty AllowUnCheckTracksProperty =
			DependencyProperty.Register(nameof(AllowUnCheckTracks), typeof(bool), typeof(TrackListView), new UIPropertyMetadata(false));
		public static readonly DependencyProperty AllowReorderProperty =
			DependencyProperty.Register(nameof(AllowReorder), typeof(bool), typeof(TrackListView), new UIPropertyMetadata(true));
		public static readonly DependencyProperty DisplayAdornerOnReorderProperty =
			DependencyProperty.Register(nameof(DisplayAdornerOnReorder), typeof(bool), typeof(TrackListView), new UIPropertyMetadata(true));

		public bool AllowEditTracks {
			get { return (bool)GetValue(AllowEditTracksProperty); }
			set { SetValue(AllowEditTracksProperty, value); }
		}

		public bool AllowDeleteTracks {
			get { return (bool)GetValue(AllowDeleteTracksProperty); }
			set { SetValue(AllowDeleteTracksProperty, value); }
		}

		public bool AllowUnCheckTracks {
			get { return (bool)GetValue(AllowUnCheckTracksProperty); }
			set { SetValue(AllowUnCheckTracksProperty, value); }
		}

		public bool AllowReorder {
			get { return (bool)GetValue(AllowReorderProperty); }
			set { SetValue(AllowReorderProperty, value); }
		}

		public bool DisplayAdornerOnReorder {
			get { return (bool)GetValue(DisplayAdornerOnReorderProperty); }
			set { SetValue(DisplayAdornerOnReorderProperty, value); }
		}
		#endregion

		#region Attributes
		/// <summary>
		/// Custom data format of reorder drags: it tells a drag of rows started in this list apart
		/// from files dropped from outside, and the data object under it holds the
		/// List&lt;MusicTrack&gt; being moved.
		/// </summary>
		private const string ReorderDataFormat = "MusicStudio.TrackListView.Reorder";
		/// <summary>
		/// Press point, relative to this list, from which the drag distance is measured.
		/// </summary>
		private Point m_dragStartPoint;
		/// <summary>
		/// Set by a left press on a row and cleared when a drag starts or on the next press; while
		/// it is set, a mouse move past the drag distance starts a drag.
		/// </summary>
		private TrackListViewItem m_dragStartItem;
		/// <summary>
		/// Row that now carries the drop target mark, kept so the mark can be taken off when the
		/// cursor moves to another row or leaves.
		/// </summary>
		private TrackListViewItem m_dropTargetItem;
		private DragAdorner m_dragAdorner;
		/// <summary>
		/// Header of the active sort column; a second click on it flips the direction.
		/// </summary>
		private TrackListViewSortHeader m_sortHeader;
		#endregion

		public TrackListView() {
			AllowDrop = true;
			// Column header clicks bubble up to the list, so one handler serves every sort header.
			AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(SortHeader_Click));
		}

		#region Item containers
		protected override DependencyObject GetContainerForItemOverride() {
			return new TrackListViewItem();
		}

		/// <summary>
		/// Items that are TrackListViewItems already are shown as they are, without a new
		/// container.
		/// </summary>
		protected override bool IsItemItsOwnContainerOverride(object item) {
			return item is TrackListViewItem;
		}

		/// <summary>
		/// Subscribes to the container's events; ClearContainerForItemOverride takes the same
		/// handlers off, so a reused container never calls them twice.
		/// </summary>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item) {
			base.PrepareContainerForItemOverride(element, item);
			TrackListViewItem listItem = element as TrackListViewItem;
			if (listItem != null) {
				listItem.OnEditClicked += Item_OnEditClicked;
				listItem.OnDeleteClicked += Item_OnDeleteClicked;
				listItem.OnCheckedClicked += Item_OnCheckedClicked;
				listItem.MouseDoubleClick += Item_MouseDoubleClick;
			}
		}

		protected override void ClearContainerForItemOverride(DependencyObject element, object item) {
			TrackListViewItem listItem = element as TrackListViewItem;
			if (listItem != null) {
				listItem.OnEditClicked -= Item_OnEditClicked;
				listItem.OnDeleteClicked -= Item_OnDeleteClicked;
				listItem.OnCheckedClicked -= Item_OnCheckedClicked;
				listItem.MouseDoubleClick -= Item_MouseDoubleClick;
			}
			base.ClearContainerForItemOverride(element, item);
		}

		private void Item_OnEditClicked(TrackListViewItem item) {
			// A double click reports itself as an edit too; it edits only where editing is allowed.
			if (AllowEditTracks)
				OnItemEdit?.Invoke(this, ItemContainerGenerator.IndexFromContainer(item), item);
		}

		private void Item_OnDeleteClicked(TrackListViewItem item) {
			if (AllowDeleteTracks)
				OnItemDelete?.Invoke(item);
		}

		private void Item_OnCheckedClicked(TrackListViewItem item) {
			OnItemChecked?.Invoke(Items.Count);
		}

		private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			// The index comes from the container that raised the event, and the event is sent
			// whatever the Allow* switches say.
			OnItemDoubleClick?.Invoke(this, ItemContainerGenerator.IndexFromContainer((DependencyObject)sender));
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
			base.OnSelectionChanged(e);
			// Only the one selected row gets IsSingleSelectedItem, and only while exactly one item
			// is selected; rows without a realized container are skipped.
			foreach (object item in Items) {
				TrackListViewItem container = ItemContainerGenerator.ContainerFromItem(item) as TrackListViewItem;
				if (container != null)
					container.IsSingleSelectedItem = (SelectedItems.Count == 1 && container.IsSelected);
			}
		}
		#endregion

		#region Player
		/// <summary>
		/// Follows the player to its new track; a multiple selection (the tracks the player plays)
		/// is kept, only brought into view.
		/// </summary>
		public void OnPlayerChangedTrack(object sender, RoutedPropertyChangedEventArgs<int> e) {
			int index = e.NewValue;
			// Indices outside the list, such as -1, are ignored.
			if (index < 0 || index >= Items.Count)
				return;

			// With two or more rows selected, the selection is kept and the new track is only
			// scrolled into view.
			if (SelectedItems.Count <= 1)
				SelectedIndex = index;
			ScrollIntoView(Items[index]);
		}
		#endregion

		#region Sorting
		/// <summary>
		/// Makes the given header the active sort column and sorts the tracks by its SortBy
		/// property; null clears the sort column and keeps the current order.
		/// </summary>
		public void UpdateSortColumn(TrackListViewSortHeader header) {
			// The old header loses its active mark before the new one is stored, so at most one
			// header shows as active.
			if (m_sortHeader != null && m_sortHeader != header)
				m_sortHeader.IsActiveSortHeader = false;
			m_sortHeader = header;
			// A null header, or one without SortBy, only clears the sort column; the list keeps
			// its order.
			if (header == null || string.IsNullOrEmpty(header.SortBy))
				return;

			header.IsActiveSortHeader = true;
			// Sorting needs the bound ObservableCollection; other item sources leave the order as
			// it is.
			ObservableCollection<MusicTrack> tracks = ItemsSource as ObservableCollection<MusicTrack>;
			if (tracks == null)
				return;

			// Looks the SortBy property up on MusicTrack by name, ignoring case; an unknown name
			// sorts nothing.
			PropertyDescriptor property = TypeDescriptor.GetProperties(typeof(MusicTrack)).Find(header.SortBy, true);
			if (property == null)
				return;

			// Values are compared with Comparer<object>.Default, so they must be of a comparable
			// type; OrderBy is a stable sort, so equal values keep their present order.
			List<MusicTrack> sorted = (header.SortDirection == ListSortDirection.Ascending)
				? tracks.OrderBy(t => property.GetValue(t), Comparer<object>.Default).ToList()
				: tracks.OrderByDescending(t => property.GetValue(t), Comparer<object>.Default).ToList();
			// Puts each sorted track in place with Move, front to back: for [C, A, B] sorted to
			// [A, B, C], A moves from 1 to 0 giving [A, C, B], B moves from 2 to 1 giving [A, B,
			// C], and C is already at 2.
			for (int i = 0; i < sorted.Count; i++) {
				int oldIndex = tracks.IndexOf(sorted[i]);
				if (oldIndex != i)
					tracks.Move(oldIndex, i);
			}
		}

		private void SortHeader_Click(object sender, RoutedEventArgs e) {
			// Only clicks whose original source is a TrackListViewSortHeader with a SortBy
			// property sort the list.
			TrackListViewSortHeader header = e.OriginalSource as TrackListViewSortHeader;
			if (header == null || string.IsNullOrEmpty(header.SortBy))
				return;

			// A repeated click on the active header flips the direction; any other header starts
			// at its DefaultDirection.
			if (header == m_sortHeader)
				header.SortDirection = (header.SortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
			else
				header.SortDirection = header.DefaultDirection;
			UpdateSortColumn(header);
		}
		#endregion

		#region Drag and drop
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
			base.OnPreviewMouseLeftButtonDown(e);
			// Every press first disarms an earlier drag, so a press that starts no drag leaves
			// nothing armed.
			m_dragStartItem = null;
			if (!AllowReorder)
				return;

			// The edit, delete and check controls keep their clicks; the reorder mark starts a drag.
			ButtonBase button = Utils.FindAnchestor<ButtonBase>(e.OriginalSource as Visual);
			TrackListViewItem item = Utils.FindAnchestor<TrackListViewItem>(e.OriginalSource as Visual);
			// Presses outside rows, and presses on any button but the reorder mark, start no drag;
			// presses on other parts of a row do.
			if (item == null || (button != null && button.Name != "PART_ReorderMark"))
				return;

			m_dragStartItem = item;
			// Taken relative to the list, as in OnPreviewMouseMove, so both points share one
			// frame.
			m_dragStartPoint = e.GetPosition(this);
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e) {
			base.OnPreviewMouseMove(e);
			// Moves without an armed row, or without the left button held, do nothing.
			if (m_dragStartItem == null || e.LeftButton != MouseButtonState.Pressed)
				return;

			Vector distance = e.GetPosition(this) - m_dragStartPoint;
			// The drag starts as soon as the move reaches the system minimum on either axis.
			if (Math.Abs(distance.X) < SystemParameters.MinimumHorizontalDragDistance
				&& Math.Abs(distance.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;

			TrackListViewItem startItem = m_dragStartItem;
			// Disarmed before DoDragDrop, so mouse moves during the drag cannot start another one.
			m_dragStartItem = null;

			// A drag of a selected row takes the whole selection along, in list order.
			List<MusicTrack> draggedTracks = startItem.IsSelected
				? SelectedItems.OfType<MusicTrack>().OrderBy(t => Items.IndexOf(t)).ToList()
				: new List<MusicTrack>();
			// A press on an unselected row, or a selection with no MusicTrack in it, falls back to
			// the pressed row's own track; a row whose content is no MusicTrack starts no drag.
			if (draggedTracks.Count == 0 && startItem.Content is MusicTrack)
				draggedTracks.Add((MusicTrack)startItem.Content);
			if (draggedTracks.Count == 0)
				return;

			// Marks the dragged rows while the drag runs; the finally block below takes the mark
			// off.
			SetDraggedState(draggedTracks, true);
			if (DisplayAdornerOnReorder) {
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
				if (layer != null) {
					// The grab offset is the press point inside the row, so the picture keeps the
					// same spot under the cursor.
					m_dragAdorner = new DragAdorner(this, startItem, e.GetPosition(startItem));
					layer.Add(m_dragAdorner);
					m_dragAdorner.SetPosition(e.GetPosition(this));
				}
			}

			try {
				// DoDragDrop returns only when the drag ends, after OnDrop has run for a drop on
				// this list; the finally block then removes the marks and the picture even when
				// the drag throws.
				DragDrop.DoDragDrop(this, new DataObject(ReorderDataFormat, draggedTracks), DragDropEffects.Move);
			} finally {
				SetDraggedState(draggedTracks, false);
				SetDropTarget(null, TrackListViewItem.ItemDropPositions.None);
				if (m_dragAdorner != null) {
					AdornerLayer.GetAdornerLayer(this)?.Remove(m_dragAdorner);
					m_dragAdorner = null;
				}
			}
		}

		protected override void OnDragOver(DragEventArgs e) {
			base.OnDragOver(e);
			// Starts from no effect, so data in any other format cannot be dropped.
			e.Effects = DragDropEffects.None;
			if (e.Data.GetDataPresent(ReorderDataFormat)) {
				e.Effects = DragDropEffects.Move;
				m_dragAdorner?.SetPosition(e.GetPosition(this));
				TrackListViewItem target = Utils.FindAnchestor<TrackListViewItem>(e.OriginalSource as Visual);
				// Marks the row under the cursor with the half it is over; between rows the target
				// is null and the mark is taken off.
				SetDropTarget(target, GetDropPosition(target, e));
			} else if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				// Files are accepted as a copy; OnDrop hands them on and moves nothing.
				e.Effects = DragDropEffects.Copy;
			}
			e.Handled = true;
		}

		protected override void OnDragLeave(DragEventArgs e) {
			base.OnDragLeave(e);
			// Leaving the list removes the target mark; OnDragOver sets it again when the cursor
			// comes back.
			SetDropTarget(null, TrackListViewItem.ItemDropPositions.None);
		}

		protected override void OnDrop(DragEventArgs e) {
			base.OnDrop(e);
			if (e.Data.GetDataPresent(ReorderDataFormat)) {
				TrackListViewItem target = Utils.FindAnchestor<TrackListViewItem>(e.OriginalSource as Visual);
				// The row and the half under the cursor at the drop decide the new place, as in
				// OnDragOver.
				MoveTracks(e.Data.GetData(ReorderDataFormat) as List<MusicTrack>, target, GetDropPosition(target, e));
				e.Handled = true;
			} else if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
				// An empty path list raises no event.
				if (paths != null && paths.Length > 0)
					RaiseEvent(new FileDropRoutedEventArgs(OnFileDropEvent, this, paths));
				e.Handled = true;
			}
			// Runs for every drop, so no row keeps a target mark.
			SetDropTarget(null, TrackListViewItem.ItemDropPositions.None);
		}

		private static TrackListViewItem.ItemDropPositions GetDropPosition(TrackListViewItem target, DragEventArgs e) {
			// With no row under the cursor, the tracks go after all the others.
			if (target == null)
				return TrackListViewItem.ItemDropPositions.After;
			// The upper half of the row means before it and the lower half after it: on a 20 pixel
			// row, Y = 9 gives Before and Y = 10 gives After.
			return (e.GetPosition(target).Y < target.ActualHeight / 2)
				? TrackListViewItem.ItemDropPositions.Before
				: TrackListViewItem.ItemDropPositions.After;
		}

		/// <summary>
		/// Moves the dragged tracks as one block before or after the target row; without a target
		/// they go to the end of the list.
		/// </summary>
		private void MoveTracks(List<MusicTrack> movedTracks, TrackListViewItem target, TrackListViewItem.ItemDropPositions position) {
			ObservableCollection<MusicTrack> tracks = ItemsSource as ObservableCollection<MusicTrack>;
			if (tracks == null || movedTracks == null || movedTracks.Count == 0)
				return;

			MusicTrack targetTrack = target?.Content as MusicTrack;
			// A drop onto one of the dragged rows moves nothing.
			if (targetTrack != null && movedTracks.Contains(targetTrack))
				return;

			// Index of the first dragged track before the move, used to work out nMoveBy.
			int oldFirstIndex = tracks.IndexOf(movedTracks[0]);
			// The list without the dragged tracks; the target's index is taken in this list, so
			// taking the block out cannot shift it.
			List<MusicTrack> rest = tracks.Where(t => !movedTracks.Contains(t)).ToList();
			int insertIndex = rest.Count;
			if (targetTrack != null) {
				insertIndex = rest.IndexOf(targetTrack);
				if (position == TrackListViewItem.ItemDropPositions.After)
					insertIndex++;
			}

			// Example: tracks [A, B, C, D, E] with [B, C] dropped after E: rest is [A, D, E], E is
			// at 2, After makes it 3, and the insert gives [A, D, E, B, C].
			rest.InsertRange(insertIndex, movedTracks);
			// Applies the new order with Move, as UpdateSortColumn does, so the same objects stay
			// in the collection.
			for (int i = 0; i < rest.Count; i++) {
				int oldIndex = tracks.IndexOf(rest[i]);
				if (oldIndex != i)
					tracks.Move(oldIndex, i);
			}

			// The hand-made order no longer follows any column, so the active sort header is
			// cleared.
			UpdateSortColumn(null);
			// In the example B goes from 1 to 3, so nMoveBy is 2; a drop that leaves the block
			// where it was raises no event.
			int nMoveBy = tracks.IndexOf(movedTracks[0]) - oldFirstIndex;
			if (nMoveBy != 0)
				OnItemsMoved?.Invoke(this, movedTracks, nMoveBy);
		}

		private void SetDraggedState(List<MusicTrack> tracks, bool isDragged) {
			foreach (MusicTrack track in tracks) {
				// Rows without a realized container are skipped.
				TrackListViewItem container = ItemContainerGenerator.ContainerFromItem(track) as TrackListViewItem;
				if (container != null)
					container.IsBeingDragged = isDragged;
			}
		}

		private void SetDropTarget(TrackListViewItem target, TrackListViewItem.ItemDropPositions position) {
			// The old target loses its marks only when another row, or none, becomes the target.
			if (m_dropTargetItem != null && m_dropTargetItem != target) {
				m_dropTargetItem.IsUnderDragCursor = false;
				m_dropTargetItem.ItemDropPosition = TrackListViewItem.ItemDropPositions.None;
			}
			m_dropTargetItem = target;
			if (target != null) {
				target.IsUnderDragCursor = true;
				target.ItemDropPosition = position;
			}
		}

		/// <summary>
		/// Half transparent picture of the dragged row that follows the mouse over the list.
		/// </summary>
		private class DragAdorner : Adorner {
			private readonly Rectangle m_picture;
			private readonly Point m_grabOffset;
			private Point m_position;

			public DragAdorner(UIElement adornedElement, FrameworkElement draggedItem, Point grabOffset)
				: base(adornedElement) {
				m_grabOffset = grabOffset;
				// The brush draws the row at the size the row had when the drag started, at 60
				// percent opacity.
				m_picture = new Rectangle {
					Width = draggedItem.ActualWidth,
					Height = draggedItem.ActualHeight,
					Fill = new VisualBrush(draggedItem),
					Opacity = 0.6
				};
				// Hit testing passes through the picture, so drag events over it still reach the
				// rows beneath.
				IsHitTestVisible = false;
				AddVisualChild(m_picture);
			}

			public void SetPosition(Point position) {
				// Update on the layer lays out the adorner again, which calls GetDesiredTransform
				// with the new position.
				m_position = position;
				(Parent as AdornerLayer)?.Update(AdornedElement);
			}

			public override GeneralTransform GetDesiredTransform(GeneralTransform transform) {
				GeneralTransformGroup result = new GeneralTransformGroup();
				result.Children.Add(base.GetDesiredTransform(transform));
				// Shifts the picture so the grab point sits at the cursor: a press 30 pixels into
				// the row, with the cursor at X = 200, puts the picture's left edge at X = 170.
				result.Children.Add(new TranslateTransform(m_position.X - m_grabOffset.X, m_position.Y - m_grabOffset.Y));
				return result;
			}

			protected override Size MeasureOverride(Size constraint) {
				m_picture.Measure(constraint);
				return m_picture.DesiredSize;
			}

			protected override Size ArrangeOverride(Size finalSize) {
				m_picture.Arrange(new Rect(finalSize));
				return finalSize;
			}

			/// <summary>
			/// The rectangle is the only visual child, so it is returned for any index.
			/// </summary>
			protected override Visual GetVisualChild(int index) {
				return m_picture;
			}

			protected override int VisualChildrenCount {
				get { return 1; }
			}
		}
		#endregion
	}
}
