/*
 * Encodes either a MusicTrack's source file or a supplied AudioSource into a file at a target URI,
 * using the sample format and bit rates of an ICodec. Execute checks the paths, builds an
 * AudioSource from the track when none was given, and encodes into a temp file derived from the
 * target. It then moves that temp file onto the target and cleans up. Encoder progress flows
 * through AudioConvertCallbackFunc, which updates the track, raises Progress and stops the encode
 * once Aborted is set. For recording sources, the encoder can start new files on silence or on
 * title change, and each finished file is moved onto the target before OnEncoderFileChanged is
 * raised.
 */
using System;
using System.Linq;

namespace MusicStudio.Classes
{
    public class TrackConverter
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private MusicTrack track;
        private MusicStudio.Interop.Classes.AudioSource source;
        private Peru.Uri targetURI;
        private bool aborted;
        private MusicStudio.Interfaces.ICodec codec;

        /// <summary>
        /// Cleared at the end of every Execute, so a delegate set through ConvertCallback applies
        /// to one run only; later runs fall back to AudioConvertCallbackFunc.
        /// </summary>
        private MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback progressCallback;

        /// <summary>
        /// Guards currentEncoder and source, so the setters and NotifyTitleChanged can reach the
        /// running encoder or source while Execute is using them.
        /// </summary>
        private readonly object currentEncoderLock = new object();

        private bool m_bDoHotSwapOnSilence;
        private bool m_bDoSplitOnTitleChangeOnly;

        public event Types.ProgressHandler Progress;

        /// <summary>
        /// When tempFile is true, the track's TempSourceURI is pointed at the target URI.
        /// </summary>
        public TrackConverter(MusicTrack track, MusicStudio.Interfaces.ICodec codec, Peru.Uri targetURI, bool tempFile)
        {
            this.Aborted = false;

            this.track = track;

            init(codec, targetURI, tempFile);
        }

        /// <summary>
        /// Record mode is taken from the source; with a null source the flag stays false and
        /// Execute throws, because no track is set either.
        /// </summary>
        public TrackConverter(MusicStudio.Interop.Classes.AudioSource source, MusicStudio.Interfaces.ICodec codec, Peru.Uri targetURI,
            bool tempFile)
        {
            this.Aborted = false;

            this.source = source;
            if (this.source != null)
            {
                //record mode recognition
                this.IsRecordingTrackConverter = this.source.IsRecordingAudioSource;
            }

            init(codec, targetURI, tempFile);
        }

        public bool IsRecordingTrackConverter { get; protected set; }

        /// <summary>
        /// The tempFile flag only has an effect for the track constructor; the source constructor
        /// leaves track null.
        /// </summary>
        private void init(MusicStudio.Interfaces.ICodec codec, Peru.Uri targetURI, bool tempFile)
        {
            this.targetURI = targetURI;
            this.codec = codec;

            if (tempFile)
            {
                if (track != null)
                {
                    track.TempSourceURI = this.targetURI;
                }
            }
        }

        /// <summary>
        /// Turning the flag on is ignored unless the feature is enabled, while turning it off is
        /// always accepted. Outside Execute the stored value is only read later, when the encoder
        /// is created.
        /// </summary>
        public bool DoHotSwapOnSilence
        {
            get { return m_bDoHotSwapOnSilence; }
            set
            {
                if (m_bDoHotSwapOnSilence == value)
                    return;

                if (value && !AppInfo.Features.EnableRecordingFileChange)
                    return;

                m_bDoHotSwapOnSilence = value;

                lock (currentEncoderLock)
                {
                    // Reaches a live encoder only for recording converters while Execute holds
                    // one.
                    if (IsRecordingTrackConverter && currentEncoder != null)
                    {
                        currentEncoder.setAutoFileChangeEnabled(m_bDoHotSwapOnSilence);
                    }
                }
            }
        }

        /// <summary>
        /// Same gating as DoHotSwapOnSilence, but the value is pushed to the source rather than the
        /// encoder.
        /// </summary>
        public bool DoSplitOnTitleChangeOnly
        {
            get { return m_bDoSplitOnTitleChangeOnly; }
            set
            {
                if (m_bDoSplitOnTitleChangeOnly == value)
                    return;

                if (value && !AppInfo.Features.EnableRecordingFileChangeAtTitleChange)
                    return;

                m_bDoSplitOnTitleChangeOnly = value;

                if (IsRecordingTrackConverter)
                {
                    lock (currentEncoderLock)
                    {
                        if (source != null)
                        {
                            source.DoSplitOnTitleChangeOnly = m_bDoSplitOnTitleChangeOnly;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwarded only when recording and split-on-title is on; otherwise the call does nothing.
        /// </summary>
        public void NotifyTitleChanged()
        {
            if (IsRecordingTrackConverter && m_bDoSplitOnTitleChangeOnly)
            {
                lock (currentEncoderLock)
                {
                    if (source != null)
                    {
                        source.NotifyTitleChangeDetected();
                    }
                }
            }
        }

        /// <summary>
        /// Any of the argument checks below throws before any file or source is touched.
        /// </summary>
        public void Execute()
        {
            Peru.Uri uriTemp = null;
            bool tempSource = false;

            if (targetURI == null || targetURI.IsEmpty)
                throw new ArgumentException("Missing target file path.");
            if (targetURI.IsFolder)
                throw new ArgumentException("Target path is not a file path.");

            // Without a supplied source, a track whose source URI names a file is required.
            if (source == null)
            {
                if (track == null || track.SourceURI == null || track.SourceURI.IsEmpty || track.SourceURI.IsFolder)
                    throw new ArgumentException("Missing track or track source URI.");
            }

            // The encoder writes to this temp path first; the target is replaced only after a
            // successful encode.
            uriTemp = Utils.getTempFileUri(targetURI);
            if (uriTemp == null)
                throw new Exception(string.Format("Could not create temp file name for '{0}'", Utils.PeruUriToString(targetURI)));

            MusicStudio.Interop.Classes.AudioFormat af = null;
            try
            {
                // tempSource marks that this run owns the source it creates and must dispose it at
                // the end.
                if (source == null && track != null)
                {
                    lock(currentEncoderLock)
                    {
                        source = Utils.CreateAudioSourceFromMusicTrack(track, codec, true);
                        tempSource = true;
                    }
                }

                // The exception type is chosen by cause: no track gives a generic error, a missing
                // file gives FileNotFoundException, and otherwise a generic error naming the file.
                if (source == null || !source.IsOk)
                {
                    if (track == null || track.SourceURI == null)
                        throw new Exception("Could not create AudioSource.");
                    if (!Peru.System.FileExists(track.SourceURI))
                        throw new System.IO.FileNotFoundException("The file '" + Utils.PeruUriToString(track.SourceURI) + "' is missing.");
                    throw new Exception("Could not create AudioSource for file '" + Utils.PeruUriToString(track.SourceURI) + "'.");
                }

                // A source that was already open stays open afterwards; one this run opened is
                // closed after encoding.
                bool bKeepSourceOpenAfterEncode = source.IsOpened;

                // Codec rates are in kbit/s and are scaled to bit/s, for example 192 becomes
                // 192000.
                af = new MusicStudio.Interop.Classes.AudioFormat(
                    uriTemp,
                    this.codec.SampleRate,
                    this.codec.Channels,
                    this.codec.BytesPerSample,
                    this.codec.AudioQuality,
                    this.codec.KBitRateNominal * 1000,
                    this.codec.KBitRateMin * 1000,
                    this.codec.KBitRateMax * 1000
                    );

                if (af == null || !af.IsOk)
                {
                    if (track != null && track.SourceURI != null)
                        log.Error("could not create audio format from source: " + Utils.PeruUriToString(track.SourceURI));
                    if (uriTemp != null)
                        log.Error("could not create audio format to dest: " + uriTemp.ToString());

                    if (track != null && track.SourceURI != null)
                        throw new Exception("Could not find target AudioFormat for file '" + Utils.PeruUriToString(track.SourceURI) + "'.");
                    throw new Exception("Could not find target AudioFormat.");
                }

                // From here the temp path is reachable only through the encoder's TargetUri. If a
                // step fails before that is read back, the outer finally has no temp file to
                // delete.
                if (uriTemp != null)
                    uriTemp.Dispose();
                uriTemp = null;

                // A callback set through ConvertCallback takes precedence over the default
                // handler.
                if (progressCallback == null)
                {
                    progressCallback = new MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback(AudioConvertCallbackFunc);
                }

                // A missing parent folder is created. If it still does not exist afterwards,
                // UnauthorizedAccessException is thrown.
                using (Peru.Uri vTargetUriFolder = targetURI.ParentFolderURI)
                {
                    if (vTargetUriFolder != null && vTargetUriFolder.IsFolder && !Peru.System.FolderExists(vTargetUriFolder))
                    {
                        Peru.System.CreateFolder(vTargetUriFolder, false);
                        if (!Peru.System.FolderExists(vTargetUriFolder))
                            throw new System.UnauthorizedAccessException(string.Format("Could not create target directory '{0}'", Utils.PeruUriToString(vTargetUriFolder)));
                    }
                }

                currentEncoder = null;
                try
                {
                    lock (currentEncoderLock)
                    {
                        // The source's split mode must be set before the encoder is constructed
                        // over it.
                        if (IsRecordingTrackConverter && AppInfo.Features.EnableRecordingFileChangeAtTitleChange)
                        {
                            source.DoSplitOnTitleChangeOnly = this.DoSplitOnTitleChangeOnly;
                        }

                        currentEncoder = new MusicStudio.Interop.Classes.AudioEncoder(source, af);
                        // Only recording converters with the feature enabled get the extra codec
                        // values, hot-swap flag and file-change callback.
                        if (IsRecordingTrackConverter && AppInfo.Features.EnableRecordingFileChange)
                        {
                            currentEncoder.setAdditionalCodecValues(
                                this.codec.AudioQuality,
                                this.codec.KBitRateNominal * 1000,
                                this.codec.KBitRateMin * 1000,
                                this.codec.KBitRateMax * 1000
                                );

                            currentEncoder.setAutoFileChangeEnabled(DoHotSwapOnSilence);
                            currentEncoder.FileChangedCallback = new MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderRecordingFileChangedHandler(AudioEncoder_EncoderFileChangedEventCaller);
                        }

                        currentEncoder.Callback = progressCallback;
                    }

                    // Nulled so the outer finally does not dispose it a second time.
                    af.Dispose();
                    af = null;

                    // The callback's return value controls continuation: AudioConvertCallbackFunc
                    // returns false once Aborted is true.
                    currentEncoder.Encode();

                    if (IsRecordingTrackConverter)
                    {
                        currentEncoder.FileChangedCallback = null;
                    }
                }
                catch (Exception ex)
                {
                    // With no handler, or a handler returning true, the exception propagates. With
                    // false it is swallowed and the temp file is still moved onto the target. With
                    // several subscribers, Invoke returns the last handler's result.
                    if (OnDoThrowEncoderException == null || OnDoThrowEncoderException.Invoke(ex))
                        throw;
                }
                finally
                {
                    // The encoder's TargetUri is read before disposal; the move and the final
                    // cleanup act on that file.
                    lock (currentEncoderLock)
                    {
                        if (currentEncoder != null)
                            uriTemp = currentEncoder.TargetUri;
                        if (currentEncoder != null)
                            currentEncoder.Dispose();
                        currentEncoder = null;
                    }
                }

                if (!bKeepSourceOpenAfterEncode)
                    source.Close();

                // The move overwrites an existing target; after it, the cleanup below finds no
                // temp file left.
                if (uriTemp != null && !uriTemp.IsEmpty)
                {
                    Peru.System.MoveFile(uriTemp, targetURI, true);
                }
            }
            finally
            {
                if (af != null)
                    af.Dispose();
                af = null;


                // The field is always cleared, so a converter built from a source cannot run
                // Execute twice; a second call fails the track check.
                if (tempSource && source != null)
                    source.Dispose();
                source = null;

                // Any leftover temp file is deleted, and deletion errors are ignored.
                if (uriTemp != null)
                {
                    try
                    {
                        if (Peru.System.FileExists(uriTemp))
                            Peru.System.DeleteFile(uriTemp);
                    }
                    catch (Exception)
                    {
                    }


                    uriTemp.Dispose();
                }
                uriTemp = null;

                if (this.progressCallback != null)
                    this.progressCallback = null;


                // A full collection and finalizer pass runs at the end of every Execute, whether
                // it succeeded or not.
                GC.Collect();
                GC.WaitForPendingFinalizers();

            }
        }

        /// <summary>
        /// Values are compared by string form. If the old and new values have the same text, the
        /// old object is kept and the new one is not stored. Otherwise the old URI is disposed, so
        /// callers must not keep using it.
        /// </summary>
        public Peru.Uri TargetURI
        {
            get
            {
                return targetURI;
            }
            set
            {
                string sOldValue = $"{targetURI}";
                string sNewValue = $"{value ?? null}";

                if (sOldValue == sNewValue)
                    return;

                if (targetURI != null)
                    targetURI.Dispose();
                targetURI = value;
            }
        }

        public MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback ConvertCallback
        {
            get
            {
                return progressCallback;
            }
            set
            {
                progressCallback = value;
            }
        }

        /// <summary>
        /// Progress is reported only when a track is set, but the abort result is returned either
        /// way.
        /// </summary>
        public bool AudioConvertCallbackFunc (double progress, int streamIndex)
        {
            if (track != null)
            {
                track.Progress = progress;
                // The localized text has its placeholder replaced by the track's file name, and
                // the same text goes to the track and to Progress subscribers.
                string sTrackProgress = Ash_Lang2.Interop.Lang.@_("MusicStudio.trackconverting.progresstext.converting", "Converting: %TRACKNAME%");
                sTrackProgress = sTrackProgress.Replace("%TRACKNAME%", track.Filename);
                track.ProgressText = sTrackProgress;

                if (Progress != null)
                    Progress(Types.ProgressType.CONVERTING, sTrackProgress, progress);
            }
            return !Aborted;
        }


        /// <summary>
        /// Raised for each finished recording file, after the move or delete has been attempted.
        /// </summary>
        public event MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderRecordingFileChangedHandler OnEncoderFileChanged;

        private MusicStudio.Interop.Classes.AudioEncoder currentEncoder;
        /// <summary>
        /// The return value decides whether Execute rethrows an encoder exception.
        /// </summary>
        public delegate bool OnDoThrowEncoderExceptionHandler (Exception ex);
        public event OnDoThrowEncoderExceptionHandler OnDoThrowEncoderException;

        /// <summary>
        /// A finished file with zero or negative duration is deleted; otherwise it is moved onto
        /// the target, replacing any existing file. On success, subscribers receive the target path
        /// even when the file was deleted. On failure, the error is logged and they receive the
        /// original path.
        /// </summary>
        private void AudioEncoder_EncoderFileChangedEventCaller(string sFinishedFileUri, double fFinishedFileDuration, string sNewRecordingUri)
        {
            if (!string.IsNullOrEmpty(sFinishedFileUri) && targetURI != null && !targetURI.IsEmpty)
            {
                //Move recorded temp file to final name
                try
                {
                    if (fFinishedFileDuration <= 0.0)//file has no material
                    {
                        //delete empty file
                        log.Info("AudioRecordingDevice: Delete empty recorded file: " + sFinishedFileUri);
                        if (!Peru.System.DeleteFile(new Peru.Uri(sFinishedFileUri)))
                        {
                            // Jumps to the catch below, so a failed delete is logged rather than
                            // propagated.
                            throw new System.Exception("Cannot delete empty recorded file '" + sFinishedFileUri + "'");
                        }
                    }
                    else
                    {
                        using (Peru.Uri finishedFileUri = new Peru.Uri(sFinishedFileUri))
                        {
                            Peru.System.MoveFile(finishedFileUri, targetURI, true);
                        }
                    }

                    sFinishedFileUri = targetURI.ToString();
                }
                catch (Exception ex)
                {
                    log.Warning("Could not move changed file '" + sFinishedFileUri + "'");
                    log.Exception(ex);
                }
            }

            if (OnEncoderFileChanged != null)
                OnEncoderFileChanged(sFinishedFileUri, fFinishedFileDuration, sNewRecordingUri);
        }

        /// <summary>
        /// Set by callers to stop encoding; the value is read on each progress callback.
        /// </summary>
        public bool Aborted
        {
            get
            {
                return aborted;
            }
            set
            {
                aborted = value;
            }
        }

        /// <summary>
        /// Null for converters built from an AudioSource.
        /// </summary>
        public MusicTrack Track
        {
            get
            {
                return track;
            }
        }
    }
}
