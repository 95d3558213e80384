using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace MusicStudio.Controls {
	/// <summary>
	/// Base of a UserControl, which depends on the visibility of the control.
	/// It invokes the virtual OnVisibilityChanged method when the visibility of
	/// the control has been changed.
	/// </summary>
	public class VisibilityDependentUserControl : ShortcutUserControl {
		#region Protected methods
		/// <summary>
		/// Virtual Method which is called when the visibility of the user control has been changed.
		/// </summary>
		/// <param name="oldValue">Old visibility value of the user control. If true, it was visible. If false, it was hidden / collapsed.</param>
		/// <param name="newValue">New visibility value of the user control. If true, it is visible. If false, it is hidden / collapsed.</param>
		protected virtual void OnVisibilityChanged(bool oldValue, bool newValue) { }
		#endregion

		#region Overrided Control methods
		/// <summary>
		/// Called when a dependency property of the control has been changed.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged(e);

			// Matched by name so any property called IsVisible triggers it; IsVisible also
			// reflects whether the parents are visible, not only this control's Visibility.
			if (e.Property.Name == "IsVisible")
				OnVisibilityChanged((bool)e.OldValue, (bool)e.NewValue);

		}
		#endregion
	}
}
