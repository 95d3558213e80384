/*
 * Models one folder node for a WPF tree. Until its children are loaded, Children returns a single
 * loading placeholder. The children are loaded on a BackgroundWorker, and after loading the item
 * watches its folder for subfolders being created, renamed or deleted. Those changes are applied
 * to Children through the UI dispatcher. _childrenLock guards the children collection across the
 * worker thread, the watcher threads and the UI thread. TreeViewItemLoading is the placeholder
 * entry, and TreeViewItemTemplateSelector chooses the loading or data template for each entry.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Peru;
using Common.Logging.Classes;
using System.Collections.Generic;
using Uri = Peru.Uri;

namespace Common.FilesystemTreeview
{
    public class TreeViewItemEx : INotifyPropertyChanged
    {
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Each new item takes the current value as its Id and then increments it, so the first
        /// item gets 0.
        /// </summary>
        private static int globalId = 0;

        private int enumIndex;
        private bool bUpdated;
        private int Actualid;
        /// <summary>
        /// Guards _children and the decision to start a worker.
        /// </summary>
        private object _childrenLock = new object();
        /// <summary>
        /// Null means not loaded yet; the Children getter then returns a placeholder.
        /// </summary>
        private ObservableCollection<TreeViewItemEx> _children;
        /// <summary>
        /// Non-null from startWorker until worker_DoWork ends, which is what WorkerRunning reports.
        /// </summary>
        private BackgroundWorker worker = null;
        private ImageSource _icon = null;
        private FileSystemWatcher watcher;
        /// <summary>
        /// Weak, so a child does not keep its parent alive.
        /// </summary>
        private WeakReference _parent;

        private Uri m_uri;

        /// <summary>
        /// EnumIndex starts at -1 and Updated at false.
        /// </summary>
        public TreeViewItemEx(Uri _uri, Uri _iconUri, string _name)
        {
            Actualid = globalId;
            globalId++;
            uri = _uri;
            iconUri = _iconUri;
            Header = _name;
            enumIndex = -1;
            bUpdated = false;
        }

        /// <summary>
        /// Stops the watchers of this item and its direct children and unlinks the children's
        /// parent references. The children collection is cleared on the dispatcher, because the
        /// finalizer thread must not touch an ObservableCollection the UI may be bound to.
        /// </summary>
        ~TreeViewItemEx()
        {
            _icon = null;
            StopWatcher();

            if (_children != null)
            {
                foreach (TreeViewItemEx child in _children)
                {
                    child.StopWatcher();
                    child._parent = null;
                }
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                    dispatcher.BeginInvoke(new Action<ObservableCollection<TreeViewItemEx>>(
                    (_col) =>
                    {
                        if (_col != null) _col.Clear();
                    }), _children);
                }
            }
            _children = null;
        }

        /// <summary>
        /// Turns event raising off and drops the reference. Because the completion handler creates
        /// a watcher only when this field is null, a later load can watch the folder again.
        /// </summary>
        public void StopWatcher()
        {
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                watcher = null;
            }
        }

        public bool WorkerRunning
        {
            get { return worker != null; }
        }

        public TreeViewItemEx Parent
        {
            get
            {
                if (_parent == null) return null;
                return (TreeViewItemEx)_parent.Target;
            }
            set
            {
                _parent = new WeakReference(value);
            }
        }
        /// <summary>
        /// Runs worker_DoWork on a thread-pool thread. Both callers hold _childrenLock and check
        /// that no worker exists, so only one load runs at a time per item.
        /// </summary>
        private void startWorker()
        {
            worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Turns a "shellid" URI into a file URI through FileSystemWin32 and returns every other
        /// URI unchanged. If the conversion throws, the exception is logged and the input is
        /// returned.
        /// </summary>
        private static Uri convertUri(Uri uri)
        {
            try
            {
                if (utils.uriHasScheme(uri, "shellid"))
                {
                    using (FileSystemWin32 newWin32Sys = new FileSystemWin32())
                    {
                        return newWin32Sys.ToFileUri(uri);
                    }
                }
                else
                {
                    return uri;
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                // fall through...
                return uri;
            }
        }

        /// <summary>
        /// Runs synchronously on the UI dispatcher. A watcher is started only if the item has a
        /// URI, loaded children and no watcher yet, so a failed load, which leaves _children null,
        /// starts none. Only "file" and "shellid" folders are watched, and only for directory name
        /// changes in the folder itself, not in its subfolders.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e == null) return;
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (watcher == null && uri != null && _children != null)
                {
                    if (utils.uriHasScheme(uri, "file") || utils.uriHasScheme(uri, "shellid"))
                    {
                        Uri fileUri = convertUri(uri);
                        if (fileUri != null)
                        {
                            try
                            {
                                string NativePath = Pathes.UriToNativePath(fileUri);
                                if (!string.IsNullOrWhiteSpace(NativePath))
                                {
                                    watcher = new FileSystemWatcher(NativePath);
                                    if (watcher != null)
                                    {
                                        watcher.IncludeSubdirectories = false;
                                        watcher.EnableRaisingEvents = true;
                                        watcher.NotifyFilter = NotifyFilters.DirectoryName;
                                        watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
                                        watcher.Created += new FileSystemEventHandler(watcher_Created);
                                        watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Exception(ex);
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Runs on a watcher thread. A trailing backslash is added so the converted URI matches the
        /// slash-terminated folder URIs of the children; for example, "C:\Data\Old" becomes
        /// "C:\Data\Old\". The new display name is the last path segment, so "C:\Data\New" gives
        /// "New". Only the first matching child is updated, and that update is queued on the
        /// dispatcher.
        /// </summary>
        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (e == null || e.FullPath == null) return;
            string newPath = e.FullPath;
            if (!newPath.EndsWith("\\")) newPath = newPath + "\\";
            string oldPath = e.OldFullPath;
            if (!oldPath.EndsWith("\\")) oldPath = oldPath + "\\";
            Uri oldUri = Pathes.NativePathToUri(oldPath);
            Uri newUri = Pathes.NativePathToUri(newPath);
            if (oldUri == null || newUri == null) return;
            string sFilename = e.FullPath.Substring(e.FullPath.LastIndexOf("\\") + 1);
            lock (_childrenLock)
            {
                for (int n = 0; n < _children.Count; n++)
                {
                    Uri cururi = convertUri(_children[n].uri);
                    if (cururi != null && cururi.Equals(oldUri))
                    {
                        TreeViewItemEx child = _children[n];
                        System.Windows.Application.Current.Dispatcher.BeginInvoke((Action<Uri, string>)((Uri uri, string filename) =>
                        {
                            child.uri = uri;
                            child.Header = filename;
                            // Both notifications are needed, because the bound tree would not
                            // otherwise see the changes to uri and Header.
                            child.notifyPropertyChanged("uri");
                            child.notifyPropertyChanged("Header");
                        }), newUri, sFilename);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a watcher thread. The deleted path is normalized the same way as in
        /// watcher_Renamed, and the first child whose converted URI matches is removed.
        /// </summary>
        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if (e == null || e.FullPath == null) return;
            string path = e.FullPath;
            if (!path.EndsWith("\\")) path = path + "\\";
            Uri deleteUri = Pathes.NativePathToUri(path);
            if (deleteUri == null) return;
            lock (_childrenLock)
            {
                for (int n = 0; n < _children.Count; n++)
                {
                    Uri curUri = convertUri(_children[n].uri);
                    if (curUri != null && curUri.Equals(deleteUri))
                    {
                        // The removal is queued by item, so it stays correct if the collection
                        // changes before it runs.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke((Action<TreeViewItemEx>)((TreeViewItemEx item) =>
                        {
                            lock (_childrenLock)
                            {
                                _children.Remove(item);
                            }
                        }), _children[n]);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a watcher thread. It builds a child for the new folder, with this item as its
        /// Parent and the folder name as its Header. The add is queued on the dispatcher and
        /// appends the child at the end, not at its sorted position. If FileSystemManager returns
        /// no file object, nothing is added.
        /// </summary>
        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            if (e == null || e.FullPath == null) return;
            string path = e.FullPath;
            if (!path.EndsWith("\\")) path = path + "\\";
            Uri createUri = Pathes.NativePathToUri(path);
            using (FileObject fileObj = FileSystemManager.GetFileObject(createUri))
            {
                if (fileObj != null)
                {
                    Uri createIcon = fileObj.GetIconURI(false);
                    string sFilename = e.FullPath.Substring(e.FullPath.LastIndexOf("\\") + 1);
                    var newItem = new TreeViewItemEx(createUri, createIcon, sFilename);
                    newItem.Parent = this;
                    lock (_childrenLock)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke((Action<TreeViewItemEx>)((TreeViewItemEx item) =>
                        {
                            lock (_childrenLock)
                            {
                                _children.Add(item);
                            }
                        }), newItem);

                    }
                }
            }
        }
        /// <summary>
        /// Uses string.CompareTo, which compares culture-sensitively.
        /// </summary>
        private static int compareByHeader(TreeViewItemEx a, TreeViewItemEx b)
        {
            return a.Header.CompareTo(b.Header);
        }
        /// <summary>
        /// Runs on the worker thread. A null URI or a URI containing the marker leaves _children
        /// null. Otherwise the cursor is walked, and only folders that might hold non-virtual items
        /// are kept, minus those whose URI contains the marker. Only "file" folders are sorted by
        /// Header; other folders keep the cursor's order. The result is published through the
        /// Children setter, which raises the change notice. Exceptions are logged, and _children
        /// stays null. The worker field is cleared on every path, so a later load can start again.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (uri == null)
            {
                this.worker = null;
                return;
            }
            var tmp = new List<TreeViewItemEx>();
            try
            {
                var suri = uri.ToString();
                if (suri.Contains("2e8002e86b3d0dfc9545a304e611f97089dc"))
                {
                    log.Warning("ellemex scout detected - but should not happen here...");
                    this.worker = null;
                    return;
                }
                using (FileObjectCursor cursor = FileSystemManager.CreateVirtualFolderContentsCursor(uri))
                {
                    if (cursor != null)
                    {
                        while (cursor.Next())
                        {
                            if (cursor == null) break;
                            if (cursor.IsFolder() && cursor.MightContainNonVirtualItems())
                            {
                                Uri curUri = cursor.GetURI();
                                if (curUri != null)
                                {
                                    var s = curUri.ToString();
                                    if (s.Contains("2e8002e86b3d0dfc9545a304e611f97089dc"))
                                    {
                                        log.Info("ellemex scout detected in subfolders - ignoring");
                                        continue;
                                    }
                                }
                                TreeViewItemEx item = new TreeViewItemEx(cursor.GetURI(), cursor.GetIconURI(false), cursor.GetName());
                                item.Parent = this;
                                tmp.Add(item);
                            }
                        }
                    }
                }
                if (utils.uriHasScheme(uri, "file"))
                {
                    tmp.Sort(compareByHeader);
                }
                var children = new ObservableCollection<TreeViewItemEx>();
                foreach (var item in tmp)
                {
                    children.Add(item);
                }

                this.Children = children;
            }
            catch (Exception ex)
            {
                log.Exception(ex);

            }
            this.worker = null;
        }
        /// <summary>
        /// Blocking version of EnsureChildrenLoaded. It starts a load if needed and then polls
        /// every 50 ms until the worker has cleared itself. It returns at once if the children are
        /// already loaded.
        /// </summary>
        internal void EnsureChildrenInitialized()
        {
            if (_children != null) return;

            lock (_childrenLock)
            {
                if (_children == null && this.worker == null)
                {
                    startWorker();
                }
            }
            while (WorkerRunning)
            {
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Non-blocking: it starts a load only when there is a URI, the children are not loaded and
        /// no worker is running.
        /// </summary>
        public void EnsureChildrenLoaded()
        {
            if (uri == null) return;

            lock (_childrenLock)
            {
                if (_children == null && this.worker == null)
                {
                    startWorker();
                }
            }
        }

        /// <summary>
        /// Returns null for an item without a URI, which is how the placeholder ends up with no
        /// children. Before loading, each read returns a new collection holding one
        /// TreeViewItemLoading. After loading, it returns the stored collection.
        /// </summary>
        public ObservableCollection<TreeViewItemEx> Children
        {
            get
            {
                if (uri == null) return null;
                lock (_childrenLock)
                {
                    if (this._children == null)
                    {
                        return new ObservableCollection<TreeViewItemEx> { new TreeViewItemLoading() };
                    }
                }
                return this._children;
            }
            set
            {
                lock (_childrenLock)
                {
                    this._children = value;
                }
                // Raised outside the lock, so handlers that read Children do not run while the
                // lock is held.
                notifyPropertyChanged("Children");
            }
        }

        /// <summary>
        /// Loads a 16x16 icon on first read. If loading fails, a 2x2 image with a one-colour
        /// transparent palette is used instead: its pixel bytes are all zero, so every pixel takes
        /// palette entry 0. Freezing makes the image read-only, so it can be used from any thread.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                if (_icon == null)
                {
                    _icon = Util.LoadIcon(iconUri, new System.Drawing.Size(16, 16));
                    if (_icon == null)
                    {
                        // make a transparent one
                        _icon = System.Windows.Media.Imaging.BitmapSource.Create(
                            2, 2, 96, 96, PixelFormats.Indexed1,
                            new System.Windows.Media.Imaging.BitmapPalette(new System.Collections.Generic.List<System.Windows.Media.Color>()
                                {System.Windows.Media.Colors.Transparent}),
                            new byte[4], 1);
                    }
                    _icon.Freeze();
                }
                return _icon;
            }
        }

        public string Header { get; set; }

        /// <summary>
        /// A null or empty value, or one whose string form is empty, is stored as null. Any other
        /// value is rebuilt as a new Uri from its string form.
        /// </summary>
        public Uri uri
        {
            get
            {
                return m_uri;
            }
            set
            {
                if (value == null || value.IsEmpty)
                {
                    m_uri = null;
                }
                else
                {
                    var uriString = value.ToString();
                    if (uriString == null || uriString.Length < 1)
                    {
                        m_uri = null;
                    }
                    else
                    {
                        m_uri = new Uri(uriString);
                    }
                }
            }
        }

        public Uri iconUri { get; set; }

        /// <summary>
        /// Matches worker_DoWork, which sorts children by Header only for "file" URIs.
        /// </summary>
        public bool SortByText
        {
            get
            {
                return utils.uriHasScheme(uri, "file");
            }
        }

        public int EnumIndex
        {
            get { return enumIndex; }
            set { enumIndex = value; }
        }

        public bool Updated
        {
            get { return bUpdated; }
            set { bUpdated = value; }
        }

        public int Id
        {
            get { return Actualid; }
            set { Actualid = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on the calling thread; the watcher handlers call it from
        /// dispatcher actions.
        /// </summary>
        private void notifyPropertyChanged(string property)
        {
            if (     this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// Placeholder child with no URI, so Children returns null for it. TreeItemSelected ignores it,
    /// and the template selector shows "loadingTemplate" for it.
    /// </summary>
    public class TreeViewItemLoading : TreeViewItemEx
    {
        public TreeViewItemLoading()
            : base(null, null, "")
        {
        }
    }

    public class TreeViewItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// TreeViewItemLoading has to be tested before TreeViewItemEx, because it derives from it.
        /// Templates are looked up by key from the container element, and FindResource throws if
        /// the key is missing. Any other item falls back to the base selector.
        /// </summary>
        public override System.Windows.DataTemplate SelectTemplate(
            object item, System.Windows.DependencyObject container)
        {
            FrameworkElement element = (FrameworkElement)container;
            if (item is TreeViewItemLoading)
            {
                return (DataTemplate)element.FindResource("loadingTemplate");
            }
            if (item is TreeViewItemEx)
            {
                return (DataTemplate)element.FindResource("dataTemplate");
            }
            return base.SelectTemplate(item, container);
        }
    }

}
