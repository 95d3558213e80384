/*
 * Hosts a separate CoverEditorWindow, owned by the main window, as a wizard page and keeps that
 * window laid over the page's ControlHostElement, converting screen pixels to window units by the
 * DPI scale. The editor's own pages sit inside this single wizard page: while the editor is not on
 * its last or first page, Next and Prev return this page, and OnEnter then moves the editor
 * forward or back instead of switching pages. The window is shown on first entry or on re-entry
 * and hidden only when navigation really leaves the editor, and m_bWindowShown gates every
 * repositioning. Events raised by the hosted content for the main menu, help, page titles and
 * links are routed back to the wizard and the app. An idle-priority timer drives the window's Idle
 * work, and a 100 ms timer polls for moves and size changes while the window is visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using HRESULT = System.Int32;
using WM = System.UInt32;
using WPARAM = System.UInt32;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Peru;

using Common;
using Common.Wizard;
using MusicStudio.Interop;

namespace MusicStudio
{
    /// <summary>
    /// Interaction logic for CoverEditorPage.xaml
    /// </summary>
    public partial class CoverEditorPage : Classes.WizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #region Attributes
        /// <summary>
        /// No Interval is set, so the default of zero applies and ticks are paced only by the
        /// ApplicationIdle priority; it is stopped in OnLeave and restarted in OnEntered.
        /// </summary>
        DispatcherTimer idleTimer; // idle timer for jobs
        /// <summary>
        /// Target is read on each navigation; if the main menu page has been collected, the cast
        /// yields null.
        /// </summary>
        WeakReference m_mainMenuPage;
        /// <summary>
        /// Set only by showWindow and hideWindow; the resize timer, SizeChanged and
        /// updateWindowPosition all do nothing while it is false.
        /// </summary>
        bool m_bWindowShown = false;
        /// <summary>
        /// Raised when the hosted editor asks for the main menu, so that Next returns the main menu
        /// page and CanLeavePage skips the editor's check; cleared in OnEntered when the window has
        /// to be shown again.
        /// </summary>
        bool m_bNextPageMainMenuOverride = false;
        /// <summary>
        /// Makes OnEnter show the window on the very first entry only; later re-shows happen in
        /// OnEntered.
        /// </summary>
        bool m_bFirstStartupOfCoverEditor = true; // only relevant, if current track was loaded
        CoverEditorWindow m_Window;
        /// <summary>
        /// Set through the Prev setter and takes precedence over the editor's first-page check; it
        /// is cleared after every OnEntered, and leaving backwards while it is set hides the
        /// window.
        /// </summary>
        IWizardPage m_prevPageOverride = null;
        DispatcherTimer m_ResizeTimer; //Smoothens the resizing of the control
        /// <summary>
        /// m_lastPosition and m_lastSize are compared by the resize timer to detect change;
        /// InvalidatePositions zeros both so that the next tick repositions the window.
        /// </summary>
        Point m_lastPosition;
        Size m_lastSize;

        /// <summary>
        /// PointToScreen returns device pixels, while Window.Left and Window.Top take units of 1/96
        /// inch. At 144 DPI the scale is 1.5, so a screen x of 300 becomes Left = 200.
        /// </summary>
        double dpiX = 1.0, dpiY = 1.0;
        #endregion Attributes

        #region Construction, Loaded, Timer
        public CoverEditorPage(Window owner, IWizardPage mainMenuPage)
        {
            InitializeComponent();
            PageTitle = "";

            // Get the DPI of the first monitor of this system
            // Assume that all monitors have the same DPI like the first one
            dpiX = dpiY = (double)SystemInformation.GetMonitorDPI(0) / 96;

            // A single editor window is created per page and reused across all show and hide
            // cycles.
            m_Window = new CoverEditorWindow();
            m_Window.Owner = owner;
            // Lets the window follow the main window when the main window is dragged.
            owner.LocationChanged += new EventHandler(owner_LocationChanged);
            m_mainMenuPage = new WeakReference(mainMenuPage);
            // Keeps the window's size tied to the host element's size.
            ControlHostElement.SizeChanged += new SizeChangedEventHandler(ControlHostElement_SizeChanged);

            // binding to events of CoverEditorHwndHost
            m_Window.ContentHost.GotoMainMenu += new Classes.CoverEditorHwndHost.CoverEditorEventHandler(ContentHost_GotoMainMenu);
            m_Window.ContentHost.ShowHelpTopic += new Classes.CoverEditorHwndHost.SetStringHandler(ContentHost_ShowHelpTopic);
            // The editor names its own pages and opens its links through the page.
            m_Window.ContentHost.SetPageTitle += (sender, sText) => PageTitle = sText;
            m_Window.ContentHost.RunLinkTarget += (sender, sText) => Ash_Inet.AshInetManager.OpenWebTargetInBrowser(sText);

            // Positions the window once the page is loaded; this has no effect until showWindow
            // has set m_bWindowShown.
            Loaded += new RoutedEventHandler(CoverEditorPage_Loaded);

            // Polls position and size every 100 ms instead of repositioning on each layout pass;
            // it runs only between showWindow and hideWindow.
            this.m_ResizeTimer = new DispatcherTimer();
            this.m_ResizeTimer.Interval = TimeSpan.FromMilliseconds(100);
            this.m_ResizeTimer.Tick += new EventHandler(m_ResizeTimer_Tick);

            idleTimer = new DispatcherTimer( DispatcherPriority.ApplicationIdle );
            idleTimer.Tick += new EventHandler( idleTimer_Tick );
            idleTimer.Start();
        }

        /// <summary>
        /// Hands idle time from the WPF dispatcher to the editor window.
        /// </summary>
        void idleTimer_Tick( object sender, EventArgs e )
        {
            m_Window.Idle();
        }

        /// <summary>
        /// Stores the topic so that the page's HelpTopic follows the editor's current context, then
        /// opens the help at that topic.
        /// </summary>
        void ContentHost_ShowHelpTopic(object sender, string sText)
        {
            HelpTopic = sText;
            ((App)App.Current).ShowHelp(HelpTopic);
        }

        #region resizing

        /// <summary>
        /// Forces rebuilding the position if the window
        /// </summary>
        public void InvalidatePositions()
        {
            // Zero values make the next resize tick see a change and move the window, unless the
            // page really is at the origin with zero size.
            m_lastPosition = new Point(0, 0);
            m_lastSize = new Size(0, 0);
        }

        /// <summary>
        /// Tries to smoothen the wild movement of the window while resizing the app
        /// </summary>
        void m_ResizeTimer_Tick(object sender, EventArgs e)
        {
            // Polling is skipped while the window is hidden.
            if (m_bWindowShown)
            {
                try
                {
                    Point relativLocation = ControlHostElement.TranslatePoint(new Point(0, 0), this);
                    // PointToScreen throws InvalidOperationException when the element is not
                    // connected to a presentation source, for example during teardown; the catch
                    // below drops that tick.
                    Point location = ControlHostElement.PointToScreen(relativLocation);

                    // A move as well as a resize triggers an update. For example, a page resized
                    // from 800x600 to 801x600 at the same spot still repositions and resizes the
                    // window.
                    if (m_lastSize.Width != ActualWidth || m_lastSize.Height != ActualHeight || !m_lastPosition.Equals(location))
                    {
                        m_lastPosition = location;
                        m_lastSize.Width = ActualWidth;
                        m_lastSize.Height = ActualHeight;
                        // The window is moved before it is resized; both use the values just
                        // stored, so the next tick sees no change.
                        updateWindowPosition();

                        ResizeContent();
                    }
                }
                catch (InvalidOperationException) { }
            }
        }

        ~CoverEditorPage()
        {
            this.m_ResizeTimer.Stop();
        }
        #endregion

        void CoverEditorPage_Loaded(object sender, RoutedEventArgs e)
        {
            updateWindowPosition();
        }
        #endregion Construction, Loaded, Timer

        #region EventHandlers for CoverEditorHwndHost
        /// <summary>
        /// The override is set after hiding the window but before NextPage, because NextPage reads
        /// it through CanLeavePage and Next to pick the main menu page.
        /// </summary>
        void ContentHost_GotoMainMenu(object sender)
        {
            hideWindow();
            m_bNextPageMainMenuOverride = true;
            AppInfo.Wizard.NextPage();
        }
        #endregion EventHandlers for CoverEditorHwndHost

        #region Position and Resizing
        void owner_LocationChanged(object sender, EventArgs e)
        {
            updateWindowPosition();
        }

        /// <summary>
        /// Sizes the window to the whole page's actual size, not to the host element's size.
        /// </summary>
        internal void ResizeContent()
        {
            m_Window.Width = this.ActualWidth;
            m_Window.Height = this.ActualHeight;
        }

        void ControlHostElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_bWindowShown)
            {
                // Uses the host element's new size. This differs from ResizeContent, which uses
                // the page's size; the next resize tick applies the page size again if the two
                // differ.
                m_Window.Width = e.NewSize.Width;
                m_Window.Height = e.NewSize.Height;
                updateWindowPosition();
            }
        }

        /// <summary>
        /// Converts the host element's origin to screen pixels and divides by the DPI scale to get
        /// window coordinates; it does nothing while the window is hidden.
        /// </summary>
        private void updateWindowPosition()
        {
            if (m_bWindowShown)
            {
                try
                {
                    Point relativLocation = ControlHostElement.TranslatePoint(new Point(0, 0), this);
                    Point location = ControlHostElement.PointToScreen(relativLocation);
                    m_Window.Left = location.X/dpiX;
                    m_Window.Top = location.Y/dpiY;
                }
                catch (InvalidOperationException) { }
            }
        }
        #endregion Position and Resizing

        #region EventHandlers from WizardPage
        /// <summary>
        /// Re-entrancy guard: if CanLeavePage is called again while CanGotoNextPage is still in
        /// progress, the call refuses instead of asking the editor a second time; OnEnter also
        /// resets it.
        /// </summary>
        bool bCanGotoNextPageDialogOpen = false;

        /// <summary>
        /// Handler which is invoced before changing pages
        /// </summary>
        /// <returns></returns>
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
                return (false);
            if (bCanGotoNextPageDialogOpen)
                return (false);

            bool bProceed = true;

            // Only forward navigation asks the editor. Backward moves and the main menu exit skip
            // the check.
            if (nextPage && !m_bNextPageMainMenuOverride)
            {
                bCanGotoNextPageDialogOpen = true;
                bProceed = CoverEditor.CanGotoNextPage(); // this will show a warning popup
                bCanGotoNextPageDialogOpen = false;
            }

            // Returns true if the main menu override is set, if navigation is backward, or if the
            // editor allowed it. Forward navigation without the override while the editor says
            // false yields false.
            return ((m_bNextPageMainMenuOverride || nextPage == false) || bProceed);
        }


        /// <summary>
        /// dynamic creation of the "Next_Page" for a Page
        /// </summary>
        public override IWizardPage Next
        {
            get
            {
                // Returning this page makes the wizard re-enter the same page, and OnEnter then
                // advances the editor by one page; only the main menu override or the editor's
                // last page leads out.
                if (m_bNextPageMainMenuOverride)
                    return (IWizardPage) m_mainMenuPage.Target;
                if (CoverEditor.IsLastPage())
                    return (IWizardPage) m_mainMenuPage.Target;

                return (this);
            }
            set
            {
                // unused
            }
        }


        /// <summary>
        /// dynamic creation of the "Prev_Page" for a Page
        /// </summary>
        public override IWizardPage Prev
        {
            get
            {
                // An explicit previous page wins; otherwise the editor's first page leads back to
                // the main menu, and any other page re-enters this one so OnEnter can step the
                // editor back.
                if (m_prevPageOverride != null)
                    return (m_prevPageOverride);
                if (CoverEditor.IsFirstPage())
                    return ((IWizardPage) m_mainMenuPage.Target);

                return (this);
            }
            set
            {
                m_prevPageOverride = value;
            }
        }


        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // A visible window means the navigation stayed inside the editor, so the editor turns
            // its own page; a hidden window means a fresh entry, so the stored positions are
            // zeroed to force a reposition.
            if (m_bWindowShown)
            {
                if (nextPage)
                    CoverEditor.GotoNextPage();
                else
                    CoverEditor.GotoPrevPage();
            }
            else
            {
                // recalculate the next positioning
                InvalidatePositions();
            }
            // On first entry the window is shown here; on later entries OnEntered shows it once
            // the transition has finished.
            if (m_bFirstStartupOfCoverEditor)
            {
                showWindow();
            }
            m_bFirstStartupOfCoverEditor = false;
            // Clears the re-entrancy guard on each entry.
            bCanGotoNextPageDialogOpen = false;

            // nudge the width of the main window to force a relayout on every page enter
            AppInfo.MainWindow.Width += 1.0;
            AppInfo.MainWindow.Width -= 1.0;
        }

        /// <summary>
        /// Hides the window only when navigation really leaves the editor: backward with an
        /// overridden previous page, forward from the editor's last page, or backward from its
        /// first page. Otherwise Next or Prev returned this page and the window stays up.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);
            // Idle work pauses during the transition; OnEntered restarts it.
            idleTimer.Stop();

            if (!nextPage && (m_prevPageOverride != null))
            {
                // overriden "prev" set, hide window
                hideWindow();
            }
            else if (nextPage && CoverEditor.IsLastPage())
            {
                // hide window
                hideWindow();
            }
            else if (!nextPage && CoverEditor.IsFirstPage())
            {
                // hide window
                hideWindow();
            }
        }

        public override void OnEntered(bool nextPage)
        {
            base.OnEntered(nextPage);
            idleTimer.Start();
            // A hidden window here means the page was re-entered from elsewhere, so the main menu
            // override from the earlier exit is cleared and the window is shown again.
            if (!m_bWindowShown)
            {
                m_bNextPageMainMenuOverride = false;
                // we need to reshow the window: guess we've moved backwards
                showWindow();
            }
            // release the prev/next override refereces
            m_prevPageOverride = null;
        }

        /// <summary>
        /// A new 1 ms Storyboard is returned each time it is read, and it is tagged for all four
        /// fade transitions of this page.
        /// </summary>
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.FadeInNextPage)]
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.FadeOutNextPage)]
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.FadeOutPrevPage)]
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.FadeInPrevPage)]
        public System.Windows.Media.Animation.Storyboard TransitionOverride
        {
            get
            {
                return new System.Windows.Media.Animation.Storyboard
                {
                    Duration = TimeSpan.FromMilliseconds(1)
                };
            }
        }

        [PageButtonEnableOverride(PageButtonEnableOverride.PageButtonTypeEnum.ButtonNext)]
        public bool NextButtonEnabledOverride
        {
            get
            {
                // The Next button is disabled on the editor's last page.
                return (!CoverEditor.IsLastPage());
            }
        }
        #endregion EventHandlers from WizardPage

        #region Window visibility
        /// <summary>
        /// The resize timer starts before the window appears. The flag is set after Show, so the
        /// position updates gated on it run from the next timer tick on.
        /// </summary>
        private void showWindow()
        {
            m_ResizeTimer.Start();
            m_Window.Show();
            m_bWindowShown = true;
        }

        /// <summary>
        /// The resize timer is stopped before the flag is cleared, so polling and window visibility
        /// switch together.
        /// </summary>
        private void hideWindow()
        {
            m_ResizeTimer.Stop();
            m_Window.Hide();
            m_bWindowShown = false;
        }
        #endregion Window visibility
    }
}
