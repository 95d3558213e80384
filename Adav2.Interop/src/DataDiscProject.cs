/*
 * Creates a data disc project on the shared ADAV handle and, in the constructor, wraps the
 * project's virtual disc so both are ready from the start. Dispose releases them in the reverse
 * order of their creation.
 */
using System;
using System.Runtime.InteropServices;

namespace Adav2.Interop
{
    /// <summary>
    /// A data disc to write; files are added through ADAVProjectObject and the disc's own
    /// properties through VirtualDisc.
    /// </summary>
    public class DataDiscProject : ProjectBase
    {
        [DllImport("adav2.dll", EntryPoint = "ADAV_CreateDataDiscProject", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_CreateDataDiscProject(IntPtr adavObject);

        [DllImport("adav2.dll", EntryPoint = "ADAV_DataDiscProject_GetVirtualDisc", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_DataDiscProject_GetVirtualDisc(IntPtr project);

        public DataDiscProject() : base(ADAV_CreateDataDiscProject(ADAV.ADAVObject))
        {
            // Uses Instance, so it relies on the base constructor having stored the project handle
            // first.
            VirtualDisc = new VirtualDisc(ADAV_DataDiscProject_GetVirtualDisc(Instance));
        }

        public VirtualDisc VirtualDisc { get; private set; }

        public override void Dispose()
        {
            // The virtual disc wrapper is disposed before the project it was obtained from.
            VirtualDisc.Dispose();
            base.Dispose();
        }
    }
}
