/*
 * Connects a FilesystemTreeview to the file system. The control becomes the view's DataContext,
 * supplies the root entries through RootItems, and passes selection and click events on to a
 * listener. It also selects, scrolls to and refreshes folders on request. The view and the
 * listener are held through weak references, so this object does not keep them alive. While the
 * view is visible the control registers as a volume listener. Each volume added or removed event
 * restarts a 250 ms timer, and the timer's tick rebuilds the roots and reselects the folder that
 * was selected before. Disposal stops the timer and the root watchers, then detaches the handlers
 * on the UI dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using Peru;
using Peru.Interfaces;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Uri = Peru.Uri;

namespace Common.FilesystemTreeview
{
    public class FolderTreeControl : IFolderTreeControl, ITreeviewActionHandler, IFileSystemVolumeListener
    {
        private static readonly Common.Logging.Interfaces.ILog Log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Weak, so the control never keeps the view alive. GetTreeView returns null once the view
        /// has been collected or the control disposed, and every public method checks for that.
        /// </summary>
        private WeakReference m_treeView;
        private WeakReference m_eventListener;

        private ObservableCollection<TreeViewItemEx> m_rootItems = null;
        private RoutedEventHandler m_treeItemSelectedEvent;
        private RoutedEventHandler m_treeItemClickedEvent;
        private DependencyPropertyChangedEventHandler m_treeIsVisibleChangedEvent;
        /// <summary>
        /// Debounce timer for volume changes; disposal sets it to null, and TriggerRefresh checks
        /// for that.
        /// </summary>
        private DispatcherTimer m_refreshTimer;
        /// <summary>
        /// True only while FileSystemManager has accepted this control as a volume listener.
        /// </summary>
        private bool m_bVolumeListenerRegistered;
        /// <summary>
        /// Folder selected by Refresh when the previously selected folder is gone.
        /// </summary>
        private readonly Peru.System.UserFilesFolderTypes m_refreshDefaultFolder;

        /// <summary>
        /// The timer and the weak references are always set up. The view wiring runs only for a
        /// non-null view, so a control built with a null view has no handlers and never registers
        /// for volume events by itself.
        /// </summary>
        public FolderTreeControl(
            FilesystemTreeview treeView,
            ITreeviewEventListener eventListener,
            Peru.System.UserFilesFolderTypes defaultRefreshFolder = Peru.System.UserFilesFolderTypes.Documents)
        {
            m_refreshDefaultFolder = defaultRefreshFolder;
            m_bVolumeListenerRegistered = false;
            m_refreshTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(250),
                IsEnabled = false
            };
            // The timer starts disabled; TriggerRefresh is the only code here that starts it.
            m_refreshTimer.Tick += m_refreshTimer_Tick;

            m_eventListener = new WeakReference(eventListener);
            m_treeView = new WeakReference(treeView);
            if (treeView == null) return;

            // The delegates are stored in fields so that disposal can unsubscribe exactly the same
            // instances later.
            m_treeItemSelectedEvent = TreeItemSelected;
            m_treeItemClickedEvent = TreeItemClicked;
            m_treeIsVisibleChangedEvent = TreeIsVisibleChanged;

            // The view binds to this object, and reading RootItems through the binding is what
            // first fills the roots.
            treeView.DataContext = this;
            // IsVisibleChanged fires only on later changes, so a view that is already visible has
            // to be registered here.
            if (treeView.IsVisible)
            {
                ListensToVolumeChanges = true;
            }

            treeView.OnTreeViewSelectedItemChanged += m_treeItemSelectedEvent;
            treeView.OnTreeViewItemClicked += m_treeItemClickedEvent;
            treeView.IsVisibleChanged += m_treeIsVisibleChangedEvent;
        }

        /// <summary>
        /// Finalizer path: DisposeInstance detaches the handlers through the dispatcher, because a
        /// finalizer does not run on the UI thread.
        /// </summary>
        ~FolderTreeControl()
        {
            this.Dispose();
        }

        private FilesystemTreeview GetTreeView()
        {
            if (m_treeView == null) return null;
            return m_treeView.Target as FilesystemTreeview;
        }
        private ITreeviewEventListener GetListener()
        {
            if (m_eventListener == null) return null;
            return m_eventListener.Target as ITreeviewEventListener;
        }

        /// <summary>
        /// Built lazily on first read, so roots are enumerated only when the view or a caller first
        /// asks for them.
        /// </summary>
        public ObservableCollection<TreeViewItemEx> RootItems
        {
            get
            {
                if (m_rootItems == null)
                {
                    InitInitial();
                }
                return m_rootItems;
            }
        }


        /// <summary>
        /// Creates the collection only if it is missing, then always calls InitRootEntries, which
        /// appends to the collection rather than replacing its contents.
        /// </summary>
        protected void InitInitial()
        {
            if (m_rootItems == null)
                m_rootItems = new ObservableCollection<TreeViewItemEx>();

            InitRootEntries();
        }

        /// <summary>
        /// OriginalSource can be the data item itself or a container TreeViewItem whose Header
        /// holds the data item. Both forms are accepted, and the loading placeholder is ignored so
        /// the listener never sees it.
        /// </summary>
        private void TreeItemSelected(object sender, RoutedEventArgs e)
        {
            TreeViewItemEx treeItem = e.OriginalSource as TreeViewItemEx;
            if (treeItem == null)
            {
                System.Windows.Controls.TreeViewItem tvItem = e.OriginalSource as System.Windows.Controls.TreeViewItem;
                if (tvItem == null) return;
                if (tvItem.Header is TreeViewItemLoading) return;
                treeItem = tvItem.Header as TreeViewItemEx;
            }

            if (treeItem == null) return;

            ITreeviewEventListener eventListener = GetListener();
            if (eventListener != null)
            {
                eventListener.onTreeViewItemSelected(treeItem);
            }
        }

        /// <summary>
        /// Unlike selection, only a TreeViewItemEx source is passed on; container items are
        /// ignored.
        /// </summary>
        private void TreeItemClicked(object sender, RoutedEventArgs e)
        {
            TreeViewItemEx treeItem = e.OriginalSource as TreeViewItemEx;
            if (treeItem == null) return;
            ITreeviewEventListener eventListener = GetListener();
            if (eventListener != null)
            {
                eventListener.onTreeViewItemClicked(treeItem);
            }
        }

        /// <summary>
        /// Ties volume listening to visibility: a hidden view is not refreshed, and showing the
        /// view again registers it.
        /// </summary>
        private void TreeIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ListensToVolumeChanges = (bool)e.NewValue;
        }

        /// <summary>
        /// The setter does nothing when the value is unchanged. When enabling, the stored flag
        /// takes the result of AddVolumeListener, so a failed registration leaves it false and a
        /// later set to true tries again.
        /// </summary>
        public bool ListensToVolumeChanges
        {
            get { return m_bVolumeListenerRegistered; }
            set
            {
                if (value == m_bVolumeListenerRegistered) return;
                if (value)
                {
                    m_bVolumeListenerRegistered = FileSystemManager.AddVolumeListener(this);
                }
                else
                {
                    FileSystemManager.RemoveVolumeListener(this);
                    m_bVolumeListenerRegistered = false;
                }
            }
        }

        /// <summary>
        /// With bAllowVirtual false, only "file" URIs come back. For example, a selected "shellid"
        /// folder yields null.
        /// </summary>
        private Uri GetSelectedFolderUri(bool bAllowVirtual)
        {
            FilesystemTreeview treeView = GetTreeView();
            if (treeView == null) return null;
            // Uses a direct cast, unlike the other selection readers, so the selected item is
            // expected to be a TreeViewItemEx or null.
            TreeViewItemEx item = (TreeViewItemEx)treeView.TreeView.SelectedItem;
            Uri folderUri = null;
            if (item != null) folderUri = item.uri;
            if (folderUri != null)
            {
                if (!bAllowVirtual)
                {
                    //ignore other than "file://" schemes.
                    if (!utils.uriHasScheme(folderUri, "file"))
                        folderUri = null;
                }
            }
            return folderUri;
        }

        private bool IsSelectedFolderUri(Uri uri)
        {
            FilesystemTreeview treeView = GetTreeView();
            if (treeView == null) return false;
            TreeViewItemEx tvItem = treeView.TreeView.SelectedItem as TreeViewItemEx;
            if (tvItem == null) return false;
            return tvItem.uri.Equals(uri);
        }

        public Uri GetSelectedFolder()
        {
            FilesystemTreeview treeView = GetTreeView();
            if (treeView == null) return null;
            TreeViewItemEx tvItem = treeView.TreeView.SelectedItem as TreeViewItemEx;
            if (tvItem == null) return null;
            return tvItem.uri;
        }

        /// <summary>
        /// On an empty tree it first fills the roots and forces a layout pass, so the item list
        /// exists before the first entry is selected.
        /// </summary>
        public void SelectFirstFolder()
        {
            FilesystemTreeview treeView = GetTreeView();
            if (treeView == null) return;

            if (treeView.TreeView.Items.Count == 0)
            {
                InitInitial();
                treeView.UpdateLayout();
            }
            if (treeView.TreeView.Items.Count > 0)
            {
                if (treeView.TreeView.Items[0] is TreeViewItemEx)
                {
                    SelectTreeNode((TreeViewItemEx)treeView.TreeView.Items[0]);
                }
            }
        }

        /// <summary>
        /// Returns true when the folder is selected or was already selected. It returns false for a
        /// null or missing folder, a collected view, or a folder not found in the tree.
        /// </summary>
        public bool SelectFolder(Uri uri)
        {
            if (uri == null) return false;
            // A file URI is replaced by its parent folder, so passing a file selects the folder
            // that contains it.
            if (Peru.System.FileExists(uri)) if (Pathes.HasParentFolder(uri)) uri = Pathes.GetParentFolderUri(uri);
            if (!Peru.System.FolderExists(uri)) return false;
            string sUri = uri.ToString();
            if (utils.uriHasScheme(uri, "file") && !sUri.EndsWith("/"))
            {
                uri = new Uri(sUri + "/");
            }

            Uri actuellFolder = GetSelectedFolder();
            if (actuellFolder != null && actuellFolder.Equals(uri)) return true;

            FilesystemTreeview treeView = GetTreeView();
            if (treeView == null) return false;
            if (treeView.TreeView.Items.Count == 0) InitInitial();
            // The layout pass makes sure item containers exist before FindItemWithUri searches
            // them.
            treeView.UpdateLayout();

            System.Windows.Controls.TreeViewItem treeItem;
            treeView.FindItemWithUri(uri, out treeItem);
            if (treeItem != null)
            {
                treeItem.IsSelected = true;
                // The second layout pass realizes the selected container so that BringIntoView can
                // scroll to it.
                treeView.TreeView.UpdateLayout();
                treeItem.BringIntoView();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Also expands the node, which lets the tree request its children. Returns whether a
        /// container was found for the node.
        /// </summary>
        public bool SelectTreeNode(TreeViewItemEx treeNode)
        {
            FilesystemTreeview treeView = GetTreeView();
            if (treeView == null) return false;
            System.Windows.Controls.TreeViewItem treeItem = treeView.FindItem(treeNode);
            if (treeItem != null)
            {
                treeItem.IsSelected = true;
                treeItem.IsExpanded = true;
                treeView.TreeView.UpdateLayout();
                treeItem.BringIntoView();
            }
            return treeItem != null;
        }

        /// <summary>
        /// Appends one item per root URI that FileSystemManager reports, using the URI, the small
        /// icon URI and the display name of the root's file object. Root items get no Parent.
        /// </summary>
        private void InitRootEntries()
        {
            using (Peru.Enum en = FileSystemManager.GetRootURIEnum())
            {
                if (en != null)
                {
                    while (en.HasMore())
                    {
                        Uri uri = FileSystemManager.GetNextRootURI(en);
                        if (uri != null)
                        {
                            string s = uri.ToString();
                            // Any root whose URI contains this fixed marker string is logged and
                            // left out; worker_DoWork in TreeViewItemEx filters the same string
                            // among subfolders.
                            if (s.Contains("2e8002e86b3d0dfc9545a304e611f97089dc"))
                            {
                                Log.Info("ellemex scout detected in rootitems - ignoring");
                                continue;
                            }
                            using (Peru.FileObject fileObj = FileSystemManager.GetFileObject(uri))
                            {
                                if (fileObj != null)
                                {
                                    m_rootItems.Add(new TreeViewItemEx(fileObj.GetURI(), fileObj.GetIconURI(false), fileObj.GetName()));
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The selection is read before the roots are cleared, because clearing removes the
        /// selected item. After the reload, the old folder is reselected if it still exists;
        /// otherwise the default user folder given to the constructor is selected.
        /// </summary>
        public int Refresh()
        {
            Uri actuellFolder = GetSelectedFolder();
            if (m_rootItems != null) m_rootItems.Clear();
            InitRootEntries();
            if (actuellFolder != null && Peru.System.FolderExists(actuellFolder))
            {
                SelectFolder(actuellFolder);
            }
            else
            {
                SelectFolder(Peru.System.GetUserFilesFolder(m_refreshDefaultFolder));
            }

            return 0;
        }

        /// <summary>
        /// Fills and lays out an empty tree first, then scrolls to the container of the selected
        /// item, if there is one.
        /// </summary>
        public void ScrollToSelectedFolder()
        {
            FilesystemTreeview treeView = GetTreeView();
            if (treeView == null) return;

            if (treeView.TreeView.Items.Count == 0)
            {
                InitInitial();
            }

            treeView.UpdateLayout();

            TreeViewItemEx tvItem = treeView.TreeView.SelectedItem as TreeViewItemEx;
            if (tvItem == null) return;

            System.Windows.Controls.TreeViewItem treeItem = treeView.FindItem(tvItem);
            if (treeItem != null)
            {
                treeItem.BringIntoView();
            }
        }

        /// <summary>
        /// Stopping first makes each burst of volume events lead to exactly one Refresh.
        /// </summary>
        private void m_refreshTimer_Tick(object sender, EventArgs e)
        {
            m_refreshTimer.Stop();
            this.Refresh();
        }

        /// <summary>
        /// Stop then Start restarts the 250 ms interval. For example, events at 0, 100 and 200 ms
        /// produce a single refresh at about 450 ms.
        /// </summary>
        private void TriggerRefresh()
        {
            if (m_refreshTimer != null)
            {
                m_refreshTimer.Stop();
                m_refreshTimer.Start();
            }
        }

        public void OnVolumeAdded(string sAddedUri)
        {
            TriggerRefresh();
        }

        public void OnVolumeRemoved(string sRemovedUri)
        {
            TriggerRefresh();
        }

        /// <summary>
        /// Synchronized locks on the instance, so Dispose and the finalizer cannot run this at the
        /// same time. Because m_treeView is set to null at the end, a second call skips the cleanup
        /// block.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
            if (m_treeView != null)
            {
                if (m_refreshTimer != null)
                {
                    m_refreshTimer.Stop();
                }
                m_refreshTimer = null;
                m_eventListener = null;
                ListensToVolumeChanges = false;
                if (m_rootItems != null)
                {
                    // StopWatcher is called on each root item only; child items are not visited
                    // here.
                    foreach (var root in m_rootItems)
                    {
                        root.StopWatcher();
                    }
                }
                // The detaching is queued on the UI dispatcher, because this may run on the
                // finalizer thread. The handlers, view and roots are passed as arguments because
                // the fields are cleared right below, before the queued action runs. Without an
                // Application, the queued detach is skipped.
                if (System.Windows.Application.Current != null)
                {
                    var dispatcher = System.Windows.Application.Current.Dispatcher;
                    dispatcher.BeginInvoke(new Action<FilesystemTreeview, RoutedEventHandler, RoutedEventHandler, DependencyPropertyChangedEventHandler, ObservableCollection<TreeViewItemEx>>(
                        (fsTreeView, selHandler, clckHandler, visHandler, rootItems) =>
                    {
                        if (fsTreeView != null)
                        {
                            fsTreeView.DataContext = null;
                            if (selHandler != null) fsTreeView.OnTreeViewSelectedItemChanged -= selHandler;
                            if (clckHandler != null) fsTreeView.OnTreeViewItemClicked -= clckHandler;
                            if (visHandler != null) fsTreeView.IsVisibleChanged -= visHandler;
                            fsTreeView = null;
                        }
                        selHandler = null;
                        clckHandler = null;
                        visHandler = null;
                        if (rootItems != null)
                        {
                            rootItems.Clear();
                        }
                        rootItems = null;
                    }), GetTreeView(), m_treeItemSelectedEvent, m_treeItemClickedEvent, m_treeIsVisibleChangedEvent, m_rootItems);
                }
                m_treeItemSelectedEvent = null;
                m_treeItemClickedEvent = null;
                m_treeIsVisibleChangedEvent = null;
                m_rootItems = null;
            }
            m_treeView = null;
        }

        // Dispose method
        public void Dispose()
        {
            DisposeInstance();

            // Get rid of finalization overhead
            GC.SuppressFinalize(this);
        }

    }
}
