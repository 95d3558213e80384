/*
 * Defines a wizard page that links to its neighbours through Next and Prev. It can refuse to be
 * left, and it exposes enter, entered and leave hooks, each taking a nextPage flag, plus a
 * read-only help topic.
 */
using System;
using System.Windows.Controls;


namespace Common
{
    public interface IWizardPage
    {
        IWizardPage Next { get; set; }
        IWizardPage Prev { get; set; }
        Boolean CanLeavePage(Boolean nextPage);
        void OnEnter(Boolean nextPage);
        void OnEntered(Boolean nextPage);
        void OnLeave(Boolean nextPage);

        string HelpTopic { get;  }
    }
}
