/*
 * Turns a failed native call into an exception. ThrowOnError checks a result code, and the public
 * constructor reads the library's last error code and text from the shared ADAV handle, so the
 * exception carries whatever the library last recorded on that handle.
 */
using System;
using System.Runtime.InteropServices;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// Thrown after a failed native call; takes the library's last error at construction.
    /// </summary>
    public class ADAVException : Exception
    {
        #region Native functions

        [DllImport("adav2.dll", EntryPoint = "ADAV_GetLastError", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ADAV_GetLastError(IntPtr adavObject);

        [DllImport("adav2.dll", EntryPoint = "ADAV_GetLastErrorText", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr ADAV_GetLastErrorText(IntPtr adavObject);

        #endregion

        public ADAVException()
            : this((Results)ADAV_GetLastError(ADAV.ADAVObject), Peru.String.getString(ADAV_GetLastErrorText(ADAV.ADAVObject)))
        {
        }

        /// <summary>
        /// The message is the library's text when there is one, else the enum name of the code, so
        /// it is never empty even when the library gives no text.
        /// </summary>
        private ADAVException(Results errorCode, string message)
            : base(string.IsNullOrEmpty(message) ? errorCode.ToString() : message)
        {
            ErrorCode = errorCode;
        }

        public Results ErrorCode { get; private set; }

        /// <summary>
        /// Throws for any native result other than OK.
        /// </summary>
        internal static void ThrowOnError(int result)
        {
            // Only zero (OK) passes; any other value, negative ones included, throws.
            if (result != (int)ADAVErrorCode.OK)
            {
                throw new ADAVException();
            }
        }
    }
}
