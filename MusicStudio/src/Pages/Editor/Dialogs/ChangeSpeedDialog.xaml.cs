/*
 * Lets the user change a track's speed, or its tempo when bDoWithPitchShift is set, and previews
 * the result on a private copy of the track. The flag picks the help topic, the label texts and
 * the modifier type: TrackModifierTempo or TrackModifierSpeed. Both types are handled through
 * ITrackModifierSpeed. Slider, typed and duration edits all end in SpeedPercentage, which clips
 * the value, restarts the preview timer and refreshes NewDuration. The timer's tick writes the
 * factor into the modifier and installs a new audio source on the UI thread. Unloading stops both
 * timers and releases the player.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MusicStudio.Dialogs;
using MusicStudio.Classes.Editor;
using System.Timers;
using System.Windows.Threading;
using MusicStudio.Interop.Classes;
using Ash_Lang2.Interop;
using MusicStudio.Classes;

namespace MusicStudio.Pages.Editor.Dialogs
{
	/// <summary>
	/// Interaction logic for ChangeSpeedDialog.xaml
	/// </summary>
	public partial class ChangeSpeedDialog : NotifyPropertyChangedDialog
	{
		/// <summary>
		/// Working copy of the caller's track with TrackStart set to 0, so previews never alter the
		/// track passed in.
		/// </summary>
		private Track m_track;
		/// <summary>
		/// Either a tempo or a speed modifier, depending on m_bDoWithPitchShift, found or created
		/// when the dialog loads.
		/// </summary>
		private ITrackModifierSpeed m_selectedSpeed;

		private Timer m_UpdateAudioSourceTimer;
		private Timer m_InputPercentageTimer;
		private double m_fInputSpeedPercentage;

		/// <summary>
		/// Source length of the original track, SourceEndTime minus SourceStartTime; the base from
		/// which NewDuration is derived.
		/// </summary>
		private double m_fOldDuration;

		/// <summary>
		/// Current speed in percent, where 100 means factor 1.0. It is clipped whenever it is set
		/// through SpeedPercentage.
		/// </summary>
		private double m_fSpeedPercentage;

		private bool m_bDoWithPitchShift;

		public ChangeSpeedDialog( Track track, bool bDoWithPitchShift )
			:base( bDoWithPitchShift ? Constants.HelpTopic_ChangeTempoDialog : Constants.HelpTopic_ChangeSpeedDialog )
		{
			InitializeComponent();

			Owner = AppInfo.MainWindow;

			m_track = (Track)track.Clone();
			m_track.TrackStart = 0;
			m_bDoWithPitchShift = bDoWithPitchShift;

			m_InputPercentageTimer = new Timer( 250 );
			m_InputPercentageTimer.AutoReset = true;
			m_InputPercentageTimer.Elapsed += new ElapsedEventHandler( m_InputPercentageTimer_Elapsed );

			// timer settings
			m_UpdateAudioSourceTimer = new Timer( 300 );
			m_UpdateAudioSourceTimer.AutoReset = true;
			m_UpdateAudioSourceTimer.Elapsed += new ElapsedEventHandler( m_UpdateAudioSourceTimer_Elapsed );

			Player.AudioSource = null;

			Player.SetTitleAndAlbumVisibility( false );
			Player.SetTitleAndAlbum( null, null );

			Player.DoAllowTracklistNavigation = false;
			Player.DoAllowRepeatSection = false;

			// values
			m_fOldDuration = track.SourceEndTime - track.SourceStartTime;

			m_fSpeedPercentage = track.SpeedFactor * 100;

			DataContext = this;

			Loaded += new RoutedEventHandler( ChangeSpeedDialog_Loaded );
			Unloaded += new RoutedEventHandler( ChangeSpeedDialog_Unloaded );
		}


		~ChangeSpeedDialog()
		{
			if( m_InputPercentageTimer != null )
			{
				m_InputPercentageTimer.Stop();
				m_InputPercentageTimer.Dispose();
			}
			m_InputPercentageTimer = null;

			if( m_UpdateAudioSourceTimer != null )
			{
				m_UpdateAudioSourceTimer.Stop();
				m_UpdateAudioSourceTimer.Dispose();
			}
			m_UpdateAudioSourceTimer = null;
		}

		void ChangeSpeedDialog_Loaded( object sender, RoutedEventArgs e )
		{
			// Looks only for the modifier type matching the mode, so a track holding the other
			// type still gets a new modifier of the right kind.
			if( m_bDoWithPitchShift )
			{
				m_selectedSpeed = m_track.GetFirstTrackModifierOfType<TrackModifierTempo>();
			}
			else
			{
				m_selectedSpeed = m_track.GetFirstTrackModifierOfType<TrackModifierSpeed>();
			}

			if( m_selectedSpeed == null )
			{
				if( m_bDoWithPitchShift )
				{
					m_selectedSpeed = new TrackModifierTempo();

				}
				else
				{
					m_selectedSpeed = new TrackModifierSpeed();
				}
				// A new modifier spans the whole track from its source start before it is attached
				// to the copy.
				m_selectedSpeed.Duration = m_track.Duration;
				m_selectedSpeed.Timestamp = m_track.SourceStartTime;
				m_track.TrackModifier.Add( m_selectedSpeed );
			}
			// Replaces the value the constructor took from track.SpeedFactor with the modifier's
			// own factor, and arms the first preview through the setter.
			SpeedPercentage = m_selectedSpeed.SpeedFactor * 100.0;
			firePropertyChanged( "SpeedLabelDescText" );
			firePropertyChanged( "SpeedLabelText" );
		}

		void ChangeSpeedDialog_Unloaded( object sender, RoutedEventArgs e )
		{
			if( m_UpdateAudioSourceTimer != null )
			{
				m_UpdateAudioSourceTimer.Stop();
			}

			if( m_InputPercentageTimer != null )
			{
				m_InputPercentageTimer.Stop();
			}

			Player.Stop();
			Player.ReleasePlayer();

			lock( AppInfo.PlayerLock )
			{
				Player.AudioSource = null;
			}
		}

		public bool DoWithPitchShift
		{
			get
			{
				return m_bDoWithPitchShift;
			}
		}

		public string SpeedLabelDescText
		{
			get
			{
				if( m_bDoWithPitchShift )
				{
					return Lang.@_( "MusicStudio.ChangeSpeedDialog.Title.ChangeTempoWithoutPitch", "Change Tempo without changing Pitch" );
				}
				else
				{
					return Lang.@_( "MusicStudio.ChangeSpeedDialog.Title.ChangeSpeedAndPitch", "Change Speed and Pitch" );
				}
			}
		}

		public string SpeedLabelText
		{
			get
			{
				if( m_bDoWithPitchShift )
				{
					return Lang.@_( "MusicStudio.ChangeSpeedDialog.TempoLabel", "Specify the Tempo you want" );
				}
				else
				{
					return Lang.@_( "MusicStudio.ChangeSpeedDialog.SpeedLabel", "Specify the Speed you want" );
				}
			}
		}

		public double SpeedFactor
		{
			get
			{
				return m_fSpeedPercentage / 100.0;
			}
		}

		public double PitchFactor
		{
			get
			{
				// Reciprocal of SpeedFactor: 200% gives 0.5 and 50% gives 2.0.
				return 100.0 / m_fSpeedPercentage;
			}
		}

		public double SpeedPercentage
		{
			get
			{
				return m_fSpeedPercentage;
			}
			set
			{
				// Stop followed by Start restarts the 300 ms preview delay, so rapid slider moves
				// cause only one rebuild.
				if( m_UpdateAudioSourceTimer != null )
				{
					m_UpdateAudioSourceTimer.Stop();
				}

				m_fSpeedPercentage = value;
				clipValue( ref m_fSpeedPercentage );

				if( m_UpdateAudioSourceTimer != null )
				{
					m_UpdateAudioSourceTimer.Start();
				}

				firePropertyChanged( "SpeedPercentage" );
				firePropertyChanged( "SpeedPercentageInput" );

				// Every accepted speed change also changes the derived duration, so bound duration
				// fields are told to refresh.
				firePropertyChanged( "NewDuration" );
			}
		}

		public double SpeedPercentageInput
		{
			get
			{
				return m_fSpeedPercentage;
			}
			set
			{
				// Each keystroke restarts the 250 ms wait, and the typed value is applied only
				// once input pauses.
				if( m_InputPercentageTimer != null )
				{
					m_InputPercentageTimer.Stop();
					m_InputPercentageTimer.Start();
				}

				m_fInputSpeedPercentage = value;
			}
		}

		public double NewDuration
		{
			get
			{
				// Duration scales inversely with speed: an old duration of 60 at 150% gives 60 /
				// 1.5 = 40.
				return m_fOldDuration / ( m_fSpeedPercentage / 100.0 );
			}
			set
			{
				// Zero or negative durations cannot be inverted into a speed, so they are treated
				// as the slowest allowed speed.
				if( value <= 0 )
				{
					SpeedPercentage = MinSpeedPercentage;
					return;
				}
				// Inverse of the getter: a wanted duration of 40 from 60 gives 60 / 40 · 100 =
				// 150%, which SpeedPercentage then clips to the allowed range.
				SpeedPercentage = m_fOldDuration / value * 100.0;
			}
		}

		public double OldDuration
		{
			get
			{
				return m_fOldDuration;
			}
		}

		/// <summary>
		/// The speed bounds reuse the pitch factor limits, scaled to percent.
		/// </summary>
		public double MinSpeedPercentage
		{
			get
			{
				return Constants.MIN_ALLOWED_PITCH_FACTOR * 100.0;
			}
		}

		public double MaxSpeedPercentage
		{
			get
			{
				return Constants.MAX_ALLOWED_PITCH_FACTOR * 100.0;
			}
		}

		private void m_UpdateAudioSourceTimer_Elapsed( object sender, ElapsedEventArgs e )
		{
			// Elapsed arrives on a worker thread, so the preview rebuild is posted to the
			// dispatcher.
			m_UpdateAudioSourceTimer.Stop();

			Dispatcher.BeginInvoke(
				new Action( () =>
				{
					updateAudioSource();
				}
			) );
		}

		private void m_InputPercentageTimer_Elapsed( object sender, ElapsedEventArgs e )
		{
			m_InputPercentageTimer.Stop();

			Dispatcher.BeginInvoke(
				new Action( () =>
				{
					SpeedPercentage = m_fInputSpeedPercentage;
				}
			) );
		}

		private void clipValue( ref double fValue )
		{
			// Clamps to the range from MinSpeedPercentage to MaxSpeedPercentage. A value below the
			// minimum returns early because it cannot also exceed the maximum.
			if( fValue < MinSpeedPercentage )
			{
				fValue = MinSpeedPercentage;
				return;
			}
			if( fValue > MaxSpeedPercentage )
			{
				fValue = MaxSpeedPercentage;
			}
		}

		private bool updateAudioSource()
		{
			if( m_selectedSpeed != null )
			{
				// Pushes the current factor into whichever modifier type was chosen and re-reads
				// the track duration so the modifier still covers the whole track.
				m_selectedSpeed.SpeedFactor = SpeedFactor;
				m_selectedSpeed.Duration = m_track.Duration;
			}

			// Builds a new source from the XML of the single edited track on every preview.
			AudioSource asSource = new AudioSource( TrackXmlWriter.createXmlFromTracklist( new List<Track> { m_track } ), 44100, 2, 2 );

			// update file
			lock( AppInfo.PlayerLock )
			{
				// Stopping and swapping under AppInfo.PlayerLock keeps this from interleaving with
				// Unloaded or other code holding that lock.
				Player.Stop();
				Player.AudioSource = asSource;
			}

			return true;
		}
	}
}
