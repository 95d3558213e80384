/*
 * Wraps a native filter that picks entries from an AudioCDInfoList, using a minimum relevance
 * given at creation. Instances come only from CreateDefault or CreateCombining. Run passes a
 * list's native handle, with an optional log handler. HasMatches, HasExactMatch and GetResults
 * then query the native filter.
 */
using System.Runtime.InteropServices;
using Peru;
using Peru.Interop;

namespace CdInfo.Interop
{
    public class AudioCDInfoListFilter : BaseObject
    {
        // Log callback delegate
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void LogEntryCallback(int nLogLevel, [MarshalAs(UnmanagedType.LPWStr)] string sComponent, [MarshalAs(UnmanagedType.LPWStr)] string sText);

        // [native DLL import:]        
        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfoListFilter_createDefaultFilter(int nMinRelevance);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfoListFilter_createCombiningFilter(int nMinRelevance);
        
        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfoListFilter_runFilter(System.IntPtr instance, System.IntPtr audioCDList, LogEntryCallback logCallback);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfoListFilter_hasMatches(System.IntPtr instance);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfoListFilter_hasExactMatch(System.IntPtr instance);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfoListFilter_getResults(System.IntPtr instance);

        // [object lifetime:]

        private AudioCDInfoListFilter(System.IntPtr _instance) : base(_instance) { }

        public bool IsValid { get => (Instance != System.IntPtr.Zero); }
        /// <summary>
        /// A zero handle from native creation still gives an object rather than null, so callers
        /// should check IsValid.
        /// </summary>
        public static AudioCDInfoListFilter CreateDefault(int nMinRelevancePercentage = 30)
        {
            return new AudioCDInfoListFilter(CDInfo_AudioCDInfoListFilter_createDefaultFilter(nMinRelevancePercentage));
        }

        public static AudioCDInfoListFilter CreateCombining(int nMinRelevancePercentage = 30)
        {
            return new AudioCDInfoListFilter(CDInfo_AudioCDInfoListFilter_createCombiningFilter(nMinRelevancePercentage));
        }

        public bool Run(AudioCDInfoList fullResultList, OnLogEntryHandler logHandlerCallback = null)
        {
            // Returns false before any native call when this filter's handle or the list's handle
            // is zero.
            if (Instance == System.IntPtr.Zero || !fullResultList.IsValid) return false;

            // A null handler passes null to native code. Otherwise an adapter forwards each entry,
            // casting the integer level to Log.LogLevel.
            LogEntryCallback internLogCallback = logHandlerCallback == null ? null : new LogEntryCallback(delegate(int nLogLevel, string sComponent, string sText)
            {
                if (logHandlerCallback != null) logHandlerCallback((Log.LogLevel)nLogLevel, sComponent, sText);
            });

            // Only a native return of 1 counts as success. The marshaller keeps the delegate alive
            // for the length of this call.
            bool bRet = (CDInfo_AudioCDInfoListFilter_runFilter(Instance, fullResultList.Instance, internLogCallback) == 1);

            internLogCallback = null;
            return bRet;
        }

        /// <summary>
        /// Each read calls native code and caches nothing, even when the handle is zero.
        /// </summary>
        public bool HasMatches { get => (CDInfo_AudioCDInfoListFilter_hasMatches(Instance) == 1); }

        public bool HasExactMatch { get => (CDInfo_AudioCDInfoListFilter_hasExactMatch(Instance) == 1); }

        public AudioCDInfoList GetResults()
        {
            // Each call wraps the native result in a new AudioCDInfoList whose Count is read at
            // that moment. Separate wrappers do not share a toList cache.
            return new AudioCDInfoList(CDInfo_AudioCDInfoListFilter_getResults(Instance));
        }        
    }
}
