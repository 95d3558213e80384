using Peru;
using System;
using System.Runtime.InteropServices;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// Writes a project to its destination disc and reports progress while doing so.
    /// </summary>
    public class DiscWriter : BaseObject
    {
        #region Native functions

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate bool NativeProgressCallback(int action, double progress);

        [DllImport("adav2.dll", EntryPoint = "ADAV_CreateDiscWriter", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_CreateDiscWriter(IntPtr adavObject, IntPtr project);

        [DllImport("adav2.dll", EntryPoint = "ADAV_DiscWriter_SetFinalizePolicy", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_DiscWriter_SetFinalizePolicy(IntPtr writer, bool finalize);

        [DllImport("adav2.dll", EntryPoint = "ADAV_DiscWriter_Write", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_DiscWriter_Write(IntPtr writer, NativeProgressCallback callback);

        #endregion

        public DiscWriter(ProjectBase project) : base(ADAV_CreateDiscWriter(ADAV.ADAVObject, project.ADAVProjectObject))
        {
            if (Instance == IntPtr.Zero)
            {
                throw new ADAVException();
            }
        }

        /// <summary>
        /// Returning false from a handler aborts the write (ADAVException with E_ABORTED).
        /// </summary>
        public event ProgressCallbackHandler ProgressCallback;

        /// <summary>
        /// Whether the disc is closed after writing, so that no further session can be added.
        /// </summary>
        public bool FinalizePolicy
        {
            set { ADAVException.ThrowOnError(ADAV_DiscWriter_SetFinalizePolicy(Instance, value)); }
        }

        /// <summary>
        /// Blocks until the project is written; throws ADAVException on failure or abort.
        /// </summary>
        public void Write()
        {
            // The local keeps the delegate alive for the whole native call.
            NativeProgressCallback callback = new NativeProgressCallback((action, progress) =>
                ProgressCallback == null || ProgressCallback((Actions)action, progress));
            ADAVException.ThrowOnError(ADAV_DiscWriter_Write(Instance, callback));
            GC.KeepAlive(callback);
        }
    }
}
