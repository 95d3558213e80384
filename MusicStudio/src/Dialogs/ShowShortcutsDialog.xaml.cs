/*
 * Lists keyboard shortcuts in a dialog without an abort button or a blurred main window. The
 * constructor copies the given bindings into the observable Shortcuts collection, which the XAML
 * reaches through DataContext set to the dialog itself. After rendering, the dialog centers itself
 * on its owner when its size is known. TestShortcutListModel supplies a fixed set of three sample
 * bindings with the same Shortcuts shape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Dialogs
{
	/// <summary>
	/// Interaction logic for ShowShortcutsDialog.xaml
	/// </summary>
	public partial class ShowShortcutsDialog : BaseDialog
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		
		public ObservableCollection<Common.ChromelessShortCutWindow.ShortCutBinding> Shortcuts { get; } = new ObservableCollection<Common.ChromelessShortCutWindow.ShortCutBinding>();

		#region Construction and Initialization

		/// <param name="owner">The owning window</param>
		/// <param name="aShortcutList">The shortcut list</param>
		public ShowShortcutsDialog(Window owner, IEnumerable<Common.ChromelessShortCutWindow.ShortCutBinding> aShortcutList)
		{
			InitializeComponent();

			this.Owner = owner;

			this.ShowAbortButton = false;
			this.BlurMainWindow = false;

			this.DataContext = this;

			Shortcuts.Clear(); 

			// The list is iterated once and its items copied, so later changes to the source list
			// do not reach the dialog; a null list throws here.
			foreach (var scb in aShortcutList)
			{
				Shortcuts.Add(scb);
			}
		}

		private void ShowShortcutDlg_ContentRendered(object sender, EventArgs e)
		{
			// Width or Height is NaN when the window is auto-sized, and centering is skipped in
			// that case.
			if (this.Owner != null && !double.IsNaN(this.Width) && !double.IsNaN(this.Height))
				this.CenterOnParent(this.Owner);
		}

		#endregion

	}

    public class TestShortcutListModel
    {
	    public ObservableCollection<Common.ChromelessShortCutWindow.ShortCutBinding> Shortcuts { get; } = new ObservableCollection<Common.ChromelessShortCutWindow.ShortCutBinding>();

		public TestShortcutListModel()
        {
			// Sample entries: a long description with all three modifiers, a null description with
			// a custom display string, and a gesture using the Windows modifier.
			Shortcuts.Add(new Common.ChromelessShortCutWindow.ShortCutBinding(this, "Command1", "Bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla bla", new KeyGesture(Key.Z, ModifierKeys.Control|ModifierKeys.Shift | ModifierKeys.Alt, ""), null));
			Shortcuts.Add(new Common.ChromelessShortCutWindow.ShortCutBinding(this, "Command2", null, new KeyGesture(Key.Delete, ModifierKeys.None, "My Key name"), null));
			Shortcuts.Add(new Common.ChromelessShortCutWindow.ShortCutBinding(this, "Command3", "I do not want you to know... ;)", new KeyGesture(Key.NumPad0, ModifierKeys.Control | ModifierKeys.Windows), null));
		}
    }
}
