/*
 * Hands an audio source's native handle and a target decibel level to a native normalization
 * routine and returns the double it computes, with progress reported through a stdcall delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop.Classes
{
    public class NormalizeAnalyzer : Peru.BaseObject
    {
        // MUSICSTUDIO_INORMALIZE_processAudioSource(nIEXAudioSource* pAudioSource, double fTargetDB, pfnProgressCallback pCallback);
        [DllImport("musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern double MUSICSTUDIO_INORMALIZE_processAudioSource(IntPtr pAudioSource, double fTargetDB, NormalizeAnalyzerProgressCallback pCallback);
        /// <summary>
        /// Private, so the class is used only through its static method.
        /// </summary>
        private NormalizeAnalyzer() : base(IntPtr.Zero) { }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool NormalizeAnalyzerProgressCallback(double fProgress);

        /// <summary>
        /// Returns the native result as is; fTargetDB is not range-checked here.
        /// </summary>
        public static double ProcessAudioSource(AudioSource source, double fTargetDB, NormalizeAnalyzerProgressCallback progressCallback)
        {
            return MUSICSTUDIO_INORMALIZE_processAudioSource(source.Instance, fTargetDB, progressCallback);
        }
    }
}
