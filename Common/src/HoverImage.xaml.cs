/*
 * Shows an image that switches to a hover version as the pointer enters and leaves. Two dependency
 * properties push their image sources into named image elements, with the normal image also
 * setting the control's size. The mouse handlers start storyboards kept in the control's resources
 * under fixed keys.
 */
using System.Windows;
using System.Windows.Input;

namespace Common
{
	/// <summary>
	/// HoverImage.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class HoverImage
	{
		public static readonly DependencyProperty NormalImageSourceProperty =
			DependencyProperty.Register(nameof(NormalImageSource), typeof(System.Windows.Media.ImageSource),
				typeof(HoverImage),
				new PropertyMetadata(null, OnNormalImageSourceChanged));

		public static readonly DependencyProperty HoveredImageSourceProperty =
			DependencyProperty.Register(nameof(HoveredImageSource), typeof(System.Windows.Media.ImageSource),
				typeof(HoverImage),
				new PropertyMetadata(null, OnHoveredImageSourceChanged));

		public System.Windows.Media.ImageSource NormalImageSource
		{
			get => (System.Windows.Media.ImageSource)GetValue(NormalImageSourceProperty);
			set => SetValue(NormalImageSourceProperty, value);
		}

		public System.Windows.Media.ImageSource HoveredImageSource
		{
			get => (System.Windows.Media.ImageSource)GetValue(HoveredImageSourceProperty);
			set => SetValue(HoveredImageSourceProperty, value);
		}

		/// <summary>
		/// The normal image is set even when the new value is null, which clears it, but the
		/// control is resized only for a non-null image. A 48 by 32 image makes the control 48 wide
		/// and 32 high, while clearing keeps the last size.
		/// </summary>
		public static void OnNormalImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var hoverImage = (HoverImage)d;
			var imageSource = (System.Windows.Media.ImageSource)e.NewValue;

			hoverImage.NormalImage.Source = imageSource;
			if (imageSource == null)
				return;

			hoverImage.Width = imageSource.Width;
			hoverImage.Height = imageSource.Height;
		}

		public static void OnHoveredImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var hoverImage = (HoverImage)d;
			hoverImage.HoveredImage.Source = (System.Windows.Media.ImageSource)e.NewValue;
		}

		public HoverImage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Starts the storyboard stored under this key, unless the control is disabled.
		/// </summary>
		private void UserControl_MouseEnter(object sender, MouseEventArgs e)
		{
			if (!IsEnabled)
				return;

			BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseEnterStoryboard"]);
		}

		/// <summary>
		/// Mirrors the enter handler with the leave storyboard, also skipped while disabled.
		/// </summary>
		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!IsEnabled)
				return;

			BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseLeaveStoryboard"]);
		}
	}
}
