/*
 * A main-menu toggle button that clicks itself when the pointer rests on it, and shows a "new"
 * marker until it is clicked by hand. Entering an unchecked button starts a 300 ms timer, and
 * leaving or clicking stops it. When the timer elapses, the click runs on the UI thread with a
 * flag set, so the marker is kept. Whether the marker shows is recomputed from a feature switch, a
 * per-button-type flag read from the main-menu value store when ButtonType is set, and a non-empty
 * Hint. A manual click writes false for that flag and hides the marker.
 */
using MusicStudio.Interfaces;
using Peru;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Utils = MusicStudio.Classes.Utils;

namespace MusicStudio.Controls
{
    public class MainMenuPageToggleButton : LockedToggleButton, IMainMenuPageButton
    {
        #region Properties

        /// <summary>
        /// Determines the ICON IMg
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(MainMenuPageToggleButton));

        /// <summary>
        /// Determines the Background IMg of the MainWindow (needed for the OSD)
        /// </summary>
        public static readonly DependencyProperty MainWindowBackgroundProperty =
            DependencyProperty.Register("MainWindowBackground", typeof(ImageSource), typeof(MainMenuPageToggleButton));

        /// <summary>
        /// Determines the type of the button
        /// </summary>
        public static readonly DependencyProperty ButtonTypeProperty =
            DependencyProperty.Register("ButtonType", typeof(MainMenuPageButtonTypeEnum),
                typeof(MainMenuPageToggleButton),
                new FrameworkPropertyMetadata(MainMenuPageButtonTypeEnum.UNDEFINED, OnButtonTypeChanged));

        /// <summary>
        /// Raised from OnMouseEnter; while it has any subscriber, it replaces the hover timer, so
        /// entering the button starts no automatic click.
        /// </summary>
        public event MouseEventHandler OnToggleButtonEntered;

        /// <summary>
        /// Determines the Tooltip-Text for the new-marker
        /// </summary>
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.Register("Hint", typeof(string), typeof(MainMenuPageToggleButton),
                new FrameworkPropertyMetadata("", OnHintChanged));

        /// <summary>
        /// Determines whether the new-marker (typically a unread-message count) should be displayed or not.
        /// </summary>
        public static readonly DependencyProperty DisplayNewMarkerProperty =
            DependencyProperty.Register("DisplayNewMarker", typeof (bool), typeof (MainMenuPageToggleButton), new UIPropertyMetadata(true));

        /// <summary>
        /// Hover timer: started on mouse enter, and stopped on leave, on click or in its own
        /// Elapsed handler, so it fires at most once for each start.
        /// </summary>
        private System.Timers.Timer m_clickTimer;
        /// <summary>
        /// True only while a timer-triggered OnClick runs, which lets OnClick tell an automatic
        /// click from a real one.
        /// </summary>
        protected bool m_bTimerTriggeredClick;

        [Description("Gets or sets the type enum of the button."), Category("Layout")]
        public MainMenuPageButtonTypeEnum ButtonType
        {
            get { return (MainMenuPageButtonTypeEnum)GetValue(ButtonTypeProperty); }
            set { SetValue(ButtonTypeProperty, value); }
        }

        /// <summary>
        /// UNDEFINED is the default and is skipped; any other type loads that type's stored flag,
        /// defaulting to true when nothing is stored, and then recomputes DisplayNewMarker.
        /// </summary>
        public static void OnButtonTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MainMenuPageButtonTypeEnum newType = (MainMenuPageButtonTypeEnum)e.NewValue;
            if (newType != MainMenuPageButtonTypeEnum.UNDEFINED)
            {
                var btn = (MainMenuPageToggleButton)d;

                using (var registryStore = AppInfo.openSubValueStore(Constants.Registry_SubStore_MainMenu, ValueStore.Access.Read))
                {
                    btn.m_bDisplayNewMarkerRegistryValue = registryStore.LoadBool(Utils.GetMainMenuButtonTypeRegistryName(newType), true);
                }

                btn.updateDisplayNewMarkerProperty();
            }
        }

        /// <summary>
        /// Gets or sets the Background IMg of the MainWindow (needed for the OSD)
        /// </summary>
        public ImageSource MainWindowBackground
        {
            get { return (ImageSource)GetValue(MainWindowBackgroundProperty); }
            set { SetValue(MainWindowBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Icon IMg 
        /// </summary>
        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }


        /// <summary>
        /// Cached per-type marker flag: loaded from the store when ButtonType changes, or set
        /// through UpdateNewMarkerVisibility.
        /// </summary>
        protected bool m_bDisplayNewMarkerRegistryValue = true;

        #endregion

        #region Construction

        public MainMenuPageToggleButton()
            : base()
        {
            // Tooltips are disabled for this button, so a ToolTip set through IMainMenuPageButton
            // is not shown by the tooltip service on hover.
            ToolTipService.SetIsEnabled(this, false);

            // AutoReset would repeat the tick every 300 ms, but the Elapsed handler stops the
            // timer before it does anything else.
            m_clickTimer = new System.Timers.Timer(300);
            m_clickTimer.AutoReset = true;
            m_clickTimer.Elapsed += m_clickTimer_Elapsed;
        }

        #endregion


        #region Destruction

        ~MainMenuPageToggleButton()
        {
            if (m_clickTimer != null)
            {
                m_clickTimer.Stop();
                m_clickTimer.Dispose();
            }
            m_clickTimer = null;
        }
        #endregion


        #region Events

        private void m_clickTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            m_clickTimer.Stop();
            // Elapsed runs on a thread-pool thread, so the click is marshalled to the UI
            // dispatcher; the flag is set around OnClick so that a hover click does not clear the
            // new-marker.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                m_bTimerTriggeredClick = true;
                OnClick();
                m_bTimerTriggeredClick = false;
            }));
        }

        #endregion


        #region Eventhandling

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (OnToggleButtonEntered != null)
            {
                OnToggleButtonEntered(this, e);
                return;
            }

            if (m_clickTimer != null)
            {
                //If this button is "Pressed", don't activate the Timer anymore, since we could safely remove the mouse without a page-change
                if (IsChecked != true)
                {
                    m_clickTimer.Start();
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (m_clickTimer != null)
            {
                // Leaving before the 300 ms have passed cancels the pending automatic click.
                m_clickTimer.Stop();
            }

            base.OnMouseLeave(e);
        }

        protected override void OnClick()
        {
            if (m_clickTimer != null)
            {
                // Stops the timer so that a hover ending in a real click does not also schedule an
                // automatic one.
                m_clickTimer.Stop();
            }

            if (!m_bTimerTriggeredClick)
            {
                // The stored false is what OnButtonTypeChanged reads back the next time this type
                // is set, so the marker then stays hidden.
                if (m_bDisplayNewMarkerRegistryValue)
                {
                    //If someone pressed this button, we don't need to display the "New"-Marker anymore
                    using (var registryStore = AppInfo.openSubValueStore(Constants.Registry_SubStore_MainMenu, ValueStore.Access.Write))
                    {
                        registryStore.StoreBool(Utils.GetMainMenuButtonTypeRegistryName(ButtonType), false);
                    }

                    DisplayNewMarker = false;
                }
            }

            base.OnClick();
        }

        #endregion


        #region Hint

        /// <summary>
        /// Gets or sets the Tooltip text for the new-marker
        /// </summary>
        [Description("Gets or sets the Tooltip text for the new-marker of the button."), Category("Appearance")]
        public string Hint
        {
            get { return (string)GetValue(HintProperty); }
            set { SetValue(HintProperty, value); }
        }

        /// <summary>
        /// Any Hint change recomputes the marker, because an empty Hint hides it.
        /// </summary>
        public static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var btn = (MainMenuPageToggleButton)d;
            btn.updateDisplayNewMarkerProperty();
        }

        #endregion


        #region DisplayNewMarker

        /// <summary>
        /// Gets or sets the whether the new-marker (typically a unread-message count) should be displayed or not.
        /// </summary>
        [Description("Gets or sets whether the new-marker of the button should be displayed or not."), Category("Appearance")]
        public bool DisplayNewMarker
        {
            get { return (bool)GetValue(DisplayNewMarkerProperty); }
            set { SetValue(DisplayNewMarkerProperty, value); }
        }

        #region IMainMenuPageButton Members

        /// <summary>
        /// These explicit interface members forward to the inherited IsChecked and ToolTip, so
        /// callers holding only IMainMenuPageButton can check the button and set its tooltip.
        /// </summary>
        bool? IMainMenuPageButton.IsChecked
        {
            get
            {
                return this.IsChecked;
            }
            set
            {
                this.IsChecked = value;
            }
        }

        object IMainMenuPageButton.ToolTip
        {
            get
            {
                return this.ToolTip;
            }
            set
            {
                this.ToolTip = value;
            }
        }

        #endregion

        protected void updateDisplayNewMarkerProperty()
        {
            // Example: with the feature on, the stored flag true and Hint "3 new", the result is
            // true; an empty Hint gives false even with the flag set. Until ButtonType or Hint
            // changes, DisplayNewMarker keeps its default of true.
            DisplayNewMarker = AppInfo.Features.DisplayNewMarkerInMainMenu && m_bDisplayNewMarkerRegistryValue && !string.IsNullOrEmpty(Hint);
        }

        /// <summary>
        /// Sets the cached flag without writing to the value store, then applies the same
        /// three-part rule as updateDisplayNewMarkerProperty.
        /// </summary>
        public void UpdateNewMarkerVisibility(bool bShouldBeVisible)
        {
            m_bDisplayNewMarkerRegistryValue = bShouldBeVisible;
            DisplayNewMarker = AppInfo.Features.DisplayNewMarkerInMainMenu && m_bDisplayNewMarkerRegistryValue && !string.IsNullOrEmpty(Hint);
        }

        #endregion
    }
}
