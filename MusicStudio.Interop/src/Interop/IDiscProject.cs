/*
 * Exposes a disc project's native pointer to interop callers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Interop;

namespace MusicStudio.Interop
{
    public interface IDiscProject
    {
        IntPtr Instance { get; }
    }
}
