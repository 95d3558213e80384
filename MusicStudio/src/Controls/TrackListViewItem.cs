/*
 * A ListView item container that, once its template is applied, looks up optional edit, delete,
 * check and reorder parts. It wires the first three parts' clicks to its own events and binds each
 * part's visibility to a flag on the nearest TrackListView ancestor. A left double-click on the
 * item raises the edit event unless it landed on one of the visible action parts. Four attached
 * dependency properties hold drag-and-drop and selection state. Their CLR setters store the value
 * and switch the visual state, so the state changes only when code assigns through these wrappers,
 * not through SetValue or a binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace MusicStudio.Controls {
	/// <summary>
	/// This class is a ListViewItem with several extra functionality.
	/// It has edit, delete, check and reorder controls whose visibility is
	/// bound to the corresponding properties of the hosting TrackListView.
	/// It also supports IsBeingDragged attached property to indicate whether the 
	/// item is being dragged.
	/// </summary>
	[TemplateVisualState(GroupName = "DraggingStates", Name = "NotDragged")]
	[TemplateVisualState(GroupName = "DraggingStates", Name = "Dragged")]
	[TemplateVisualState(GroupName = "DraggingStates", Name = "MouseOverOnDrag")]
	[TemplateVisualState(GroupName = "ItemSelectionStates", Name = "NotSingleSelected")]
	[TemplateVisualState(GroupName = "ItemSelectionStates", Name = "SingleSelected")]
	[TemplateVisualState(GroupName = "ItemDropPosition", Name = "DropNoWhere")]
	[TemplateVisualState(GroupName = "ItemDropPosition", Name = "DropBefore")]
	[TemplateVisualState(GroupName = "ItemDropPosition", Name = "DropAfter")]
	[TemplatePart(Name = "PART_EditButton", Type = typeof(ButtonBase))]
	[TemplatePart(Name = "PART_DeleteButton", Type = typeof(ButtonBase))]
	[TemplatePart(Name = "PART_ReorderMark", Type = typeof(ButtonBase))]
	[TemplatePart(Name = "PART_CheckBox", Type = typeof(CheckBox))]
	public class TrackListViewItem : ListViewItem {
		#region Events and Delegates
		/// <summary>
		/// Handlers receive the item container that raised the event, not the clicked button.
		/// </summary>
		public delegate void ItemButtonClickedHandler(TrackListViewItem sender);
		/// <summary>
		/// Raised by the edit button and also by a left double-click anywhere on the item outside
		/// the visible edit, delete and check parts.
		/// </summary>
		public event ItemButtonClickedHandler OnEditClicked;
		public event ItemButtonClickedHandler OnDeleteClicked;
		/// <summary>
		/// Raised on each click of the check box; only the item is passed, so the handler must read
		/// the check state itself.
		/// </summary>
		public event ItemButtonClickedHandler OnCheckedClicked;
		#endregion

		#region Dependency Properties
		/// <summary>
		/// Where the dragged item would be inserted relative to this item; None selects the
		/// DropNoWhere visual state.
		/// </summary>
		public enum ItemDropPositions { None, Before, After };

		public static readonly DependencyProperty IsBeingDraggedProperty =
			DependencyProperty.RegisterAttached(nameof(IsBeingDragged), typeof(bool),
				typeof(TrackListViewItem), new UIPropertyMetadata(false));

		public static readonly DependencyProperty IsUnderDragCursorProperty =
			DependencyProperty.RegisterAttached(nameof(IsUnderDragCursor), typeof(bool),
				typeof(TrackListViewItem), new UIPropertyMetadata(false));

		public static readonly DependencyProperty ItemDropPositionProperty =
			DependencyProperty.RegisterAttached(nameof(ItemDropPosition), typeof(ItemDropPositions),
				typeof(TrackListViewItem), new UIPropertyMetadata(ItemDropPositions.None));

		public static readonly DependencyProperty IsSingleSelectedItemProperty =
			DependencyProperty.RegisterAttached(nameof(IsSingleSelectedItem), typeof(bool),
				typeof(TrackListViewItem), new UIPropertyMetadata(false));
		#endregion

		#region Attributes
		/// <summary>
		/// Cached template parts, kept so a later OnApplyTemplate can detach handlers from the old
		/// template's parts; each stays null when the template lacks that part.
		/// </summary>
		private ButtonBase m_editButton = null;
		private ButtonBase m_deleteButton = null;
		/// <summary>
		/// Typed as ButtonBase but filled with the CheckBox part, which derives from ButtonBase.
		/// </summary>
		private ButtonBase m_checkedCheckBox = null;
		#endregion

		#region Constructor / Destructor

		// Defining the default style of the TrackListViewItem
		static TrackListViewItem() {
			// Makes the theme style keyed by this type apply instead of the inherited ListViewItem
			// style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
				typeof(TrackListViewItem),
				new FrameworkPropertyMetadata(typeof(TrackListViewItem)));
		}

		/// <summary>
		/// Detaches the Click handlers from whichever parts were found and clears the references.
		/// </summary>
		~TrackListViewItem() {
			if (m_editButton != null)
				m_editButton.Click -= m_editButton_MouseButtonUp;
			m_editButton = null;

			if (m_deleteButton != null)
				m_deleteButton.Click -= m_deleteButton_MouseButtonUp;
			m_deleteButton = null;

			if (m_checkedCheckBox != null)
				m_checkedCheckBox.Click -= m_checkedCheckBox_MouseButtonUp;
			m_checkedCheckBox = null;
		}
		#endregion

		#region Control Overrides
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			if (Template == null)
				return;

			var parent = ItemsControl.ItemsControlFromItemContainer(this);
			
			// Unhook the previous template's part first, because OnApplyTemplate runs again
			// whenever the template is replaced.
			if (m_checkedCheckBox != null)
				m_checkedCheckBox.Click -= m_checkedCheckBox_MouseButtonUp;
			m_checkedCheckBox = Template.FindName("PART_CheckBox", this) as CheckBox;
			if (m_checkedCheckBox != null) {
				m_checkedCheckBox.Click += m_checkedCheckBox_MouseButtonUp;
                // This local Hidden value is replaced by SetBinding below. The bound
                // AllowUnCheckTracks value then decides: true gives Visible, false gives
                // Collapsed, since BooleanToVisibilityConverter never returns Hidden.
                m_checkedCheckBox.Visibility = Visibility.Hidden;
                var binding = new Binding("AllowUnCheckTracks");
                binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor);
                binding.RelativeSource.AncestorType = typeof(TrackListView);
                binding.Converter = new BooleanToVisibilityConverter();
                m_checkedCheckBox.SetBinding(CheckBox.VisibilityProperty, binding);
            }

            if (m_editButton != null)
				m_editButton.Click -= m_editButton_MouseButtonUp;
			// Same pattern as the check box, with visibility driven by the ancestor's
			// AllowEditTracks.
			m_editButton = Template.FindName("PART_EditButton", this) as ButtonBase;
			if (m_editButton != null) {
				m_editButton.Click += m_editButton_MouseButtonUp;
                m_editButton.Visibility = Visibility.Hidden;
                var binding = new Binding("AllowEditTracks");
                binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor);
                binding.RelativeSource.AncestorType = typeof(TrackListView);
                binding.Converter = new BooleanToVisibilityConverter();
                m_editButton.SetBinding(Button.VisibilityProperty, binding);
            }

            if (m_deleteButton != null)
				m_deleteButton.Click -= m_deleteButton_MouseButtonUp;
			// Same pattern again, with visibility driven by AllowDeleteTracks.
			m_deleteButton = Template.FindName("PART_DeleteButton", this) as ButtonBase;
			if (m_deleteButton != null) {
				m_deleteButton.Click += m_deleteButton_MouseButtonUp;
                m_deleteButton.Visibility = Visibility.Hidden;
                var binding = new Binding("AllowDeleteTracks");
                binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor);
                binding.RelativeSource.AncestorType = typeof(TrackListView);
                binding.Converter = new BooleanToVisibilityConverter();
                m_deleteButton.SetBinding(Button.VisibilityProperty, binding);
			}

			// The reorder mark gets only a tooltip and a visibility bound to AllowReorder; no
			// click handler is attached and no reference is kept.
			var reorderMark = Template.FindName("PART_ReorderMark", this) as ButtonBase;
			if (reorderMark != null) {
                reorderMark.ToolTip = Ash_Lang2.Interop.Lang._("MusicStudio.TrackListViewItem.DragDropReorderTooltip", "Click and drag to reorder tracks.");
                reorderMark.Visibility = Visibility.Hidden;
                var binding = new Binding("AllowReorder");
                binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor);
                binding.RelativeSource.AncestorType = typeof(TrackListView);
                binding.Converter = new BooleanToVisibilityConverter();
                reorderMark.SetBinding(Button.VisibilityProperty, binding);
            }
		}

		private void m_editButton_MouseButtonUp(object sender, RoutedEventArgs e) {
			// Marking the bubbling Click as handled keeps ancestors such as the hosting list from
			// also reacting to the button click.
			e.Handled = true;
			OnEditClicked?.Invoke(this);
		}

		private void m_deleteButton_MouseButtonUp(object sender, RoutedEventArgs e) {
			e.Handled = true;
			OnDeleteClicked?.Invoke(this);
		}

		private void m_checkedCheckBox_MouseButtonUp(object sender, RoutedEventArgs e) {
			e.Handled = true;
			OnCheckedClicked?.Invoke(this);
		}

		protected override void OnMouseDoubleClick(MouseButtonEventArgs e) {
			base.OnMouseDoubleClick(e);

			// A double-click made with any other button leaves the edit event unraised.
			if (e.LeftButton == MouseButtonState.Pressed) {
				// If the ButtonBase returned for the click position is a visible edit, delete or
				// check part, the double-click belongs to that part and no edit event is raised.
				ButtonBase t = Classes.Utils.GetItemAtPosition<ButtonBase>(this, e.GetPosition(this), true);
				if (t != null) {
					if ((m_editButton?.IsVisible == true) && (m_editButton == t))
						return;

					if ((m_deleteButton?.IsVisible == true) && (m_deleteButton == t))
						return;

					if ((m_checkedCheckBox?.IsVisible == true) && (m_checkedCheckBox == t))
						return;
				}

				// Reached when no ButtonBase was found or it was another one, for example the
				// reorder mark, so double-clicking the reorder mark still raises edit.
				OnEditClicked?.Invoke(this);
			}
		}
		#endregion

		#region Public Properties
		[System.ComponentModel.Description("Gets or sets a value that indicates whether the list item is currently dragged or not.")]
		[System.ComponentModel.Category("Behavior")]
		public bool IsBeingDragged {
			get { return (bool)GetValue(IsBeingDraggedProperty); }
			set {
				SetValue(IsBeingDraggedProperty, value);
				// Example: with IsUnderDragCursor true, clearing IsBeingDragged goes to
				// MouseOverOnDrag rather than NotDragged.
				if (value)
					VisualStateManager.GoToState(this, "Dragged", true);
				else {
					if (IsUnderDragCursor)
						VisualStateManager.GoToState(this, "MouseOverOnDrag", true);
					else
						VisualStateManager.GoToState(this, "NotDragged", true);
				}
			}
		}

		[System.ComponentModel.Description("Gets or sets a value that indicates whether the list item is currently hovered (while another item is dragged) or not.")]
		[System.ComponentModel.Category("Behavior")]
		public bool IsUnderDragCursor {
			get { return (bool)GetValue(IsUnderDragCursorProperty); }
			set {
				SetValue(IsUnderDragCursorProperty, value);

				// While this item is itself dragged, the Dragged state is kept. The hover flag is
				// still stored, so the IsBeingDragged setter can choose MouseOverOnDrag later.
				if (IsBeingDragged)
					return;

				if (value)
					VisualStateManager.GoToState(this, "MouseOverOnDrag", true);
				else
					VisualStateManager.GoToState(this, "NotDragged", true);
			}
		}

		[System.ComponentModel.Description("Gets or sets a value that indicates where the currently dragged item would be inserted on dropping.")]
		[System.ComponentModel.Category("Behavior")]
		public ItemDropPositions ItemDropPosition {
			get { return (ItemDropPositions)GetValue(ItemDropPositionProperty); }
			set {
				SetValue(ItemDropPositionProperty, value);

				// While dragged, the drop position is stored without a state change. Clearing
				// IsBeingDragged later does not replay the DropBefore or DropAfter state.
				if (IsBeingDragged)
					return;

				if (value == ItemDropPositions.Before) {
					VisualStateManager.GoToState(this, "DropBefore", true);
				} else if (value == ItemDropPositions.After) {
					VisualStateManager.GoToState(this, "DropAfter", true);
				} else {
					VisualStateManager.GoToState(this, "DropNoWhere", true);
				}
			}
		}

		[System.ComponentModel.Description("Gets or sets a value that indicates whether the list item is the only selected item int hte list or not.")]
		[System.ComponentModel.Category("Behavior")]
		public bool IsSingleSelectedItem {
			get { return (bool)GetValue(IsSingleSelectedItemProperty); }
			set {
				SetValue(IsSingleSelectedItemProperty, value);

				// Only the ItemSelectionStates group changes here, independent of the dragging and
				// drop-position groups.
				if (value)
					VisualStateManager.GoToState(this, "SingleSelected", true);
				else
					VisualStateManager.GoToState(this, "NotSingleSelected", true);
			}
		}
		#endregion
	}
}
