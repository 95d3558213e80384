/*
 * Text box that accepts only signs and digits, plus the dot in Float mode, by rejecting typed text
 * that holds any other character; spaces are dropped at key level.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace MusicStudio.Controls
{
    public class NumericTextBox : TextBox
    {
        public enum Modes { Integer, Float };

        [Description("Gets or sets the mode enum of the TextBox."), Category("Layout")]
        public Modes Mode
        {
            get;
            set;
        }

        public NumericTextBox()
            : base()
        {
            Mode = Modes.Integer;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // The pattern matches any run outside the allowed set, so one bad character rejects
            // the whole input text; only the characters are checked, not where signs or dots fall.
            string regexString = @"[^\+\-0-9]+";
            if (Mode == Modes.Float)
            {
                regexString = @"[^\+\-0-9\.]+";
            }

            e.Handled = new Regex(regexString).IsMatch(e.Text);
            if (!e.Handled)
            {
                base.OnPreviewTextInput(e);
            }
        }
    }
}
