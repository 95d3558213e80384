/*
 * Signatures for the wizard's help event, which carries a topic, and its abort event, which
 * carries the current page.
 */
namespace Common.Wizard
{
	namespace Delegates
	{
		public delegate void HelpClickHandler(object sender, string sHelpTopic);
		public delegate void AbortClickHandler(object sender, IWizardPage currentPage);
	}
}
