using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ash_Lang2.Interop;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;

namespace MusicStudio.Controls
{
	/// <summary>
	/// Interaction logic for SelectAudioInputControl.xaml
	/// </summary>
	public partial class SelectAudioInputDeviceControl : UserControl
	{
		#region Events
		/// <summary>
		/// Fired when the user wants to start the recording. Confirmation of selected file must be determined by handling the event.
		/// </summary>
		public static readonly RoutedEvent DoStartRecordingEvent = EventManager.RegisterRoutedEvent(
			"DoStartRecording", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<AudioRecordingDevice>), typeof(SelectAudioInputDeviceControl));

		/// <summary>
		/// Add/Remove DoStartRecording handler
		/// </summary>
		public event RoutedPropertyChangedEventHandler<AudioRecordingDevice> DoStartRecording {
			add { AddHandler(DoStartRecordingEvent, value); }
			remove { RemoveHandler(DoStartRecordingEvent, value); }
		}

		/// <summary>
		/// Raised to start the recording. Confirmation of saving must be determined by handling the event.
		/// </summary>
		/// <param name="oldRecordingSource">Previously selected input device</param>
		/// <param name="newRecordingSource">Audio source to record</param>
		protected void RaiseStartRecordingEvent(AudioRecordingDevice oldRecordingSource, AudioRecordingDevice newRecordingSource)
		{
			RaiseEvent(new RoutedPropertyChangedEventArgs<AudioRecordingDevice>(oldRecordingSource, newRecordingSource, DoStartRecordingEvent));
		}
		#endregion

		#region construction
		public SelectAudioInputDeviceControl()
		{
			InitializeComponent();

			if (AppInfo.IsDesignMode)
				return;

			// Only show apps if hidden by user function is actually enabled 
			if (!AppInfo.Features.EnableAppRecordingBlacklist) {
				ShowHiddenAppsGrid.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Called to update the selection after the form has been opened.
		/// </summary>
		public void updateSelection(IProject project)
		{
			PageProperties.SetProject(project);

			if (project != null) {
				// Deferred and preceded by UpdateLayout so the ListView has generated its item
				// containers; otherwise ContainerFromItem returns null.
				this.Dispatcher.BeginInvoke((Action)(() => {
					this.AudioSourceListView.UpdateLayout();

					ListViewItem item = this.AudioSourceListView.ItemContainerGenerator.ContainerFromItem(PageProperties.Project.AudioInDevice) as ListViewItem;
					if (item != null) {
						item.IsSelected = true;
						item.Focus();
					}
				}));
			}
		}
		#endregion

		/// <summary>
		/// Defines a special page context as property
		/// </summary>
		public SelectAudioInputDevicePageContext SelectAudioInputDeviceContext
		{
			get
			{
				return PageProperties;
			}
		}

		public RecordProject Project
		{
			get { return PageProperties.Project; }
		}

		public AudioRecordingDevice SelectedDevice
		{
			get { return PageProperties.Project?.AudioInDevice; }
			set { PageProperties.SelectedDevice = value; }
		}

		private void DoRecordClicked_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			AudioRecordingDevice newRecordingSource = e.Parameter as AudioRecordingDevice;
			// The old source is the project's current device, or null when no project is set.
			RaiseStartRecordingEvent(PageProperties.Project?.AudioInDevice, newRecordingSource);
		}

		private void ShowHideClicked_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			AudioRecordingApp newRecordingSource = e.Parameter as AudioRecordingApp;

			// Return if there's no application or project or hide/restore functionality is disabled
			if (newRecordingSource == null || PageProperties.Project == null || !AppInfo.Features.EnableAppRecordingBlacklist)
				return;

			// Restoring removes whole exclusion rules, so every app matching the same rule
			// reappears; the user confirms when more than one matches.
			if (newRecordingSource.IsHiddenByUser) {
				// Note that this may unhide other applications as well
				if (PageProperties.Project.countMatchingApps(newRecordingSource.MatchingUserExcludeRules) > 1) {
					bool bContinue = Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
							Lang._("MusicStudio.Error.AskForContinue.Caption", "Do you want to continue?"),
							Lang._("MusicStudio.SelectAudioInputControl.UnhideMultipleAppsMessage", "Multiple entries meet the same exclusion rule. All these will become visible again.")
							+ " " + Lang._("MusicStudio.Error.AskForContinue.Caption", "Do you want to continue?"),
							true);

					if (bContinue == false)
						return;
				}
				// Hiding excludes by executable name, so all apps running that file are hidden
				// together after confirmation.
				PageProperties.Project.removeUserExcludedProcesses(newRecordingSource.MatchingUserExcludeRules.ToArray(), true);
				} else {
				string message = Lang._("MusicStudio.SelectAudioInputControl.HideAllAppsMessage", "You hide all recordable apps executing the '%EXE_NAME%' file.")
					+ "\n"
					+ Lang._("MusicStudio.Error.AskForContinue.Caption", "Do you want to continue?");
				bool newState = MusicStudio.Dialogs.MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
					Lang._("MusicStudio.Error.AskForContinue.Caption", "Do you want to continue?"),
					message.Replace("%EXE_NAME%", newRecordingSource.ProcessExeName),
					true);

				if (newState)
					PageProperties.Project.addUserExcludedProcesses(new string[] { newRecordingSource.ProcessExeName });
			}
		}

		private void AudioSourceListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// OriginalSource is the clicked visual; its DataContext is the list item only when the
			// click was on an item row, so other clicks are ignored.
			AudioRecordingDevice newRecordingSource = (e.OriginalSource as FrameworkElement).DataContext as AudioRecordingDevice;
			if (newRecordingSource != null) {
				RaiseStartRecordingEvent(PageProperties.Project?.AudioInDevice, newRecordingSource);
			}
		}
	}
}
