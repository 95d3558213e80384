/*
 * Holds the native library name used by every DllImport in this layer, a setter that gives the
 * library a log object's handle, and the helper that copies native string pointers into managed
 * strings.
 */
using System;
using System.Runtime.InteropServices;

namespace CdInfo.Interop
{
    public class Utils
    {
        /// <summary>
        /// Must stay a const because DllImport attributes need a compile-time value.
        /// </summary>
        public const string DllName = "cdinfo_shared.dll";

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern void CDInfo_setProxyLog(IntPtr pLogPtr);

        public static void setProxyLog(IntPtr pLogPtr)
        {
            CDInfo_setProxyLog(pLogPtr);
        }

        /// <summary>
        /// A null log is sent as IntPtr.Zero rather than skipped.
        /// </summary>
        public static void setProxyLog(Peru.Log log)
        {
            if (log != null)
            {
                CDInfo_setProxyLog(log.Instance);
            }
            else
            {
                CDInfo_setProxyLog(IntPtr.Zero);
            }
        }

        // => by using the class Peru.String
        //          - getting a returned pointer calls FastObject::checkPointerAndTakeOwnership
        //          - automatically deleting when freed
        //    we should be safe!
        internal static string getStringFromIntPtr(IntPtr stringPtr)
        {
            // A zero pointer yields string.Empty without creating a Peru.String. Otherwise the
            // wrapper is disposed by the using block right after its text is copied out.
            if (stringPtr == IntPtr.Zero) return string.Empty;
            using (Peru.String psztext = new Peru.String(stringPtr))
            {
                return psztext.ToString();
            }
        }
    }
} // CdInfo.Interop
