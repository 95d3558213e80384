/*
 * Exception for native error types that have no dedicated mapping. It keeps the native type string
 * in DllExceptionType and sets Source to a fixed string instead of the default.
 */
using System;

namespace MusicStudio.Interop.Exceptions
{
    public class MusicStudioInteropException : Exception
    {
        public MusicStudioInteropException(string sType, string message) : base(message)
        {
            Source              = "MusicStudio.Interop";
            DllExceptionType    = sType;
        }

        public string DllExceptionType
        {
            get; protected set;
        }
    }
}
