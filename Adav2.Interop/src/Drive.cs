/*
 * Wraps one native drive handle: name and path, tray and lock control, read speeds, and the disc
 * inside. The disc is a lazily built Disc kept in a private field. Reload drops that cached
 * wrapper, and Dispose disposes it before releasing the drive itself. Clone asks the library for a
 * second handle, so the copy has its own lifetime and its own disc cache; ADAV.GetDrive relies on
 * this to hand drives out while the list keeps its own. Control calls report failure as
 * ADAVException through ThrowOnError.
 */
using Peru;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// A CD/DVD drive. The disc in it is read on first access and read again after Reload.
    /// </summary>
    public class Drive : BaseObject, IDisposable, ICloneable
    {
        #region Native functions

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_Clone", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_Drive_Clone(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_GetPath", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_Drive_GetPath(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_GetName", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_Drive_GetName(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_GetURI", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_Drive_GetURI(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_HasDisc", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ADAV_Drive_HasDisc(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_GetDisc", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_Drive_GetDisc(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_Lock", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Drive_Lock(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_Unlock", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Drive_Unlock(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_Open", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Drive_Open(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_Close", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Drive_Close(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_IsOpen", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ADAV_Drive_IsOpen(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_CanClose", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern bool ADAV_Drive_CanClose(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_Reload", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Drive_Reload(IntPtr drive);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_GetReadSpeedCount", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_Drive_GetReadSpeedCount(IntPtr drive, int mediumType, int speedUnits);

        [DllImport("adav2.dll", EntryPoint = "ADAV_Drive_GetReadSpeed", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern double ADAV_Drive_GetReadSpeed(IntPtr drive, int mediumType, int speedUnits, int index);

        #endregion

        /// <summary>
        /// Public, so any handle can be wrapped; the wrapper takes the handle as given.
        /// </summary>
        public Drive(IntPtr driveHandle) : base(driveHandle)
        {
        }

        /// <summary>
        /// A new wrapper on its own native reference, to be disposed by the caller.
        /// </summary>
        public object Clone()
        {
            // The cached disc is not carried over, so the clone reads its own disc on first access
            // to Disc.
            return new Drive(ADAV_Drive_Clone(Instance));
        }

        public string Path
        {
            get { return Peru.String.getString(ADAV_Drive_GetPath(Instance)); }
        }

        public string Name
        {
            get { return Peru.String.getString(ADAV_Drive_GetName(Instance)); }
        }

        public Peru.Uri URI
        {
            // A new Peru.Uri is built from the native text on each read.
            get { return new Peru.Uri(Peru.String.getString(ADAV_Drive_GetURI(Instance))); }
        }

        public bool HasDisc
        {
            get { return ADAV_Drive_HasDisc(Instance); }
        }

        /// <summary>
        /// The disc in the drive (an AudioCDDisc or MixedModeDisc when it holds audio tracks), or
        /// null when the drive is empty. The drive owns it.
        /// </summary>
        public Disc Disc
        {
            get
            {
                // HasDisc is asked only while nothing is cached. An empty drive therefore asks
                // again on every access and returns null. Once a disc is cached, it is returned
                // without asking whether it is still there, until Reload clears it.
                if (disc == null && HasDisc)
                {
                    // Disc.Create throws when the library returns a zero handle. In that case the
                    // field stays null, so the next access tries again.
                    disc = Disc.Create(ADAV_Drive_GetDisc(Instance));
                }
                return disc;
            }
        }

        public void Lock()
        {
            // Lock, Unlock, Open and Close all throw ADAVException with the library's last error
            // when the native result is not zero.
            ADAVException.ThrowOnError(ADAV_Drive_Lock(Instance));
        }

        public void Unlock()
        {
            ADAVException.ThrowOnError(ADAV_Drive_Unlock(Instance));
        }

        public void Open()
        {
            ADAVException.ThrowOnError(ADAV_Drive_Open(Instance));
        }

        public void Close()
        {
            ADAVException.ThrowOnError(ADAV_Drive_Close(Instance));
        }

        public bool IsOpen()
        {
            // Unlike Open and Close, IsOpen and CanClose return the native flag with no result
            // check.
            return ADAV_Drive_IsOpen(Instance);
        }

        public bool CanClose()
        {
            return ADAV_Drive_CanClose(Instance);
        }

        /// <summary>
        /// Reads the drive state again; the next access to Disc reads the disc anew. A Disc taken
        /// before stays usable for whoever still holds it.
        /// </summary>
        public void Reload()
        {
            // The cache is cleared before the native reload, so it stays cleared even when the
            // reload then throws. The old wrapper is dropped here, not disposed.
            disc = null;
            ADAVException.ThrowOnError(ADAV_Drive_Reload(Instance));
        }

        public ReadOnlyCollection<double> GetReadSpeeds(MediumType mediumType, DriveSpeedUnits speedUnits)
        {
            List<double> speeds = new List<double>();
            // Read speeds depend on both medium type and unit, each passed as an int. A count of
            // zero or less gives an empty list.
            int count = ADAV_Drive_GetReadSpeedCount(Instance, (int)mediumType, (int)speedUnits);
            for (int i = 0; i < count; i++)
            {
                speeds.Add(ADAV_Drive_GetReadSpeed(Instance, (int)mediumType, (int)speedUnits, i));
            }
            return speeds.AsReadOnly();
        }

        public override string ToString()
        {
            // For example, Name "N" and Path "P" give "N (P)". Each part is a fresh native read.
            return Name + " (" + Path + ")";
        }

        public override void Dispose()
        {
            // Only a disc that is still cached is disposed here; one already dropped by Reload is
            // left to whoever holds it.
            if (disc != null)
            {
                disc.Dispose();
                disc = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Null until the first successful read of Disc, and null again after Reload or Dispose.
        /// </summary>
        private Disc disc = null;
    }
}
