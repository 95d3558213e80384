/*
 * Defines a wizard host. It raises help, abort and finish events, holds the current page and moves
 * to the next or previous page. It can show or hide its navigation control and its title, with or
 * without animation, and exposes both as settable properties.
 */
using System.Windows.Controls;
using Common.Wizard.Delegates;
using System.Windows;

namespace Common.Wizard.Interfaces
{
    public interface IWizard
    {
        event HelpClickHandler HelpClick;
        event AbortClickHandler AbortClick;
        event RoutedEventHandler FinishClick;

        IWizardPage CurrentPage { get; set; }
        void NextPage();
        void PreviousPage();
        void HideNavigationControl(bool animate);
        void ShowNavigationControl(bool animate);
        void HideTitle(bool animate);
        void ShowTitle(bool animate);

        ContentControl Title { get; set; }
        INavigationControl NavigationControl { get; set; }
    }
}
