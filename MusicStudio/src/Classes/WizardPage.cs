/*
 * Base class for wizard pages. It applies the shared wizard-page style, exposes a bindable
 * PageTitle and forwards page events to the current project when one exists. Derived pages are
 * driven through CanLeavePage, OnEnter, OnEntered and OnLeave. Shortcuts are set up in OnEntered
 * and removed in OnLeave, and OnEnter clears GoBackToMainPageWithoutWarning.
 */
using Common;
using MusicStudio.Controls;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Interop;
using System.Windows;

namespace MusicStudio.Classes
{
	public class WizardPage : ShortcutUserControl, IMusicStudioWizardPage
	{
		// Using a DependencyProperty as the backing store for PageTitle.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty PageTitleProperty =
			DependencyProperty.Register("PageTitle", typeof(string), typeof(WizardPage), new PropertyMetadata(GetDefaultPageTitle()));

		public WizardPage()
			: base()
		{
			// The resource style is applied only when no style was set, so a style set before
			// construction is kept. A missing resource key leaves Style null.
			if (this.Style == null) this.Style = (Style)Application.Current.Resources["MusicStudio.Style.WizardPage"];
		}

		public string PageTitle
		{
			get { return (string)GetValue(PageTitleProperty); }
			set { SetValue(PageTitleProperty, value); }
		}

		/// <summary>
		/// Gives PageTitle's default value: placeholder text in the designer, an empty string at
		/// run time. It is evaluated once, when the property is registered.
		/// </summary>
		protected static string GetDefaultPageTitle()
		{
			if (AppInfo.IsDesignMode)
				return "Current page title";

			return "";
		}

		public bool GoBackToMainPageWithoutWarning { get; set; }
		public bool IsGoingToMainPage { get; set; }
		public virtual string HelpTopic { get; set; }
		public virtual IWizardPage Next { get; set; }
		public virtual IWizardPage Prev { get; set; }

		/// <summary>
		/// Only a backward move to a MainMenuPage asks for confirmation, and the message box result
		/// decides. Every forward move, and every other backward move, is allowed. Setting
		/// GoBackToMainPageWithoutWarning skips the prompt.
		/// </summary>
		public virtual bool CanLeavePage(bool nextPage)
		{
			if (nextPage == false && this.Prev != null && this.Prev is MusicStudio.Pages.MainMenuPage)
			{
				if (this.GoBackToMainPageWithoutWarning == true)
					return true;

				return MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, MainWindow.BackToHomeMessageCaption, MainWindow.BackToHomeMessageMessage, true);
			}

			return true;
		}

		public virtual void OnEnter(bool nextPage)
		{
			MusicStudio.Interop.MusicStudio.AppAnalytics?.recordScreenView(this.GetType().Name);

			// Cleared on every entry, so a request to skip the warning applies only to the visit
			// in which it was set.
			GoBackToMainPageWithoutWarning = false;

			if (AppInfo.Project != null)
				AppInfo.Project.OnEnterPage(nextPage, this);
		}

		public virtual void OnEntered(bool nextPage)
		{
			if (AppInfo.Project != null)
				AppInfo.Project.OnEnteredPage(nextPage, this);

			InitShortCuts();
		}

		public virtual void OnLeave(bool nextPage)
		{
			if (AppInfo.Project != null)
				AppInfo.Project.OnLeavePage(nextPage, this);

			RemoveShortCuts();

			IsGoingToMainPage = false;
		}
	}
}
