using Amf2_Mediainfo.Interop;
using Peru;
using System;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Reads technical media details through the MediaInfo library, with all access serialized.
    /// </summary>
    public class MediaInfoHelper
    {
        static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        static object mediaFileCreatorLock = new object();


        /// <summary>
        /// Returns null for empty or folder URIs and on any load failure, so callers must handle
        /// null.
        /// </summary>
        public static MediaFile GetMediaFileInfo(Peru.Uri uri)
        {
            if (uri == null || uri.IsEmpty || uri.IsFolder)
                return null;
            
            MediaFile mediaFileInfo = null;
            // All MediaFile creation is done under this one lock.
            lock (mediaFileCreatorLock)
            {
                // Workaround: Mediainfo is in an external dll, so lock usage of this dll to avoid a crash at multiple usages of the dll
                try
                {
                    LoadDllIfNeeded();
                    mediaFileInfo = new MediaFile(uri);
                }
                catch (Exception ex)
                {
                    log.Info("Error getting Mediainfo file instance for: " + uri.ToString());
                    log.Exception(ex);
                    mediaFileInfo = null;
                }
            }
            return mediaFileInfo;
        }


        /// <summary>
        /// Loads the dll if not already loaded
        /// </summary>
        public static void LoadDllIfNeeded()
        {
            MusicStudio.Interop.MusicStudio.LoadMediaInfoDllIfNeeded();
        }
        /// <summary>
        /// Unloads the dll if loaded
        /// </summary>
        public static void UnloadDll()
        {
            MusicStudio.Interop.MusicStudio.UnloadMediaInfoDllIfNeeded();
        }
    }
}
