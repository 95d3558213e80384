using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Controls {
    /// <summary>
    /// Row container of EditListView; the selected row shows the EditListViewGridEdit parts of
    /// its cell templates instead of the EditListViewGridNormal parts.
    /// </summary>
    public class EditListViewItem : ListViewItem {
    }

    /// <summary>
    /// Cell part shown while the row is not being edited.
    /// </summary>
    public class EditListViewGridNormal : Grid {
    }

    /// <summary>
    /// Cell part shown while the row is being edited; collapsed until EditListView shows it.
    /// </summary>
    public class EditListViewGridEdit : Grid {
        public EditListViewGridEdit() {
            Visibility = Visibility.Collapsed;
        }
    }
}
