/*
 * Keeps a project's track list and the totals shown for it. AddFiles starts a background worker
 * that expands playlists into their entries, opens each file as a MusicTrack and hands it to
 * OnTrackLoaded, which adds it to the list under TracksLock. Adds, removes and clears on the list
 * run through tracks_CollectionChanged, which keeps the total duration and estimated size up to
 * date according to EstimateType and, when enabled, queues new tracks for beat analysis. A folder
 * watcher can feed new files into the same AddFiles path and drop deleted ones from the list.
 * CleanUp runs when the main window closes and on the first Dispose; it cancels the workers, stops
 * the watcher and clears the list, which resets both totals.
 */
namespace MusicStudio.Classes.Projects {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using Common;
    using Common.Logging.Interfaces;
    using Common.Logging.Classes;
    using Ash_Lang2.Interop;
    using MusicStudio.Interfaces;
    using MusicStudio.Interop;
    using MusicStudio.Interop.Classes;
    using MusicStudio.Classes.Worker;
    
    
    /// <summary>
    /// Subclasses supply the ID, the description, the worker, and Load and Store; this base class
    /// manages the shared track list, the add, beat and convert workers, and the totals bound by
    /// the pages.
    /// </summary>
    public abstract class MusicTracksProject : IProject, IMusicTracks, INotifyPropertyChanged, IDisposable {
        
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        
        /// <summary>
        /// Set when the main window closes, so that the end of a running add triggers
        /// Application.Current.Shutdown.
        /// </summary>
        private bool shutDown;
        
        /// <summary>
        /// The add run in progress, or null. IsAddingFiles depends on it, and a completed worker
        /// clears it only if it is still the current one.
        /// </summary>
        private AddFilesWorker addFilesWorker;
        
        /// <summary>
        /// Bound by the UI and written from worker and watcher threads; every write must hold
        /// TracksLock.
        /// </summary>
        protected ObservableCollection<MusicTrack> tracks = new ObservableCollection<MusicTrack>();
        
        /// <summary>
        /// IsPreConverting is true while this list holds any worker; the convert handlers remove
        /// them, and CleanUp returns only once the list is empty.
        /// </summary>
        private System.Collections.Generic.List<TrackConverterWorker> convertWorkerList = new System.Collections.Generic.List<TrackConverterWorker>();
        
        /// <summary>
        /// When true, each track counts 2 extra in CompleteDuration, for the pause after it, and
        /// removing the track takes those 2 off again.
        /// </summary>
        protected bool trackPause = true;
        
        protected bool editFileTags;
        
        /// <summary>
        /// Running sum of track lengths plus pauses; it is never allowed below zero. Example:
        /// lengths 180 and 200 with pauses give 180+2+200+2 = 384.
        /// </summary>
        protected double completeDuration;
        
        protected bool canReorderTracks;
        
        /// <summary>
        /// Sum of per-track sizes: codec estimates in CODEC mode, source file sizes in FILE mode.
        /// Clamped at zero on removal.
        /// </summary>
        private long estimatedFileSize;
        
        /// <summary>
        /// Chooses how estimatedFileSize is built. Only CODEC and FILE make the collection handler
        /// announce EstimatedSize.
        /// </summary>
        protected EstimateType estimateType;

        /// <summary>
        /// Lets DisposeInstance run CleanUp only once.
        /// </summary>
        protected bool m_bIsDisposed;

        /// <summary>
        /// When set, every added track is queued for beat analysis in bpmWorker.
        /// </summary>
        protected bool doAnayzeBeatsOnAddFiles;

        /// <summary>
        /// Set while beat analysis runs; null once every queued track is done.
        /// </summary>
        protected BeatFinderWorker bpmWorker;

        /// <summary>
        /// Current folder watcher, or null; StartWatcher and DisableWatcher replace and release it.
        /// </summary>
        private System.IO.FileSystemWatcher watcher;
        
        public abstract object TracklistDescription {
            get;
        }
        
        public abstract string ID {
            get;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// Raised after each add run completes, carrying that worker's added, failed and refused
        /// lists and whether it was cancelled.
        /// </summary>
        public event EventHandler<AddFilesFinishedEventArgs> AddFilesFinished;
        
        /// <summary>
        /// EnableCollectionSynchronization lets WPF bindings read tracks while other threads add to
        /// it, as long as they lock TracksLock. Subscribing to MainWindowClosing ties the project's
        /// cleanup to the main window closing.
        /// </summary>
        public MusicTracksProject() {
            this.tracks.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.tracks_CollectionChanged);
            // Tracks are added from the add worker's thread under TracksLock.
            BindingOperations.EnableCollectionSynchronization(this.tracks, this.TracksLock);
            AppInfo.MainWindow.MainWindowClosing += new System.ComponentModel.CancelEventHandler(this.MainWindow_MainWindowClosing);
        }

        /// <summary>
        /// The one lock shared by the binding system and every code path here that changes tracks.
        /// </summary>
        public object TracksLock { get; } = new object();

        public System.Windows.Style TrackListViewItemStyle { get; protected set; }

        public bool AllowShuffleTracks { get; set; }

        /// <summary>
        /// Decides how playlist entries are turned into files in addFilesWorker_DoWork.
        /// </summary>
        public PlaylistHandling HandlePlaylists { get; set; } = PlaylistHandling.LoadTracks;

        public virtual bool CanChangeTrackList { get { return true; } }

        public virtual bool DoAddAllFiles { get { return false; } }

        public bool CloseAppWithoutMessage { get; set; }

        /// <summary>
        /// The setting name is the Registry_Project_Settings template with %PROJECTID% replaced by
        /// this project's ID and %SETTING% by the given name, so each project keeps its own choice
        /// per message type.
        /// </summary>
        public bool ShowMessageDialogForProject(string sMessageTypRegistryName) {
            return AppInfo.DoShowMessageDialog(Constants.Registry_Project_Settings.Replace("%PROJECTID%", this.ID).Replace("%SETTING%", sMessageTypRegistryName));
        }

        public void SetShowMessageDialogForProject(string sMessageTypRegistryName, bool bValue) {
            AppInfo.SetShowMessageDialog(Constants.Registry_Project_Settings.Replace("%PROJECTID%", this.ID).Replace("%SETTING%", sMessageTypRegistryName), bValue);
        }

        /// <summary>
        /// Empty wizard hooks for subclasses to override.
        /// </summary>
        public virtual void OnEnterPage(bool nextPage, Common.IWizardPage page) {
        }

        public virtual void OnEnteredPage(bool nextPage, Common.IWizardPage page) {
        }

        public virtual void OnLeavePage(bool nextPage, Common.IWizardPage page) {
        }
        
        public EstimateType EstimateType {
            get {
                return this.estimateType;
            }
        }
        
        /// <summary>
        /// While files are still being added, closing is cancelled; shutDown then makes
        /// addFilesWorker_RunWorkerCompleted shut the application down once CleanUp's cancel has
        /// ended the add run.
        /// </summary>
        private void MainWindow_MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (this.IsAddingFiles) {
                e.Cancel = true;
            }
            this.shutDown = true;
            this.CleanUp();
        }
        
        /// <summary>
        /// Recomputes every track's codec-based estimate from scratch, for example after the codec
        /// changes. If the project has no ISelectedCodec or its codec is null, the total stays 0.
        /// </summary>
        public void updateEstimatedSize() {
            this.estimatedFileSize = 0;
            ICodec codec;
            string extension;
            Peru.Uri uri;
            AudioFormat audioFormat;
            foreach (MusicTrack track in this.Tracks) {
                if ((this is ISelectedCodec)) {
                    codec = (this as ISelectedCodec).Codec;
                    if ((codec != null)) {
                        // The codec's first listed extension names the temporary file; AudioFormat
                        // is built on it only to compute the estimate, and the URI is disposed
                        // right after.
                        extension = codec.FileExtension[0];
                        uri = Peru.System.CreateTempFile("ms", extension);
                        // Codec bit rates are given in kbit and passed in bits: 192 becomes
                        // 192000.
                        audioFormat = new AudioFormat(uri, codec.SampleRate, codec.Channels, codec.BytesPerSample, codec.AudioQuality, (codec.KBitRateNominal * 1000), (codec.KBitRateMin * 1000), (codec.KBitRateMax * 1000));
                        uri.Dispose();
                        track.EstimatedFileSize = audioFormat.getEstimatedFileSize(track.Length);
                        this.estimatedFileSize = (this.estimatedFileSize + track.EstimatedFileSize);
                        audioFormat.Dispose();
                        audioFormat = null;
                    }
                }
            }
            // The property is announced only in CODEC mode, even though the loop above runs
            // whatever EstimateType is.
            if ((this.EstimateType == EstimateType.CODEC)) {
                this.OnPropertyChanged("EstimatedSize");
            }
        }
        
        /// <summary>
        /// Add, Remove and Reset adjust the totals; the per-track values are the ones stored on
        /// each MusicTrack, so a track's removal undoes exactly what its addition added.
        /// </summary>
        protected virtual void tracks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)) {
                ICodec codec;
                string extension;
                Peru.Uri uri;
                AudioFormat audioFormat;
                foreach (MusicTrack item in e.NewItems) {
                    // Every new track is queued for beat analysis before its totals are counted.
                    if (this.doAnayzeBeatsOnAddFiles) {
                        this.analyzeBeats(item);
                    }
                    this.completeDuration = (this.completeDuration + item.Length);
                    if (this.trackPause) {
                        this.completeDuration = (this.completeDuration + 2);
                    }
                    // In CODEC mode the estimate is computed per track and stored on it. If no
                    // codec is selected, the track adds nothing, because the else branch below
                    // only handles FILE.
                    if (((this.EstimateType == EstimateType.CODEC) 
                                && (this is ISelectedCodec) && ((this as ISelectedCodec).Codec != null))) {
                        codec = (this as ISelectedCodec).Codec;
                        extension = codec.FileExtension[0];
                        uri = Peru.System.CreateTempFile("ms", extension);
                        audioFormat = new AudioFormat(uri, codec.SampleRate, codec.Channels, codec.BytesPerSample, codec.AudioQuality, (codec.KBitRateNominal * 1000), (codec.KBitRateMin * 1000), (codec.KBitRateMax * 1000));
                        uri.Dispose();
                        item.EstimatedFileSize = audioFormat.getEstimatedFileSize(item.Length);
                        this.estimatedFileSize = (this.estimatedFileSize + item.EstimatedFileSize);
                        audioFormat.Dispose();
                        audioFormat = null;
                    }
                    else {
                        if ((this.EstimateType == EstimateType.FILE)) {
                            this.estimatedFileSize = (this.estimatedFileSize + item.FileSize);
                        }
                    }
                }
            }
            else {
                if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)) {
                    foreach (MusicTrack item in e.OldItems) {
                        // A removed track is taken off the beat queue, so a running analysis skips
                        // it.
                        if (this.bpmWorker != null) {
                            this.bpmWorker.RemoveTrack(item);
                        }
                        this.completeDuration = (this.completeDuration - item.Length);
                        if (this.trackPause) {
                            this.completeDuration = (this.completeDuration - 2);
                        }
                        // Clamped so rounding or values changed since the add can't leave a
                        // negative duration.
                        if ((this.completeDuration < 0)) {
                            this.completeDuration = 0;
                        }
                        // Subtracts the estimate stored on the track when it was added, not a
                        // freshly computed one.
                        if ((this.EstimateType == EstimateType.CODEC)) {
                            this.estimatedFileSize = (this.estimatedFileSize - item.EstimatedFileSize);
                            if ((this.estimatedFileSize < 0)) {
                                this.estimatedFileSize = 0;
                            }
                        }
                        else {
                            if ((this.EstimateType == EstimateType.FILE)) {
                                this.estimatedFileSize = (this.estimatedFileSize - item.FileSize);
                                if ((this.estimatedFileSize < 0)) {
                                    this.estimatedFileSize = 0;
                                }
                            }
                        }
                    }
                }
                else if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)) {
                    // Clear empties the list, so both totals start again from zero.
                    this.completeDuration = 0;
                    this.estimatedFileSize = 0;
                }
            }
            // CompleteDuration is announced after every change, including Move and Replace,
            // which leave the totals untouched.
            this.OnPropertyChanged("CompleteDuration");
            // Any other EstimateType leaves EstimatedSize unannounced.
            if (((this.EstimateType == EstimateType.CODEC) 
                        || (this.EstimateType == EstimateType.FILE))) {
                this.OnPropertyChanged("EstimatedSize");
            }
        }

        /// <summary>
        /// True from the first queued track until the worker finishes with an empty queue or is
        /// cancelled by CleanUp.
        /// </summary>
        public bool IsLoadingBeatValues {
            get {
                return (this.bpmWorker != null);
            }
        }

        /// <summary>
        /// Queues the track for beat analysis and starts the worker when it is not running.
        /// </summary>
        private void analyzeBeats(MusicTrack track) {
            // Only the call that creates the worker attaches the completion handler and announces
            // IsLoadingBeatValues, so later tracks just join the queue.
            bool bStarted = (this.bpmWorker == null);
            if (bStarted) {
                this.bpmWorker = new BeatFinderWorker();
                this.bpmWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bpmWorker_RunWorkerCompleted);
            }
            this.bpmWorker.AddTrack(track);
            // If the worker is already running, the track waits in its queue;
            // bpmWorker_RunWorkerCompleted starts a new run for it.
            if (!this.bpmWorker.IsBusy) {
                this.bpmWorker.RunWorkerAsync();
            }
            if (bStarted) {
                this.notifyLoadingBeatValuesHasChanged();
            }
        }

        /// <summary>
        /// The sender check ignores a worker CleanUp already dropped, so its late completion can't
        /// clear a newer worker.
        /// </summary>
        private void bpmWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            if (this.bpmWorker == sender) {
                // A track queued after the worker emptied its queue is analysed by a new run.
                if (!e.Cancelled && this.bpmWorker.HasTracks) {
                    this.bpmWorker.RunWorkerAsync();
                    return;
                }
                this.bpmWorker = null;
                this.notifyLoadingBeatValuesHasChanged();
            }
        }

        /// <summary>
        /// Subclasses can override this to refresh anything else tied to the beat state.
        /// </summary>
        protected virtual void notifyLoadingBeatValuesHasChanged() {
            this.OnPropertyChanged("IsLoadingBeatValues");
        }
        
        public bool IsPreConverting {
            get {
                return (this.convertWorkerList.Count > 0);
            }
        }
        
        public bool IsAddingFiles {
            get {
                return (this.addFilesWorker != null);
            }
        }
        
        public bool CanReorderTracks {
            get {
                return this.canReorderTracks;
            }
        }

        public abstract IWorker CreateWorker();
        public abstract void Load(string baseID);

        /// <summary>
        /// Order matters: the add and beat workers are cancelled and the watcher is stopped before
        /// the list is cleared, so nothing new arrives during or after the clear. Clearing raises
        /// Reset, which zeroes both totals. Converters are then flagged and cancelled, and the
        /// method returns only once each one has been removed from convertWorkerList.
        /// </summary>
        public virtual void CleanUp() {
            if ((this.addFilesWorker != null)) {
                this.addFilesWorker.CancelAsync();
            }
            if ((this.bpmWorker != null)) {
                this.bpmWorker.CancelAsync();
                this.bpmWorker = null;
            }
            this.DisableWatcher();
            lock (this.TracksLock) {
                this.tracks.Clear();
            }
            if ((this.convertWorkerList.Count > 0)) {
                foreach (TrackConverterWorker worker in this.convertWorkerList) {
                    // trackConverterWorker_DoWork checks Aborted after Execute and removes the
                    // worker from the list itself.
                    worker.TrackConverter.Aborted = true;
                    worker.CancelAsync();
                }
            }
            while ((this.convertWorkerList.Count > 0)) {
            }
        }

        public abstract void Store(string baseID);

        public virtual bool CanLeavePage(bool nextPage, Common.IWizardPage page) {
            return true;
        }
        
        /// <summary>
        /// Each path or URI is wrapped in an AddFileInfo with no playlist overrides, then passed to
        /// the list overload.
        /// </summary>
        public void AddFiles(string sRootURI, params string[] aFiles) {
            this.AddFiles(sRootURI, aFiles.Select(file => new AddFileInfo(file)).ToList());
        }

        public void AddFiles(string sRootURI, params Peru.Uri[] aFiles) {
            this.AddFiles(sRootURI, aFiles.Select(file => new AddFileInfo(file)).ToList());
        }

        /// <summary>
        /// Each call replaces addFilesWorker with a new worker. A run already in progress carries
        /// on, but on completion it no longer matches the field and so leaves it alone.
        /// </summary>
        public void AddFiles(string rootURI, List<AddFileInfo> aFiles) {
            this.addFilesWorker = new AddFilesWorker();
            this.addFilesWorker.WorkerSupportsCancellation = true;
            this.addFilesWorker.UserData = aFiles;
            this.addFilesWorker.RootURI = Classes.Utils.PeruUriFromString(rootURI, true);
            this.addFilesWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.addFilesWorker_DoWork);
            this.addFilesWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.addFilesWorker_RunWorkerCompleted);
            this.addFilesWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Requests cancellation only; addFilesWorker_DoWork skips the remaining files and
        /// completion still raises AddFilesFinished with Cancelled set.
        /// </summary>
        public void CancelAddFilesProgress() {
            if ((this.addFilesWorker != null)) {
                this.addFilesWorker.CancelAsync();
            }
        }
        
        public ObservableCollection<MusicTrack> Tracks {
            get {
                return this.tracks;
            }
            set {
                this.tracks = value;
            }
        }
        
        /// <summary>
        /// Runs on the worker thread in two passes: first playlists are expanded into a flat file
        /// list, then each file is opened and sorted into added, failed or refused on the worker's
        /// lists.
        /// </summary>
        private void addFilesWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            AddFilesWorker worker = sender as AddFilesWorker;
            if ((worker != null)) {
                List<AddFileInfo> files = new List<AddFileInfo>();
                // Playlists are replaced by their entries, loaded the way HandlePlaylists says.
                foreach (AddFileInfo file in (worker.UserData as List<AddFileInfo>)) {
                    if (file.Uri != null && Playlist.Interop.PlaylistFactory.IsPlaylistSupported(file.Uri)) {
                        files.AddRange(Classes.Utils.getPlaylistPathsForFile(file.Uri, this.HandlePlaylists));
                    }
                    else {
                        files.Add(file);
                    }
                }
                foreach (AddFileInfo file in files) {
                    // Once cancellation is pending, each remaining file is skipped and e.Cancel is
                    // set, so none of them appears in any of the three lists.
                    if (worker.CancellationPending) {
                        e.Cancel = true;
                    }
                    else {
                        MusicTrack track = this.addFile(worker.RootURI, file);
                        // addFile returns null when the audio source cannot be opened or the tags
                        // fail to load, so the file is reported as failed; a track that
                        // OnTrackLoaded turns down is refused.
                        if ((track == null)) {
                            worker.FailedFiles.Add(file.OriginalUri);
                        }
                        else if (this.OnTrackLoaded(track)) {
                            worker.AddedFiles.Add(track);
                        }
                        else {
                            worker.RefusedFiles.Add(file.OriginalUri);
                        }
                    }
                }
            }
            else {
                log.Warning("MusicTracksProject.addFilesWorker_DoWork: worker = null");
            }
        }
        
        /// <summary>
        /// The completion clears the current-worker field, finishes a pending application shutdown,
        /// and then reports the result.
        /// </summary>
        private void addFilesWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            AddFilesWorker worker = sender as AddFilesWorker;
            if (this.addFilesWorker == worker) {
                this.addFilesWorker = null;
            }
            if (this.shutDown) {
                Application.Current.Shutdown();
            }
            this.OnAddFilesFinished(new AddFilesFinishedEventArgs(worker, e.Cancelled));
        }

        protected virtual void OnAddFilesFinished(AddFilesFinishedEventArgs args) {
            if ((this.AddFilesFinished != null)) {
                this.AddFilesFinished(this, args);
            }
        }
        
        /// <summary>
        /// Builds a MusicTrack from one file, or returns null if the file has no URI, the audio
        /// source reports not OK, or the tags throw a FileTagException.
        /// </summary>
        private MusicTrack addFile(Peru.Uri rootURI, AddFileInfo file) {
            Peru.Uri fileUri = file.Uri;
            if ((fileUri == null)) {
                return null;
            }
            MusicTrack track = new MusicTrack();
            track.SourceURI = fileUri;
            track.Filename = fileUri.Filename;
            track.FileSize = Peru.System.GetFileSize(fileUri);
            track.SourceStartTime = file.SourceStartOffset;
            track.SourceDuration = file.Duration;
            // With no root given, the file's own folder serves as the root.
            Peru.Uri parentFolderUri = Peru.Pathes.GetParentFolderUri(fileUri);
            // With a root, TargetPath is the parent folder made relative to that root. Without a
            // root, TargetPath is left as it was.
            if ((rootURI != null)) {
                parentFolderUri.MakeRelative(rootURI);
                track.TargetPath = parentFolderUri.ToString();
            }
            parentFolderUri.Dispose();
            // The source is opened only to check the file and read its duration; it is disposed on
            // every path below.
            AudioSource audioSource = new AudioSource(fileUri, 44100, 2, 2, false);
            if (audioSource.IsOk) {
                track.IsPlayable = true;
                // A part of the file (a cue track) counts with its own length.
                track.Length = (file.Duration > 0) ? file.Duration : (audioSource.Duration - file.SourceStartOffset);
                TrackFileTag tag = null;
                try {
                    tag = new TrackFileTag(track, fileUri);
                    tag.Load(false);
                }
                catch (global::MusicStudio.Interop.Exceptions.FileTagException tagException) {
                    log.Exception(tagException);
                    return null;
                }
                finally {
                    if (tag != null) {
                        tag.Dispose();
                    }
                    audioSource.Dispose();
                }
                // Values from a playlist entry win over the file's tags.
                if (!string.IsNullOrEmpty(file.Title)) {
                    track.Title = file.Title;
                }
                if (!string.IsNullOrEmpty(file.Album)) {
                    track.Album = file.Album;
                }
                if (!string.IsNullOrEmpty(file.Artist)) {
                    track.Artist = file.Artist;
                }
                return track;
            }
            audioSource.Dispose();
            return null;
        }

        /// <summary>
        /// Runs inside the add worker's DoWork handler, not on the thread that called AddFiles.
        /// Returns false to refuse the track. The TrackLoaded handler (the file page) adds the
        /// track to the list; without one the track is added here.
        /// </summary>
        protected virtual bool OnTrackLoaded(MusicTrack track) {
            if ((this.TrackLoaded != null)) {
                return this.TrackLoaded(track);
            }
            lock (this.TracksLock) {
                this.tracks.Add(track);
            }
            return true;
        }
        
        public event global::MusicStudio.Types.TrackLoaded TrackLoaded;
        
        /// <summary>
        /// Drops the finished converter, making IsPreConverting false once the last one is gone and
        /// letting CleanUp return.
        /// </summary>
        private void trackConverterWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            this.convertWorkerList.Remove((sender as TrackConverterWorker));
        }
        
        /// <summary>
        /// Converts one track, then writes its tags into the converted file at the track's
        /// TempSourceURI.
        /// </summary>
        private void trackConverterWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            TrackConverter trackConverter = ((sender as TrackConverterWorker).UserData as TrackConverter);
            if ((trackConverter != null)) {
                trackConverter.Execute();
                TrackFileTag trackFileTag = new TrackFileTag(trackConverter.Track, trackConverter.Track.TempSourceURI);
                trackFileTag.Store();
                trackFileTag.Dispose();
                if (trackConverter.Aborted) {
                    this.convertWorkerList.Remove((sender as TrackConverterWorker));
                }
            }
            else {
                log.Warning("MusicTracksProject.trackConverterWorker_RunWorkerCompleted: worker = null");
            }
        }
        
        /// <summary>
        /// Subclasses set editFileTags; this base class only exposes it.
        /// </summary>
        public bool CanEditFileTags {
            get {
                return this.editFileTags;
            }
        }
        
        public double CompleteDuration {
            get {
                return this.completeDuration;
            }
        }
        
        public long EstimatedSize {
            get {
                return this.estimatedFileSize;
            }
        }

        /// <summary>
        /// Watches the folder: audio files moved or created in it are added, deleted ones leave
        /// the list.
        /// </summary>
        protected void StartWatcher(Peru.Uri folder) {
            this.DisableWatcher();
            string sFolder = Peru.Pathes.UriToNativePath(folder);
            if (string.IsNullOrEmpty(sFolder) || !System.IO.Directory.Exists(sFolder)) {
                return;
            }
            string sRoot = folder.ToString();
            // The allowed extensions are read once here, so a watcher keeps the list it was
            // started with.
            List<string> extensions = Classes.Utils.GetAllowedFileExtensions(false);
            this.watcher = new System.IO.FileSystemWatcher(sFolder);
            System.IO.FileSystemEventHandler added = (sender, e) => {
                string sExtension = Classes.Utils.getFileExtensionFromFilePath(e.FullPath);
                // The file's extension is lower-cased before the lookup, so it matches only when
                // the list holds the lowercase form.
                if (sExtension != null && extensions.Contains(sExtension.ToLower())) {
                    // Each matching event starts its own add run, with the watched folder as root.
                    this.AddFiles(sRoot, e.FullPath);
                }
            };
            this.watcher.Created += added;
            // A rename is handled like a creation: RenamedEventArgs carries the new full path, so
            // a file renamed to an audio extension is added.
            this.watcher.Renamed += (sender, e) => added(sender, e);
            this.watcher.Deleted += (sender, e) => {
                lock (this.TracksLock) {
                    // Tracks are matched by native path, ignoring case; only the first match is
                    // removed, and its totals are undone through the collection handler.
                    MusicTrack track = this.tracks.FirstOrDefault(t => t.SourceURI != null && string.Equals(Peru.Pathes.UriToNativePath(t.SourceURI), e.FullPath, StringComparison.OrdinalIgnoreCase));
                    if (track != null) {
                        this.tracks.Remove(track);
                    }
                }
            };
            this.watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Events are switched off before the watcher is disposed; calling this again does nothing.
        /// </summary>
        protected void DisableWatcher() {
            if (this.watcher != null) {
                this.watcher.EnableRaisingEvents = false;
                this.watcher.Dispose();
                this.watcher = null;
            }
        }

        /// <summary>
        /// CleanUp runs only on the first call; later calls just set the flag again.
        /// </summary>
        protected virtual void DisposeInstance() {
            if (!this.m_bIsDisposed) {
                this.CleanUp();
            }
            this.m_bIsDisposed = true;
        }

        public virtual void Dispose() {
            this.DisposeInstance();
            GC.SuppressFinalize(this);
        }
    }
}
