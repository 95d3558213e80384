/*
 * Exception type that GetLastException returns for one specific native error type; it carries only
 * a message.
 */
using System;

namespace MusicStudio.Interop.Exceptions
{
    public class Amf2Exception : Exception
    {
        public Amf2Exception(String message) : base(message)
        {}
    }
}
