using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace MusicStudio.Dialogs
{
	/// <summary>
	/// Interaction logic for ProgressWindow.xaml
	/// </summary>
	public partial class ProgressWindow : ChromelessWindow
	{
		#region  Text Property

		/// <summary>
		/// DependencyProperty for the Text property.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ProgressWindow), new FrameworkPropertyMetadata((object)"Please wait...", new PropertyChangedCallback(OnTextChanged)));

		/// <summary>
		/// A callback method that handles changes to the property.
		/// </summary>
		public static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{ //invoked after the property's value has been changed.
			((ProgressWindow)d).Text = (string)e.NewValue;
		}

		/// <summary>
		/// Gets or sets the desc of this dialog.
		/// </summary>
		/// <value>The desc displayed in this dialog.</value>
		[System.ComponentModel.Description("Gets or sets the text in the progress window.")]
		[System.ComponentModel.Category("Layout")]
		public string Text
		{
			get	{ return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		#endregion

		#region  IsIndeterminate Property

		/// <summary>
		/// DependencyProperty for the IsIndeterminate property.
		/// </summary>
		public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressWindow), new FrameworkPropertyMetadata((object)false, new PropertyChangedCallback(OnIsIndeterminateChanged)));

		/// <summary>
		/// A callback method that handles changes to the property.
		/// </summary>
		public static void OnIsIndeterminateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{ //invoked after the property's value has been changed.
			((ProgressWindow)d).IsIndeterminate = (bool)e.NewValue;
		}

		/// <summary>
		/// Gets or sets the indeterminated mode of the progress bar
		/// </summary>
		[System.ComponentModel.Description("Gets or sets the progress bar indeterminated or not.")]
		[System.ComponentModel.Category("Layout")]
		public bool IsIndeterminate
		{
			get { return (bool)GetValue(IsIndeterminateProperty); }
			set
			{
				SetValue(IsIndeterminateProperty, value);

				// The bar is set here as well as in the dependency property, because the XAML
				// binds nothing to IsIndeterminate.
				progressBar.IsIndeterminate = value;
			}
		}

		#endregion

		#region HasHoverEffect Property

		/// <summary>
		/// DependencyProperty for the HasHoverEffect property.
		/// </summary>
		public static readonly DependencyProperty HasHoverEffectProperty =
			DependencyProperty.Register("HasHoverEffect", typeof(bool),
				typeof(ProgressWindow),
				new FrameworkPropertyMetadata((object)true, new PropertyChangedCallback(OnHasHoverEffectChanged)));

		/// <summary>
		/// A callback method that handles changes to the HasHoverEffect property.
		/// </summary>
		public static void OnHasHoverEffectChanged(DependencyObject d,
			DependencyPropertyChangedEventArgs e)
		{ //invoked after the property's value has been changed.
			ProgressWindow pw = (ProgressWindow)d;

			pw.HasHoverEffect = (bool)e.NewValue;

			// The "Click to abort" tooltip is turned off together with the hover effect, so a
			// window without the effect does not offer to abort.
			ToolTipService.SetIsEnabled(pw, (bool)e.NewValue);
		}

		/// <summary>
		/// Enables or disables the effect that is displayed when hovering mouse over the window.
		/// </summary>
		[System.ComponentModel.Description("Enables or disables the hover effect animation of the progress window.")]
		[System.ComponentModel.Category("Layout")]
		public bool HasHoverEffect
		{
			get	{ return (bool)GetValue(HasHoverEffectProperty); }
			set	{ SetValue(HasHoverEffectProperty, value); }
		}

		#endregion

		#region Constructor

		public ProgressWindow(Window owner)
		{
			InitializeComponent();

			Init(); //base class

			// The window is fixed in place and shows a hand cursor, because clicking anywhere on
			// it is the abort action.
			this.Resizable      = false;
			this.Moveable = false;
			this.Cursor         = System.Windows.Input.Cursors.Hand;
			this.Owner          = owner;
		}

		private void chromelessWindow_MouseEnter(object sender, MouseEventArgs e)
		{
			// Only the fade-in checks the flag. The fade-out always runs, which takes
			// DescriptionBox back to full opacity.
			if (!HasHoverEffect)
				return;

			BeginStoryboard((Storyboard)Resources["abortFadeIn"]);
		}

		#endregion

		#region Public Events

		/// <summary>
		/// Occurs when the window is clicked with the mouse.
		/// </summary>
		public event EventHandler AbortClick;

		#endregion

		#region HandleEvents

		private void chromelessWindow_MouseLeave(object sender, MouseEventArgs e)
		{
			BeginStoryboard((Storyboard)Resources["abortFadeOut"]);
		}

		private void chromelessWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Every mouse button raises AbortClick, including a right click. With no subscriber, a
			// click does nothing.
			if (AbortClick != null)
				AbortClick(this, EventArgs.Empty);
		}

		#endregion

		public double Maximum
		{
			get
			{
				return progressBar.Maximum;
			}
			set
			{
				progressBar.Maximum = value;
			}
		}

		public double Progress
		{
			get
			{
				return progressBar.Value;
			}
			set
			{
				progressBar.Value = value;
			}
		}

		/// <summary>
		/// show the window
		/// </summary>
		public void ShowWindow()
		{
			// Opacity is forced to 0 before the fade-in starts so the window never flashes fully
			// opaque for one frame when Show() makes it visible.
			this.chromelessWindow.Opacity = 0;
			this.BeginStoryboard((Storyboard)Resources["fadeInWindow"]);
			this.Show();
		}

		public void HideWindow()
		{
			Storyboard sb = (Storyboard)Resources["fadeOutWindow"];
			// The shared storyboard resource is cloned so the Completed handler is attached to
			// this copy only; attaching it to the resource would add one more close handler every
			// time the window is hidden.
			sb = sb.Clone();
			sb.Completed += delegate(object s, EventArgs e)
			{
				// Runs only after the 0.3 second fade-out has finished, so the window is closed
				// once it is already invisible.
				this.Hide();
				this.Close();
			};
			this.BeginStoryboard(sb);
		}
	}
}
