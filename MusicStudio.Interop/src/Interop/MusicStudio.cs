/*
 * Static facade over the native shared library: it forwards startup, shutdown, GUI, logging, help
 * and language calls, and keeps process-wide state in static fields. Two values are created on
 * first read and then cached: the ADAV pointer, which depends on ExtendedSearch at that moment,
 * and the Features flags. Analytics, the media-info library handle and the main window helper are
 * held here until DeInitAll releases them. GetLastException turns native failures into managed
 * exceptions by reading the last error type and message the native side recorded.
 */
using System;
using System.Collections.Generic;
using Adav2.Interop;
using AppAnalytics.Interop;
using System.Runtime.InteropServices;
using Peru;
using LangID2.Interop;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using System.Windows;
using System.Windows.Interop;

using String = Peru.String;

namespace MusicStudio.Interop
{

    public class MusicStudio
    {
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_InitStartup();

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_OnBeforeStartup();

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_DeInitAll();

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_fillFeatures(ref FeaturesStruct features);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_InitAdav(bool extendedSearch);
        
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_SetLanguageID([MarshalAs(UnmanagedType.LPWStr)] string languageID);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true)]
        private static extern void MUSICSTUDIO_SetLogManagerMinLogLevel(int nMinLogLevel);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true)]
        private static extern void MUSICSTUDIO_AddProxyLogManager(IntPtr pLogManagerPtr);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true)]
        private static extern void MUSICSTUDIO_RemoveProxyLogManager(IntPtr pLogManagerPtr);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true)]
        private static extern int MUSICSTUDIO_InitGui(
            [MarshalAs(UnmanagedType.LPWStr)] string sApplicationName,
            [MarshalAs(UnmanagedType.LPWStr)] string sProductNumber,
            [MarshalAs(UnmanagedType.LPWStr)] string sUpdateVersionShort,
            int nIsBeta, [MarshalAs(UnmanagedType.LPWStr)] string sWindowsRegistryKey,
            [MarshalAs(UnmanagedType.LPWStr)] string sCurrentLanguageId);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true)]
        private static extern bool MUSICSTUDIO_OnWindowShown(IntPtr mainWindowHandle);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true)]
        private static extern IntPtr MUSICSTUDIO_loadMediaInfoDll();

        [DllImport("musicstudio_shared.dll", ExactSpelling = true)]
        private static extern IntPtr MUSICSTUDIO_GetLastErrorMessage();

        [DllImport("musicstudio_shared.dll", ExactSpelling = true)]
        private static extern IntPtr MUSICSTUDIO_GetLastErrorType();

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_ClearTempDataMemoryManager();
        
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern Boolean MUSICSTUDIO_CheckMediaPlayerPresence();
        
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_ShowHelp([MarshalAs(UnmanagedType.LPWStr)] string sHelpTopic);

        
        /// <summary>
        /// The three cover-search imports are used together by CreateCovdersearchProviderList: it
        /// creates the list, reads its count, then fetches each entry by index.
        /// </summary>
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverSearcher_CreateProviderList();

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_CoverSearcher_ProviderList_GetCount(IntPtr providerList);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CoverSearcher_ProviderList_GetProviderAt(IntPtr providerList, int nIndex);

        /// <summary>
        /// Cached result of the native ADAV init; zero means not yet initialized, and the ADAV
        /// getter fills it on first read.
        /// </summary>
        private static IntPtr adavPtr = IntPtr.Zero;

        private static Features          features = null;
        /// <summary>
        /// Read only by the first ADAV access, so it must be set before that read to have any
        /// effect.
        /// </summary>
        private static bool                 extendedSearch = false;

        private static Analytics            analytics    = null;
        /// <summary>
        /// Non-null only while the media-info library is loaded; the Load and Unload methods use it
        /// as the loaded flag.
        /// </summary>
        private static BaseObject           m_mediaInfoDllHandle = null;
        /// <summary>
        /// Keeps the main window's helper referenced from OnWindowShown until DeInitAll clears it.
        /// </summary>
        private static WindowInteropHelper  m_ashInetWindowInteropHelper = null;
        
        
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_startAppAnalyticsSession(
                [MarshalAs(UnmanagedType.LPWStr)] string sAppVersionString,
                [MarshalAs(UnmanagedType.LPWStr)] string pValueStoreEntryNameEnding,
                IntPtr pValueStore);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_getAppAnalytics();
   
    
    
    
        public static Boolean ExtendedSearch {
            get {
                return extendedSearch;
            }

            set {
                extendedSearch = value;
            }
        }

        public static int InitStartup()
        {
            return MUSICSTUDIO_InitStartup();
        }
        
        public static int OnBeforeStartup()
        {
            return MUSICSTUDIO_OnBeforeStartup();
        }

        /// <summary>
        /// Releases the media-info library handle first, then calls native shutdown, then disposes
        /// analytics; the cached ADAV pointer and Features are not reset.
        /// </summary>
        public static void DeInitAll()
        {
            UnloadMediaInfoDllIfNeeded();
            MUSICSTUDIO_DeInitAll();
            analytics?.Dispose();
            analytics = null;
            m_ashInetWindowInteropHelper = null;
        }

        public static void ShowHelp(string sHelpTopic)
        {
            MUSICSTUDIO_ShowHelp(sHelpTopic);
        }

        public static void SetLanguageID(LanguageID languageID)
        {
            MUSICSTUDIO_SetLanguageID(languageID.FullID);
        }

        /// <summary>
        /// Initializes on the first read using the ExtendedSearch value at that moment; later reads
        /// return the same pointer even if ExtendedSearch changes.
        /// </summary>
        public static IntPtr ADAV {
            get {
                if (adavPtr == IntPtr.Zero) {
                    adavPtr = MUSICSTUDIO_InitAdav(extendedSearch);
                }
                return adavPtr;
            }
        }
        /// <summary>
        /// The session string joins the version and the product ID with an underscore, so "A" and
        /// "B" give "A_B", and the product ID is also passed on its own. Returns whether the new
        /// session reports itself as running.
        /// </summary>
        public static Boolean StartAppAnalytics(string sAppVersionString, string sProductID, ValueStore appValueStore)
        {
            analytics = new Analytics(MUSICSTUDIO_startAppAnalyticsSession(
                                                    sAppVersionString + "_" + sProductID, 
                                                    sProductID,
                                                    appValueStore.Instance));
            return analytics.isSessionRunning();
        }

        /// <summary>
        /// Adopts a session that already exists on the native side. When the native call returns
        /// zero, any earlier analytics object is kept and its state is returned, or false if there
        /// is none.
        /// </summary>
        public static Boolean InitAppAnalyticsFromInterop()
        {
            var intPtr = MUSICSTUDIO_getAppAnalytics();

            if (intPtr != IntPtr.Zero) {
                analytics = new Analytics(intPtr);
            }
            return analytics?.isSessionRunning() ?? false;
        }

        public static Analytics AppAnalytics {
            get {
                return analytics;
            }
        }
        
        public static void SetLogManagerMinLogLevel(Log.LogLevel nMinLogLevel) 
        {
            // The enum is passed as its integer value, so the native side must use the same
            // numbering.
            MUSICSTUDIO_SetLogManagerMinLogLevel((int)nMinLogLevel);
        }

        public static void AddProxyLogManager(IntPtr pLogManagerPtr) 
        {
            MUSICSTUDIO_AddProxyLogManager(pLogManagerPtr);
        }

        public static void RemoveProxyLogManager(IntPtr pLogManagerPtr) 
        {
            MUSICSTUDIO_RemoveProxyLogManager(pLogManagerPtr);
        }

        public static int Init_GUI(string sApplicationName, string sProductNumber, string sUpdateVersionShort, Boolean bIsBeta, string sWindowsRegistryKey, string sCurrentLanguageId) 
        {
            // The bool is sent as Types.BOOL_TRUE (1) or Types.BOOL_FALSE (0), and the native int
            // result is returned unchanged.
            return (MUSICSTUDIO_InitGui(sApplicationName, sProductNumber, sUpdateVersionShort, bIsBeta ? Types.BOOL_TRUE : Types.BOOL_FALSE, sWindowsRegistryKey, sCurrentLanguageId));
        }

        /// <summary>
        /// Wraps the window in a new interop helper and delegates to the overload below.
        /// </summary>
        public static Boolean OnWindowShown(Window window)
        {
            return OnWindowShown(new WindowInteropHelper(window));
        }

        public static Boolean OnWindowShown(WindowInteropHelper windowHelper)
        {
            m_ashInetWindowInteropHelper = windowHelper;
            // EnsureHandle creates the window handle if the window has none yet, so a handle is
            // available even before the window is shown.
            return MUSICSTUDIO_OnWindowShown(m_ashInetWindowInteropHelper.EnsureHandle());
        }

        /// <summary>
        /// Filled from native code on the first read and then cached; Size is set to the marshalled
        /// struct length before the fill.
        /// </summary>
        public static Features Features
        {
            get {
                if (features == null) {
                    FeaturesStruct struc = new FeaturesStruct();
                    struc.Size = Marshal.SizeOf(struc);
                    MUSICSTUDIO_fillFeatures(ref struc);

                    features = new Features(struc);
                }
                return features;
            }
        }

        /// <summary>
        /// Does nothing once a handle is held; if the native load returns zero the handle stays
        /// null, so a later call tries again.
        /// </summary>
        public static void LoadMediaInfoDllIfNeeded()
        {
            if (m_mediaInfoDllHandle != null) {
                return;
            }
            
            var nativeLibPtr = MUSICSTUDIO_loadMediaInfoDll();

            if (nativeLibPtr == IntPtr.Zero) {
                return;
            }

            m_mediaInfoDllHandle = new BaseObject(nativeLibPtr);
        }

        /// <summary>
        /// Disposes the handle if one is held and always leaves the field null, so a repeated call
        /// does nothing.
        /// </summary>
        public static void UnloadMediaInfoDllIfNeeded()
        {
            if (m_mediaInfoDllHandle != null) {
                m_mediaInfoDllHandle.Dispose();
            }
            m_mediaInfoDllHandle = null;
        }


        public static void ClearTempDataMemoryManager()
        {
            MUSICSTUDIO_ClearTempDataMemoryManager();
        }

        /// <summary>
        /// Returns null when the native error type string is null or empty; otherwise it builds an
        /// exception from the type and the message.
        /// </summary>
        public static Exception GetLastException()
        {
            string errorMessageType = String.getString(MUSICSTUDIO_GetLastErrorType());

            if ((errorMessageType == null) || (errorMessageType.Length < 1)) {
                return null;
            }

            // Used when the native message pointer is null.
            string errorMessage = "Unknown exception";
            var messagePtr = MUSICSTUDIO_GetLastErrorMessage();
            if (messagePtr != IntPtr.Zero) {
                errorMessage = String.getString(messagePtr);
            }

            // Maps known native type names to framework exceptions. Both "FileCorruptedError" and
            // "FileError" become FileLoadException, and any unlisted type becomes
            // MusicStudioInteropException carrying the type string.
            switch (errorMessageType) {
            case "FileAccessDeniedError":
                return new UnauthorizedAccessException(errorMessage);
            
            case "FileFormatNotSupportedError":
                return new System.IO.FileFormatException(errorMessage);
            
            case "FileCorruptedError":
                return new System.IO.FileLoadException(errorMessage);
        
        case "FileNotFoundError":
            return new System.IO.FileNotFoundException(errorMessage);
    
            case  "FileError" :
                return new System.IO.FileLoadException(errorMessage);
            
            case  "amf2::common::CAMFError" :
                return new Amf2Exception(errorMessage);

            default:
                return new MusicStudioInteropException(errorMessageType, errorMessage);
            }
        }

        public static Boolean CheckMediaPlayerPresence()
        {
            return MUSICSTUDIO_CheckMediaPlayerPresence();
        }


        /// <summary>
        /// Builds managed wrappers for every provider the native list reports. A null list pointer
        /// or a count below 1 yields an empty list, and null entries are skipped, so a count of 3
        /// with a null at index 1 gives 2 providers.
        /// </summary>
        public static List<CoversearchProvider> CreateCovdersearchProviderList()
        {
            var list = new List<CoversearchProvider>();
            var ptr = MUSICSTUDIO_CoverSearcher_CreateProviderList();

            if (ptr == IntPtr.Zero) {
                return list;
            }

            var nCount = MUSICSTUDIO_CoverSearcher_ProviderList_GetCount(ptr);

            if (nCount < 1) {
                return list;
            }

            for (int i = 0; i < nCount; i++) {
                var providerPtr = MUSICSTUDIO_CoverSearcher_ProviderList_GetProviderAt(ptr, i);
                if (providerPtr != IntPtr.Zero) {
                    list.Add(new CoversearchProvider(providerPtr));
                }
            }
            return list;
        }

    }
}
