/*
 * Enumerates drives through the native adav2.dll library and keeps one static list of opened Drive
 * objects shared by every caller. UpdateDrives asks the library to enumerate, reads the drive
 * count, and opens each index into a Drive. The Drives property runs that update on first use, so
 * callers don't need to call it first. Deinit disposes the drives and empties the list.
 */
using Peru;
using Peru.Interop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    public static class DriveManager
    {
        #region Native functions

        /// <summary>
        /// Each native call takes the shared ADAV.ADAVObject handle, and the drive count is read
        /// only after enumeration succeeds.
        /// </summary>
        [DllImport("adav2.dll", EntryPoint = "ADAV_EnumerateDrives", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_EnumerateDrives(IntPtr adavObject);

        [DllImport("adav2.dll", EntryPoint = "ADAV_GetDriveCount", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_GetDriveCount(IntPtr adavObject);

        [DllImport("adav2.dll", EntryPoint = "ADAV_OpenDrive", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_OpenDrive(IntPtr adavObject, int index);

        #endregion

        #region Public members

        public static void UpdateDrives()
        {
            if (!drivesEnumerated)
            {
                #region Enumerate drives

                // Enumeration runs at most once: after every drive is open the flag stays set, and
                // later calls do nothing.
                if (ADAV_EnumerateDrives(ADAV.ADAVObject) != (int)ADAVErrorCode.OK)
                {
                    throw new ADAVException();
                }

                #endregion

                #region Clear drive list

                // This runs only while the flag is unset, so it discards any drives added by an
                // earlier call that threw partway through the loop.
                drives.Clear();

                #endregion

                #region Open drives

                int driveCount = ADAV_GetDriveCount(ADAV.ADAVObject);
                for (int i = 0; i < driveCount; i++)
                {
                    IntPtr driveHandle = ADAV_OpenDrive(ADAV.ADAVObject, i);
                    // A zero handle aborts the whole update, and the flag stays unset, so the next
                    // call starts over.
                    if (driveHandle == IntPtr.Zero)
                    {
                        throw new ADAVException();
                    }

                    drives.Add(new Drive(driveHandle));
                }
                drivesEnumerated = true;

                #endregion
            }
        }

        public static ReadOnlyCollection<Drive> Drives
        {
            get
            {
                checkUpdateDrives();

                // This wraps the live list rather than copying it, so a later Deinit clear shows
                // through the returned collection.
                return drives.AsReadOnly();
            }
        }

        #endregion

        #region Private members

        private static void checkUpdateDrives()
        {
            if (!drivesEnumerated)
            {
                UpdateDrives();
            }
        }

        #endregion

        #region Internals

        /// <summary>
        /// Disposes each drive first, then empties the list that Drives exposes.
        /// </summary>
        internal static void Deinit()
        {
            foreach (Drive d in drives)
            {
                d.Dispose();
            }

            drives.Clear();
        }

        #endregion

        /// <summary>
        /// This is set only after every drive has opened, and it gates both UpdateDrives and
        /// checkUpdateDrives.
        /// </summary>
        private static bool drivesEnumerated = false;
        private static List<Drive> drives = new List<Drive>();
    }
}
