/*
 * Extends the base disc project from the referenced interop library with tracks built from audio
 * sources, and keeps each added source so that disposing the project also disposes them.
 */
using System.Collections.Generic;
using Adav2.Interop;
using Peru;
using System;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop.Classes
{

    public class AudioCDDiscProject : Adav2.Interop.AudioCDDiscProject, IDisposable
    {
        [DllImport("musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MUSICSTUDIO_AudioCDProject_AddTrackFromAudioSource(IntPtr pAudioProject, IntPtr pAudioSource, int nIndex, double fPreferredPauseSeconds);

        /// <summary>
        /// Every source passed to AddTrack is appended here in insertion order, and Dispose later
        /// walks this list.
        /// </summary>
        public List<AudioSource> audioSources = new List<AudioSource>();

        public AudioCDDiscProject()
        {
        }

        public void AddTrack(AudioSource audioSource, double fPreferredPauseSeconds)
        {
            // Uses the index counter inherited from the base class as the track position and then
            // advances it, so positions follow call order; the pointer returned by the native call
            // is not kept.
            MUSICSTUDIO_AudioCDProject_AddTrackFromAudioSource(this.ADAVProjectObject, audioSource.Instance, base.index, fPreferredPauseSeconds);
            base.index++;
            audioSources.Add(audioSource);
        }

        /// <summary>
        /// Frees the project, then every added audio source; the list itself is not cleared.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (var audioSource in audioSources) {
                audioSource.Dispose();
            }
        }
    }
}
