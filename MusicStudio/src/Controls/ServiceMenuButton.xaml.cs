/*
 * Shows a service button with an in-app message badge and, on click, opens the service menu page.
 * The control is its own DataContext, so bindings read InAppMessageCount, whose setter also
 * collapses or shows the badge grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MusicStudio.Controls {
	/// <summary>
	/// Interaction logic for ServiceMenuButton.xaml
	/// </summary>
	public partial class ServiceMenuButton : NotifyPropertyChangedUserControl
	{
		private int m_inAppMessageCount;

		public ServiceMenuButton()
		{
			InitializeComponent();
			this.DataContext = this;

			InAppMessageCount = 0;
		}

		public int InAppMessageCount {
			get {
				return m_inAppMessageCount;
			}
			set {
				// Negative counts clamp to zero, so setting -3 stores 0 and hides the badge.
				if (value < 0) {
					value = 0;
				}
				if (value == 0) {
					if (InAppMessageGrid.Visibility != Visibility.Collapsed) {
						InAppMessageGrid.Visibility = Visibility.Collapsed;
					}
					}
				else if (InAppMessageGrid.Visibility != Visibility.Visible) {
					InAppMessageGrid.Visibility = Visibility.Visible;
				}
				m_inAppMessageCount = value;
				OnPropertyChanged(nameof(InAppMessageCount));
			}
		}

		private void ServiceButton_Click(object sender, RoutedEventArgs e)
		{
			// Clicks do nothing unless the wizard is showing the main page.
			if (AppInfo.Wizard.CurrentPage == AppInfo.MainPage) {
				((Pages.MainMenuPage)AppInfo.MainPage).ServiceMenuPageShow();
			}
		}
	}
}
