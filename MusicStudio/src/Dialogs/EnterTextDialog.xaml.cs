/*
 * Shows a modal prompt with a title, a label and one text box. Subscribers of OnValidateInputText
 * can check and rewrite the entry before a non-aborted close is allowed. InputText then returns
 * the accepted text, or an empty string when the dialog did not end with a positive Result.
 */
using System.Windows.Controls;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// A settings dialog containig one textbox with some additional label.
    /// </summary>
    public partial class EnterTextDialog : BaseDialog
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The handler may replace inputText through the ref parameter; returning false keeps the
        /// dialog open.
        /// </summary>
        public delegate bool ValidateInputTextHandler(object sender, ref string inputText);
        public event ValidateInputTextHandler OnValidateInputText;

        public EnterTextDialog(System.Windows.Window owner, string windowTitle, string inputBoxLabel, string sInitialBoxValue = "")
        {
            InitializeComponent();
            this.Owner = owner;

            CanClose += new BaseDialogCanCloseHandler(EnterTextDialog_CanClose);

            TitleLabel.Content = windowTitle;
            InputLabel.Content = inputBoxLabel;

            if (!string.IsNullOrEmpty(sInitialBoxValue))
                InputTextBox.Text = sInitialBoxValue;

            InputTextBox.Focus();
        }

        /// <summary>
        /// An aborted close is always allowed. With no validator the input is accepted. Any
        /// rewritten text is written back to the box even when validation fails, so the user sees
        /// the changed value, and on failure focus returns to the box.
        /// </summary>
        private bool EnterTextDialog_CanClose(bool bIsAborted)
        {
            if (bIsAborted)
                return true;

            string sValidatedInput = InputTextBox.Text;

            bool bIsValid = OnValidateInputText == null || OnValidateInputText(this, ref sValidatedInput);

            if (InputTextBox.Text != sValidatedInput)
                InputTextBox.Text = sValidatedInput;

            if (!bIsValid)
                InputTextBox.Focus();

            return bIsValid;
        }

        public string InputText
        {
            get
            {
                if (!Result)
                    return "";
                else
                {
                    string s = InputTextBox.Text;

                    if (s == null || s.Length < 0)
                        return "";
                    else
                        return s;
                }
            }
        }
    }
}
