/*
 * Wraps a native audio format object built from a target URI and codec parameters. Callers can
 * open and close it, ask whether it is open, read back its URI and estimate the output file size
 * for a duration. The instance is the pointer returned by the create call, and IsOk reports
 * whether that pointer is nonzero. AudioEncoder takes this object together with a source.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

using String = Peru.String;
using Uri = Peru.Uri;

namespace MusicStudio.Interop.Classes
{
    public class AudioFormat : BaseObject
    {
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CreateAudioFormatFromURI(
            [MarshalAs(UnmanagedType.LPWStr)] string sURI, 
            Int32 sampleRate, 
            Int32 channels, 
            Int32 bytesPerSample, 
            Double quality, 
            Int32 bitRateNominal, 
            Int32 bitRateMin, 
            Int32 bitRateMax);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern Boolean MUSICSTUDIO_AudioFormat_IsOpened(IntPtr audioFormat);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_AudioFormat_getURI(IntPtr instance);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_AudioFormat_Open(IntPtr audioFormat);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_AudioFormat_Close(IntPtr audioFormat);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern Int64 MUSICSTUDIO_AudioFormat_GetEstiamtedFileSize(IntPtr audioFormat, Double duration);


        /// <summary>
        /// All eight values go to the native create call unchanged, and the URI is sent as its
        /// string form.
        /// </summary>
        public AudioFormat(Uri uri, Int32 sampleRate, Int32 channels, Int32 bytesPerSample, Double quality, Int32 bitRateNominal, Int32 bitRateMin, Int32 bitRateMax)
        : base(IntPtr.Zero)
        {
            this.instance = MUSICSTUDIO_CreateAudioFormatFromURI(uri.ToString(), sampleRate, channels, bytesPerSample, quality, bitRateNominal, bitRateMin, bitRateMax);
        }


        public Boolean IsOk => (instance != IntPtr.Zero);

        /// <summary>
        /// Queries native code on every read instead of caching, so it reflects the latest Open or
        /// Close.
        /// </summary>
        public Boolean IsOpened => MUSICSTUDIO_AudioFormat_IsOpened(this.instance);

        /// <summary>
        /// Null when there is no native instance or when the native URI string is null or empty.
        /// </summary>
        public Uri FileUri
        {
            get {
                Uri fileUri = null;
                if (this.instance != IntPtr.Zero) {
                    var uri = String.getString(MUSICSTUDIO_AudioFormat_getURI(instance));
                    if (!string.IsNullOrEmpty(uri)) {
                        fileUri = new Uri(uri);
                    }
                }
                return fileUri;
            }
        }

        /// <summary>
        /// The duration and the result pass straight through; the 64-bit return type allows sizes
        /// beyond the 32-bit range.
        /// </summary>
        public long getEstimatedFileSize(double duration)
        {
            return MUSICSTUDIO_AudioFormat_GetEstiamtedFileSize(this.instance, duration);
        }

        /// <summary>
        /// Neither Open nor Close reports success; read IsOpened to learn the resulting state.
        /// </summary>
        public void Open()
        {
            MUSICSTUDIO_AudioFormat_Open(this.instance);
        }

        public void Close()
        {
            MUSICSTUDIO_AudioFormat_Close(this.instance);
        }

    }
}
