using Peru;
using System;
using System.Runtime.InteropServices;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// Erases the disc of an EraseProject and reports progress while doing so.
    /// </summary>
    public class DiscEraser : BaseObject
    {
        #region Native functions

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool NativeProgressCallback(int action, double progress);

        [DllImport("adav2.dll", EntryPoint = "ADAV_CreateDiscEraser", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_CreateDiscEraser(IntPtr adavObject, IntPtr project);

        [DllImport("adav2.dll", EntryPoint = "ADAV_DiscEraser_SetOpenTray", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_DiscEraser_SetOpenTray(IntPtr eraser, bool openTray);

        [DllImport("adav2.dll", EntryPoint = "ADAV_DiscEraser_Erase", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_DiscEraser_Erase(IntPtr eraser, NativeProgressCallback callback);

        #endregion

        public DiscEraser(EraseProject project) : base(ADAV_CreateDiscEraser(ADAV.ADAVObject, project.ADAVProjectObject))
        {
            if (Instance == IntPtr.Zero)
            {
                throw new ADAVException();
            }
        }

        /// <summary>
        /// Returning false from a handler aborts the erase (ADAVException with E_ABORTED).
        /// </summary>
        public event ProgressCallbackHandler ProgressCallback;

        /// <summary>
        /// Whether the tray is ejected once the disc is erased.
        /// </summary>
        public bool OpenTray
        {
            set { ADAVException.ThrowOnError(ADAV_DiscEraser_SetOpenTray(Instance, value)); }
        }

        /// <summary>
        /// Blocks until the disc is erased; throws ADAVException on failure or abort.
        /// </summary>
        public void Erase()
        {
            // The local keeps the delegate alive for the whole native call.
            NativeProgressCallback callback = new NativeProgressCallback((action, progress) =>
                ProgressCallback == null || ProgressCallback((Actions)action, progress));
            ADAVException.ThrowOnError(ADAV_DiscEraser_Erase(Instance, callback));
            GC.KeepAlive(callback);
        }
    }
}
