/*
 * Play, pause and stop control for one track or audio source, driving the single application-wide
 * player in AppInfo.Player, with access guarded by AppInfo.PlayerLock. The first play creates the
 * player from AudioSource when set, otherwise from the current track's URI. Later clicks toggle
 * pause, and stop or a track change disposes the player so the next play starts fresh. Position
 * reports are throttled and passed to the UI thread through the Dispatcher, where they move the
 * progress bar, update the time label and raise PlayerPosition; a Stopped state tears the player
 * down.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Peru;
using Peru.Collections;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using TagLib = Common.TagLib;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio
{
    /// <summary>
    /// Interaction logic for Player.xaml
    /// </summary>
    public partial class Player : UserControl
    {

        #region Private


        #region Members

        MusicTrack track;
        IMusicTracks project;

        /// <summary>
        /// Time of the last forwarded position update; it starts at construction time and drives
        /// the 250 ms throttle in Player_Position.
        /// </summary>
        DateTime m_LastEventTimestamp = DateTime.Now;

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Player"/> class.
        /// </summary>
        public Player()
        {
            this.InitializeComponent();

            // Starts in the play-button look, matching that no player exists yet.
            this.BeginStoryboard((Storyboard)this.Resources["PauseToPlay"]);
        }

        #endregion


        #region Event Handlers

        #region Button Clicked

        private void stopClick()
        {
            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                {
                    AppInfo.Player.Stop();
                    DisposePlayer();
                }
            }

            // Runs outside the lock and resets the bar to empty and the label to 00:00:00 /
            // 00:00:00.
            setProgress(0, 0);
        }

        private void playPauseClick()
        {
            if (PlayButtonClick != null)
            {
                // Any PlayButtonClick subscriber can veto playback by returning false. With
                // several subscribers, the last one's return value decides, as for any multicast
                // delegate.
                if (!PlayButtonClick(this))
                    return;
            }

            if (track == null && this.AudioSource == null)
            {
                return;
            }

            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player == null)
                {
                    // Create player
                    if (this.AudioSource != null)
                    {
                        AppInfo.Player = new MusicStudio.Interop.Player(this.AudioSource);
                    }
                    else
                    {
                        AppInfo.Player = new MusicStudio.Interop.Player(track.SourceURI);
                    }
                    // The position handler is attached before Play is called.
                    AppInfo.Player.Position += Player_Position;
                    AppInfo.Player.Play();
                    this.BeginStoryboard((Storyboard)this.Resources["PlayToPause"]);
                }
                else
                {
                    // Play or pause
                    AppInfo.Player.Pause();
                    // The visual follows the state read after the Pause call rather than assuming
                    // which way it toggled.
                    if (AppInfo.Player.State == MusicStudio.Interop.Player.PlayerState.Playing)
                    {
                        this.BeginStoryboard((Storyboard)this.Resources["PlayToPause"]);
                    }
                    else
                    {
                        this.BeginStoryboard((Storyboard)this.Resources["PauseToPlay"]);
                    }
                }
            }
        }

        public void DisposePlayer()
        {
            this.BeginStoryboard((Storyboard)this.Resources["PauseToPlay"]);
            // A C# lock is re-entrant on the same thread, so callers that already hold PlayerLock,
            // such as stopClick and the CurrentTrack setter, can call this without deadlock.
            lock (AppInfo.PlayerLock)
            {
                if (AppInfo.Player != null)
                {
                    if (AppInfo.Player.State != MusicStudio.Interop.Player.PlayerState.Stopped)
                    {
                        AppInfo.Player.Stop();
                    }
                    if (AppInfo.Player != null)
                    {
                        AppInfo.Player.Dispose();
                    }
                    // Clearing the shared reference makes the next play click create a new player.
                    AppInfo.Player = null;
                }
            }
        }

        #endregion


        #region Timer Handlers

        /// <summary>
        /// Both values are truncated to whole seconds and shown as hours, minutes and seconds. The
        /// Milliseconds argument has no placeholder and does not appear. Example: duration 3725.9
        /// and position 61.4 give 00:01:01 / 01:02:05.
        /// </summary>
        private string getTimeString(double duration, double position)
        {
            // duration
            TimeSpan durationSpan = TimeSpan.FromSeconds((int)duration);
            string durationString = String.Format("{0:D2}:{1:D2}:{2:D2}",
                                durationSpan.Hours,
                                durationSpan.Minutes,
                                durationSpan.Seconds,
                                durationSpan.Milliseconds);

            // position
            TimeSpan positionSpan = TimeSpan.FromSeconds((int)position);
            string positionString = String.Format("{0:D2}:{1:D2}:{2:D2}",
                                positionSpan.Hours,
                                positionSpan.Minutes,
                                positionSpan.Seconds,
                                positionSpan.Milliseconds);
            return positionString + " / " + durationString;
        }

        private void updateButtons(MusicStudio.Interop.Player.PlayerState state)
        {
        }

        private void setProgress(double fValue, double fMaximum)
        {
            double ratio = 0.0;
            if (fMaximum > 0)
            {
                // The ratio is clamped to 0..1 and stays 0 for a non-positive maximum. Example: 30
                // of 120 fills a quarter of the background width.
                ratio = Math.Min(1.0, Math.Max(0d, fValue / fMaximum));
            }
            ProgressRectangle.Width = ProgressBackgroundRectangle.ActualWidth * ratio;
            // Arguments are given in the other order here because getTimeString takes the duration
            // first.
            TimeLabel.Content = getTimeString(fMaximum, fValue);
        }

        private Boolean Player_Position(double duration, double position, MusicStudio.Interop.Player.PlayerState state)
        {
            // Send updates to the UI only every 250 ms to prevent UI lock
            if ((DateTime.Now-m_LastEventTimestamp).TotalMilliseconds > 250)
            {
                m_LastEventTimestamp = DateTime.Now;
                // The UI work is queued on the dispatcher because WPF controls may only be touched
                // from their own thread.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (state == MusicStudio.Interop.Player.PlayerState.Stopped)
                    {
                        stopClick();
                        DisposePlayer();
                    }

                    setProgress(position, duration);

                    if (PlayerPosition != null)
                    {
                        PlayerPosition(this, position, duration);
                    }
                }));
            }

            // Catch the ending of playback stream
            if (state == MusicStudio.Interop.Player.PlayerState.Stopped)
            {
                // This runs regardless of the throttle, so the end of playback is handled even
                // when the report above was dropped.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    stopClick();
                    DisposePlayer();
                }));
            }

            // Always returns true; this handler never asks the player to stop.
            return true;
        }

        #endregion

        private void PlayButton_Click(object sender, EventArgs e)
        {
            playPauseClick();
        }

        /// <summary>
        /// The play and pause buttons share the same toggle, so either one pauses or resumes
        /// depending on the player's state.
        /// </summary>
        private void PauseButton_Click(object sender, EventArgs e)
        {
            playPauseClick();
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            stopClick();
        }

        #endregion


        #endregion


        #region Public


        #region Members


        #region Properties

        /// <summary>
        /// Gets or sets the CD track.
        /// </summary>
        /// <value>The CD track.</value>
        public Interop.Classes.AudioSource AudioSource
        { get; set; }

        #endregion


        public IMusicTracks Project
        {
            get
            {
                if (project == null)
                {
                    // Reading Project before it has been set throws instead of returning null.
                    throw new Exception("Project not set");
                }

                return project;
            }

            set
            {
                project = value;
            }
        }

        #endregion


        /// <summary>
        /// Sets or gets the current track to play.
        /// </summary>
        public MusicTrack CurrentTrack
        {
            get
            {
                return track;
            }
            set
            {
                // Switching tracks stops and releases the current player, so the next Play click
                // creates a new one for the new track.
                lock (AppInfo.PlayerLock)
                {
                    if (AppInfo.Player != null)
                    {
                        // stop playing if there is a new track to play
                        DisposePlayer();
                    }
                }
                track = value;
            }
        }

        /// <summary>
        /// Raised on the UI thread from Player_Position, with the position before the duration.
        /// </summary>
        public delegate void PlayerPositionHandler(Player sender, double fCurrentPosition, double fDuration);
        public event PlayerPositionHandler PlayerPosition;

        public delegate Boolean PlayButtonClickHandler(Player sender);
        public event PlayButtonClickHandler PlayButtonClick;

        #endregion
    }
}
