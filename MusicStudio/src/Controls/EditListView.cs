/*
 * Shows a list whose selected row switches to an edit layout. On each selection change,
 * setItemEdit returns the row held in oldItem to its normal layout and switches the new row to its
 * edit layout. applyControls does the switch by toggling every EditListViewGridNormal and
 * EditListViewGridEdit element in the row's visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MusicStudio.Controls {
    [StyleTypedProperty(Property="ItemContainerStyle", StyleTargetType=typeof(EditListViewItem))]
    public class EditListView : ListView {

        /// <summary>
        /// Points the default style key at this type, so a style keyed by EditListView is applied
        /// instead of the ListView one.
        /// </summary>
        static EditListView() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditListView), new FrameworkPropertyMetadata(typeof(EditListView)));
        }

        public EditListView() {
            Editable = true;
        }

        /// <summary>
        /// Gets and sets if the list has editable functions
        /// </summary>
        public bool Editable { get; set; }
        /// <summary>
        /// The current editable item
        /// </summary>
        EditListViewItem oldItem;

        /// <summary>
        /// Sets the editable property of the list item
        /// We store it because of initialize latencies
        /// </summary>
        void setItemEdit(EditListViewItem item, bool edit)
        {
            if (Editable) {
                // With edit true, the previous row is passed false and goes back to normal; if it
                // is the same row, it is reverted and then switched straight back.
                if (oldItem != null) {
                    applyControls(oldItem, !edit);
                }
                // Item is never null here: rows without a generated container are skipped
                // before this call.
                applyControls(item, edit);
                oldItem = item;
            }
        }

        /// <summary>
        /// Depth-first walk with an explicit stack; children of toggled grids are still visited, so
        /// nested grids switch too. Edit true collapses normal grids and shows edit grids, and
        /// false reverses both.
        /// </summary>
        void applyControls(EditListViewItem item, bool edit)
        {
            var s = new System.Collections.Generic.Stack<FrameworkElement>();

                s.Push(item);
                while (s.Count > 0) {
                    FrameworkElement fe = s.Pop();
                    if (fe is EditListViewGridNormal) {
                        if (edit) {
                            fe.Visibility = Visibility.Collapsed;
                        }
                        else {
                            fe.Visibility = Visibility.Visible;
                        }
                    }

                    if (fe is EditListViewGridEdit) {
                        if (edit) {
                            fe.Visibility = Visibility.Visible;
                        }
                        else {
                            fe.Visibility = Visibility.Collapsed;
                        }
                    }
                    int nChildCount = VisualTreeHelper.GetChildrenCount(fe);
                    for (int i = 0; i < nChildCount; i++) {
                        DependencyObject child = VisualTreeHelper.GetChild(fe, i);
                        if (child is FrameworkElement) {
                            s.Push(child as FrameworkElement);
                        }
                    }
                }
           
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {

            // SelectedIndex is -1 when the selection is cleared, and nothing is switched back
            // then; ContainerFromIndex gives null for a row whose container is not generated.
            if (SelectedIndex >= 0) {
                EditListViewItem item = ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as EditListViewItem;
                if (item != null) {
                    setItemEdit(item, true);
                }
            }
            base.OnSelectionChanged(e);
        }
        
        /// <summary>
        /// Every generated row is an EditListViewItem, which the cast in OnSelectionChanged relies
        /// on.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new EditListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is EditListViewItem;
        }

    }
}
