/*
 * Shows the current wizard page as this control's content and moves between pages with two
 * storyboards: an out-animation on the leaving page, then an in-animation on the arriving page.
 * NextPage and PreviousPage ask the page whether it can be left, call its OnLeave and the target's
 * OnEnter, choose overridden or default storyboards, and hand off to runStoryBoard. runStoryBoard
 * swaps CurrentPage between the two animations and calls OnEntered at the end. While a transition
 * runs, IsStoryboardRunning is true and mouse presses on the leaving page are swallowed. The
 * navigation methods lock on the instance, but storyboard completion callbacks normally run later,
 * outside that lock.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace Common.Wizard
{
	/// <summary>
	/// Interaction logic for PageController.xaml
	/// </summary>
	public partial class PageController : UserControl
	{
		private static readonly ILog Log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Created once, so the same delegate instance can be removed from a page after its
		/// out-animation.
		/// </summary>
		private MouseButtonEventHandler m_previewMouseButtonEventHandler; 
		protected IWizardPage m_CurrentPage = null;
		protected Storyboard m_SbNextIn = null;
		protected Storyboard m_SbNextOut = null;
		protected Storyboard m_SbPrevIn = null;
		protected Storyboard m_SbPrevOut = null;
		/// <summary>
		/// Set when a transition starts and cleared only after the in-storyboard completes;
		/// DefaultWizard refuses navigation while it is true.
		/// </summary>
		private bool m_bIsStoryboardRunning = false;

		public delegate void PageChangedEventHandler(object sender, IWizardPage page);
		public event RoutedEventHandler FinishClick;
		public event PageChangedEventHandler PageChanged;

		public PageController()
		{
			InitializeComponent();
			this.m_previewMouseButtonEventHandler = new MouseButtonEventHandler(this.PageController_PreviewMouseDown);
			this.m_SbNextIn = base.Resources["sbNextIn"] as Storyboard;
			this.m_SbNextOut = base.Resources["sbNextOut"] as Storyboard;
			this.m_SbPrevIn = base.Resources["sbPrevIn"] as Storyboard;
			this.m_SbPrevOut = base.Resources["sbPrevOut"] as Storyboard;
		}

		public Storyboard SbNextIn
		{
			get
			{
				return m_SbNextIn;
			}
			set
			{
				m_SbNextIn = value;
			}
		}

		public Storyboard SbNextOut
		{
			get
			{
				return m_SbNextOut;
			}
			set
			{
				m_SbNextOut = value;
			}
		}

		public Storyboard SbPrevIn
		{
			get
			{
				return m_SbPrevIn;
			}
			set
			{
				m_SbPrevIn = value;
			}
		}

		public Storyboard SbPrevOut
		{
			get
			{
				return m_SbPrevOut;
			}
			set
			{
				m_SbPrevOut = value;
			}
		}

		public bool IsStoryboardRunning
		{
			get
			{
				return m_bIsStoryboardRunning;
			}
		}

		public IWizardPage CurrentPage
		{
			get
			{
				return m_CurrentPage;
			}
			set
			{
				setCurrentPage(value);
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		private void setCurrentPage(IWizardPage value)
		{
            if (value != null)
            {
                Log.Info("PageController: Switch wizardpage to " + value.GetType().FullName);
            }
            else
            {
                Log.Info("PageController: Switch wizardpage to null");
            }

			// A page assigned while none is current gets its OnEnter and transform setup here,
			// because no navigation call ran for it; pages reached by NextPage or PreviousPage
			// already had OnEnter called before the swap.
			bool firstPage = (null == m_CurrentPage);

			m_CurrentPage = value;
            // A page that is not a Control leaves this control with null content.
            this.Content = value as Control;

            if (value != null && firstPage)
            {
				// Add RenderTransform attribute for wizard pages (required for default page transitions)
				checkPageDefaultStoryboardDependencies(value);
                m_CurrentPage.OnEnter(true);
            }

            // Raised on every assignment, null included, and also for the swap inside
            // runStoryBoard, which happens before the in-animation has run.
            if (PageChanged != null)
                PageChanged(this, value);
		}
		
		/// <summary>
		/// Pages that are not a UserControl are left unchanged.
		/// </summary>
		public void checkPageDefaultStoryboardDependencies(IWizardPage page)
		{
			if (!(page is UserControl))
				return;

			UserControl control = (UserControl)page;

			// Only a page still on the identity transform gets the group, so a transform the page
			// set itself is kept. The new children start at identity values, so the page looks the
			// same until an animation drives them.
			if(control.RenderTransform.Equals(Transform.Identity))
			{
				TransformGroup g = new TransformGroup();
				
				g.Children.Add(new ScaleTransform());
				g.Children.Add(new SkewTransform());
				g.Children.Add(new RotateTransform());
				g.Children.Add(new TranslateTransform());
					
				control.RenderTransform = g;
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void NextPage()
		{
			// A page that refuses to be left stops everything: no OnLeave, no transition and no
			// FinishClick.
			if (m_CurrentPage.CanLeavePage(true))
			{
				// OnLeave runs before Next is checked, so on the last page OnLeave is called and
				// then FinishClick is raised, with no page change.
				CurrentPage.OnLeave(true);

                if (CurrentPage.Next != null)
				{
					IWizardPage nextPage = CurrentPage.Next;
					
                    // The next page is told it is being entered before any animation, while the
                    // current page is still displayed.
                    nextPage.OnEnter(true);

					// An override found on the leaving page replaces the default out-storyboard;
					// the transform group is ensured only when the default is used.
					Storyboard sbNextOut = AnnotationOverrideHandler.TryGetOverrideStoryboard(CurrentPage, false, true);
					Storyboard sbCurrentPageOut = m_SbNextOut;
					if (null != sbNextOut)
					{
						sbCurrentPageOut = sbNextOut; 
					} else
					{
						checkPageDefaultStoryboardDependencies(CurrentPage);
					}

					Storyboard sbNextIn = AnnotationOverrideHandler.TryGetOverrideStoryboard(nextPage, true, true);
					Storyboard sbNextPageIn = m_SbNextIn;
					if (null != sbNextIn)
					{
						sbNextPageIn = sbNextIn;
					} else
					{
						checkPageDefaultStoryboardDependencies(nextPage);
					}

					runStoryBoard(sbCurrentPageOut, sbNextPageIn, nextPage, true);
				} else
				{
                    if (FinishClick != null)
                        FinishClick(this, null);
				}
			}
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void PreviousPage()
		{
			// Unlike NextPage, both checks come before OnLeave, so on the first page nothing
			// beyond CanLeavePage is called.
			if (!CurrentPage.CanLeavePage(false))
                return;

		    if (CurrentPage.Prev == null)
                return;

		    IWizardPage prevPage = CurrentPage.Prev;
		    CurrentPage.OnLeave(false);
		    prevPage.OnEnter(false);

			// Same selection as in NextPage, with the backward flag so the Prev storyboards and
			// overrides apply.
			Storyboard sbPrevOut = AnnotationOverrideHandler.TryGetOverrideStoryboard(CurrentPage, false, false);
			Storyboard sbCurrentPageOut = m_SbPrevOut;
			if (null != sbPrevOut)
			{
				sbCurrentPageOut = sbPrevOut; 
			} else
			{
				checkPageDefaultStoryboardDependencies(m_CurrentPage);
			}

			Storyboard sbPrevIn = AnnotationOverrideHandler.TryGetOverrideStoryboard(prevPage, true, false);
			Storyboard sbPrevPageIn = m_SbPrevIn;
			if (null != sbPrevIn)
			{
				sbPrevPageIn = sbPrevIn;
			} else
			{
				checkPageDefaultStoryboardDependencies(prevPage);
			}

			runStoryBoard(sbCurrentPageOut, sbPrevPageIn, prevPage, false);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		private void runStoryBoard(Storyboard sbOut, Storyboard sbIn, IWizardPage page, bool nextPage)
		{
            // Completed handlers go on a per-transition copy instead of the shared storyboard, so
            // the same storyboard can be started again for later transitions.
            Storyboard sbTarget = sbOut.Clone(); 
		    IWizardPage localPage = page;
            // With a null page nothing runs and IsStoryboardRunning stays false.
            if (localPage != null)
            {
				m_bIsStoryboardRunning = true;
                EventHandler pageOutCompleted = delegate(object s, EventArgs e)
                {
					// setCurrentPage is called only when the page actually changes; the blocker is
					// first removed from the old page, where it was added when the out-animation
					// began.
					if (CurrentPage != localPage)
					{
						if (CurrentPage != null)
						{
							((Control)this.CurrentPage).PreviewMouseDown -= m_previewMouseButtonEventHandler;
						}

						CurrentPage = localPage;
					}

					// Removing the handler from the new page as well does no harm when it was
					// never added, because WPF ignores the removal of an unattached handler.
					if (CurrentPage != null)
					{
						((Control)this.CurrentPage).PreviewMouseDown -= m_previewMouseButtonEventHandler;
					}
                

                    // The in-storyboard runs on localPage, which is now this control's content.
                    Storyboard sbPageIn = sbIn.Clone();
                    EventHandler pageInCompleted = delegate(object s2, EventArgs e2)
                    {
                        // Cleared before PageChanged and OnEntered, so handlers of those may
                        // already start the next navigation.
                        m_bIsStoryboardRunning = false;

                        if (PageChanged != null)
                            PageChanged(this, CurrentPage);

                        localPage.OnEntered(nextPage);
                    };
                    
                    if (sbPageIn.Children.Count == 0)
                    {
                        pageInCompleted(sbPageIn, EventArgs.Empty);
                    }
                    else
                    {
                        sbPageIn.Completed += pageInCompleted;
                        ((Control)localPage).BeginStoryboard(sbPageIn);
                    }
                };

                // If the out-storyboard has no children, the swap runs at once; otherwise the
                // blocker goes on the leaving page just before its animation, so presses cannot
                // reach its controls. Example: two empty storyboards make the whole switch,
                // PageChanged and OnEntered included, finish synchronously inside NextPage or
                // PreviousPage.
                if (sbTarget.Children.Count == 0)
                {
                    pageOutCompleted(sbTarget, EventArgs.Empty);
                }
                else
                {
                    sbTarget.Completed += pageOutCompleted;
					((Control)this.CurrentPage).PreviewMouseDown += m_previewMouseButtonEventHandler;
                    ((Control)this.CurrentPage).BeginStoryboard(sbTarget);
                }
            }
		}

		/// <summary>
		/// This eventhandler is used to prevent user controls from being clickable (no focus) while a storyboard is running.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PageController_PreviewMouseDown(Object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}



	}
}
