/*
 * Shows a block of log text in a dialog without an abort button or a blurred main window, and lets
 * the user save the text to a file. The Save button is not in the markup; it is created once the
 * content has rendered and placed either in the base dialog's bottom panel or, when that panel is
 * absent, in the third row of the layout grid. Saving writes exactly the text shown in
 * LogTextBlock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Dialogs
{
	/// <summary>
	/// Interaction logic for ShowLogDialog.xaml
	/// </summary>
	public partial class ShowLogDialog : BaseDialog
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		#region Construction and Initialization

		/// <param name="owner">The owning window</param>
		/// <param name="sLogText">The log text</param>
		public ShowLogDialog(Window owner, string sLogText)
		{
			InitializeComponent();

			this.Owner = owner;

			this.ShowAbortButton = false;
			this.BlurMainWindow = false;

			this.LogTextBlock.Text = sLogText;
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			// Show the SaveFileDialog
			SaveFileDialog saveFileDlg = new SaveFileDialog();

			// The save dialog uses Windows Forms rather than WPF.
			saveFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

			// The "u" format contains colons, which are not allowed in Windows file names, so they
			// become hyphens; a time part hh:mm:ss becomes hh-mm-ss.
			saveFileDlg.FileName = Codeman.ApplicationName + " - Log - " + DateTime.Now.ToString("u").Replace(":", "-");
			saveFileDlg.DefaultExt = ".txt";
			saveFileDlg.Filter = "Log File (.txt)|*.txt";

			if (saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string filename = saveFileDlg.FileName;

				// Write failures are logged and reported to the user instead of propagating out of
				// the click handler.
				try
				{
					using (System.IO.StreamWriter sw = System.IO.File.CreateText(filename))
					{
						sw.Write(this.LogTextBlock.Text);
					}
				}
				catch (System.Exception ex)
				{
					log.Info("Error writing log file");
					log.Exception(ex);
					
					string sError = Ash_Lang2.Interop.Lang.@_("MusicStudio.ShowLogDialog.CouldNotSaveLogFileError", "Could not write the log file. The system reported the error:\n%ERROR_MESSAGE%");

					// The localized message carries a %ERROR_MESSAGE% placeholder that is filled
					// with the exception text.
					sError = sError.Replace("%ERROR_MESSAGE%", ex.Message);

					MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, Ash_Lang2.Interop.Lang.@_("MusicStudio.Messages.Information.Caption", "Information"), sError, false);
				}
			}
		}

		#endregion

		#region Button Click Events

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			System.Windows.Controls.Button btn = new System.Windows.Controls.Button();
			btn.Content = Ash_Lang2.Interop.Lang.@_("MusicStudio.Dialogs.ShowLog.ButtonLabel.SaveLog", "Save");
			
			btn.Click += SaveButton_Click;

			btn.Style = (Style)System.Windows.Application.Current.Resources["MusicStudio.Style.Button"];

			// m_BottomPanel comes from the base dialog; without it the button is placed in grid
			// row 2 directly.
			if (this.m_BottomPanel != null)
				this.m_BottomPanel.Children.Add(btn);
			else
			{
				btn.SetValue(Grid.RowProperty, 2);
				this.LayoutRoot.Children.Add(btn);
			}
		}

		#endregion
	}
}
