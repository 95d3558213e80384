/*
 * Wraps a PageController inside a user control and adds a replaceable navigation bar, an optional
 * title and animated show and hide for both. Clicks on the navigation bar become NextPage and
 * PreviousPage calls on the controller, which are ignored while a transition storyboard runs. Help
 * and abort clicks are re-raised as this control's own events. Each PageChanged from the
 * controller recomputes the captions and enabled states of the navigation buttons, first from the
 * page's Next and Prev links and then from attribute overrides found on the page, and is then
 * passed on to this control's listeners. The four page storyboard properties read and write the
 * controller's own values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Ash_Lang2.Interop;

namespace Common.Wizard
{
	/// <summary>
	/// Interaktionslogik für DefaultWizard.xaml
	/// </summary>
	public partial class DefaultWizard : UserControl, Interfaces.IWizard
	{
		public DefaultWizard()
		{
			InitializeComponent();

			// An empty string makes the last page use the localized Finish caption; see
			// wizardBase_PageChanged.
			LastPageNextButtonCaption = "";

			// Assigning through the property subscribes the click events and places the control in
			// NavigationContentControl, which InitializeComponent has to have created first.
			NavigationControl = new DefaultNavigationControl();

			MainControl.Content = m_WizardBase;
			TitleControl.Content = null;

			// The controller raises PageChanged when CurrentPage is set and again after a
			// transition's in-storyboard completes, so the button refresh runs on each of these.
			m_WizardBase.FinishClick += wizardBase_FinishClick;
			m_WizardBase.PageChanged += wizardBase_PageChanged;

			// Replaceable through the public properties; HideTitle and HideNavigationControl
			// attach their Completed handler to whichever instance is set when they run.
			NavigationControlShowStoryboard = (Storyboard)Resources["showNavigationControlStoryboard"];
			NavigationControlHideStoryboard = (Storyboard)Resources["hideNavigationControlStoryboard"];

			TitleControlShowStoryboard = (Storyboard)Resources["showTitleControlStoryboard"];
			TitleControlHideStoryboard = (Storyboard)Resources["hideTitleControlStoryboard"];
		}

		public Storyboard NavigationControlShowStoryboard { get; set; }
		public Storyboard NavigationControlHideStoryboard { get; set; }
		public Storyboard TitleControlShowStoryboard { get; set; }
		public Storyboard TitleControlHideStoryboard { get; set; }
		public string LastPageNextButtonCaption { get; set; }
		/// <summary>
		/// The controller owns the current page and the transitions; this control forwards to it
		/// and mirrors its state onto the navigation bar.
		/// </summary>
		protected PageController m_WizardBase = new PageController();

		public event RoutedEventHandler FinishClick;
		public event Delegates.HelpClickHandler HelpClick;
		public event Delegates.AbortClickHandler AbortClick;
		public event PageController.PageChangedEventHandler PageChanged;

		public Storyboard SbNextIn
		{
			get
			{
				return m_WizardBase.SbNextIn;
			}
			set
			{
				m_WizardBase.SbNextIn = value;
			}
		}

		public Storyboard SbNextOut
		{
			get
			{
				return m_WizardBase.SbNextOut;
			}
			set
			{
				m_WizardBase.SbNextOut = value;
			}
		}

		public Storyboard SbPrevIn
		{
			get
			{
				return m_WizardBase.SbPrevIn;
			}
			set
			{
				m_WizardBase.SbPrevIn = value;
			}
		}

		public Storyboard SbPrevOut
		{
			get
			{
				return m_WizardBase.SbPrevOut;
			}
			set
			{
				m_WizardBase.SbPrevOut = value;
			}
		}

		/// <summary>
		/// Each button gets a default from the page's links, then an attribute override from the
		/// page if one is found. Example: on a page with Next null and no attributes, Next shows
		/// the localized Finish caption but is disabled, Previous follows Prev, and Help and Abort
		/// are enabled.
		/// </summary>
		private void wizardBase_PageChanged(object sender, IWizardPage page)
		{
			// Superseded below, where PreviousButtonEnabled is assigned again from either the
			// override or the Prev check.
			m_navigationControl.PreviousButtonEnabled = CurrentPage.Prev != null;

			if (CurrentPage.Next == null)
			{
				if (LastPageNextButtonCaption == "")
				{
					m_navigationControl.NextButtonText = Lang.@_("Common.Wizard.DefaultWizard.NextButton.Finish", "Finish");
				}
				else
				{
					m_navigationControl.NextButtonText = LastPageNextButtonCaption;
				}
			}
			else
			{
				m_navigationControl.NextButtonText = Lang.@_("Common.Wizard.DefaultWizard.NextButton.Next", "Next");
			}

			// An empty string means no override, so only a non-empty result replaces the caption
			// chosen above.
			string sNextButtonCaptionOverride = AnnotationOverrideHandler.TryGetOverrideButtonCaption(page, PageButtonCaptionOverride.PageButtonTypeEnum.ButtonNext);
			string sPrevButtonCaptionOverride = AnnotationOverrideHandler.TryGetOverrideButtonCaption(page, PageButtonCaptionOverride.PageButtonTypeEnum.ButtonPrev);
			if (sNextButtonCaptionOverride != string.Empty)
			{
				m_navigationControl.NextButtonText = sNextButtonCaptionOverride;
			}

			if (sPrevButtonCaptionOverride != string.Empty)
			{
				m_navigationControl.PreviousButtonText = sPrevButtonCaptionOverride;
			}

            // enabled is reset to true before each lookup so a value from the previous button
            // never carries over; the lookup returns whether an override exists and writes its
            // value through the ref.
            Boolean enabled = true;
            if (AnnotationOverrideHandler.TryGetOverriageButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonHelp, ref enabled))
            {
                m_navigationControl.HelpButtonEnabled = enabled;
            }
            else
            {
                m_navigationControl.HelpButtonEnabled = true;
            }

            enabled = true;
            if (AnnotationOverrideHandler.TryGetOverriageButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonNext, ref enabled))
            {
		        m_navigationControl.NextButtonEnabled = enabled;
            }
            else
            {
                m_navigationControl.NextButtonEnabled = m_WizardBase.CurrentPage.Next != null;
            }

            enabled = true;
            if (AnnotationOverrideHandler.TryGetOverriageButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonPrev, ref enabled))
            {
                m_navigationControl.PreviousButtonEnabled = enabled;
            }
            else
            {
                m_navigationControl.PreviousButtonEnabled = m_WizardBase.CurrentPage.Prev != null;
            }

            enabled = true;
            if (AnnotationOverrideHandler.TryGetOverriageButtonEnabled(page, PageButtonEnableOverride.PageButtonTypeEnum.ButtonAbort, ref enabled))
            {
                m_navigationControl.AbortButtonEnabled = enabled;
            }
            else
            {
                m_navigationControl.AbortButtonEnabled = true;
            }

			m_navigationControl.HelpTopic = m_WizardBase.CurrentPage.HelpTopic;
       
       		// Raised last so listeners see the navigation bar already updated for the new page.
       		if (PageChanged != null)
				PageChanged(this, page);
		}

		private void NavigationControl_HelpClick(object sender, string sHelpTopic)
		{
			if (HelpClick != null) HelpClick(this, sHelpTopic);
		}

		private void NavigationControl_AbortClick(object sender, RoutedEventArgs e)
		{
			// Passes the controller's current page so listeners know where the user stopped.
			if (AbortClick != null) AbortClick(this, m_WizardBase.CurrentPage);
		}

		private void wizardBase_FinishClick(object sender, RoutedEventArgs e)
		{
			// Re-raised with this control as sender and null event args.
			if (FinishClick != null) FinishClick(this, null);
		}

		private void NavigationControl_PrevClick(object sender, RoutedEventArgs e)
		{
			PreviousPage();
		}

		private void NavigationControl_NextClick(object sender, RoutedEventArgs e)
		{
			NextPage();
		}

		private INavigationControl m_navigationControl;
		private ContentControl m_title;

		public INavigationControl NavigationControl
		{
			get
			{
				return m_navigationControl;
			}
			set
			{
			    // Each assignment adds the four handlers to the new control; if the value is not a
			    // WPF Control, it is still stored and wired, but NavigationContentControl gets
			    // null content.
			    m_navigationControl = value;
				NavigationControl.NextClick += NavigationControl_NextClick;
				NavigationControl.PrevClick += NavigationControl_PrevClick;

				NavigationControl.AbortClick += NavigationControl_AbortClick;
				NavigationControl.HelpClick += NavigationControl_HelpClick;

				NavigationContentControl.Content = value as Control;
			}
		}

		public IWizardPage CurrentPage
		{
			get
			{
				return m_WizardBase.CurrentPage;
			}
			set
			{
				m_WizardBase.CurrentPage = value;
			}
		}

		public void NextPage()
		{
			// Ignoring the request during a transition keeps a second navigation from starting
			// before the running storyboards have swapped the page.
			if (m_WizardBase.IsStoryboardRunning == true)
				return;

			m_WizardBase.NextPage();
		}

		public void PreviousPage()
		{
			if (m_WizardBase.IsStoryboardRunning == true)
				return;

			m_WizardBase.PreviousPage();
		}

		public void HideTitle(bool animate)
		{
			// m_title stays null until Title is assigned, so both title methods do nothing before
			// that.
			if (m_title == null)
                return;

		    if (animate)
			{
				// The collapse waits for the hide storyboard's Completed event so the animation
				// stays visible while it plays.
				TitleControlHideStoryboard.Completed += delegate(object s, EventArgs e)
					{
						m_title.Visibility = Visibility.Collapsed;
					};
				m_title.BeginStoryboard(TitleControlHideStoryboard);
			}
			else
			{
				m_title.Visibility = Visibility.Collapsed;
			}
		}

		public void ShowTitle(bool animate)
		{
			if (m_title == null)
                return;

            // Made visible before the storyboard starts; otherwise a collapsed element would
            // animate unseen.
            m_title.Visibility = Visibility.Visible;

		    if (animate)
			{
				m_title.BeginStoryboard(TitleControlShowStoryboard);
			}
		}

		public void HideNavigationControl(bool animate)
		{
            if (m_navigationControl == null)
                return;

		    if (animate)
			{
				// As in HideTitle, collapsing waits for the storyboard so the bar stays visible
				// while it animates out.
				NavigationControlHideStoryboard.Completed += delegate(object s, EventArgs e)
				{
					m_navigationControl.Visibility = Visibility.Collapsed;
				};
                (m_navigationControl as Control).BeginStoryboard(NavigationControlHideStoryboard);
			}
			else
			{
				m_navigationControl.Visibility = Visibility.Collapsed;
			}
		}

		public void ShowNavigationControl(bool animate)
		{
		    if (m_navigationControl == null)
                return;

			m_navigationControl.Visibility = Visibility.Visible;
			if (animate)
			{
                (m_navigationControl as Control).BeginStoryboard(NavigationControlShowStoryboard);
			}
		}

		/// <summary>
		/// Setting Title both remembers the control for ShowTitle and HideTitle and displays it in
		/// TitleControl; setting null removes it and turns those methods into no-ops.
		/// </summary>
		public ContentControl Title 
		{
            get 
			{
                return m_title; 
			}
            set 
			{
                m_title = value;
                TitleControl.Content = value;
            }
		}
	}
}
