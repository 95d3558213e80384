/*
 * Defines a Label subclass whose look comes from a default style keyed to its own type, not
 * Label's.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;

namespace MusicStudio.Controls
{
	public class EditListViewControl : Label
	{
		static EditListViewControl()
		{
			// Without this override, WPF would keep applying Label's default style and template.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(EditListViewControl), new FrameworkPropertyMetadata(typeof(EditListViewControl)));
		}
	}
}
