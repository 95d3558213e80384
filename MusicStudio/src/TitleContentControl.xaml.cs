/*
 * Header bar shown above wizard content, with a wizard title and its arrow, a Home button that
 * aborts the wizard, and a Feedback button. The Feedback button carries a new-marker text until it
 * is first clicked. Whether to show that marker is kept in the main-menu value store, read in the
 * constructor and set to false on click. The control is its own DataContext, so its XAML binds
 * directly to its dependency properties.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Resources;
using System.Windows.Threading;

using Ash_Lang2.Interop;
using MusicStudio;
using MusicStudio.Classes;

namespace MusicStudio
{
	namespace Controls
	{
		/// <summary>
		/// Interaction logic for TitleContentControl.xaml
		/// </summary>
		public partial class TitleContentControl : NotifyPropertyChangedUserControl
		{
			/// <summary>
			/// Binds two-way by default, and every change passes through OnWizardTitleChanged,
			/// which updates the arrow.
			/// </summary>
			public static readonly DependencyProperty WizardTitleProperty =
				DependencyProperty.Register( "WizardTitle", typeof(string), typeof(TitleContentControl), new FrameworkPropertyMetadata(
					null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, 
		  new PropertyChangedCallback( TitleContentControl.OnWizardTitleChanged)));
			public static void OnWizardTitleChanged( DependencyObject d, DependencyPropertyChangedEventArgs e)
			{
				TitleContentControl tcc = (TitleContentControl) d;
				tcc.WizardTitle = (string)e.NewValue;

				tcc.updateWizardTitleArrow();
			}
			[Description("Gets or sets the wizard title."), Category("Appearance")]
			public string WizardTitle { get { return( (string)GetValue(WizardTitleProperty));} set { SetValue( WizardTitleProperty, value);} }

			/// <summary>
			/// The arrow is collapsed for a null or empty title and visible for any other text.
			/// </summary>
			public void updateWizardTitleArrow()
			{
				if( string.IsNullOrEmpty( WizardTitle))
				{
					WizardTitleArrow.Visibility = Visibility.Collapsed;
				}
				else
				{
					WizardTitleArrow.Visibility = Visibility.Visible;
				}
			}

			public static readonly DependencyProperty IsHomeButtonEnabledProperty =
				DependencyProperty.Register( "IsHomeButtonEnabled", typeof(bool), typeof(TitleContentControl), new UIPropertyMetadata( true));
			[Description("Gets or sets the enabled state of the Home button."), Category("Layout")]
			public bool IsHomeButtonEnabled { get { return( (bool)GetValue(IsHomeButtonEnabledProperty));} set { SetValue( IsHomeButtonEnabledProperty, value);} }

			public static readonly DependencyProperty IsFeedbackButtonEnabledProperty =
				DependencyProperty.Register( "IsFeedbackButtonEnabled", typeof(bool), typeof(TitleContentControl), new FrameworkPropertyMetadata( true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
			[Description("Gets or sets the enabled state of the Feedback button."), Category("Layout")]
			public bool IsFeedbackButtonEnabled { get { return( (bool)GetValue(IsFeedbackButtonEnabledProperty));} set { SetValue( IsFeedbackButtonEnabledProperty, value);} }

			public TitleContentControl()
			{
				InitializeComponent();

				DataContext = this;

				updateWizardTitleArrow();

				using( Peru.ValueStore mainStore = AppInfo.openSubValueStore( Constants.Registry_SubStore_MainMenu, Peru.ValueStore.Access.ReadWrite))
				{
					// The entry name is built by replacing the %SETTING% placeholder with the
					// feedback button's setting name. A missing entry defaults to true, so the
					// marker shows until the user has clicked Feedback.
					updateFeedbackButtonNewMarkerVisibility( mainStore.LoadBool( Constants.Registry_DisplayNewMarker_Entry.Replace( "%SETTING%", Constants.Registry_NewMarker_FeedbackButton), true));
				}
			}

			private void updateFeedbackButtonNewMarkerVisibility( bool bVisible)
			{
				if( bVisible)
				{
					// The marker text goes into Tag, looked up by key with the English sentence as
					// the second argument, and null is stored when no marker is wanted.
					FeedbackButton.Tag = Lang._( "MusicStudio.TitleContentControl.FeedbackButton.NewMarker.MS7", "We are looking forward to your feedback.");
				}
				else
				{
					FeedbackButton.Tag = null;
				}
			}

			/// <summary>
			/// Only the Feedback button's visibility is read or set here.
			/// </summary>
			public bool ButtonsVisible
			{
				get
				{
					return FeedbackButton.Visibility == Visibility.Visible;
				}
				set
				{
					if( value)
					{
						FeedbackButton.Visibility = Visibility.Visible;
					}
					else
					{
						FeedbackButton.Visibility = Visibility.Collapsed;
					}
				}
			}

			private void HomeButton_Click(object sender, RoutedEventArgs e)
			{
				AppInfo.WizardNavigation.DoClickAbort( this);
			}

			private void FeedbackButton_Click(object sender, RoutedEventArgs e)
			{
				// The marker is saved as off before the in-memory marker is cleared, so it stays
				// hidden on later starts.
				using ( var store = AppInfo.openSubValueStore( Constants.Registry_SubStore_MainMenu, Peru.ValueStore.Access.Write))
				{
					store.StoreBool( Constants.Registry_DisplayNewMarker_Entry.Replace( "%SETTING%", Constants.Registry_NewMarker_FeedbackButton), false);
				}

				updateFeedbackButtonNewMarkerVisibility(false);

				// Opens the feedback function with a query string naming the header position and
				// the main-menu module.
				AshInetHelper.ExecuteAshInetFeedbackFunction( "x-pos=header&module=mainmenu");
			}
		}
	}
}
