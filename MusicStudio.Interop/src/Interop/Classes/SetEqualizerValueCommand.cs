/*
 * Builds a native track command that sets one equalizer band of one track to a decibel value. The
 * returned native pointer is stored as the command's instance, so it can be used wherever an
 * ITrackCommand is expected.
 */
using Peru;
using System;
using System.Runtime.InteropServices;
using MusicStudio.Interop.Interfaces;

namespace MusicStudio.Interop.Classes
{
    public class SetEqualizerValueCommand : ITrackCommand
    {
        // ITrackCommand* MUSICSTUDIO_CreateSetEqualizerTrackCommand(const wchar_t* pTargetName,int nTrackIndex,int nEqualizerIndex, double fDBValue);
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CreateSetEqualizerTrackCommand([MarshalAs(UnmanagedType.LPWStr)] string pTargetName, int nTrackIndex, int nEqualizerIndex, double fDBValue);

        public SetEqualizerValueCommand(string sTarget, int nTrackId, int nEqualizerId, double fDBValue) : base(IntPtr.Zero)
        {
            instance = MUSICSTUDIO_CreateSetEqualizerTrackCommand(sTarget, nTrackId, nEqualizerId, fDBValue);
        }
    }
}
