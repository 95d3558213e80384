/*
 * A BaseObject subclass whose protected constructor lets only derived classes wrap a native
 * pointer.
 */
using System;
using Peru;

namespace MusicStudio.Interop.Interfaces
{
    public class ITrackCommand : BaseObject
    {
        protected ITrackCommand(IntPtr _instance) : base(_instance)
        {}
    }
}
