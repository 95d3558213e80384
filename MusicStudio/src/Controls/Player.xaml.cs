/*
 * Hosts playback controls for a list of project tracks and drives one shared interop player held
 * in AppInfo.Player, guarded by AppInfo.PlayerLock. Button clicks, the Space shortcut and the
 * public methods all lead into OnPlayButtonClicked or OnPauseButtonClicked, which create, pause,
 * resume or dispose that shared player and keep PlayPauseButton's checked state in step with it.
 * The interop player reports progress through Player_Position, which queues UI updates on the
 * dispatcher, throttles them while playing, and moves on to the next project track when playback
 * reaches a stop. Track selection, title and timing values live in PlayerProperties, while layout
 * options are dependency properties.
 */
using Ash_Lang2.Interop;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using MusicStudio.Interop.Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PlayerState = MusicStudio.Interop.Player.PlayerState;

namespace MusicStudio.Controls {
    /// <summary>
    /// Interaction logic for Player.xaml
    /// </summary>
    public partial class Player : VisibilityDependentUserControl {

        /// <summary>
        /// Time of the last progress update queued to the dispatcher. Player_Position compares
        /// against it so that PLAYING updates are forwarded at most once per 250 ms.
        /// </summary>
        private DateTime m_LastEventTimestamp = DateTime.Now;

        public event OnPlayerStateChangedHandler OnPlayerStateChanged;
        /// <summary>
        /// Raised before playback starts or resumes. A handler returning false cancels the request
        /// and unchecks the button.
        /// </summary>
        public event PlayerButtonClickHandler PlayButtonClick;
        /// <summary>
        /// Raised before pausing. A handler returning false cancels the pause and leaves the button
        /// checked.
        /// </summary>
        public event PlayerButtonClickHandler PauseButtonClick;
        public event PlayerButtonClickHandler RepeatSectionButtonClick;

        /// <summary>
        /// When non-null, this button replaces the built-in VolumeControlButton, both for
        /// visibility and as the source of the volume pushed into the interop player.
        /// </summary>
        private PlayerVolumeToggleButton m_externalVolumeControl = null;

        /// <summary>
        /// Position passed to Seek right after a newly created player starts. Only values above
        /// zero trigger that seek.
        /// </summary>
        public double PlayStartOffset { get; set; }

        ///////////////////////////////////////////////////////
        public Player() {
            this.InitializeComponent();
            PlayStartOffset = 0;
            // The field is already null, so the setter returns early and the built-in button keeps
            // its XAML visibility.
            ExternalVolumeControl = null;
            // Seeds the built-in volume control with a value of 1.
            VolumeControlButton.UpdateVolumeFromInteropPlayer(1);
        }

        private PlayerState m_lastEventPlayerState = PlayerState.STOPPED;
        /// <summary>
        /// State taken from the most recent player event or stop. The setter raises
        /// OnPlayerStateChanged only on a real change and passes both the old and the new state.
        /// </summary>
        public PlayerState LastEventPlayerState {
            get { return m_lastEventPlayerState; }
            set {
                if (m_lastEventPlayerState == value) {
                    return;
                }
                PlayerState oldState = m_lastEventPlayerState;
                m_lastEventPlayerState = value;
                OnPlayerStateChanged?.Invoke(this, oldState, m_lastEventPlayerState);
            }
        }

        public MusicStudio.Interop.Classes.AudioSource AudioSource { get => PlayerProperties.AudioSource; set => PlayerProperties.AudioSource = value; }


        public void DeselectTrackIfSelected(MusicTrack track) {

            // Acts only when the given track is the current selection. Any other track leaves
            // playback untouched.
            if (track == PlayerProperties.Track) {
                ReleasePlayer();
                PlayerProperties.Track = null;
            }

        }

        public void SetTitleAndAlbum(string sTitle, string sAlbum) {
            PlayerProperties.Title = sTitle;
            PlayerProperties.Album = sAlbum;
        }

        /// <summary>
        /// Title and album are the top box elements. Collapse it for minimum height.
        /// </summary>
        public void SetTitleAndAlbumVisibility(bool bIsVisible) {
            if (bIsVisible) {
                TitleAndAlbumVisibility = Visibility.Visible;
            } else {
                // Collapsed rather than Hidden, so the box takes no layout space.
                TitleAndAlbumVisibility = Visibility.Collapsed;
            }
        }

        public IMusicTracks Project { get => PlayerProperties.Project; set => PlayerProperties.Project = value; }

        /// <returns>true if index is within list range. Clips index to (project.Count - 1).</returns>
        public bool SetProjectTrack(Int32 index) {

            // Stops and disposes any running player before the index changes, so the old track
            // does not keep playing under a new selection.
            lock (AppInfo.PlayerLock) {
                if (AppInfo.Player != null) { // We need to ensure AppInfo.Player will be released
                    AppInfo.Player.Stop();
                    DisposePlayerNoLock();
                }
            }
            PlayerProperties.CurrentTrackIndex = index;
            // Success is judged by reading the index back. Per the return description, an
            // out-of-range request is clipped, so asking for 5 in a three-track project reads back
            // 2 and returns false.
            return PlayerProperties.CurrentTrackIndex == index;
        }

        public bool SetProjectTrack(MusicTrack track) {

            lock (AppInfo.PlayerLock) {
                if (AppInfo.Player != null) { // We need to ensure AppInfo.Player will be released
                    AppInfo.Player.Stop();
                    DisposePlayerNoLock();
                }
            }
            // IndexOf yields -1 for a track that is not in the project. Success is therefore
            // judged by whether Track now is the given track, not by the index.
            PlayerProperties.CurrentTrackIndex = PlayerProperties.Project.Tracks.IndexOf(track);
            return PlayerProperties.Track == track;
        }

        [Description("Sets the visibility of the current album and title text elements.")]
        [Category("Appearance")]
        public Visibility TitleAndAlbumVisibility {
            get { return (Visibility)GetValue(TitleAndAlbumVisibilityProperty); }
            set { SetValue(TitleAndAlbumVisibilityProperty, value); }
        }
        /// <summary>
        /// Defaults to Visible and binds two-way by default. Every change re-runs the seeker
        /// alignment below.
        /// </summary>
        public static readonly DependencyProperty TitleAndAlbumVisibilityProperty =
            DependencyProperty.Register("TitleAndAlbumVisibility", typeof(Visibility), typeof(Player), new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTitleAndAlbumVisibilityChanged));

        /// <summary>
        /// With the title box visible, the seeker sits at the top unless the times are beside it.
        /// With the box hidden, the seeker is centered. OnAlignSeekerTimesHorizontallyChanged
        /// applies the same rule from the other side, so the result is the same whichever property
        /// changes last.
        /// </summary>
        public static void OnTitleAndAlbumVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var player = (Player)d;
            if ((Visibility)e.NewValue == Visibility.Visible) {
                player.PlayerSeeker.VerticalAlignment = player.AlignSeekerTimesHorizontally ? VerticalAlignment.Center : VerticalAlignment.Top;
            } else {
                player.PlayerSeeker.VerticalAlignment = VerticalAlignment.Center;
            }
            player.InvalidateVisual();
        }

        [Description("Align the time values horizontal beside the seeker bar.")]
        [Category("Appearance")]
        public Boolean AlignSeekerTimesHorizontally {
            get { return (Boolean)GetValue(AlignSeekerTimesHorizontallyProperty); }
            set { SetValue(AlignSeekerTimesHorizontallyProperty, value); }
        }

        public static readonly DependencyProperty AlignSeekerTimesHorizontallyProperty =
            DependencyProperty.Register("AlignSeekerTimesHorizontally", typeof(Boolean), typeof(Player), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAlignSeekerTimesHorizontallyChanged));

        /// <summary>
        /// Horizontal mode puts the seeker in column 1 between the two time labels, all centered.
        /// Otherwise the seeker spans all three columns and the labels drop to the bottom beneath
        /// it.
        /// </summary>
        public static void OnAlignSeekerTimesHorizontallyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var player = (Player)d;

            if ((Boolean)e.NewValue) {
                Grid.SetColumnSpan(player.PlayerSeeker, 1);
                Grid.SetColumn(player.PlayerSeeker, 1);

                player.PlayerSeeker.VerticalAlignment = VerticalAlignment.Center;
                player.CurrentTimeLabel.VerticalAlignment = VerticalAlignment.Center;
                player.DurationTimeLabel.VerticalAlignment = VerticalAlignment.Center;
            } else {
                Grid.SetColumnSpan(player.PlayerSeeker, 3);
                Grid.SetColumn(player.PlayerSeeker, 0);

                player.PlayerSeeker.VerticalAlignment = player.TitleAndAlbumVisibility == Visibility.Visible ? VerticalAlignment.Top : VerticalAlignment.Center;
                player.CurrentTimeLabel.VerticalAlignment = VerticalAlignment.Bottom;
                player.DurationTimeLabel.VerticalAlignment = VerticalAlignment.Bottom;
            }

            player.ProgressGrid.InvalidateVisual();
        }

        public PlayerVolumeToggleButton ExternalVolumeControl {
            get {
                return m_externalVolumeControl;
            }
            set {
                if (m_externalVolumeControl == value) {
                    return;
                }

                m_externalVolumeControl = value;
                // Only whether a control is present matters: any non-null value collapses the
                // built-in button, and null shows it again.
                VolumeControlButton.Visibility = !(m_externalVolumeControl is null) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        [Description("Sets the visibility of the PlayPauseButton")]
        [Category("Appearance")]
        public Visibility PlayPauseVisibility {
            get { return (Visibility)GetValue(PlayPauseVisibilityProperty); }
            set { SetValue(PlayPauseVisibilityProperty, value); }
        }

        [Description("Sets the visibility of the RepeatSectionButton")]
        [Category("Appearance")]
        public Visibility RepeatSectionVisibility {
            get { return (Visibility)GetValue(RepeatSectionVisibilityProperty); }
            set { SetValue(RepeatSectionVisibilityProperty, value); }
        }

        [Description("Sets the visibility of the TrackListNavigation buttons")]
        [Category("Appearance")]
        public Visibility TrackListNavigationVisibility {
            get { return (Visibility)GetValue(TrackListNavigationVisibilityProperty); }
            set { SetValue(TrackListNavigationVisibilityProperty, value); }
        }

        /// <summary>
        /// Play/pause and track navigation default to visible. Repeat-section defaults to collapsed
        /// until DoAllowRepeatSection enables it.
        /// </summary>
        public static readonly DependencyProperty PlayPauseVisibilityProperty =
            DependencyProperty.Register("PlayPauseVisibility", typeof(Visibility), typeof(Player), new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty RepeatSectionVisibilityProperty =
            DependencyProperty.Register("RepeatSectionVisibility", typeof(Visibility), typeof(Player), new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TrackListNavigationVisibilityProperty =
            DependencyProperty.Register("TrackListNavigationVisibility", typeof(Visibility), typeof(Player), new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool DoAllowRepeatSection {
            get {
                // A Hidden value reads as false, the same as Collapsed.
                return RepeatSectionVisibility == Visibility.Visible;
            }
            set {
                if (value) {
                    RepeatSectionVisibility = Visibility.Visible;
                } else {
                    RepeatSectionVisibility = Visibility.Collapsed;
                }
            }
        }

        public bool DoAllowTracklistNavigation {
            get {
                return TrackListNavigationVisibility == Visibility.Visible;
            }
            set {
                if (value) {
                    TrackListNavigationVisibility = Visibility.Visible;
                } else {
                    TrackListNavigationVisibility = Visibility.Collapsed;
                }
            }
        }

        public bool DoPlayCheckedTracksOnly { get => PlayerProperties.DoPlayCheckedProjectTracksOnly; set => PlayerProperties.DoPlayCheckedProjectTracksOnly = value; }

        /// <summary>
        /// disposes the AppInfo.Player variable
        /// </summary>
        private bool DisposePlayerNoLock() {
            bool bRetVal = false;

            // Forced, because setProgress otherwise writes only while LastEventPlayerState is
            // PLAYING.
            setProgress(0, 0, true);
            if (AppInfo.Player != null) { // time to release!
                if (AppInfo.Player.State != PlayerState.STOPPED) {
                    AppInfo.Player.Stop();
                }
                AppInfo.Player?.Dispose();
                AppInfo.Player = null;
                setProgress(0, 0, true);
                // PlayerStopped fires only when a player was actually torn down, before the state
                // switches to STOPPED.
                PlayerStopped?.Invoke(this);
                // Raises OnPlayerStateChanged only if the last state was not already STOPPED.
                LastEventPlayerState = PlayerState.STOPPED;
                bRetVal = true;
            }

            if (PlayPauseButton != null) {
                PlayPauseButton.IsChecked = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Locking wrapper around DisposePlayerNoLock. Returns false when there was no player to
        /// release.
        /// </summary>
        public bool ReleasePlayer() {
            bool bRetVal = false;

            lock (AppInfo.PlayerLock) {
                if (AppInfo.Player != null) { // time to release!
                    bRetVal = DisposePlayerNoLock();
                }

            }
            return bRetVal;
        }


        /// <summary>
        /// Without bForceUpdate, values are written only while the last state is PLAYING, so late
        /// position reports after a pause or stop do not overwrite the reset values.
        /// </summary>
        private void setProgress(double fValue, double fMaximum, bool bForceUpdate = false) {

            if (PlayerProperties == null) {
                return;
            }

            if (bForceUpdate || LastEventPlayerState == PlayerState.PLAYING) {
                PlayerProperties.Duration = fMaximum;
                PlayerProperties.CurrentTime = fValue;
            }
        }

        /// <summary>
        /// Callback registered on each newly created interop player. All UI work is queued through
        /// Dispatcher.BeginInvoke, and the return value is always true.
        /// </summary>
        private bool Player_Position(double duration, double position, PlayerState state) {

            // Only the transition into STOPPED schedules cleanup. LastEventPlayerState is updated
            // below, on the calling thread, before the queued work runs, so repeated STOPPED
            // reports schedule nothing further.
            if (state == PlayerState.STOPPED && LastEventPlayerState != state) {
                Dispatcher.BeginInvoke((Action)(() => {

                    bool _bWasReleased = DisposePlayerNoLock();

                    PlayPauseButton.IsChecked = false; // so the user can restart again with a simple click

                    _bWasReleased |= ReleasePlayer();

                    // Advancing requires a selected track and that this cleanup actually released
                    // a player. If the player was already disposed through Stop or a track change,
                    // nothing more happens.
                    if (PlayerProperties.HasTrack && _bWasReleased) { // we really need to proceed!

                        // we have stopped, because end has been reached (and not explicitely stopped by the user). playing the next track.
                        if (!DoGoToNextProjectTrack(true)) {
                            // last project file has been played.
                            if (PlayerProperties.Track != null) {
                                // After the last track ends, the seeker rests at zero and shows
                                // the track's full length as the duration.
                                PlayerProperties.CurrentTime = 0;
                                PlayerProperties.Duration = PlayerProperties.Track.Length;
                            }
                        }
                    }
                }));

            }

            // Updated before the throttle check, so state changes are recorded even when the
            // progress update is skipped.
            LastEventPlayerState = state;

            // While playing, a report within 250 ms of the last forwarded one is dropped. For
            // example, reports at 0, 100 and 260 ms forward only the first and the third.
            // Non-playing states are always forwarded.
            if (state == PlayerState.PLAYING && (DateTime.Now - m_LastEventTimestamp).TotalMilliseconds <= 250) {
                return true; // return true if the event may have been processed by a listener
            }

            m_LastEventTimestamp = DateTime.Now;
            Dispatcher.BeginInvoke((Action)(() => {
                // Passed without force, so this write takes effect only while the last state is
                // PLAYING.
                setProgress(position, duration, false);
                PlayerPosition?.Invoke(this, position, duration);
            }));

            return true; // return true if the event may have been processed by the listener
        }

        public void Play() {
            OnPlayButtonClicked(); // Same as clicking on the UI play button
        }

        public void Stop() {

            // Unchecked first. STOPPED is then set even when no player existed.
            PlayPauseButton.IsChecked = false; // so the user can restart again with a simple click

            if (AppInfo.Player != null) {
                AppInfo.Player.Stop();
                DisposePlayerNoLock();
            }
            LastEventPlayerState = PlayerState.STOPPED;
        }

        /// <summary>
        /// Needs AppInfo.Player to be non-null, since it is used without a check. fPosition is
        /// applied only when PlayStartOffset is positive.
        /// </summary>
        public void SkipToTime(double fPosition) {
            AppInfo.Player.Play();
            if (PlayStartOffset > 0) { // play the section as given
                AppInfo.Player.Seek(fPosition);
            }
        }

        /// <summary>
        /// Do the same as you pressed the play button.
        /// </summary>
        private void OnPlayButtonClicked() {

            // The Track could have been changed outside the player. Make sure that the PlayerObject has a correct track set.
            if (PlayerProperties.Track != null) {
                // Rebuilds the audio source from the currently selected track before it is read
                // below.
                PlayerProperties.InitTrackAudioSource();
            }


            MusicStudio.Interop.Classes.AudioSource audioSource = PlayerProperties.AudioSource;

            // With no usable source, nothing starts and the button reverts to unchecked.
            if (audioSource is null || !audioSource.IsOk) {
                PlayPauseButton.IsChecked = false;  // so the user can restart again with a simple click
                return;
            }

            // A listener can veto the start by returning false.
            if (!(PlayButtonClick is null) && !PlayButtonClick(this)) {
                PlayPauseButton.IsChecked = false; // so the user can restart again with a simple click
                return;
            }

            lock (AppInfo.PlayerLock) {
                if (AppInfo.Player != null) { // we haven't released the player ...
                    // For a paused player, the current volume is pushed first and Pause is called
                    // again to resume. If the state is not PLAYING afterwards, the player is
                    // disposed.
                    if (AppInfo.Player.State == PlayerState.PAUSED) { // it is paused
                        if (!(m_externalVolumeControl is null)) {
                            m_externalVolumeControl.UpdateInteropPlayerVolume();
                        } else {
                            VolumeControlButton.UpdateInteropPlayerVolume();
                        }
                        AppInfo.Player.Pause();
                        if (AppInfo.Player.State == PlayerState.PLAYING) { // stay on
                            if (!PlayPauseButton.IsChecked.GetValueOrDefault(false)) {
                                PlayPauseButton.IsChecked = true;
                            }
                        } else { // it has been stopped
                            DisposePlayerNoLock();
                        }
                    } else if (AppInfo.Player.State == PlayerState.STOPPED) { // stopped..? -- we don't want that! we really release in this case...
                        // A stopped player is only disposed here. The button ends up unchecked, so
                        // the next click creates a fresh player.
                        DisposePlayerNoLock();
                    } else { // we have to pause
                        // Any other state calls Pause and keeps the button checked.
                        AppInfo.Player.Pause();
                        if (!PlayPauseButton.IsChecked.GetValueOrDefault(false)) { // stay on
                            PlayPauseButton.IsChecked = true;
                        }
                    }

                } else { // time to init!
                    // A new player starts from the audio source checked above.
                    AppInfo.Player = new MusicStudio.Interop.Player(audioSource);
                    // A seeker position left above zero becomes the starting point, set before
                    // Play.
                    if (PlayerSeeker.Value > 0) {
                        AppInfo.Player.Seek(PlayerSeeker.Value); // called, when we got past a track (skipOffACurrentTrack)
                    }
                    if (!(m_externalVolumeControl is null)) {
                        m_externalVolumeControl.UpdateInteropPlayerVolume();
                    } else {
                        VolumeControlButton.UpdateInteropPlayerVolume();
                    }
                    // Each new player gets its own subscription. That is how progress, state and
                    // end-of-track handling reach this control.
                    AppInfo.Player.Position += new MusicStudio.Interop.Player.PlayerCallbackHandler(Player_Position);

                    AppInfo.Player.Play();
                    // Applied after Play, so a positive offset replaces any seeker-based start set
                    // above.
                    if (PlayStartOffset > 0) { // play the section as given
                        AppInfo.Player.Seek(PlayStartOffset);
                    }

                    PlayPauseButton.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Forwards the command to the shared player under the lock. It is silently ignored when no
        /// player exists.
        /// </summary>
        public void ProcessCommand(ITrackCommand command) {
            lock (AppInfo.PlayerLock) {
                if (AppInfo.Player != null) {
                    AppInfo.Player.ProcessCommand(command);
                }
            }
        }

        /// <summary>
        /// Do the same as you pressed the pause button.
        /// </summary>
        private void OnPauseButtonClicked() {
            // The pause was refused, so the button goes back to checked because playback
            // continues.
            if (!(PauseButtonClick is null) && !PauseButtonClick(this)) {
                PlayPauseButton.IsChecked = true;
                return;
            }

            lock (AppInfo.PlayerLock) {
                if (AppInfo.Player == null) {
                    PlayPauseButton.IsChecked = false;  // so the user can restart again with a simple click
                    return;
                }

                // A player that has already stopped is disposed instead of paused.
                if (AppInfo.Player.State == PlayerState.STOPPED) {
                    DisposePlayerNoLock();
                    PlayPauseButton.IsChecked = false;
                    return;
                }

                // Whether Pause actually paused is judged by the state afterwards. Still PLAYING
                // keeps the button checked, and anything else unchecks it.
                AppInfo.Player.Pause();
                if (AppInfo.Player.State == PlayerState.PLAYING) {
                    if (!PlayPauseButton.IsChecked.GetValueOrDefault(false)) { // still running: so stay check
                        PlayPauseButton.IsChecked = true;
                    }
                } else {
                    PlayPauseButton.IsChecked = false;
                }
            }
        }



        private void RepeatSectionButton_Click(object sender, RoutedEventArgs e) {
            RepeatSectionButtonClick?.Invoke(this);
        }

        /// <summary>
        /// Return true to let the click continue, and false to cancel the play or pause.
        /// </summary>
        public delegate bool PlayerButtonClickHandler(Player sender); // return false to stop the given event from being processed internally

        private void PrevTrackButton_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            GoToPrevTrack();
        }

        /// <summary>
        /// Records whether playback was running, disposes the player, then steps back. Only if the
        /// step succeeds is PlayerChangedProjectTrack raised with the old and new indices. Playback
        /// restarts only if it was running before.
        /// </summary>
        public void GoToPrevTrack() {
            bool bDoPlayNextTrack = false;
            lock (AppInfo.PlayerLock) {
                bDoPlayNextTrack = AppInfo.Player != null && AppInfo.Player.State == PlayerState.PLAYING;
                if (AppInfo.Player != null) { // time to release!
                    DisposePlayerNoLock();
                }
            }

            Int32 _oldTrackIndex = PlayerProperties.CurrentTrackIndex;
            if (PlayerProperties.GoToPreviousProjectTrack()) {
                PlayerChangedProjectTrack?.Invoke(this, new RoutedPropertyChangedEventArgs<Int32>(_oldTrackIndex, PlayerProperties.CurrentTrackIndex));
                if (bDoPlayNextTrack) {
                    // Queued on the dispatcher so the restart runs after the current handlers,
                    // including those of PlayerChangedProjectTrack, have finished.
                    Dispatcher.BeginInvoke((Action)(() => {
                        OnPlayButtonClicked();
                    }));
                }
            }
        }

        private void NextTrackButton_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            GotoNextTrack();
        }

        /// <summary>
        /// Same sequence as GoToPrevTrack, but forward. It shares DoGoToNextProjectTrack with the
        /// end-of-track handling in Player_Position.
        /// </summary>
        public void GotoNextTrack() {
            bool bDoPlayNextTrack = false;
            lock (AppInfo.PlayerLock) {
                bDoPlayNextTrack = AppInfo.Player != null && AppInfo.Player.State == PlayerState.PLAYING;
                if (AppInfo.Player != null) { // time to release!
                    DisposePlayerNoLock();
                }
            }
            DoGoToNextProjectTrack(bDoPlayNextTrack);
        }

        /// <summary>
        /// Returns false at the end of the list, without raising an event or starting playback. On
        /// success it raises PlayerChangedProjectTrack and, if asked, queues a play on the
        /// dispatcher.
        /// </summary>
        private bool DoGoToNextProjectTrack(bool bDoStartPlayingNextTrack) {
            Int32 oldTrackIndex = PlayerProperties.CurrentTrackIndex;
            if (PlayerProperties.GoToNextProjectTrack()) {
                PlayerChangedProjectTrack?.Invoke(this, new RoutedPropertyChangedEventArgs<Int32>(oldTrackIndex, PlayerProperties.CurrentTrackIndex));
                if (bDoStartPlayingNextTrack) {
                    Dispatcher.BeginInvoke((Action)(() => {
                        OnPlayButtonClicked();
                    }));
                }
                return true;
            }
            return false;
        }

        private void PlayPauseButton_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            TogglePlayPause();
        }

        /// <summary>
        /// Acts on the checked state after it has already flipped: checked means the user wants
        /// playback, unchecked means pause.
        /// </summary>
        public void TogglePlayPause() {
            if (PlayPauseButton is null) { return; }

            if (PlayPauseButton.IsChecked.GetValueOrDefault(false)) {
                OnPlayButtonClicked();
            } else {
                OnPauseButtonClicked();
            }
        }

        #region Repeat Section Handling
        private void PlayerSeeker_SeekerPositionChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            e.Handled = true; // don't remember why this was here. seems like the events have wrong source which collides with project editor
            // The new value is passed in as the delegate's argument. The seek is dropped when
            // there is no player or it has stopped.
            this.Dispatcher.BeginInvoke(new Action<double>((double _newValue) => {

                lock (AppInfo.PlayerLock) {
                    if (AppInfo.Player != null && AppInfo.Player.State != PlayerState.STOPPED) { // visually disabled when stopped
                        AppInfo.Player.Seek(_newValue);
                    }
                }

            }), e.NewValue);
        }
        #endregion

        /// <summary>
        /// Shortcuts are registered only while the control is visible, so Space does not drive a
        /// hidden player.
        /// </summary>
        protected override void OnVisibilityChanged(bool oldValue, bool newValue) {
            if (oldValue == newValue) {
                return;
            }

            if (newValue) {
                InitShortCuts();
            } else {
                RemoveShortCuts();
            }
        }

        #region IHasShortCuts implementation
        protected override void doInitShortCuts() {
            // Binds Space without modifiers to the Player_TogglePlayPause command.
            AddShortCut(
                new KeyGesture(Key.Space, ModifierKeys.None, Lang._("MusicStudio.Shortcut.Key.Space", "Space")),
                "Player_TogglePlayPause",
                Lang._("MusicStudio.Shortcut.PlayPause", "Start and stop the audio playback."));
        }

        protected override bool doExecuteShortCut(string sCommand) {
            // Commands that were never registered are declined, so the caller can route them
            // elsewhere.
            if (!isRegisteredShortCutCommand(sCommand)) {
                return false;
            }

            if (sCommand == "Player_TogglePlayPause" && !(PlayPauseButton is null)) {
                // Flips the checked state first, as a click would, because TogglePlayPause acts on
                // the new state.
                PlayPauseButton.IsChecked = !PlayPauseButton.IsChecked;
                TogglePlayPause();
                return true;
            }

            return false;
        }
        #endregion



        /// <summary>
        /// Raised from DisposePlayerNoLock only when a player was actually disposed.
        /// </summary>
        public event PlayerStoppedHandler PlayerStopped;
        /// <summary>
        /// Raised on the dispatcher with the position and duration from the interop player, subject
        /// to the 250 ms throttle while playing.
        /// </summary>
        public event PlayerPositionHandler PlayerPosition;
        /// <summary>
        /// Carries the old and new CurrentTrackIndex whenever navigation succeeds.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<int> PlayerChangedProjectTrack;

        public delegate void PlayerStoppedHandler(Player sender);
        public delegate void PlayerPositionHandler(Player sender, double fCurrentPosition, double fDuration);
        public delegate void OnPlayerStateChangedHandler(Player sender, PlayerState oldState, PlayerState newState);
    }
}
