namespace MusicStudio.Classes {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using Common;
    using Common.Logging.Interfaces;
    using Common.Logging.Classes;
    using Ash_Lang2.Interop;
    using Peru;
    using MusicStudio.Interfaces;
    using MusicStudio.Interop;
    using MusicStudio.Interop.Classes;
    using MusicStudio.Windows;
    
    
    public abstract class MusicTracksProject : IProject, IMusicTracks, INotifyPropertyChanged {
        
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        
        private bool shutDown;
        
        private AddFilesWorker addFilesWorker;
        
        protected ObservableCollection<MusicTrack> tracks = new ObservableCollection<MusicTrack>();
        
        private System.Collections.Generic.List<TrackConverterWorker> convertWorkerList = new System.Collections.Generic.List<TrackConverterWorker>();
        
        protected bool trackPause = true;
        
        protected bool editFileTags;
        
        protected int completeDuration;
        
        protected bool canReorderTracks;
        
        private long estimatedFileSize;
        
        protected EstimateType estimateType;
        
        public abstract object TracklistDescription {
            get;
        }
        
        public abstract string ID {
            get;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        public event EventHandler AddFilesFinished;
        
        public MusicTracksProject() {
            this.tracks.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.tracks_CollectionChanged);
            AppInfo.MainWindow.MainWindowClosing += new System.ComponentModel.CancelEventHandler(this.MainWindow_MainWindowClosing);
        }
        
        public EstimateType EstimateType {
            get {
                return this.estimateType;
            }
        }
        
        /// <summary>
        /// Closing is refused while files are still being added, but shutDown is set anyway, so
        /// addFilesWorker_RunWorkerCompleted shuts the application down once the add finishes.
        /// </summary>
        private void MainWindow_MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (this.IsAddingFiles) {
                e.Cancel = true;
            }
            this.shutDown = true;
            this.CleanUp();
        }
        
        /// <summary>
        /// Rebuilds the total from zero by summing a codec-based estimate for every track. Tracks
        /// get no new estimate when the project is not an ISelectedCodec or has no codec. A change
        /// is raised only in CODEC mode.
        /// </summary>
        public void updateEstimatedSize() {
            this.estimatedFileSize = 0;
            ICodec codec;
            string extension;
            Peru.Uri uri;
            MusicStudio.Interop.Classes.AudioFormat audioFormat;
            foreach (MusicTrack track in this.Tracks) {
                if ((this is ISelectedCodec)) {
                    codec = (this as ISelectedCodec).Codec;
                    if ((codec != null)) {
                        extension = codec.FileExtension[0];
                        uri = Peru.System.CreateTempFile("ms", extension);
                        audioFormat = new MusicStudio.Interop.Classes.AudioFormat(Utils.PeruUriToSystemUri(uri), codec.SampleRate, codec.Channels, codec.BytesPerSample, codec.AudioQuality, (codec.KBitRateNominal * 1000), (codec.KBitRateMin * 1000), (codec.KBitRateMax * 1000));
                        uri.Dispose();
                        track.EstimatedFileSize = audioFormat.getEstimatedFileSize(track.Length);
                        this.estimatedFileSize = (this.estimatedFileSize + track.EstimatedFileSize);
                        audioFormat.Dispose();
                        audioFormat = null;
                    }
                }
            }
            if ((this.EstimateType == EstimateType.CODEC)) {
                this.OnPropertyChanged("EstimatedFileSize");
            }
        }
        
        private void tracks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)) {
                ICodec codec;
                string extension;
                Peru.Uri uri;
                MusicStudio.Interop.Classes.AudioFormat audioFormat;
                foreach (MusicTrack item in e.NewItems) {
                    // Each added track counts its Length plus, when trackPause is set, 2 more
                    // seconds. Tracks of 180, 200 and 240 s with pauses give 626.
                    this.completeDuration = (this.completeDuration + item.Length);
                    if (this.trackPause) {
                        this.completeDuration = (this.completeDuration + 2);
                    }
                    if (((this.EstimateType == EstimateType.CODEC) 
                                && (this is ISelectedCodec))) {
                        codec = (this as ISelectedCodec).Codec;
                        extension = codec.FileExtension[0];
                        // The temp file only provides a URI with the codec's first extension for
                        // AudioFormat. The Peru URI is disposed once it has been converted.
                        uri = Peru.System.CreateTempFile("ms", extension);
                        // Bit rates are given in kbit and passed on in bit, so 128 becomes 128000.
                        audioFormat = new MusicStudio.Interop.Classes.AudioFormat(Utils.PeruUriToSystemUri(uri), codec.SampleRate, codec.Channels, codec.BytesPerSample, codec.AudioQuality, (codec.KBitRateNominal * 1000), (codec.KBitRateMin * 1000), (codec.KBitRateMax * 1000));
                        uri.Dispose();
                        // The per-track estimate is kept on the track so that removing it later
                        // subtracts exactly the amount added here.
                        item.EstimatedFileSize = audioFormat.getEstimatedFileSize(item.Length);
                        this.estimatedFileSize = (this.estimatedFileSize + item.EstimatedFileSize);
                        audioFormat.Dispose();
                        audioFormat = null;
                    }
                    else {
                        // In FILE mode the estimate is the sum of the source file sizes rather
                        // than a codec estimate.
                        if ((this.EstimateType == EstimateType.FILE)) {
                            this.estimatedFileSize = (this.estimatedFileSize + item.FileSize);
                        }
                    }
                }
            }
            else {
                if ((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)) {
                    foreach (MusicTrack item in e.OldItems) {
                        // Removal takes back the same Length and pause seconds that were added.
                        // The total is clamped at 0 so it never goes negative.
                        this.completeDuration = (this.completeDuration - item.Length);
                        if (this.trackPause) {
                            this.completeDuration = (this.completeDuration - 2);
                        }
                        if ((this.completeDuration < 0)) {
                            this.completeDuration = 0;
                        }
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
            }
            // CompleteDuration is announced after every change, including actions other than Add
            // and Remove, which leave the totals untouched.
            this.OnPropertyChanged("CompleteDuration");
            if (((this.EstimateType == EstimateType.CODEC) 
                        || (this.EstimateType == EstimateType.FILE))) {
                this.OnPropertyChanged("EstimatedFileSize");
            }
        }
        
        /// <summary>
        /// True while any converter worker is still in the list. Workers leave it on completion, or
        /// early when aborted.
        /// </summary>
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
        /// Signals the add worker and every converter to stop, then blocks until the converter list
        /// is empty.
        /// </summary>
        public virtual void CleanUp() {
            if ((this.addFilesWorker != null)) {
                this.addFilesWorker.CancelAsync();
            }
            if ((this.convertWorkerList.Count > 0)) {
                foreach (TrackConverterWorker worker in this.convertWorkerList) {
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
        /// The file list and root go to the worker and are read back in addFilesWorker_DoWork. The
        /// worker stays set until it completes, which is what IsAddingFiles reports.
        /// </summary>
        public void AddFiles(System.Uri rootURI, string[] files) {
            this.addFilesWorker = new AddFilesWorker();
            this.addFilesWorker.WorkerSupportsCancellation = true;
            this.addFilesWorker.UserData = files;
            this.addFilesWorker.RootURI = rootURI;
            this.addFilesWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.addFilesWorker_DoWork);
            this.addFilesWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.addFilesWorker_RunWorkerCompleted);
            this.addFilesWorker.RunWorkerAsync();
        }
        
        public ObservableCollection<MusicTrack> Tracks {
            get {
                return this.tracks;
            }
            set {
                this.tracks = value;
            }
        }
        
        private void addFilesWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            AddFilesWorker worker = sender as AddFilesWorker;
            if ((worker != null)) {
                string[] files = (worker.UserData as string[]);
                foreach (string file in files) {
                    // Once cancellation is pending, the remaining files are skipped and land in
                    // neither AddedFiles nor FailedFiles.
                    if (worker.CancellationPending) {
                        e.Cancel = true;
                    }
                    else {
                        MusicTrack track = this.addFile(worker.RootURI, file);
                        // addFile returns null when the audio source cannot be opened or the tags
                        // fail to load, so the file is reported as failed.
                        if ((track == null)) {
                            worker.FailedFiles.Add(file);
                        }
                        else {
                            worker.AddedFiles.Add(track);
                        }
                    }
                }
            }
            else {
                log.Warning("MusicTracksProject.addFilesWorker_DoWork: worker = null");
            }
        }
        
        private void addFilesWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            // Clearing the worker first makes IsAddingFiles false before any shutdown or
            // AddFilesFinished handler runs.
            this.addFilesWorker = null;
            if (this.shutDown) {
                Application.Current.Shutdown();
            }
            if ((this.AddFilesFinished != null)) {
                this.AddFilesFinished(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Builds a track from one file. It returns null when the audio source is not OK or a
        /// FileTagException is thrown.
        /// </summary>
        private MusicTrack addFile(System.Uri rootURI, string filename) {
            Peru.Uri fileUri = Peru.Pathes.NativePathToUri(filename);
            MusicTrack track = new MusicTrack();
            track.SourceURI = Utils.PeruUriToSystemUri(fileUri);
            track.Filename = fileUri.Filename;
            track.FileSize = Peru.System.GetFileSize(fileUri);
            // With no root given, the file's own URI serves as the root.
            if ((rootURI == null)) {
                rootURI = new System.Uri(filename);
            }
            Peru.Uri parentFolderUri = Peru.Pathes.GetParentFolderUri(fileUri);
            Peru.Uri rootUri = Utils.SystemUriToPeruUri(rootURI);
            // TargetPath becomes the parent folder relative to the root, which keeps the folder
            // layout below the root.
            parentFolderUri.MakeRelative(rootUri);
            rootUri.Dispose();
            track.TargetPath = parentFolderUri.ToString();
            parentFolderUri.Dispose();
            AudioSource audioSource = new AudioSource(Utils.PeruUriToSystemUri(fileUri), 44100, 2, 2, false);
            if (audioSource.IsOk) {
                // The duration is truncated to whole seconds, so 183.7 becomes 183.
                track.Length = (int)audioSource.Duration;
                TrackFileTag tag = null;
                try {
                    tag = new TrackFileTag(track, Utils.PeruUriToSystemUri(fileUri));
                    tag.Load();
                }
                catch (FileTagException tagException) {
                    log.Exception(tagException);
                    return null;
                }
                finally {
                    fileUri.Dispose();
                    if (tag != null) {
                        tag.Dispose();
                    }
                }
                // This runs inside the add worker's DoWork handler, not on the thread that called
                // AddFiles.
                if ((this.TrackLoaded != null)) {
                    this.TrackLoaded(track);
                }
                audioSource.Dispose();
                return track;
            }
            return null;
        }
        
        public event Types.TrackLoaded TrackLoaded;
        
        private void trackConverterWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            this.convertWorkerList.Remove((sender as TrackConverterWorker));
        }
        
        private void trackConverterWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            TrackConverter trackConverter = ((sender as TrackConverterWorker).UserData as TrackConverter);
            if ((trackConverter != null)) {
                trackConverter.Execute();
                // After Execute returns, the tags are written into the track's temporary source
                // file.
                TrackFileTag trackFileTag = new TrackFileTag(trackConverter.Track, trackConverter.Track.TempSourceURI);
                trackFileTag.Store();
                trackFileTag.Dispose();
                // An aborted converter removes itself from the list here, without waiting for its
                // completed handler.
                if (trackConverter.Aborted) {
                    this.convertWorkerList.Remove((sender as TrackConverterWorker));
                }
            }
            else {
                log.Warning("MusicTracksProject.trackConverterWorker_RunWorkerCompleted: worker = null");
            }
        }
        
        public bool CanEditFileTags {
            get {
                return this.editFileTags;
            }
        }
        
        public int CompleteDuration {
            get {
                return this.completeDuration;
            }
        }
        
        public long EstimatedSize {
            get {
                return this.estimatedFileSize;
            }
        }
    }
}
