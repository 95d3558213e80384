/*
 * A toggle button for list items whose click never flips its own checked state, so IsChecked
 * changes only when code or a binding sets it. It shows a hand cursor and carries two image
 * properties, NormalIcon and CheckedIcon, both null by default, which this class itself does not
 * read.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MusicStudio.Classes;

namespace MusicStudio.Controls
{
    public class ListToggleButton : ToggleButton
    {
        public ListToggleButton()
        {
            Cursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Leaving this empty skips ToggleButton's own state change, while the Click event and
        /// command handling still run in the base OnClick.
        /// </summary>
        protected override void OnToggle()
        {
            // List item buttons should not be changeable.
        }

        #region Dependency Properties

        [Description("Gets or sets the normal icon of the button.")]
        [Category("Layout")]
        public System.Windows.Media.ImageSource NormalIcon
        {
            get { return (ImageSource)GetValue(NormalIconProperty); }
            set { SetValue(NormalIconProperty, value); }
        }

        public static readonly DependencyProperty NormalIconProperty =
        DependencyProperty.Register(nameof(NormalIcon), typeof(ImageSource), typeof(ListToggleButton),
            new PropertyMetadata(null));

        [Description("Gets or sets the checked icon of the button.")]
        [Category("Layout")]
        public System.Windows.Media.ImageSource CheckedIcon
        {
            get { return (ImageSource)GetValue(CheckedIconProperty); }
            set { SetValue(CheckedIconProperty, value); }
        }

        public static readonly DependencyProperty CheckedIconProperty =
        DependencyProperty.Register(nameof(CheckedIcon), typeof(ImageSource), typeof(ListToggleButton),
            new PropertyMetadata(null));
        #endregion
    }
}
