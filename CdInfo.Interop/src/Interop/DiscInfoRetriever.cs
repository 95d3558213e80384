/*
 * Runs a native information lookup for a disc. The constructor builds a native retriever from a
 * valid DiscInfo handle plus an application name and version. Run then executes the lookup,
 * optionally relaying native log lines to a managed handler, and HttpCode and GetResults read the
 * outcome afterwards. If the DiscInfo is null or invalid, no native object is created and IsValid
 * stays false.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

namespace CdInfo.Interop
{
    public class DiscInfoRetriever : Peru.BaseObject
    {
        #region DLL
        //void* CDInfo_InfoRetriever_CreateObject(void* pDiscInfo, wchar_t* sAppNameNoSpace, wchar_t* sAppVersion);
        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CDInfo_InfoRetriever_CreateObject
                            (IntPtr pDiscInfo, [MarshalAs(UnmanagedType.LPWStr)] string sAppNameNoSpace, [MarshalAs(UnmanagedType.LPWStr)] string sAppVersion);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate void LogEntryCallback(int nLogLevel, [MarshalAs(UnmanagedType.LPWStr)] string sComponent, [MarshalAs(UnmanagedType.LPWStr)] string sText);

        // int CDInfo_InfoRetriever_run(void* pRetriever, LogEntryCallback logCallback);
        // returns 1 on success
        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_InfoRetriever_run(IntPtr pRetriever, LogEntryCallback logCallback);

        //int CDInfo_InfoRetriever_getHttpCode(void* pRetriever);
        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_InfoRetriever_getHttpCode(IntPtr pRetriever);

        //void* CDInfo_InfoRetriever_getResults(void* pRetriever);
        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CDInfo_InfoRetriever_getResults(IntPtr pRetriever);
        #endregion

        #region Members
        #endregion

        #region Methods
        /// <summary>
        /// The base starts at IntPtr.Zero and the inherited instance field is assigned only after
        /// the DiscInfo check. A null or invalid input therefore leaves IsValid false instead of
        /// handing a zero disc handle to native code.
        /// </summary>
        public DiscInfoRetriever(DiscInfo discInfo, string sAppNameNoSpace, string sAppVersion) : base(IntPtr.Zero)
        {
            if (discInfo == null || !discInfo.IsValid) return;

            instance = CDInfo_InfoRetriever_CreateObject(discInfo.Instance, sAppNameNoSpace, sAppVersion);
        }

        public DiscInfoRetriever(IntPtr _Instance) : base(_Instance)
        {
        }

        public bool IsValid => Instance != IntPtr.Zero;

        public bool Run(OnLogEntryHandler logHandlerCallback = null)
        {
            // With no handler, null is passed to native code. Otherwise the lambda casts the int
            // level straight to Log.LogLevel, with no range check, before calling the handler.
            LogEntryCallback callback = logHandlerCallback == null ? null : new LogEntryCallback((nLogLevel, sComponent, sText) =>
                {
                    if (logHandlerCallback != null)
                    {
                        logHandlerCallback((Log.LogLevel)nLogLevel, sComponent, sText);
                    }
                });

            // The marshaller keeps the delegate argument alive for the length of this call, so log
            // callbacks arriving while the native run is in progress reach the lambda. The call
            // counts as a success only when it returns exactly 1.
            bool bSuccess = CDInfo_InfoRetriever_run(Instance, callback) == 1;

            callback = null;

            return bSuccess;
        }

        public int HttpCode => CDInfo_InfoRetriever_getHttpCode(Instance);

        /// <summary>
        /// The native results pointer is wrapped as it is, with no zero check.
        /// </summary>
        public AudioCDInfoList GetResults() => new AudioCDInfoList(CDInfo_InfoRetriever_getResults(Instance));
        #endregion
    }
} // CdInfo.Interop
