/*
 * Defines the navigation bar a wizard uses. It raises next, previous, abort and help click events.
 * Its properties carry the help topic, the bar's visibility, whether each button is enabled, and
 * the texts of the previous and next buttons.
 */
using System.Windows;

using Common.Wizard.Delegates;

namespace Common
{
    #region Navigation Control Interface

    public interface INavigationControl
    {
        event RoutedEventHandler NextClick;
        event RoutedEventHandler PrevClick;
        event RoutedEventHandler AbortClick;
        /// <summary>
        /// Uses HelpClickHandler instead of RoutedEventHandler, unlike the other three events.
        /// </summary>
        event HelpClickHandler HelpClick;

        string HelpTopic { get; set; }

        Visibility Visibility { get; set; }

        bool NextButtonEnabled { get; set; }
        bool PreviousButtonEnabled { get; set; }
        bool HelpButtonEnabled { get; set; }
        bool AbortButtonEnabled { get; set; }
        
        string PreviousButtonText { get; set; }
        string NextButtonText { get; set; }

    }
    #endregion
}
