namespace Common.Wizard
{
	/// <summary>
	/// Event signatures for the wizard. Abort carries the page that was current when the user
	/// aborted.
	/// </summary>
	public class Delegates
	{
		public delegate void HelpClickHandler(object sender, string sHelpTopic);
		public delegate void AbortClickHandler(object sender, Interfaces.IWizardPage currentPage);
	}
}
