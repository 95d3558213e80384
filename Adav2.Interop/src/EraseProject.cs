using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    /// <summary>
    /// Erasing the disc set by SetDestDisc, run by a DiscEraser.
    /// </summary>
    public class EraseProject : ProjectBase
    {
        [DllImport("adav2.dll", EntryPoint = "ADAV_CreateEraseProject", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_CreateEraseProject(IntPtr adavObject);

        public EraseProject() : base(ADAV_CreateEraseProject(ADAV.ADAVObject))
        {
        }
    }
}
