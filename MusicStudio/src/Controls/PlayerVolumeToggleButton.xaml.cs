using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MusicStudio.Controls
{
	/// <summary>
	/// Interaction logic for PlayerVolumeToggleButton.xaml
	/// </summary>
	public partial class PlayerVolumeToggleButton : VisibilityDependentUserControl
	{
		/// <summary>
		/// True if ToggleButton isChecked (muted) or unchecked actions are internally triggered
		/// </summary>
		bool m_bIsInternalCheckStateUpdate;

		/// <summary>
		/// Saves the player volume befor the toggle button gets unchecked (to mute the volume).
		/// </summary>
		double m_fUnmuteVolume = 1.0;

		#region construction

		/// <summary>
		/// Constructs the control
		/// </summary>
		public PlayerVolumeToggleButton()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~PlayerVolumeToggleButton()
		{
		}
		#endregion

		#region properties

		/// <summary>
		/// Registers Volume as a dependency property
		/// </summary>
		public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume",
			typeof(double), typeof(PlayerVolumeToggleButton),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnVolumeChanged));

		/// <summary>
		/// Gets the current volume value
		/// </summary>
		public double Volume
		{
			get { return (double)this.GetValue(VolumeProperty); }
			set { this.SetValue(VolumeProperty, value); }
		}

		/// <summary>
		/// Called if the volume has changed. Passes the volume to the player and updates
		/// the mute button state.
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		public static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Failures of the native player are ignored so a volume change never throws out of the
			// property system; the button state still updates.
			try
			{
				if (AppInfo.Player != null)
				{
					AppInfo.Player.Volume = (double)e.NewValue;
				}
			}
			catch (Exception)
			{
			}

			((PlayerVolumeToggleButton)d).UpdateMuteButtonState();
		}

		/// <summary>
		/// Registers the MinVolume as a dependency property
		/// </summary>
		public static readonly DependencyProperty MinVolumeProperty = DependencyProperty.Register("MinVolume",
			typeof(double), typeof(PlayerVolumeToggleButton),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMinVolumeChanged));

		/// <summary>
		/// Gets the minimum volume value
		/// </summary>
		public double MinVolume
		{
			get { return (double)this.GetValue(MinVolumeProperty); }
			set { this.SetValue(MinVolumeProperty, value); }
		}

		/// <summary>
		/// Called when the minimum volume changes
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		public static void OnMinVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PlayerVolumeToggleButton ctrl = (PlayerVolumeToggleButton)d;
			ctrl.UpdateMinVolumeChanged((double)e.NewValue);
		}

		/// <summary>
		/// Called if the new minimum volume changes
		/// </summary>
		/// <param name="newMinVolume">New minimal volume</param>
		protected void UpdateMinVolumeChanged(double newMinVolume)
		{
			// While muted, Volume follows the floor, so a raised MinVolume keeps the player
			// silent.
			if (MuteButton.IsChecked.GetValueOrDefault()) {
				Volume = newMinVolume;
			}
			else if (Volume <= newMinVolume) {
				// A volume at or below the new floor counts as muted; the current volume is saved
				// as the unmute level.
				if (!m_bIsInternalCheckStateUpdate) {
					MutePlayer();
				}
			}
			else {
				UpdateMuteButtonState();
			}
		}

		/// <summary>
		/// Registers Button Style as a dependency property
		/// </summary>
		public static readonly DependencyProperty MuteButtonStyleProperty = DependencyProperty.Register("MuteButtonStyle",
			typeof(Style), typeof(PlayerVolumeToggleButton),
			new FrameworkPropertyMetadata(
					Application.Current.Resources["MusicStudio.PlayerVolumeToggleButton.MuteToggleButton"] as Style,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMuteButtonStyleChanged));

		/// <summary>
		/// Gets or sets the used Mute Button Style
		/// </summary>
		public Style MuteButtonStyle
		{
			get { return (Style)this.GetValue(MuteButtonStyleProperty); }
			set { this.SetValue(MuteButtonStyleProperty, value); }
		}

		/// <summary>
		/// Called when the mute button style changes
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		public static void OnMuteButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (e.NewValue == null) {
				PlayerVolumeToggleButton ctrl = (PlayerVolumeToggleButton)d;
				ctrl.MuteButtonStyle = (Style)PlayerVolumeToggleButton.MuteButtonStyleProperty.DefaultMetadata.DefaultValue;
			}
		}
		#endregion

		#region methods

		/// <summary>
		/// Sets the Volume of Interop.Player (and thereby the native player)
		/// </summary>
		public void UpdateInteropPlayerVolume()
		{
			try
			{
				if (AppInfo.Player != null) {
					AppInfo.Player.Volume = Volume;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Reads the volume back from the player; on no player or any failure the fallback is used,
		/// 1.0 by default.
		/// </summary>
		public void UpdateVolumeFromInteropPlayer(double fFallbackVolume = 1.0)
		{
			try
			{
				if (AppInfo.Player != null) {
					Volume = AppInfo.Player.Volume;
				} else {
					Volume = fFallbackVolume;
				}
			}
			catch (Exception)
			{
				Volume = fFallbackVolume;
			}
			
			UpdateMuteButtonState();
		}

		/// <summary>
		/// Updates the Volume Button State
		/// </summary>
		private void UpdateMuteButtonState()
		{
			// The flag keeps the Checked/Unchecked handlers from muting or unmuting again when the
			// state is only mirrored from Volume.
			m_bIsInternalCheckStateUpdate = true;
			MuteButton.IsChecked = Volume <= MinVolume;
			m_bIsInternalCheckStateUpdate = false;
		}

		/// <summary>
		/// Mutes the player
		/// </summary>
		public void MutePlayer() {
			// The pre-mute level is saved first, since the next line replaces Volume.
			m_fUnmuteVolume = Volume;
			Volume = MinVolume;
		}

		/// <summary>
		/// Unmutes the player
		/// </summary>
		public void UnmutePlayer() {
			Volume = m_fUnmuteVolume;
		}

		#endregion

		#region event handlers
		/// <summary>
		/// Called when the mute toggle button was checked.
		/// </summary>
		private void MuteToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			// Handled so the toggle events do not bubble to containers as this control's own
			// actions.
			e.Handled = true;

			if (!m_bIsInternalCheckStateUpdate) {
				MutePlayer();
			}
		}

		/// <summary>
		/// Called when the mute toggle button gets unchecked.
		/// </summary>
		private void MuteToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			e.Handled = true;

			if (!m_bIsInternalCheckStateUpdate) {
				UnmutePlayer();
			}
		}

		/// <summary>
		/// Called when the volume slider dragging completed.
		/// </summary>
		private void VolumeSlider_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			// A drag ending at or below the floor is a mute, not a new level; the previous unmute
			// volume is kept.
			if (e.Canceled == true || Volume <= MinVolume)
				return;

			// Update the volume value
			m_fUnmuteVolume = Volume;
		}
		#endregion
	}
}
