using Peru;
using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    /// <summary>
    /// Entry point of the disc library: holds the native ADAV handle that every ADAV_* call takes,
    /// and reaches the drive list through DriveManager.
    /// </summary>
    public static class ADAV
    {
        #region Native functions

        [DllImport("adav2.dll", EntryPoint = "ADAV_GetLogText", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_GetLogText(IntPtr adavObject);

        [DllImport("adav2.dll", EntryPoint = "ADAV_GetSystemInfoText", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_GetSystemInfoText(IntPtr adavObject);

        [DllImport("adav2.dll", EntryPoint = "ADAV_SetDriveChangedCallback", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ADAV_SetDriveChangedCallback(IntPtr adavObject, DriveChangedCallback callback);

        #endregion

        #region Types

        /// <summary>
        /// State of a drive change as reported by the library; any other value means the change
        /// has finished.
        /// </summary>
        public enum DriveChangeStatus
        {
            DriveChange_Opening = 0,
            kDriveCloseStart = 1
        }

        /// <summary>
        /// Called by the library on a drive change with the native handle of the changed drive.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DriveChangedCallback(IntPtr drive, DriveChangeStatus status);

        #endregion

        #region Public members

        /// <summary>
        /// Takes the native ADAV handle (created by the engine); zero leaves ADAV uninitialized.
        /// </summary>
        public static void Init(IntPtr adavObject)
        {
            ADAVObject = adavObject;
        }

        public static bool IsInitialized
        {
            get { return ADAVObject != IntPtr.Zero; }
        }

        public static IntPtr ADAVObject { get; private set; } = IntPtr.Zero;

        public static void UpdateDrives()
        {
            DriveManager.UpdateDrives();
        }

        public static int DriveCount
        {
            get { return DriveManager.Drives.Count; }
        }

        /// <summary>
        /// Returns a copy of the drive at index that the caller owns and disposes; the list keeps
        /// its own.
        /// </summary>
        public static Drive GetDrive(int index)
        {
            return (Drive)DriveManager.Drives[index].Clone();
        }

        public static string LogText
        {
            get { return Peru.String.getString(ADAV_GetLogText(ADAVObject)); }
        }

        public static string SystemInfoText
        {
            get { return Peru.String.getString(ADAV_GetSystemInfoText(ADAVObject)); }
        }

        /// <summary>
        /// Registers the one drive change callback (null unregisters it). The delegate is kept
        /// here while the library holds it.
        /// </summary>
        public static bool SetDriveChangedCallback(DriveChangedCallback callback)
        {
            if (!ADAV_SetDriveChangedCallback(ADAVObject, callback))
            {
                return false;
            }
            driveChangedCallback = callback;
            return true;
        }

        #endregion

        private static DriveChangedCallback driveChangedCallback = null;
    }
}
