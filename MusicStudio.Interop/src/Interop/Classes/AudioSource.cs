/*
 * Wraps a native audio source handle that is created from editor XML, from a URI or from an audio
 * input device, each time with a requested sample rate, channel count and bytes per sample. Each
 * constructor starts the base with a zero handle. It then stores the handle that native code
 * returns in instance and reads the duration once into a cached field. Nearly every member tests
 * for a zero handle first and falls back to a default. Recording settings also require
 * IsRecordingAudioSource, which only the device constructor sets. Samples reach managed code
 * through FetchStreamSamples, which hands each native block to a handler as a float array, and
 * disposal closes an open source before the base cleanup runs.
 */
using Peru.Media;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop.Classes
{
    public class AudioSource : Peru.BaseObject
    {
#region external
        /// <summary>
        /// Native code calls this signature once per sample block. The managed handler's bool
        /// result is passed back to native code as this delegate's result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool FetchStreamSamplesCallback(IntPtr pSource, Double fProgress, IntPtr aSamples, Int32 nSampleCount, IntPtr pUserData);

        /// <summary>
        /// The URI constructor always passes true for dontCloseAfterTesting and decides on the
        /// managed side whether to close.
        /// </summary>
        [DllImport("musicstudio_shared.dll", ExactSpelling=true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CreateAudioSourceFromURI( [MarshalAs(UnmanagedType.LPWStr)] String sURI, 
                                                                            Int32 sampleRate,
                                                                            Int32 channels,
                                                                            Int32 bytesPerSample,
                                                                            bool dontCloseAfterTesting );

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CreateAudioSourceFromEditorXml([MarshalAs(UnmanagedType.LPWStr)] String pXml,
                                           Int32 sampleRate,
                                           Int32 channels,
                                           Int32 bytesPerSample);


        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CreateAudioSoureFromAudioInDevice(IntPtr device,
                                                                                    Int32 sampleRate,
                                                                                    Int32 channels,
                                                                                    Int32 bytesPerSample);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern bool MUSICSTUDIO_AudioSource_IsOpened(IntPtr audioSource );

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_AudioSource_Open(IntPtr audioSource);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_AudioSource_Close(IntPtr audioSource);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Double MUSICSTUDIO_AudioSource_GetDuration(IntPtr audioSource);

        /// <summary>
        /// fSampleDifference is forwarded unchanged. FetchStreamSamples always passes IntPtr.Zero
        /// for pUserData because its closure already carries the handler and this source.
        /// </summary>
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern bool MUSICSTUDIO_AudioSource_FetchStreamSamples(IntPtr pAudioSource,
                                                                              FetchStreamSamplesCallback pCallback,
                                                                              Double fSampleDifference,
                                                                              IntPtr pUserData);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_AudioSource_SetRecordingCallback(IntPtr pAudioSource, AudioSource.RecordingCallbackHandler callback);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_AudioSource_SetRecordingReadTimeoutCallback(IntPtr pAudioSource, AudioSource.RecordingReadTimeoutCallbackHandler callback);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_AudioSource_SetRecordingVolumeCallback(IntPtr pAudioSource, AudioSource.RecordingVolumeCallbackHandler callback);

        /// <summary>
        /// The three threshold values go to native code as given, with no range checks on this
        /// side.
        /// </summary>
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_AudioSource_SetRecordingSilenceBlockThresholds(IntPtr pAudioSource, Double fMaxVolume, Double fMaxVolumePercentage, UInt32 nMinLengthMillis);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern bool MUSICSTUDIO_RecordingAudioSource_IsSystemVolumeAutoCorrectEnabled(IntPtr pAudioSource);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_RecordingAudioSource_SetSystemVolumeAutoCorrectEnabled(IntPtr pAudioSource, bool bIsEnabled);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern bool MUSICSTUDIO_RecordingAudioSource_GetDoSplitOnTitleChangeOnly(IntPtr pAudioSource);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_RecordingAudioSource_SetDoSplitOnTitleChangeOnly(IntPtr pAudioSource, bool bIsEnabled);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_RecordingAudioSource_NotifyTitleChangeDetected(IntPtr pAudioSource);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern UInt32 MUSICSTUDIO_RecordingAudioSource_GetTitleChange2SilenceTimeoutMillis(IntPtr pAudioSource);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_RecordingAudioSource_SetTitleChange2SilenceTimeoutMillis(IntPtr pAudioSource, UInt32 nTimeoutMillis);
#endregion

        #region propwrties
        /// <summary>
        /// Only the AudioInDevice constructor sets this to true. Every recording-only member below
        /// tests it and returns a default or does nothing when it is false.
        /// </summary>
        public bool IsRecordingAudioSource { get; protected set; }

        /// <summary>
        /// Native code is asked on every read, so this reflects later Open and Close calls, unlike
        /// the cached Duration.
        /// </summary>
        public bool IsOpened { get {
                if (instance == IntPtr.Zero) return false;

                return MUSICSTUDIO_AudioSource_IsOpened(instance);
            }
        }

        /// <summary>
        /// The native int result is dropped. A caller that needs the outcome reads IsOpened
        /// afterwards.
        /// </summary>
        public void Open()
        {
            if (instance == IntPtr.Zero) return;
            MUSICSTUDIO_AudioSource_Open(instance);
        }

        /// <summary>
        /// The URI constructor and DisposeInstance also call this. It does nothing on a zero handle
        /// and drops the native result.
        /// </summary>
        public void Close()
        {
            if (instance == IntPtr.Zero) return;
            MUSICSTUDIO_AudioSource_Close(instance);
        }

        /// <summary>
        /// -1.0 means no duration was read, which is what stays here when native creation returns a
        /// zero handle. updateCachedProperties sets it once during construction and nothing
        /// refreshes it later.
        /// </summary>
        private Double duration = -1.0;
        public Double Duration { get {
                return duration;
            }
        }

        

        /// <summary>
        /// Example: if a create call returns a zero handle, the first test returns false. If native
        /// code reports a duration of -1.0 for a non-zero handle, the second test returns false.
        /// Any duration of 0 or more with a handle gives true.
        /// </summary>
        public bool IsOk { get {
                if (instance == IntPtr.Zero) return false;
                if (Duration < 0) return false;
                
                return true;
            }
        }
        #endregion

        /// <summary>
        /// No Open or Close follows creation here, so the open state is whatever native creation
        /// leaves.
        /// </summary>
        public AudioSource(String sXml, Int32 sampleRate, Int32 channels, Int32 bytesPerSample)
            :base(IntPtr.Zero)
        {
            instance = MUSICSTUDIO_CreateAudioSourceFromEditorXml(sXml, sampleRate, channels, bytesPerSample );
            updateCachedProperties();
        }

        public AudioSource(Peru.Uri uri, Int32 sampleRate, Int32 channels, Int32 bytesPerSample, bool doLeaveOpenAfterTesting)
            :base( IntPtr.Zero )
        {
            // Native creation always receives true, and the close decision is made here, after
            // updateCachedProperties has read the duration. Example: doLeaveOpenAfterTesting false
            // gives doCloseSource true, so Close runs, which does nothing if the handle is zero.
            bool doCloseSource = !doLeaveOpenAfterTesting;

            // uri must be non-null because ToString is called on it before any check.
            instance = MUSICSTUDIO_CreateAudioSourceFromURI(uri.ToString(), sampleRate, channels, bytesPerSample, true);
            updateCachedProperties();

            if (doCloseSource) Close();
        }

        public AudioSource(AudioInDevice device, Int32 sampleRate, Int32 channels, Int32 bytesPerSample)
            :base(IntPtr.Zero)
        {
            // device must be non-null because its Instance is read directly.
            instance = MUSICSTUDIO_CreateAudioSoureFromAudioInDevice(device.Instance, sampleRate, channels, bytesPerSample);

            // This is set even when creation returns a zero handle. The recording members still
            // test the handle as well.
            IsRecordingAudioSource = true;
            updateCachedProperties();
        }

        private void updateCachedProperties()
        {
            // With a zero handle duration keeps its -1.0 default, which makes IsOk false.
            if (instance == IntPtr.Zero) return;

            duration = MUSICSTUDIO_AudioSource_GetDuration(instance);
        }

        /// <summary>
        /// Wraps the managed handler in a native-callable delegate and passes it with the base
        /// Instance handle. Each call copies nSampleCount floats out of native memory into a new
        /// array, then calls the handler with this source, the progress value and that array.
        /// Example: a block of 1024 samples becomes a float[1024], and a count of 0 gives an empty
        /// array.
        /// </summary>
        public bool FetchStreamSamples(FetchStreamSamplesCallbackHandler handler, Double fSampleDifference )
        {
            FetchStreamSamplesCallback callback = new FetchStreamSamplesCallback( delegate(IntPtr pSource, Double fProgress, IntPtr aSamples, Int32 nSampleCount, IntPtr pUserData )
            {
                // A fresh array per block lets the handler keep it after returning, since it does
                // not alias native memory.
                float[] samples = new float[nSampleCount];
                Marshal.Copy(aSamples, samples, 0, nSampleCount);
                return handler(this, fProgress, samples);
            });
            return MUSICSTUDIO_AudioSource_FetchStreamSamples(Instance, callback, fSampleDifference, IntPtr.Zero);
        }

        public delegate bool FetchStreamSamplesCallbackHandler(AudioSource source, Double fProgress, float[] aSamples);

        public delegate bool RecordingCallbackHandler(Double fPosition);
        /// <summary>
        /// Forwards the delegate with no handle or IsRecordingAudioSource test, unlike the
        /// threshold and flag members below. The same holds for the two setters that follow.
        /// </summary>
        public void SetRecordingCallback( RecordingCallbackHandler callback )
        {
            MUSICSTUDIO_AudioSource_SetRecordingCallback( instance, callback );
        }

        public delegate bool RecordingReadTimeoutCallbackHandler();
        public void SetRecordingReadTimeoutCallback( RecordingReadTimeoutCallbackHandler callback )
        {
            MUSICSTUDIO_AudioSource_SetRecordingReadTimeoutCallback( instance, callback );
        }

        public delegate void RecordingVolumeCallbackHandler(Double fLeft, Double fRight);
        public void SetRecordingVolumeCallback(RecordingVolumeCallbackHandler callback)
        {
            MUSICSTUDIO_AudioSource_SetRecordingVolumeCallback(instance, callback);
        }

        /// <summary>
        /// Ignored unless this is a recording source with a non-zero handle.
        /// </summary>
        public void SetRecordingSilenceBlockThresholds( Double fMaxVolume, Double fMaxVolumePercentage, UInt32 nMinLengthMillis )
        {
            if (instance == IntPtr.Zero || IsRecordingAudioSource == false ) return;
            MUSICSTUDIO_AudioSource_SetRecordingSilenceBlockThresholds( instance, fMaxVolume, fMaxVolumePercentage, nMinLengthMillis );
        }

        /// <summary>
        /// For a non-recording or zero-handle source the getter returns false and the setter does
        /// nothing. Example: writing true then reading back gives false.
        /// </summary>
        public bool IsSystemVolumeAutoCorrectEnabled {
            get {
                if (instance == IntPtr.Zero || IsRecordingAudioSource == false) return false;
                return MUSICSTUDIO_RecordingAudioSource_IsSystemVolumeAutoCorrectEnabled(instance);
            }
            set {
                if (instance == IntPtr.Zero || IsRecordingAudioSource == false) return;
                MUSICSTUDIO_RecordingAudioSource_SetSystemVolumeAutoCorrectEnabled(instance, value);
            }
        }

        /// <summary>
        /// Same guards as IsSystemVolumeAutoCorrectEnabled. A non-recording source always reads
        /// false and ignores writes.
        /// </summary>
        public bool DoSplitOnTitleChangeOnly {
            get {
                if (instance == IntPtr.Zero || IsRecordingAudioSource == false) return false;
                return MUSICSTUDIO_RecordingAudioSource_GetDoSplitOnTitleChangeOnly(instance);
            }
            set {
                if (instance == IntPtr.Zero || IsRecordingAudioSource == false) return;
                MUSICSTUDIO_RecordingAudioSource_SetDoSplitOnTitleChangeOnly(instance, value);
            }
        }

        /// <summary>
        /// No-op for a source that is not recording or has no handle.
        /// </summary>
        public void NotifyTitleChangeDetected()
        {
            if (instance == IntPtr.Zero || IsRecordingAudioSource == false) return;
            MUSICSTUDIO_RecordingAudioSource_NotifyTitleChangeDetected(instance);
        }

        /// <summary>
        /// The value is in milliseconds. It reads 0 and ignores writes for a non-recording or
        /// zero-handle source.
        /// </summary>
        public UInt32 TitleChange2SilenceTimeoutMillis {
            get {
                if (instance == IntPtr.Zero || IsRecordingAudioSource == false) return 0;
                return MUSICSTUDIO_RecordingAudioSource_GetTitleChange2SilenceTimeoutMillis(instance);
            }
            set{
                if (instance == IntPtr.Zero || IsRecordingAudioSource == false) return;
                MUSICSTUDIO_RecordingAudioSource_SetTitleChange2SilenceTimeoutMillis(instance, value);
            }
        }

        /// <summary>
        /// Synchronized locks this object for the whole method. Close runs only when the handle is
        /// non-zero and native code reports the source open, and it runs before
        /// base.DisposeInstance.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override void DisposeInstance()
        {
            if (instance != IntPtr.Zero && IsOpened) Close();
            base.DisposeInstance();
        }
    }
}
