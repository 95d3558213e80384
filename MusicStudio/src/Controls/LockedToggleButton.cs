/*
 * A toggle button that a click can check but never uncheck; a null IsChecked counts as unchecked.
 */
using System.Windows.Controls.Primitives;

namespace MusicStudio.Controls
{
    public class LockedToggleButton : ToggleButton
    {
        public LockedToggleButton() { }

        protected override void OnToggle()
        {
            if (!IsChecked.GetValueOrDefault())
            {
                base.OnToggle();
            }
        }
    }
}
