/*
 * A clickable button built from an icon drawn over a background that has normal, hover and click
 * images. Changes to the icon, the border or the normal and hover backgrounds all pass through
 * HandleUpdateSize. It copies the border onto the three backgrounds and sizes the control to the
 * icon plus the border. Mouse handlers start storyboards from the control's resources, the press
 * ones only when a click image is set, and Click fires on button press.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Common
{
	/// <summary>
	/// IconImageButton.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class IconImageButton
	{
		public static readonly DependencyProperty IconImageSourceProperty =
			DependencyProperty.Register(nameof(IconImageSource), typeof(BitmapSource), typeof(IconImageButton),
				new PropertyMetadata(null, OnIconImageSourceChanged));

		public static readonly DependencyProperty NormalImageSourceProperty =
			DependencyProperty.Register(nameof(NormalImageSource), typeof(BitmapSource), typeof(IconImageButton),
				new PropertyMetadata(null, OnNormalImageSourceChanged));

		public static readonly DependencyProperty HoverImageSourceProperty =
			DependencyProperty.Register(nameof(HoverImageSource), typeof(BitmapSource), typeof(IconImageButton),
				new PropertyMetadata(null, OnHoverImageSourceChanged));

		public static readonly DependencyProperty ClickImageSourceProperty =
			DependencyProperty.Register(nameof(ClickImageSource), typeof(BitmapSource), typeof(IconImageButton),
				new PropertyMetadata(null, OnClickImageSourceChanged));

		public static readonly DependencyProperty IconBorderProperty =
			DependencyProperty.Register(nameof(IconBorder), typeof(Thickness), typeof(IconImageButton),
				new PropertyMetadata(new Thickness(4), OnIconBorderChanged));

		public event EventHandler Click;
		/// <summary>
		/// Mirror of the IconBorder value, read by HandleUpdateSize and the IconBorder getter; it
		/// starts at 4 on every side to match the registered default.
		/// </summary>
		private Thickness m_sIconBorder;
		/// <summary>
		/// Icon size, 4 by 4 until an icon is set, so an icon-less button with the default border
		/// is 4 + 4 + 4 = 12 wide and 12 high.
		/// </summary>
		private Size m_sIconSize;

		public IconImageButton()
		{
			InitializeComponent();

			m_sIconBorder = new Thickness(4);
			m_sIconSize = new Size(4, 4);
		}

		public BitmapSource IconImageSource
		{
			get => (BitmapSource)GetValue(IconImageSourceProperty);
			set => SetValue(IconImageSourceProperty, value);
		}

		public BitmapSource ClickImageSource
		{
			get => (BitmapSource)GetValue(ClickImageSourceProperty);
			set => SetValue(ClickImageSourceProperty, value);
		}

		public BitmapSource NormalImageSource
		{
			get => (BitmapSource)GetValue(NormalImageSourceProperty);
			set => SetValue(NormalImageSourceProperty, value);
		}

		public BitmapSource HoverImageSource
		{
			get => (BitmapSource)GetValue(HoverImageSourceProperty);
			set => SetValue(HoverImageSourceProperty, value);
		}

		/// <summary>
		/// The getter reads the field rather than GetValue. The setter writes the field before
		/// SetValue, so the field is current even when the value is unchanged and no change
		/// callback runs.
		/// </summary>
		public Thickness IconBorder
		{
			get => m_sIconBorder;
			set
			{
				m_sIconBorder = value;
				SetValue(IconBorderProperty, m_sIconBorder);
			}
		}

		/// <summary>
		/// With a 16 by 16 icon and a border of 4 all round, Width is 16 + 4 + 4 = 24 and Height is
		/// likewise 24; any background part that is null is skipped.
		/// </summary>
		private static void HandleUpdateSize(IconImageButton button)
		{
			if (button.NormalImage != null)
				button.NormalImage.ScaleSizes = button.m_sIconBorder;

			if (button.HoverImage != null)
				button.HoverImage.ScaleSizes = button.m_sIconBorder;

			if (button.ClickImage != null)
				button.ClickImage.ScaleSizes = button.m_sIconBorder;

			button.Width = button.m_sIconSize.Width + button.m_sIconBorder.Left + button.m_sIconBorder.Right;
			button.Height = button.m_sIconSize.Height + button.m_sIconBorder.Top + button.m_sIconBorder.Bottom;
		}

		public static void OnIconBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var iconImageButton = (IconImageButton)d;
			iconImageButton.m_sIconBorder = (Thickness)e.NewValue;

			HandleUpdateSize(iconImageButton);
		}

		/// <summary>
		/// A null icon clears the displayed icon but keeps the last icon size for layout.
		/// </summary>
		public static void OnIconImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var iconImageButton = (IconImageButton)d;
			var imageSource = (BitmapSource)e.NewValue;
			iconImageButton.IconImage.Source = imageSource;
			if (imageSource != null)
				iconImageButton.m_sIconSize = new Size(imageSource.Width, imageSource.Height);

			HandleUpdateSize(iconImageButton);
		}

		public static void OnNormalImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var iconImageButton = (IconImageButton)d;
			iconImageButton.NormalImage.ImageSource = (BitmapSource)e.NewValue;

			HandleUpdateSize(iconImageButton);
		}

		/// <summary>
		/// Unlike the other image callbacks, this one does not call HandleUpdateSize.
		/// </summary>
		public static void OnClickImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var iconImageButton = (IconImageButton)d;
			iconImageButton.ClickImage.ImageSource = (BitmapSource)e.NewValue;
		}

		public static void OnHoverImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var iconImageButton = (IconImageButton)d;
			iconImageButton.HoverImage.ImageSource = (BitmapSource)e.NewValue;

			HandleUpdateSize(iconImageButton);
		}

		private void UserControl_MouseEnter(object sender, MouseEventArgs e)
		{
			if (!IsEnabled)
				return;

			BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseEnterStoryboard"]);
		}

		/// <summary>
		/// When a click image exists, the release storyboard also runs, so leaving while pressed
		/// plays the same storyboard as a release.
		/// </summary>
		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!IsEnabled)
				return;

			BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseLeaveStoryboard"]);
			if (ClickImageSource != null)
				BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseUpStoryboard"]);
		}

		/// <summary>
		/// Click is raised on press, not on release, and marking the event handled stops it from
		/// bubbling further up the element tree.
		/// </summary>
		private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (!IsEnabled)
				return;

			if (ClickImageSource != null)
				BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseDownStoryboard"]);

			Click?.Invoke(this, EventArgs.Empty);

			e.Handled = true;
		}

		/// <summary>
		/// Only runs the release storyboard; no event is raised on release.
		/// </summary>
		private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (!IsEnabled)
				return;

			if (ClickImageSource != null)
				BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["MouseUpStoryboard"]);

			e.Handled = true;
		}
	}
}
