/*
 * Exposes a native equalizer in musicstudio_shared.dll through static methods. Each public method
 * forwards its arguments unchanged to one P/Invoke entry point and returns that call's result as
 * is. The class declares no fields, and outside code cannot create an instance, so callers use
 * only the static members.
 */
using System;
using System.Runtime.InteropServices;
using Peru;

namespace MusicStudio.Interop.Classes
{
    public class Equalizer : BaseObject
    {
        /// <summary>
        /// StdCall must match how the native exports are compiled, or the stack is unbalanced on
        /// return.
        /// </summary>
        [DllImport("musicstudio_shared.dll", EntryPoint = "MUSICSTUDIO_IEQUALIZE_ReleaseEqualizer", CallingConvention = CallingConvention.StdCall)]
        private static extern void MUSICSTUDIO_IEQUALIZE_ReleaseEqualizer();

        [DllImport("musicstudio_shared.dll", EntryPoint = "MUSICSTUDIO_IEQUALIZE_SetEqualizerFilter", CallingConvention = CallingConvention.StdCall)]
        private static extern bool MUSICSTUDIO_IEQUALIZE_SetEqualizerFilter(int presetIndex);

        [DllImport("musicstudio_shared.dll", EntryPoint = "MUSICSTUDIO_IEQUALIZE_GetFilterCount", CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_IEQUALIZE_GetFilterCount();

        [DllImport("musicstudio_shared.dll", EntryPoint = "MUSICSTUDIO_IEQUALIZE_GetDB", CallingConvention = CallingConvention.StdCall)]
        private static extern double MUSICSTUDIO_IEQUALIZE_GetDB(int index);

        [DllImport("musicstudio_shared.dll", EntryPoint = "MUSICSTUDIO_IEQUALIZE_FitInPresetsFilter", CallingConvention = CallingConvention.StdCall)]
        private static extern int MUSICSTUDIO_IEQUALIZE_FitInPresetsFilter(double v32, double v64, double v125, double v250, double v500, double v1K, double v2K, double v4K, double v8K, double v16K);

        /// <summary>
        /// The private constructor passes IntPtr.Zero to the base, so Equalizer is never
        /// instantiated outside this class.
        /// </summary>
        private Equalizer() : base(IntPtr.Zero) { }

        public static void Release() => MUSICSTUDIO_IEQUALIZE_ReleaseEqualizer();
        public static bool SetEqualizerFilter(int presetIndex) => MUSICSTUDIO_IEQUALIZE_SetEqualizerFilter(presetIndex);
        public static int GetFilterCount() => MUSICSTUDIO_IEQUALIZE_GetFilterCount();
        public static double GetDB(int index) => MUSICSTUDIO_IEQUALIZE_GetDB(index);
        public static int FitInPresetsFilter(double v32, double v64, double v125, double v250, double v500, double v1K, double v2K, double v4K, double v8K, double v16K) => MUSICSTUDIO_IEQUALIZE_FitInPresetsFilter(v32, v64, v125, v250, v500, v1K, v2K, v4K, v8K, v16K);
    }
}
