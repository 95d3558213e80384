/*
 * A main menu button that shows a new marker until it is clicked, remembering that per button type
 * in the main menu sub-store of the app's value store. Setting ButtonType loads the stored flag,
 * with true as the fallback, and a click writes false back. DisplayNewMarker is recomputed
 * whenever ButtonType or Hint changes, from the DisplayNewMarkerInMainMenu feature switch, the
 * stored flag and a non-empty Hint. The button also reports itself as never checked and keeps its
 * tooltip disabled by default.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MusicStudio.Classes;
using MusicStudio.Interfaces;

using Peru;

namespace MusicStudio.Controls
{
    public class MainMenuPageButton : Button, IMainMenuPageButton
    {
        #region Dependency Properties

        [Description("Gets or sets the type enum of the button.")]
        [Category("Layout")]
        public MusicStudio.Interfaces.MainMenuPageButtonTypeEnum ButtonType
        {
            get { return (MusicStudio.Interfaces.MainMenuPageButtonTypeEnum)GetValue(ButtonTypeProperty); }
            set { SetValue(ButtonTypeProperty, value); }
        }

        public static void OnButtonTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MusicStudio.Interfaces.MainMenuPageButtonTypeEnum newValue = (MusicStudio.Interfaces.MainMenuPageButtonTypeEnum)e.NewValue;
            // UNDEFINED, the default, skips the store read and leaves the stored-flag field at its
            // initial true.
            if (newValue != MusicStudio.Interfaces.MainMenuPageButtonTypeEnum.UNDEFINED)
            {
                MainMenuPageButton ctrl = (MainMenuPageButton)d;
                // Synch with value from registry.
                using (ValueStore store = AppInfo.openSubValueStore(Constants.Registry_SubStore_MainMenu, ValueStore.Access.Read))
                {
                    // With true as the fallback, a button type with no stored entry keeps its
                    // marker.
                    ctrl.m_bDisplayNewMarkerRegistryValue = store.LoadBool(Classes.Utils.GetMainMenuButtonTypeRegistryName(newValue), true);
                }
                // Recomputes the marker now that the stored flag is known, also applying the
                // feature switch and Hint.
                ctrl.updateDisplayNewMarkerProperty();
            }
        }

        public static readonly DependencyProperty ButtonTypeProperty =
        DependencyProperty.Register(nameof(ButtonType), typeof(MusicStudio.Interfaces.MainMenuPageButtonTypeEnum), typeof(MainMenuPageButton),
            new FrameworkPropertyMetadata(MusicStudio.Interfaces.MainMenuPageButtonTypeEnum.UNDEFINED, OnButtonTypeChanged));

        /// <summary>
        /// Always reports false and discards any assigned value, so the button never reads as
        /// checked.
        /// </summary>
        public Nullable<bool> IsChecked
        {
            get
            {
                return new Nullable<bool>(false);
            }
            set
            {
                // Do nothing.
            }
        }

        [Description("Gets or sets the background image of the button sets to the main window when becomes active.")]
        [Category("Appearance")]
        public System.Windows.Media.ImageSource MainWindowBackground
        {
            get { return (ImageSource)GetValue(MainWindowBackgroundProperty); }
            set { SetValue(MainWindowBackgroundProperty, value); }
        }
        public static readonly DependencyProperty MainWindowBackgroundProperty =
        DependencyProperty.Register(nameof(MainWindowBackground), typeof(ImageSource), typeof(MainMenuPageButton),
            new PropertyMetadata(null));

        [Description("Gets or sets the icon of the button.")]
        [Category("Appearance")]
        public System.Windows.Media.ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(ImageSource), typeof(MainMenuPageButton),
            new PropertyMetadata(null));

        [Description("Disables the normal tooltip or not.")]
        [Category("Layout")]
        public bool DisableTooltipWindow
        {
            get { return (bool)GetValue(DisableTooltipWindowProperty); }
            set { SetValue(DisableTooltipWindowProperty, value); }
        }

        public static void OnDisableTooltipWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (null != d)
            {
                // The flag is inverted: true disables the tooltip service for this element and
                // false enables it.
                ToolTipService.SetIsEnabled(d, !(bool)e.NewValue);
            }
        }
        public static readonly DependencyProperty DisableTooltipWindowProperty =
        DependencyProperty.Register(nameof(DisableTooltipWindow), typeof(bool), typeof(MainMenuPageButton),
            new FrameworkPropertyMetadata(true, OnDisableTooltipWindowChanged));

        /// <summary>
        /// Forwards the interface's ToolTip to the element's own ToolTip, so both refer to the same
        /// value.
        /// </summary>
        object IMainMenuPageButton.ToolTip { 
            get => ToolTip; 
            set => ToolTip = value; 
        } 

        #endregion

        /// <summary>
        /// Holds the stored new-marker flag for this ButtonType; it stays true until a ButtonType
        /// change loads a stored value.
        /// </summary>
        protected bool m_bDisplayNewMarkerRegistryValue = true;

        public MainMenuPageButton()
        {
            // A default value never raises OnDisableTooltipWindowChanged, so the tooltip is
            // disabled here to match DisableTooltipWindow's default of true.
            ToolTipService.SetIsEnabled(this, false);
        }

        #region Regular Button overrides

        /// <summary>
        /// When the stored flag is still true, writes false for this ButtonType with write access
        /// and hides the marker immediately, before the normal click handling in base.OnClick runs.
        /// </summary>
        protected override void OnClick()
        {
            if (m_bDisplayNewMarkerRegistryValue)
            {
                using (ValueStore store = AppInfo.openSubValueStore(Constants.Registry_SubStore_MainMenu, ValueStore.Access.Write))
                {
                    store.StoreBool(Classes.Utils.GetMainMenuButtonTypeRegistryName(ButtonType), false);
                }
                DisplayNewMarker = false;
            }
            base.OnClick();
        }

        #endregion

        #region Dependency properties

        [Description("Gets or sets the Tooltip text for the new-marker of the button.")]
        [Category("Appearance")]
        public string Hint
        {
            get { return (string)GetValue(HintProperty); }
            set { SetValue(HintProperty, value); }
        }

        public static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MainMenuPageButton ctrl = ((MainMenuPageButton)d);
            ctrl.updateDisplayNewMarkerProperty();
        }

        public static readonly DependencyProperty HintProperty =
        DependencyProperty.Register(nameof(Hint), typeof(string), typeof(MainMenuPageButton),
            new FrameworkPropertyMetadata(string.Empty, OnHintChanged));

        [Description("Gets or sets whether the new-marker of the button should be displayed or not.")]
        [Category("Appearance")]
        public bool DisplayNewMarker
        {
            get { return (bool)GetValue(DisplayNewMarkerProperty); }
            set { SetValue(DisplayNewMarkerProperty, value); }
        }
        /// <summary>
        /// Defaults to true until updateDisplayNewMarkerProperty or a click sets it.
        /// </summary>
        public static readonly DependencyProperty DisplayNewMarkerProperty =
        DependencyProperty.Register(nameof(DisplayNewMarker), typeof(bool), typeof(MainMenuPageButton),
            new UIPropertyMetadata(true));

        protected void updateDisplayNewMarkerProperty()
        {
            // All three must hold: for example, with the feature on and the stored flag true, an
            // empty Hint still gives false.
            DisplayNewMarker = AppInfo.Features.DisplayNewMarkerInMainMenu && (m_bDisplayNewMarkerRegistryValue && (!string.IsNullOrEmpty(Hint)));
        }

        #endregion

    }
}
