/*
 * Exception subclass that adds nothing beyond the message passed to the base class.
 */
using System;

namespace MusicStudio.Interop.Exceptions
{
    public class FileTagException  : Exception
    {
        public FileTagException(String message) : base(message)
        {}
    }
}
