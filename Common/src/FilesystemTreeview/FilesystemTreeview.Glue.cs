/*
 * Declares what a folder tree control offers: selecting a folder by URI or a node directly,
 * reading the selected folder, scrolling to the selection, refreshing, and disposal.
 */
using System;
using Peru;
using Common.Logging.Classes;
using Uri = Peru.Uri;

namespace Common.FilesystemTreeview
{
    public interface IFolderTreeControl : IDisposable
    {
        void SelectFirstFolder();
        bool SelectFolder(Uri uri);
        bool SelectTreeNode(TreeViewItemEx treeNode);
        void ScrollToSelectedFolder();
        Uri GetSelectedFolder();
        /// <summary>
        /// The implementation in FolderTreeControl always returns 0.
        /// </summary>
        int Refresh();
    }
}
