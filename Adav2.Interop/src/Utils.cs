using System;
using System.Runtime.InteropServices;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    public static class Utils
    {
        [DllImport("adav2.dll", EntryPoint = "ADAV_MediumTypeToString", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_MediumTypeToString(int mediumType);

        /// <summary>
        /// Display name of a medium type, e.g. "CD-R"; empty or null when the library has none.
        /// </summary>
        public static string MediumTypeToString(MediumType mediumType)
        {
            return Peru.String.getString(ADAV_MediumTypeToString((int)mediumType));
        }
    }
}
