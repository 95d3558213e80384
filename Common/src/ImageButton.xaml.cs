/*
 * An image button with normal, hover and click images that raises Click when pressed and Pressed
 * when a press is released over it. The normal image also sets the control's size. The mouse
 * handlers start storyboards kept in the control's resources, the press and release ones only when
 * a click image is set. A flag tracks whether a press began here and the pointer has not left
 * since.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Common
{
	/// <summary>
	/// ImageButton.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class ImageButton
	{
		public static readonly DependencyProperty NormalImageSourceProperty =
			DependencyProperty.Register(nameof(NormalImageSource), typeof(System.Windows.Media.ImageSource),
				typeof(ImageButton),
				new PropertyMetadata(null, OnNormalImageSourceChanged));

		public static readonly DependencyProperty HoverImageSourceProperty =
			DependencyProperty.Register(nameof(HoverImageSource), typeof(System.Windows.Media.ImageSource),
				typeof(ImageButton),
				new PropertyMetadata(null, OnHoverImageSourceChanged));

		public static readonly DependencyProperty ClickImageSourceProperty =
			DependencyProperty.Register(nameof(ClickImageSource), typeof(System.Windows.Media.ImageSource),
				typeof(ImageButton),
				new PropertyMetadata(null, OnClickImageSourceChanged));

		/// <summary>
		/// Set by a press and cleared only by leaving the control; MouseUp reads it to decide
		/// whether Pressed fires.
		/// </summary>
		private bool m_bMouseDown;
		public event EventHandler Click;
		public event EventHandler Pressed;

		/// <summary>
		/// A null image changes nothing, neither size nor displayed image. Otherwise a 32 by 24
		/// image sizes the control to 32 by 24 before it is shown, and the show step is skipped
		/// when the image element is null.
		/// </summary>
		public static void OnNormalImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var imageButton = (ImageButton)d;
			var imageSource = (System.Windows.Media.ImageSource)e.NewValue;
			if (imageSource == null)
				return;

			imageButton.Width = imageSource.Width;
			imageButton.Height = imageSource.Height;

			if (imageButton.NormalImage == null)
				return;

			imageButton.NormalImage.Source = imageSource;
		}

		public static void OnClickImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var imageButton = (ImageButton)d;
			imageButton.ClickImage.Source = (System.Windows.Media.ImageSource)e.NewValue;
		}

		public static void OnHoverImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var imageButton = (ImageButton)d;
			imageButton.HoverImage.Source = (System.Windows.Media.ImageSource)e.NewValue;
		}

		public ImageButton()
		{
			InitializeComponent();
		}

		public System.Windows.Media.ImageSource ClickImageSource
		{
			get => (System.Windows.Media.ImageSource)GetValue(ClickImageSourceProperty);
			set => SetValue(ClickImageSourceProperty, value);
		}

		public System.Windows.Media.ImageSource NormalImageSource
		{
			get => (System.Windows.Media.ImageSource)GetValue(NormalImageSourceProperty);
			set => SetValue(NormalImageSourceProperty, value);
		}

		public System.Windows.Media.ImageSource HoverImageSource
		{
			get => (System.Windows.Media.ImageSource)GetValue(HoverImageSourceProperty);
			set => SetValue(HoverImageSourceProperty, value);
		}

		private void UserControl_MouseEnter(object sender, MouseEventArgs e)
		{
			if (!IsEnabled)
				return;

			BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseEnterStoryboard"]);
		}

		/// <summary>
		/// Leaving clears the press flag, so releasing after dragging back in does not raise
		/// Pressed unless a new press occurs. It also runs the release storyboard when a click
		/// image exists.
		/// </summary>
		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!IsEnabled)
				return;

			m_bMouseDown = false;
			BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseLeaveStoryboard"]);
			if (ClickImageSource != null)
				BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseUpStoryboard"]);
		}

		/// <summary>
		/// Click fires at press time, and handling the event keeps it from bubbling to parents.
		/// </summary>
		private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (!IsEnabled)
				return;

			m_bMouseDown = true;

			if (ClickImageSource != null)
				BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseDownStoryboard"]);

			Click?.Invoke(this, EventArgs.Empty);

			e.Handled = true;
		}

		/// <summary>
		/// Pressed needs both the flag and a subscriber, and the flag is not cleared here.
		/// </summary>
		private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (!IsEnabled)
				return;

			if (ClickImageSource != null)
				BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseUpStoryboard"]);

			if (m_bMouseDown && Pressed != null)
				Pressed(this, EventArgs.Empty);

			e.Handled = true;
		}
	}
}
