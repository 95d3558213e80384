/*
 * StartRecording checks the project, picks a target file through UpdateRecordTargetFile and starts
 * a BackgroundWorker. Its DoWork opens an AudioSource in the codec's format, hooks the position
 * and volume callbacks and runs a TrackConverter until it ends. StopRecording sets a flag and
 * aborts the converter, and it can wait on m_recordingStopped, which DoWork signals in its finally
 * block. RunWorkerCompleted resets the state, reports errors and deletes a discarded file. Title
 * and artist changes, and file changes on silence, queue metadata in the project for the file
 * currently being written.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using Peru.Media;
using Peru.Types;
using AudioSource = MusicStudio.Interop.Classes.AudioSource;

namespace MusicStudio.Classes
{
    /// <summary>
    /// A recording source (an input device) shown in the source list. It records on its own
    /// thread: a TrackConverter encodes the device's AudioSource into a file in the project's
    /// folder, and the folder watcher of the project adds the finished file to the track list.
    /// </summary>
    public class AudioRecordingDevice : BaseBindingItem, IDisposable
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Raised only from the IsPlayingSound setter, after the property notification, and only
        /// when the value changes.
        /// </summary>
        public delegate void OnIsPlayingSoundHandler(object sender, bool newValue);
        public event OnIsPlayingSoundHandler OnIsPlayingSoundChanged;

        /// <summary>
        /// Raised through fireRecordingError; every call made here passes a null localized message.
        /// </summary>
        public delegate void OnRecordingErrorHandler(object sender, string sErrorType, string sLocalizedErrorMessage);
        public event OnRecordingErrorHandler OnRecordingError;

        protected string m_sName;
        protected string m_sDeviceId;
        protected bool m_bIsPlayingSound;
        protected double m_fWhatYouHearVolume = 1.0;
        protected bool m_bIsWhatYouHearMuted;
        /// <summary>
        /// Created on the worker thread in DoWork and cleared in RunWorkerCompleted, so other
        /// methods copy it to a local before testing and using it.
        /// </summary>
        protected TrackConverter m_trackConverter;
        /// <summary>
        /// Owned here while idle and disposed when replaced or when a recording completes; while a
        /// converter runs, the converter holds it as its TargetURI.
        /// </summary>
        protected Peru.Uri m_recordTargetFile;

        private BackgroundWorker m_recordingThread;
        /// <summary>
        /// Starts signaled, so StopRecording(true) returns at once when nothing is recording; it is
        /// Reset when a recording starts and Set when DoWork ends.
        /// </summary>
        private readonly ManualResetEvent m_recordingStopped = new ManualResetEvent(true);
        private RecordProject m_project;
        /// <summary>
        /// Read by the recording callback and by DoWork just before Execute.
        /// </summary>
        private bool m_bStopRequested;
        private bool m_bIsRecording;
        private bool m_bIsHiddenByUser;
        private bool m_bDoHotSwapOnSilence;
        /// <summary>
        /// Written by the volume callback without a notification; fireCurrentPeakVolumeChanged
        /// publishes it.
        /// </summary>
        private double m_fCurrentPeakVolume;
        private double m_fRecordingPosition;
        private string m_sCurrentTitle;
        private string m_sCurrentArtist;
        private Visibility m_showHideVisibility = Visibility.Collapsed;
        /// <summary>
        /// The delegates are built once and held in fields, so the ones handed to each AudioSource
        /// stay reachable as long as this object does.
        /// </summary>
        private readonly AudioSource.RecordingCallbackHandler m_recordingCallback;
        private readonly AudioSource.RecordingVolumeCallbackHandler m_volumeCallback;

        public AudioRecordingDevice(AudioInDevice device)
            : this(device.Name, device.MediaAPI, device.State)
        {
            // This overrides the name-based id set by the other constructor.
            m_sDeviceId = device.ID;
            Device = device;
        }

        public AudioRecordingDevice(string sName, MediaAPI mediaAPI, AudioDeviceState state)
        {
            m_sName = sName;
            // Sources built without an engine device use their name as the id.
            m_sDeviceId = sName;
            MediaAPI = mediaAPI;
            State = state;
            m_recordingCallback = new AudioSource.RecordingCallbackHandler(RecordingCallbackFunc);
            m_volumeCallback = new AudioSource.RecordingVolumeCallbackHandler(RecordingVolumeCallbackFunc);
        }

        #region Properties
        /// <summary>
        /// The engine device that is recorded; created late by subclasses that have none at first.
        /// </summary>
        protected AudioInDevice Device { get; set; }

        public virtual string Name
        {
            get { return m_sName; }
            set
            {
                if (m_sName == value)
                    return;
                m_sName = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string DeviceID
        {
            get { return m_sDeviceId; }
        }

        public MediaAPI MediaAPI { get; protected set; }

        public AudioDeviceState State { get; protected set; }

        public virtual ImageSource Icon
        {
            get { return null; }
        }

        public bool IsPlayingSound
        {
            get { return m_bIsPlayingSound; }
            set
            {
                if (m_bIsPlayingSound == value)
                    return;
                m_bIsPlayingSound = value;
                OnPropertyChanged(nameof(IsPlayingSound));
                OnIsPlayingSoundChanged?.Invoke(this, value);
            }
        }

        public Visibility ShowHideVisibility
        {
            get { return m_showHideVisibility; }
            // Unlike Name, this notifies even when the value is unchanged.
            set { m_showHideVisibility = value; OnPropertyChanged(nameof(ShowHideVisibility)); }
        }

        public bool IsHiddenByUser
        {
            get { return m_bIsHiddenByUser; }
            set
            {
                if (m_bIsHiddenByUser == value)
                    return;
                m_bIsHiddenByUser = value;
                OnPropertyChanged(nameof(IsHiddenByUser));
            }
        }

        /// <summary>
        /// Peak level of the recorded signal, 0 to 1; only known while recording.
        /// </summary>
        public virtual double CurrentPeakVolume
        {
            get { return m_fCurrentPeakVolume; }
        }

        /// <summary>
        /// Public because the peak changes in a callback without notifying; callers decide when to
        /// refresh the display.
        /// </summary>
        public void fireCurrentPeakVolumeChanged()
        {
            OnPropertyChanged(nameof(CurrentPeakVolume));
        }

        public virtual double WhatYouHearVolume
        {
            get { return m_fWhatYouHearVolume; }
            set { m_fWhatYouHearVolume = value; OnPropertyChanged(nameof(WhatYouHearVolume)); }
        }

        public virtual bool IsWhatYouHearMuted
        {
            get { return m_bIsWhatYouHearMuted; }
            set { m_bIsWhatYouHearMuted = value; OnPropertyChanged(nameof(IsWhatYouHearMuted)); }
        }

        /// <summary>
        /// The base class can record only with an engine device; subclasses override this.
        /// </summary>
        public virtual bool CanRecord
        {
            get { return Device != null; }
        }

        public bool IsRecording
        {
            get { return m_bIsRecording; }
            private set { m_bIsRecording = value; OnPropertyChanged(nameof(IsRecording)); }
        }

        /// <summary>
        /// Seconds recorded so far.
        /// </summary>
        public double RecordingPosition
        {
            get { return m_fRecordingPosition; }
        }

        /// <summary>
        /// Set before stopping to throw the recording away instead of keeping the file.
        /// </summary>
        public bool DontAddFile { get; set; }

        /// <summary>
        /// Start a new file after a silence; passed on to a running recording.
        /// </summary>
        public bool DoHotSwapOnSilence
        {
            get { return m_bDoHotSwapOnSilence; }
            set
            {
                m_bDoHotSwapOnSilence = value;
                // The copy guards against the worker thread clearing the field between the test
                // and the assignment.
                TrackConverter converter = m_trackConverter;
                if (converter != null)
                    converter.DoHotSwapOnSilence = value;
            }
        }

        /// <summary>
        /// Change the file only when the source's title changes, not on every silence.
        /// </summary>
        public bool DoChangeFileOnTitleChangeOnly { get; set; }

        /// <summary>
        /// True for sources whose name follows what they play (titles of a player app).
        /// </summary>
        public bool MaybeSupportsNameChange { get; protected set; }

        public string CurrentTitle
        {
            get { return m_sCurrentTitle; }
            // While recording, this may queue the new title for the current file (see
            // addTitleChangeMetadata).
            set { m_sCurrentTitle = value; OnPropertyChanged(nameof(CurrentTitle)); addTitleChangeMetadata(); }
        }

        public string CurrentArtist
        {
            get { return m_sCurrentArtist; }
            set { m_sCurrentArtist = value; OnPropertyChanged(nameof(CurrentArtist)); addTitleChangeMetadata(); }
        }

        public string LastRecordingErrorType { get; protected set; }

        public string LastLocalizedRecordingErrorMessage { get; protected set; }
        #endregion

        #region Device
        public Peru.Media.AudioFormat FindBestFittingAudioFormat(int nSampleRate, int nChannels, int nBytesPerSample)
        {
            // Null when there is no device.
            return Device?.FindBestFittingAudioFormat(nSampleRate, nChannels, nBytesPerSample);
        }

        public bool Open(Peru.Media.AudioFormat format)
        {
            return Device != null && Device.Open(format);
        }

        public virtual void UpdateProperties()
        {
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(CanRecord));
        }
        #endregion

        #region Recording
        /// <summary>
        /// Starts recording into a new file in the project's folder, named after the project's
        /// filename or, if the project says so, after the current title.
        /// </summary>
        public bool StartRecording(RecordProject project)
        {
            // A second start while a recording runs is refused, and so is a project without a
            // codec.
            if (IsRecording || project == null || project.Codec == null)
                return false;

            m_project = project;
            // Errors of an earlier recording are cleared before this one starts.
            LastRecordingErrorType = null;
            LastLocalizedRecordingErrorMessage = null;
            try
            {
                // With no converter running, a successful call only stores the new target; false
                // means no folder, no codec or no file name could be made.
                if (!UpdateRecordTargetFile(null, project))
                    return false;
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                fireRecordingError("Start.Recording", null);
                return false;
            }
            return StartRecordingWorker();
        }

        protected virtual bool StartRecordingWorker()
        {
            if (!CanRecord || m_recordTargetFile == null || m_project == null)
                return false;

            // A discard request left over from the last recording must not apply to this one.
            DontAddFile = false;
            m_bStopRequested = false;
            m_fRecordingPosition = 0.0;
            // It is reset before the worker starts, so StopRecording(true) called right after the
            // start really waits.
            m_recordingStopped.Reset();

            m_recordingThread = new BackgroundWorker();
            m_recordingThread.WorkerSupportsCancellation = true;
            m_recordingThread.DoWork += new DoWorkEventHandler(m_recordingThread_DoWork);
            m_recordingThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_recordingThread_RunWorkerCompleted);
            // IsRecording is set before the worker runs, because addPendingRecordingMetadata in
            // DoWork queues metadata only while it is true.
            IsRecording = true;
            // The codec travels as the worker argument and sets the source's sample rate, channels
            // and sample size.
            m_recordingThread.RunWorkerAsync(m_project.Codec);
            return true;
        }

        private void m_recordingThread_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ICodec codec = (ICodec)e.Argument;
                using (AudioSource source = new AudioSource(Device, codec.SampleRate, codec.Channels, codec.BytesPerSample))
                {
                    // The exception reaches RunWorkerCompleted as e.Error and is reported as a
                    // "Recording" error.
                    if (!source.IsOk)
                        throw new Exception("Could not open the recording source '" + Name + "'.");

                    source.SetRecordingCallback(m_recordingCallback);
                    source.SetRecordingVolumeCallback(m_volumeCallback);

                    m_trackConverter = new TrackConverter(source, codec, m_recordTargetFile, false);
                    m_trackConverter.DoHotSwapOnSilence = DoHotSwapOnSilence;
                    m_trackConverter.DoSplitOnTitleChangeOnly = DoChangeFileOnTitleChangeOnly;
                    m_trackConverter.OnEncoderFileChanged += trackConverter_OnEncoderFileChanged;
                    // Titles set before the start are queued here for the first file.
                    addPendingRecordingMetadata();
                    // A stop requested during setup skips the conversion entirely.
                    if (!m_bStopRequested)
                        m_trackConverter.Execute();
                }
            }
            finally
            {
                // It is set even on an exception, so a waiting StopRecording is always released.
                m_recordingStopped.Set();
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context of the thread that called
        /// RunWorkerAsync, which is usually the UI thread.
        /// </summary>
        protected virtual void m_recordingThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_trackConverter = null;
            m_recordingThread = null;
            // The meter drops back to zero with a notification, since the volume callback no
            // longer runs.
            m_fCurrentPeakVolume = 0.0;
            fireCurrentPeakVolumeChanged();
            IsRecording = false;

            if (e.Error != null)
            {
                log.Exception(e.Error);
                fireRecordingError("Recording", null);
            }

            // A discarded recording is deleted; the folder watcher then drops it from the list.
            if (DontAddFile && m_recordTargetFile != null)
            {
                try
                {
                    if (Peru.System.FileExists(m_recordTargetFile))
                        Peru.System.DeleteFile(m_recordTargetFile);
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }
            // The target is released here whether the file was kept or deleted.
            m_recordTargetFile?.Dispose();
            m_recordTargetFile = null;
        }

        /// <summary>
        /// bWaitUntilStopped blocks until the recording thread has finished the file.
        /// </summary>
        public void StopRecording(bool bWaitUntilStopped)
        {
            // The recording callback then returns false, and DoWork skips Execute if it has not
            // started yet.
            m_bStopRequested = true;
            TrackConverter converter = m_trackConverter;
            if (converter != null)
                converter.Aborted = true;
            // This waits only for DoWork to end; RunWorkerCompleted, which clears IsRecording and
            // deletes a discarded file, runs afterwards.
            if (bWaitUntilStopped)
                m_recordingStopped.WaitOne();
        }

        /// <summary>
        /// Called during recording with the position in seconds; it returns false once a stop has
        /// been requested.
        /// </summary>
        private bool RecordingCallbackFunc(double fPosition)
        {
            m_fRecordingPosition = fPosition;
            OnPropertyChanged(nameof(RecordingPosition));
            return !m_bStopRequested;
        }

        private void RecordingVolumeCallbackFunc(double fLeft, double fRight)
        {
            // The louder channel counts, so 0.4 on the left and 0.7 on the right give 0.7.
            m_fCurrentPeakVolume = Math.Max(fLeft, fRight);
        }

        /// <summary>
        /// A file change on silence: the finished file is in place, the next one gets a new name.
        /// </summary>
        private void trackConverter_OnEncoderFileChanged(string sFinishedFileUri, double fFinishedFileDuration, string sNewRecordingUri)
        {
            // Called on a split while the converter runs; a null current target makes a fresh
            // name, which goes to the converter through UpdateTrackConverterTargetFile.
            if (m_project != null && m_trackConverter != null)
                UpdateRecordTargetFile(null, m_project);
        }

        /// <summary>
        /// Names the recording file after the project's settings; currentTarget may keep its own
        /// name. Returns true when the target file was changed.
        /// </summary>
        protected bool UpdateRecordTargetFile(Peru.Uri currentTarget, RecordProject project)
        {
            if (project == null || project.SelectedFolder == null || project.Codec == null)
                return false;

            // Example: artist "A" and title "B" give "A - B"; an empty artist gives just "B"; a
            // blank title keeps project.Filename.
            string sName = project.Filename;
            if (project.UseAudioSourceNameAsFilename)
            {
                string sTitle = string.IsNullOrEmpty(CurrentArtist) ? CurrentTitle : (CurrentArtist + " - " + CurrentTitle);
                if (!string.IsNullOrWhiteSpace(sTitle))
                    sName = sTitle;
            }
            // Invalid characters become "_", and the codec's first extension is appended as it is.
            sName = Peru.System.FixInvalidCharsInFilename(sName, "_") + project.Codec.FileExtension[0];

            Peru.Uri newTarget = FilenameGenerator.GenerateTargetUri(project.SelectedFolder, sName, true, currentTarget);
            // A generated name equal to the current target is no change; the duplicate URI is
            // disposed and false returned.
            if (newTarget == null || (currentTarget != null && newTarget.ToString() == currentTarget.ToString()))
            {
                newTarget?.Dispose();
                return false;
            }

            // When idle, the old target is disposed and the new one kept for StartRecordingWorker.
            if (m_trackConverter == null)
            {
                m_recordTargetFile?.Dispose();
                m_recordTargetFile = newTarget;
                return true;
            }
            return UpdateTrackConverterTargetFile(newTarget);
        }

        protected virtual bool UpdateTrackConverterTargetFile(Peru.Uri newTargetUri)
        {
            TrackConverter converter = m_trackConverter;
            if (converter == null || newTargetUri == null)
                return false;

            // The converter disposes the target it held, which is m_recordTargetFile.
            converter.TargetURI = newTargetUri;
            // The field is only updated after the converter has taken the new target, so it always
            // names the file being written.
            m_recordTargetFile = newTargetUri;
            // The new file gets the current title and artist queued.
            addPendingRecordingMetadata();
            return true;
        }

        /// <summary>
        /// The project writes the current title and artist into the file once it is loaded.
        /// </summary>
        private void addPendingRecordingMetadata()
        {
            // The local copy guards against the field being replaced while this runs.
            Peru.Uri target = m_recordTargetFile;
            if (IsRecording && m_project != null && target != null)
                m_project.AddPendingRecordingMetadata(target.ToString(), CurrentTitle, CurrentArtist);
        }

        /// <summary>
        /// When files split at title changes, a new title belongs to the next file (tagged when the
        /// file changes); otherwise it names the file being recorded.
        /// </summary>
        private void addTitleChangeMetadata()
        {
            TrackConverter converter = m_trackConverter;
            // Example: with hot swap and split-on-title on, a new title is not queued now; the
            // split that follows calls UpdateTrackConverterTargetFile, which queues the title that
            // is current then for the new file.
            if (converter == null || !converter.DoHotSwapOnSilence || !converter.DoSplitOnTitleChangeOnly)
                addPendingRecordingMetadata();
        }

        private void fireRecordingError(string sErrorType, string sLocalizedErrorMessage)
        {
            // The error is kept so it can be read after the event has fired.
            LastRecordingErrorType = sErrorType;
            LastLocalizedRecordingErrorMessage = sLocalizedErrorMessage;
            OnRecordingError?.Invoke(this, sErrorType, sLocalizedErrorMessage);
        }
        #endregion

        public virtual void Dispose()
        {
            if (IsRecording)
            {
                // A recording cut off by Dispose is discarded, and the file is deleted later in
                // RunWorkerCompleted.
                DontAddFile = true;
                StopRecording(true);
            }
            // The device is released only after the worker has stopped using it.
            Device?.Dispose();
            Device = null;
        }
    }
}
