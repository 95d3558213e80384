/*
 * A progress bar that polls a recording device for its peak volume. While the bound AudioSource is
 * playing sound and the bar is visible, a one-shot 150 ms timer fires; its handler returns to the
 * UI thread, asks the device to raise its current peak volume change, and then re-arms the timer.
 * Three triggers can start polling: a new AudioSource, the device reporting that it is playing
 * sound, and the bar becoming visible. Each trigger marshals to the Dispatcher and calls
 * startTimerIfNeeded, which checks every condition. Polling stops when the timer is disabled or
 * when a tick finds no source or a hidden bar.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using MusicStudio.Classes;

namespace MusicStudio.Controls
{
    public class AudioSourcePeakVolumeBar : ProgressBar
    {
        // AudioSource
        // --------------------------
        #region AudioSource
        public static readonly DependencyProperty AudioSourceProperty = DependencyProperty.Register("AudioSource", typeof(AudioRecordingDevice), typeof(AudioSourcePeakVolumeBar), new PropertyMetadata(null, OnAudioSourceChanged));

        public AudioRecordingDevice AudioSource
        {
            get
            {
                return (AudioRecordingDevice)GetValue(AudioSourceProperty);
            }
            set
            {
                SetValue(AudioSourceProperty, value);
            }
        }

        /// <summary>
        /// Runs after the new value is stored, so AudioSource already returns the new device when
        /// startTimerIfNeeded reads it.
        /// </summary>
        private static void OnAudioSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            AudioSourcePeakVolumeBar thePeakVolumeBar = sender as AudioSourcePeakVolumeBar;
            if (thePeakVolumeBar == null)
                return;

            // Remove any event trappers from the previous Audio
            AudioRecordingDevice theOldSource = args.OldValue as AudioRecordingDevice;
            // Detaches the stored handler so the previous device no longer starts or stops this
            // bar's timer.
            if (theOldSource != null)
                theOldSource.OnIsPlayingSoundChanged -= thePeakVolumeBar.m_OnIsPlayingSoundHandler;

            // Set the event trappers for the new audio
            if (args.NewValue != null)
            {
                // Starts polling at once if the new device is already playing sound. Otherwise the
                // playing-state event wired below starts it later.
                thePeakVolumeBar.startTimerIfNeeded();

                AudioRecordingDevice theNewSource = args.NewValue as AudioRecordingDevice;
                if (theNewSource != null)
                {
                    theNewSource.OnIsPlayingSoundChanged += thePeakVolumeBar.m_OnIsPlayingSoundHandler;
                }
            }
            else
            {
                // Turn off the timer
                if (thePeakVolumeBar.m_PeakVolumeTimer != null)
                    thePeakVolumeBar.m_PeakVolumeTimer.Enabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Created once in the constructor so the same delegate can be attached to and detached
        /// from each device.
        /// </summary>
        private AudioRecordingDevice.OnIsPlayingSoundHandler m_OnIsPlayingSoundHandler;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a pool thread, so every handler here hands its
        /// work to the Dispatcher.
        /// </summary>
        private Timer m_PeakVolumeTimer;

        public AudioSourcePeakVolumeBar()
        {
            m_OnIsPlayingSoundHandler = new AudioRecordingDevice.OnIsPlayingSoundHandler(this.AudioSourcePeakVolumeBar_OnIsPlayingSoundChanged);

            m_PeakVolumeTimer = new Timer(150); // about 7 fps
            // One tick per Start. The Elapsed handler re-arms only after its UI work has run, so
            // ticks cannot queue up behind a busy UI thread.
            m_PeakVolumeTimer.AutoReset = false;
            m_PeakVolumeTimer.Elapsed += new ElapsedEventHandler(PeakVolumeTimer_Elapsed);

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.AudioSourcePeakVolumeBar_IsVisibleChanged);
        }

        /// <summary>
        /// Runs on the finalizer thread. Detaching from AudioSource is posted to the Dispatcher
        /// because reading a dependency property needs the UI thread.
        /// </summary>
        ~AudioSourcePeakVolumeBar()
        {
            this.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(this.AudioSourcePeakVolumeBar_IsVisibleChanged);

            if (m_PeakVolumeTimer != null)
                m_PeakVolumeTimer.Stop();
            m_PeakVolumeTimer = null;

            // These events need to be handled on the GUI thread
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_OnIsPlayingSoundHandler != null && AudioSource != null)
                    AudioSource.OnIsPlayingSoundChanged -= m_OnIsPlayingSoundHandler;
                m_OnIsPlayingSoundHandler = null;
            }));
        }

        /// <summary>
        /// The device may raise this event on any thread. The decision is therefore made on the UI
        /// thread, where IsVisible and AudioSource can be read.
        /// </summary>
        private void AudioSourcePeakVolumeBar_OnIsPlayingSoundChanged(object sender, bool newValue)
        {
            Dispatcher.BeginInvoke(new Action<object, bool>((s, isPlayingSound) =>
            {
                if (isPlayingSound)
                {
                    startTimerIfNeeded();
                }
                else if (m_PeakVolumeTimer != null)
                {
                    m_PeakVolumeTimer.Enabled = false;
                }
            }),
            sender, newValue);
        }

        /// <summary>
        /// Hiding the bar only disables the timer. Showing it again restarts polling through the
        /// same checks as the other triggers.
        /// </summary>
        private void AudioSourcePeakVolumeBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action<bool>(v =>
            {
                if ((bool)e.NewValue)
                {
                    startTimerIfNeeded();
                }
                else if (m_PeakVolumeTimer != null)
                {
                    m_PeakVolumeTimer.Enabled = false;
                }
            }),
            (bool)e.NewValue);
        }

        /// <summary>
        /// When there is no source or the bar is hidden, the timer is left stopped. Only
        /// startTimerIfNeeded can start it again.
        /// </summary>
        private void PeakVolumeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (AudioSource != null && this.IsVisible)
                {
                    AudioSource.fireCurrentPeakVolumeChanged();

                    if (m_PeakVolumeTimer != null)
                        m_PeakVolumeTimer.Start();
                }
                // Don't restart the timer... it will only be enabled and restarted when a new track starts
            }));
        }

        /// <summary>
        /// Requires a timer, a visible bar, a source, and a source that is playing sound. If any of
        /// these fails, nothing is started.
        /// </summary>
        void startTimerIfNeeded()
        {
            if (m_PeakVolumeTimer != null &&  this.IsVisible && AudioSource != null && AudioSource.IsPlayingSound)
            {
                m_PeakVolumeTimer.Start();
            }
            // Don't stop the timer... it will only be enabled and restarted when a new track starts
        }
    }
}
