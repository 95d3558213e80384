/*
 * Lets the user pick a pitch for one track and previews it on a private copy of that track. The
 * copy gets a pitch modifier, found or added on load, whose factor tracks the chosen percentage.
 * Slider edits go straight to PitchPercentage. Typed edits wait for m_InputTimer and then feed the
 * same setter. Each accepted change clips the value and restarts m_UpdateAudioSourceTimer, whose
 * tick rebuilds the player's audio source from the copy on the UI thread. Unloading stops both
 * timers and releases the player.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MusicStudio.Dialogs;
using System.Timers;
using MusicStudio.Classes.Editor;
using System.Windows.Threading;
using MusicStudio.Interop.Classes;
using Ash_Lang2.Interop;
using MusicStudio.Classes;

namespace MusicStudio.Pages.Editor.Dialogs
{
	/// <summary>
	/// Interaction logic for ChangePitchDialog.xaml
	/// </summary>
	public partial class ChangePitchDialog : NotifyPropertyChangedDialog
	{
		/// <summary>
		/// Working copy of the caller's track, with TrackStart forced to 0. All pitch edits and
		/// previews go to this copy, never to the track passed in.
		/// </summary>
		private Track m_track;
		private TrackModifierPitch m_selectedPitch;

		/// <summary>
		/// Both timers act as one-shot debouncers: each Elapsed handler stops its own timer, so
		/// despite AutoReset a start yields at most one tick, and a restart before the interval
		/// ends pushes that tick back.
		/// </summary>
		private Timer m_UpdateAudioSourceTimer;
		private Timer m_InputTimer;
		/// <summary>
		/// Last value typed into an input field; it reaches m_fPitchValue only when m_InputTimer
		/// fires.
		/// </summary>
		private double m_fInputPitchValue;

		/// <summary>
		/// Current pitch as a percentage, where 100 means factor 1.0. It is kept within the
		/// clipValue bounds whenever it is set through PitchPercentage.
		/// </summary>
		private double m_fPitchValue;

		public ChangePitchDialog( Track track )
			: base( Constants.HelpTopic_ChangePitchDialog )
		{
			InitializeComponent();

			Owner = AppInfo.MainWindow;

			m_track = (Track)track.Clone();
			m_track.TrackStart = 0;

			m_InputTimer = new Timer( 250 );
			m_InputTimer.AutoReset = true;
			m_InputTimer.Elapsed += new ElapsedEventHandler( m_InputTimer_Elapsed );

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
			m_fPitchValue = track.PitchFactor * 100;

			DataContext = this;

			Loaded += new RoutedEventHandler( ChangePitchDialog_Loaded );
			Unloaded += new RoutedEventHandler( ChangePitchDialog_Unloaded );
		}


		~ChangePitchDialog()
		{
			if( m_InputTimer != null )
			{
				m_InputTimer.Stop();
				m_InputTimer.Dispose();
			}
			m_InputTimer = null;

			if( m_UpdateAudioSourceTimer != null )
			{
				m_UpdateAudioSourceTimer.Stop();
				m_UpdateAudioSourceTimer.Dispose();
			}
			m_UpdateAudioSourceTimer = null;
		}

		void ChangePitchDialog_Loaded( object sender, RoutedEventArgs e )
		{
			// Reuses the track's first pitch modifier or adds one spanning the whole track from
			// its source start, so updateAudioSource always has an object to write into.
			m_selectedPitch = m_track.GetFirstTrackModifierOfType<TrackModifierPitch>();
			if( m_selectedPitch == null )
			{
				m_selectedPitch = new TrackModifierPitch();
				m_selectedPitch.Duration = m_track.Duration;
				m_selectedPitch.Timestamp = m_track.SourceStartTime;
				m_track.TrackModifier.Add( m_selectedPitch );
			}
			// Replaces the value the constructor took from track.PitchFactor with the modifier's
			// own factor. Going through the setter also arms the preview timer, so the player gets
			// its first source.
			PitchPercentage = m_selectedPitch.PitchFactor * 100;
			firePropertyChanged( "SpeedLabelDescText" );
			firePropertyChanged( "SpeedLabelText" );
		}

		void ChangePitchDialog_Unloaded( object sender, RoutedEventArgs e )
		{
			// Stopping the timers before releasing the player keeps them from scheduling further
			// previews.
			if( m_UpdateAudioSourceTimer != null )
			{
				m_UpdateAudioSourceTimer.Stop();
			}

			if( m_InputTimer != null )
			{
				m_InputTimer.Stop();
			}

			Player.Stop();
			Player.ReleasePlayer();

			lock( AppInfo.PlayerLock )
			{
				Player.AudioSource = null;
			}
		}

		public double PitchFactor
		{
			get
			{
				return m_fPitchValue / 100.0;
			}
		}

		public double PitchPercentage
		{
			get
			{
				return m_fPitchValue;
			}
			set
			{
				// Stop followed by Start restarts the 300 ms interval, so a dragged slider
				// rebuilds the audio only once the value has rested.
				if( m_UpdateAudioSourceTimer != null )
				{
					m_UpdateAudioSourceTimer.Stop();
				}

				m_fPitchValue = value;
				clipValue( ref m_fPitchValue );

				if( m_UpdateAudioSourceTimer != null )
				{
					m_UpdateAudioSourceTimer.Start();
				}

				firePropertyChanged( "PitchPercentage" );
				firePropertyChanged( "PitchPercentageInput" );

				firePropertyChanged( "PitchSemitones" );
				firePropertyChanged( "PitchSemitonesInput" );
			}
		}

		public double PitchPercentageInput
		{
			get
			{
				return m_fPitchValue;
			}
			set
			{
				// Each keystroke restarts the 250 ms wait; the stored value reaches
				// PitchPercentage, and thus clipping and preview, only after typing pauses.
				if( m_InputTimer != null )
				{
					m_InputTimer.Stop();
					m_InputTimer.Start();
				}

				m_fInputPitchValue = value;
			}
		}

		public double MinPitchPercentage
		{
			get
			{
				return Constants.MIN_ALLOWED_PITCH_FACTOR * 100.0;
			}
		}

		public double MaxPitchPercentage
		{
			get
			{
				return Constants.MAX_ALLOWED_PITCH_FACTOR * 100.0;
			}
		}

		public double PitchSemitones
		{
			get
			{
				// Converts the percentage to semitones as 12·log2(factor). For example, 200% gives
				// 12, 50% gives −12 and 100% gives 0.
				return Math.Log( m_fPitchValue / 100.0, 2 ) * 12;
			}
			set
			{
				// Inverse of the getter: 12 semitones gives 2^(12/12)·100 = 200%, which the setter
				// then clips like any other percentage.
				PitchPercentage = ( Math.Pow( 2, value / 12.0 ) ) * 100.0;
			}
		}

		public double PitchSemitonesInput
		{
			get
			{
				return Math.Log( m_fPitchValue / 100.0, 2 ) * 12;
			}
			set
			{
				// Same conversion as PitchSemitones, but routed through the debounced input path
				// instead of applying at once.
				PitchPercentageInput = ( Math.Pow( 2, value / 12.0 ) ) * 100.0;
			}
		}

		public double MinPitchSemitones
		{
			get
			{
				return Math.Log( Constants.MIN_ALLOWED_PITCH_FACTOR, 2 ) * 12;
			}
		}

		public double MaxPitchSemitones
		{
			get
			{
				return Math.Log( Constants.MAX_ALLOWED_PITCH_FACTOR, 2 ) * 12;
			}
		}

		private void m_UpdateAudioSourceTimer_Elapsed( object sender, ElapsedEventArgs e )
		{
			// System.Timers.Timer raises Elapsed on a worker thread, so the rebuild is posted to
			// the dialog's dispatcher where the player control may be used.
			m_UpdateAudioSourceTimer.Stop();

			Dispatcher.BeginInvoke(
				new Action( () =>
				{
					updateAudioSource();
				}
			) );
		}

		private void m_InputTimer_Elapsed( object sender, ElapsedEventArgs e )
		{
			// Applies the pending typed value on the UI thread, where the setter's property
			// notifications and timer restart are raised.
			m_InputTimer.Stop();

			Dispatcher.BeginInvoke(
				new Action( () =>
				{
					PitchPercentage = m_fInputPitchValue;
				}
			) );
		}

		private void clipValue( ref double fValue )
		{
			// Clamps to the range from MinPitchPercentage to MaxPitchPercentage. A value below the
			// minimum returns early because it cannot also exceed the maximum.
			if( fValue < MinPitchPercentage )
			{
				fValue = MinPitchPercentage;
				return;
			}
			if( fValue > MaxPitchPercentage )
			{
				fValue = MaxPitchPercentage;
			}
		}

		private bool updateAudioSource()
		{
			if( m_selectedPitch != null )
			{
				// Refreshes the modifier's duration from the track on every update, so the
				// modifier keeps spanning the whole track.
				m_selectedPitch.PitchFactor = PitchFactor;
				m_selectedPitch.Duration = m_track.Duration;
			}

			// Serializes the one-track list to XML and builds a fresh source from it on every
			// preview update.
			AudioSource asSource = new AudioSource( TrackXmlWriter.createXmlFromTracklist( new List<Track> { m_track } ), 44100, 2, 2 );

			// update file
			lock( AppInfo.PlayerLock )
			{
				// Stop and swap run under AppInfo.PlayerLock, the lock Unloaded also takes, so
				// they do not interleave with other code holding it.
				Player.Stop();
				Player.AudioSource = asSource;
			}

			return true;
		}
	}
}
