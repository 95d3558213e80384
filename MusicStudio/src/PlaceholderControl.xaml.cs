/*
 * A user control showing a placeholder text and a description in two labels, both set once in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MusicStudio
{
    public partial class PlaceholderControl : UserControl
    {
        public PlaceholderControl(string placeholder, string description)
        {
            this.InitializeComponent();

            this.LabelPlaceholder.Content = placeholder;
            this.LabelDescription.Content = description;
        }
    }
}
