using Peru;
using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    /// <summary>
    /// The file system of a data disc project.
    /// </summary>
    public class VirtualDisc : BaseObject
    {
        [DllImport("adav2.dll", EntryPoint = "ADAV_VirtualDisc_SetTitle", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_VirtualDisc_SetTitle(IntPtr virtualDisc, [MarshalAs(UnmanagedType.LPWStr)] string title);

        public VirtualDisc(IntPtr virtualDiscHandle) : base(virtualDiscHandle)
        {
        }

        /// <summary>
        /// The volume label of the disc.
        /// </summary>
        public string Title
        {
            set { ADAVException.ThrowOnError(ADAV_VirtualDisc_SetTitle(Instance, value)); }
        }
    }
}
