/*
 * A check box row for one output file-name format. The label shows the format text, and the check
 * box content shows the name that format produces for the current track. Setting Track refreshes
 * that preview, and checking the box is re-raised as this control's own Checked event with the
 * control as sender.
 */
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Classes;
using MusicStudio.Interfaces;

namespace MusicStudio
{
	public partial class FormatControl : IOutputFormatControl
	{
		private MusicTrack track;

		public event RoutedEventHandler Checked;

		private string format = "";

		public FormatControl(string format)
			: base()
		{
			InitializeComponent();
			this.format = format;

			FormatCheckBox.Checked += FormatCheckBox_Checked;
			FormatLabel.Content = format;

			updatePreview();
		}

		/// <summary>
		/// Only checking is forwarded. Unchecking the box raises nothing.
		/// </summary>
		void FormatCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (Checked != null)
				Checked(this, e);
		}

		private void updatePreview()
		{
			if (track != null)
			{
				FormatCheckBox.Content = FilenameGenerator.Generate(track, format);
			}
			else
			{
				FormatCheckBox.Content = "";
			}
		}

		public bool IsChecked
		{
			get
			{
				// An indeterminate (null) check box reads as false.
				return FormatCheckBox.IsChecked ?? false;
			}
			set
			{
				FormatCheckBox.IsChecked = value;
			}
		}


		public string OutputFormat
		{
			get { return format; }
		}

		public MusicTrack Track
		{
			get
			{
				return track;
			}
			set
			{
				track = value;
				updatePreview();
			}
		}
	}
}
