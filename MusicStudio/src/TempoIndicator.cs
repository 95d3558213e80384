/*
 * Control whose opacity blinks in time with Bpm while it is visible and stays at zero otherwise. A
 * change to Bpm or to visibility rebuilds the animation, so the blink restarts at the new tempo or
 * stops.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using MusicStudio.Classes;

namespace MusicStudio
{
	namespace Controls
	{
		public class TempoIndicator : VisibilityDependentUserControl
		{
			public static readonly DependencyProperty BpmProperty = DependencyProperty.Register( "Bpm", typeof(double), typeof(TempoIndicator), 
				new PropertyMetadata( 0.0, new PropertyChangedCallback( OnBpmChanged) ) );
			[Description("Gets or sets the blinking speed in seconds (0.0 = no blinking)."), Category("Layout")]
			public double Bpm { get { return( (double)GetValue(BpmProperty));} set { SetValue( BpmProperty, value);}}
			private static void OnBpmChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) 
			{
				// A set that leaves the value unchanged is ignored, so the running blink does not
				// restart.
				if( Utils.IsDoubleEqual( (double)args.OldValue, (double)args.NewValue, double.Epsilon)) return;
				(sender as TempoIndicator).updateStoryboard((sender as TempoIndicator).IsVisible);
			}

			public TempoIndicator()
			{
				this.Opacity = 0.0;
			}

			protected override void OnVisibilityChanged( bool oldValue, bool newValue)
			{
				base.OnVisibilityChanged( oldValue, newValue);
				updateStoryboard( newValue);
			}

			private DoubleAnimation m_blinkAnimation;
			private object m_blinkLock = new object();
			
			private void updateStoryboard( bool bIsVisible)
			{
				if( bIsVisible && Bpm > 0)
				{
					lock(m_blinkLock)
					{
						// One beat lasts 60/Bpm seconds, and each half of it is a fade in or a
						// fade out. For example, Bpm 120 gives 0.5 s per beat and 0.25 s per fade,
						// which is one full blink per beat.
						double dSecs = 60.0 / Bpm;

						QuinticEase ease = new QuinticEase();
						ease.EasingMode = EasingMode.EaseIn;

						m_blinkAnimation = new DoubleAnimation( 0.0, 1.0, new Duration( TimeSpan.FromSeconds( dSecs/2.0)) );
						m_blinkAnimation.EasingFunction = ease;
						m_blinkAnimation.AutoReverse = true;
						m_blinkAnimation.RepeatBehavior = RepeatBehavior.Forever;

						this.Opacity = 0.0;
						this.BeginAnimation( UserControl.OpacityProperty, m_blinkAnimation, HandoffBehavior.SnapshotAndReplace);
					}
				}
				else if( m_blinkAnimation != null)
				{
					lock(m_blinkLock)
					{
						m_blinkAnimation = null;
						this.Opacity = 0.0;
						// Passing null removes the running animation, so the local Opacity of 0
						// applies again.
						this.BeginAnimation( UserControl.OpacityProperty, null, HandoffBehavior.SnapshotAndReplace);
					}
				}
			}
		}
	}
}
