/*
 * Runs a native beat analysis over an AudioSource and exposes its results. The constructor passes
 * the source handle, a time window, an optional progress callback and the store flag to native
 * code in a single call. Each getter then queries the native finder on every read. When the handle
 * is zero the getters return fallbacks: -1.0 for tempo and end time, 0.0 for start time, and the
 * searched time itself for getDetectedBeatNear.
 */
using System;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop.Classes
{
    public class BeatFinder : Peru.BaseObject
    {
        #region external
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_CreateBeatFinderFromAudioSource(IntPtr audioSource, Double fStartTime, Double fEndTime, BeatFinderProgressHandler progressCallback, bool bStoreBeatPositions);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Double MUSICSTUDIO_BeatFinder_BeatsPerMinute(IntPtr instance);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Double MUSICSTUDIO_BeatFinder_RecommendedStartTime(IntPtr instance);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Double MUSICSTUDIO_BeatFinder_RecommendedEndTime(IntPtr instance);

        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern Double MUSICSTUDIO_BeatFinder_getDetectedBeatNear(IntPtr instance, Double fSearchedBeatStartTime);

        #endregion

        /// <summary>
        /// Negative start time and duration are passed through as -1.0 defaults; the native side
        /// takes an end time, so a duration is counted from the start (0 when negative). The progress
        /// callback is not stored here, so the caller must keep it alive while analysis may call
        /// it.
        /// </summary>
        public BeatFinder(AudioSource source, BeatFinderProgressHandler progressCallback = null, Double fStartTime = -1.0, Double fDuration = -1.0, bool bStoreBeatPositions = false)
            : base(IntPtr.Zero)
        {
            // Example: start 10 with duration 30 gives an end of 40. Start -1 with duration 30
            // gives Math.Max(0, -1) + 30 = 30. Any negative duration is passed on as the end.
            // source must be non-null because its Instance is read here.
            instance = MUSICSTUDIO_CreateBeatFinderFromAudioSource(source.Instance, fStartTime, fDuration < 0 ? fDuration : Math.Max(0, fStartTime) + fDuration, progressCallback, bStoreBeatPositions );
        }

        /// <summary>
        /// The handler's bool result is returned to native code each time progress is reported.
        /// </summary>
        public delegate bool BeatFinderProgressHandler(Double progressPercentage);
        /// <summary>
        /// -1.0 marks the zero-handle case, so callers can tell it apart from a measured tempo.
        /// </summary>
        public Double BeatsPerMinute { get {
                if (instance != IntPtr.Zero)
                {
                    return MUSICSTUDIO_BeatFinder_BeatsPerMinute(instance);
                }
                return -1.0;
            }
        }
        public Double RecommendedStartTime { get {
                if (instance != IntPtr.Zero)
                {
                    return MUSICSTUDIO_BeatFinder_RecommendedStartTime(instance);
                }
                return 0.0;
            }
        }
        public Double RecommendedEndTime { get {
                if (instance != IntPtr.Zero)
                {
                    return MUSICSTUDIO_BeatFinder_RecommendedEndTime(instance);
                }
                return -1.0;
            }
        }

        /// <summary>
        /// Without a native finder the searched time comes back unchanged instead of an error
        /// value. Example: 12.5 returns 12.5.
        /// </summary>
        public Double getDetectedBeatNear(Double fSearchedBeatStartTime)
        {
            if (instance != IntPtr.Zero)
            {
                return MUSICSTUDIO_BeatFinder_getDetectedBeatNear(instance, fSearchedBeatStartTime);
            }
            return fSearchedBeatStartTime;
        }
    }
}
