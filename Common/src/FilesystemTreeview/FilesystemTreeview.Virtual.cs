/*
 * Declares the callbacks a tree sends to its listener when an item is selected or clicked, and the
 * refresh action a handler exposes.
 */
using System.Windows.Controls;

namespace Common.FilesystemTreeview
{
    public interface ITreeviewEventListener
    {
        void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx);
        void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx);
    }

    public interface ITreeviewActionHandler
    {
        int Refresh();
    }
}
