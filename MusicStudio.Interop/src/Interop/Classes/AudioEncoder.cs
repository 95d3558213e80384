/*
 * Wraps a native encoder that writes an audio source in a given output format, and exposes extra
 * settings that apply only when the source is a recording source. Construction creates the native
 * object and records whether it is a recording encoder, and the three setters check that flag
 * before calling native code. Progress and file-change notifications come back through native
 * callbacks. The Callback setter registers the caller's progress delegate together with an
 * internal wrapper, which turns native string pointers into managed strings before handing them to
 * FileChangedCallback.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

using String = Peru.String;
using Uri = Peru.Uri;

namespace MusicStudio.Interop.Classes
{

    public class AudioEncoder : BaseObject
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate Boolean AudioEncoderCallback(double progress, Int32 streamIndex);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void AudioEncoderRecordingFileChangedCallback(IntPtr sFinishedFileUriPtr, double fFinishedFileDuration, IntPtr sNewRecordingUriPtr);

        public delegate void AudioEncoderRecordingFileChangedHandler(string sFinishedFileUri, double fFinishedFileDuration, string sNewRecordingUri);

        /// <summary>
        /// Keeps the wrapper delegate referenced for as long as the encoder object lives, so the
        /// garbage collector does not reclaim it while native code holds its function pointer; it
        /// is created on the first Callback assignment.
        /// </summary>
        AudioEncoderRecordingFileChangedCallback m_OnAudioEncoderRecordingFileChangedCallback = null;

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CreateAudioEncoder(IntPtr source, IntPtr format);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_AudioEncoder_Encode(IntPtr instance);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_RecordingAudioEncoder_setAdditionalCodecValues(
                                                    IntPtr      instance,
                                                    double      fAudioQuality, 
                                                    Int32       nBitrateNominal, 
                                                    Int32       nBitrateMin,
                                                    Int32       nBitrateMax);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_RecordingAudioEncoder_setAutoFileChangeEnabled(
                                                    IntPtr instance,
                                                    bool   value);
                                                    
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_RecordingAudioEncoder_setAutoFilechangeMinFileLengthMillis(
                                                    IntPtr instance,
                                                    UInt32 value);


        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr  MUSICSTUDIO_RecordingAudioEncoder_getFormatURI(IntPtr instance);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_AudioEncoder_SetCallback(IntPtr instance, AudioEncoderCallback callback, AudioEncoderRecordingFileChangedCallback recordingFileChangedCallback);

        /// <summary>
        /// The base class is given a null pointer and the instance is set afterwards; if native
        /// creation fails, instance stays zero and TargetUri returns null.
        /// </summary>
        public AudioEncoder(AudioSource source, AudioFormat format) : base(IntPtr.Zero)
        {
            this.instance = MUSICSTUDIO_CreateAudioEncoder(source.Instance, format.Instance);
            IsRecordingAudioEncoder = source.IsRecordingAudioSource;
        }

        /// <summary>
        /// Returns null when there is no native instance or when the native call yields a null or
        /// empty string; otherwise it wraps the string in a Uri.
        /// </summary>
        public Uri TargetUri
        {
            get {
                Uri targetUri = null;
                if (this.instance != IntPtr.Zero) {
                    var uri = String.getString(MUSICSTUDIO_RecordingAudioEncoder_getFormatURI(this.instance));
                    if (!string.IsNullOrEmpty(uri)) {
                        targetUri = new Uri(uri);
                    }
                }
                return targetUri;
            }
        }
        public Boolean IsRecordingAudioEncoder { get; protected set; }

        /// <summary>
        /// A nonzero native result means an error; the thrown exception is built from the error
        /// type and message the native side last recorded, through GetLastException.
        /// </summary>
        public void Encode()
        {
            if (MUSICSTUDIO_AudioEncoder_Encode(instance) != 0) {
                throw MusicStudio.GetLastException();
            }
        }

        /// <summary>
        /// Returns false without calling native code for a non-recording encoder, and returns true
        /// only when the native call returns exactly 1, so 0 or -1 give false. The two auto file
        /// change setters below follow the same rule.
        /// </summary>
        public Boolean setAdditionalCodecValues(
                                                double  fAudioQuality,
                                                Int32   nBitrateNominal,
                                                Int32   nBitrateMin,
                                                Int32   nBitrateMax)
        {
            if (!IsRecordingAudioEncoder) {
                return false;
            }
            if (1 == MUSICSTUDIO_RecordingAudioEncoder_setAdditionalCodecValues(instance, fAudioQuality, nBitrateNominal, nBitrateMin, nBitrateMax)) {
                return true;
            }
            return false;
        }

        public Boolean setAutoFileChangeEnabled(Boolean bEnabled)
        {
            if (!IsRecordingAudioEncoder) {
                return false;
            }
            if (1 == MUSICSTUDIO_RecordingAudioEncoder_setAutoFileChangeEnabled(instance, bEnabled)) {
                return true;
            }
            return false;
        }
        
        public Boolean setAutoFilechangeMinFileLengthMillis(UInt32 nMinFileLengthMillis)
        {
            if (!IsRecordingAudioEncoder) {
                return false;
            }
            if (1 == MUSICSTUDIO_RecordingAudioEncoder_setAutoFilechangeMinFileLengthMillis(instance, nMinFileLengthMillis)) {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Write-only: each assignment registers the new progress delegate with native code and
        /// reuses the same file-change wrapper.
        /// </summary>
        public AudioEncoderCallback Callback
        {
            set {
                if (m_OnAudioEncoderRecordingFileChangedCallback == null)
                {
                    m_OnAudioEncoderRecordingFileChangedCallback = new AudioEncoderRecordingFileChangedCallback(this.OnAudioEncoderRecordingFileChanged);
                }
                MUSICSTUDIO_AudioEncoder_SetCallback(this.instance, value, m_OnAudioEncoderRecordingFileChangedCallback);
            }
        }

        /// <summary>
        /// Set by callers but readable only inside this class hierarchy; when it is unset,
        /// file-change notifications are converted and then dropped.
        /// </summary>
        public AudioEncoderRecordingFileChangedHandler FileChangedCallback { protected get; set; }

        /// <summary>
        /// Both pointers are converted before the handler runs, so the handler only ever sees
        /// managed strings.
        /// </summary>
        protected void OnAudioEncoderRecordingFileChanged(IntPtr sFinishedFileUriPtr, double fFinishedFileDuration, IntPtr sNewRecordingUriPtr)
        {
            var sFinishedFileUri = String.getString(sFinishedFileUriPtr);
            var sNewRecordingUri = String.getString(sNewRecordingUriPtr);
            FileChangedCallback?.Invoke(sFinishedFileUri, fFinishedFileDuration, sNewRecordingUri);
        }
    }
}
