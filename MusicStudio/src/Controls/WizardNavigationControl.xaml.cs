/*
 * Wizard navigation bar that implements INavigationControl by mapping its properties onto the
 * named buttons from the XAML and turning their clicks into the interface's events. Next is shown
 * or hidden rather than enabled or disabled, while Back, Help and Home are enabled or disabled.
 * The abort flag is read from and written to AppInfo instead of any button. Null or empty button
 * texts fall back to default labels, and a shortcuts button opens a modal dialog listing the main
 * window's shortcuts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Common;
using Common.Wizard;
using Common.Wizard.Delegates;
using Microsoft.Win32;

namespace MusicStudio.Controls {
	/// <summary>
	/// Interaction logic for WizardNavigationControl.xaml
	/// </summary>
	public partial class WizardNavigationControl : UserControl, INavigationControl {
		public event RoutedEventHandler AbortClick;
		public event HelpClickHandler HelpClick;
		public event RoutedEventHandler NextClick;
		public event RoutedEventHandler PrevClick;

		public bool NextButtonEnabled {
			get {
				// Hidden rather than Collapsed, so the button keeps its layout space while
				// invisible.
				return this.NextButton.Visibility == Visibility.Visible;
			}
			set {
				this.NextButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
			}
		}
		public string NextButtonText {
			get {
				return (string)this.NextButton.Content;
			}
			set {
				// Null or empty text restores the default "Next" label instead of leaving the
				// button blank.
				if (string.IsNullOrEmpty(value))
					this.NextButton.Content = Ash_Lang2.Interop.Lang._("MusicStudio.WizardNavigation.Next", "Next");
				else
					this.NextButton.Content = value;
			}
		}

		public bool PreviousButtonEnabled {
			get {
				return this.PrevButton.IsEnabled;
			}
			set {
				this.PrevButton.IsEnabled = value;
			}
		}

		public bool HelpButtonEnabled {
			get {
				return this.HelpButton.IsEnabled;
			}
			set {
				this.HelpButton.IsEnabled = value;
			}
		}

		public bool HomeButtonEnabled {
			get {
				return this.HomeButton.IsEnabled;
			}
			set {
				this.HomeButton.IsEnabled = value;
			}
		}

		public bool AbortButtonEnabled {
			get {
				// Stored in AppInfo, not on this control's HomeButton; HomeButtonEnabled sets that
				// button separately.
				return AppInfo.IsHomeButtonEnabled;
			}
			set {
				AppInfo.IsHomeButtonEnabled = value;
			}
		}

		public string PreviousButtonText {
			get {
				return (string)this.PrevButton.Content;
			}
			set {
				if (string.IsNullOrEmpty(value))
					this.PrevButton.Content = Ash_Lang2.Interop.Lang._("MusicStudio.WizardNavigation.Back", "Back");
				else
					this.PrevButton.Content = value;
			}
		}

		public string HelpTopic { get; set; }

		Visibility INavigationControl.Visibility {
			get {
				return Visibility;
			}
			set {
				Visibility = value;
			}
		}

		public WizardNavigationControl() {
			InitializeComponent();
			_ = Ash_Lang2.Interop.Lang._("MusicStudio.WizardNavigationControl.CurrentPageProgress", "Page %CURRENTPAGE% of %MAXPAGE%");
		}

		private void HomeButton_Click(object sender, RoutedEventArgs e) {
			DoClickAbort(this);
		}

		private void HelpButton_Click(object sender, RoutedEventArgs e) {
			DoClickHelp(this);
		}

		public void DoClickHelp(object sender) {
			// Passes HelpTopic, which is null until a caller assigns it.
			HelpClick?.Invoke(sender, HelpTopic);
		}

		public void DoClickAbort(object sender) {
			AbortClick?.Invoke(this, null);
		}

		private void PrevButton_Click(object sender, RoutedEventArgs e) {
			// Marked handled in every case, so the click does not bubble to ancestors even when no
			// event is raised.
			if (PrevButton.IsEnabled)
				PrevClick?.Invoke(this, null);
			e.Handled = true;
		}

		private void NextButton_Click(object sender, RoutedEventArgs e) {
			if (NextButton.IsEnabled)
				NextClick?.Invoke(this, null);
			e.Handled = true;
		}

		private void OnButtonMouseEnter(object sender, MouseEventArgs e) {
			(sender as FrameworkElement).BeginStoryboard(this.Resources["ButtonMouseEnter"] as Storyboard);
		}

		private void OnButtonMouseLeave(object sender, MouseEventArgs e) {
			(sender as FrameworkElement).BeginStoryboard(this.Resources["ButtonMouseLeave"] as Storyboard);
		}

		private void ShortcutsButton_Click(object sender, RoutedEventArgs e) {
			// Without a main window no dialog is opened and the click is ignored.
			MainWindow hostingWindow = AppInfo.MainWindow;
			if (hostingWindow is null)
				return;

			MusicStudio.Dialogs.ShowShortcutsDialog dialog = new MusicStudio.Dialogs.ShowShortcutsDialog(hostingWindow,
				hostingWindow.GetShortCuts());
			dialog.HandleShowModal();
		}
	}
}
