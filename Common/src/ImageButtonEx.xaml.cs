using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Common
{
	/// <summary>
	/// Kontrolle mit MouseOver-, MouseDown-Images und skalierbaren NinePatches
	/// </summary>
	public partial class ImageButtonEx : UserControl
	{
		/// <summary>
		/// One logger shared by all instances; it records exceptions from text measurement.
		/// </summary>
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// liefert oder setzt den Clickimage
		/// </summary>
		public System.Windows.Media.Imaging.BitmapSource ClickImageSource
		{
			get { return (System.Windows.Media.Imaging.BitmapSource)GetValue(ClickImageSourceProperty); }
			set { SetValue(ClickImageSourceProperty, value); }
		}

		/// <summary>
		/// liefert oder setzt Normalen Image
		/// </summary>
		public System.Windows.Media.Imaging.BitmapSource NormalImageSource
		{
			get { return (System.Windows.Media.Imaging.BitmapSource)GetValue(NormalImageSourceProperty); }
			set { SetValue(NormalImageSourceProperty, value); }
		}

		/// <summary>
		/// liefert oder setzt HoverImage
		/// </summary>
		public System.Windows.Media.Imaging.BitmapSource HoverImageSource
		{
			get { return (System.Windows.Media.Imaging.BitmapSource)GetValue(HoverImageSourceProperty); }
			set { SetValue(HoverImageSourceProperty, value); }
		}

		/// <summary>
		/// liefert oder setzt die Textfarbe
		/// </summary>
		public System.Windows.Media.Color TextColor
		{
			get { return (System.Windows.Media.Color)GetValue(TextColorProperty); }
			set { SetValue(TextColorProperty, value); }
		}

		/// <summary>
		/// liefert oder setzt den Button-Content
		/// </summary>
		public object Content
		{
			get { return GetValue(ContentProperty); }
			set { SetValue(ContentProperty, value); }
		}

		/// <summary>
		/// liefert oder setzt den Rahmen um den Text herum (in dem nicht gewabbert wird)
		/// die Mitte des Bildes wird innerhalb dieses Rahmens nur soweit gewabbert wie es für den Text benötigt wird
		/// </summary>
		public Thickness TextBorder
		{
			get { return (Thickness)GetValue(TextBorderProperty); }
			set { SetValue(TextBorderProperty, value); }
		}

		/// <summary>
		/// Mouse ist über dem Button
		/// </summary>
		private void UserControl_MouseEnter(object sender, MouseEventArgs e)
		{
			if (!IsEnabled)
				return;
			// Hover only fades the HoverImage layer in; NormalImage stays underneath, so with no
			// hover image set the button just shows the normal artwork.
			BeginStoryboard((Storyboard)Resources["MouseEnterStoryboard"]);
		}

		/// <summary>
		/// Mouse ist nicht mehr über dem Button
		/// </summary>
		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!IsEnabled)
				return;
			// Leaving the control cancels a pending press, so releasing the button outside it does
			// not raise Pressed.
			m_bMouseDown = false;
			BeginStoryboard((Storyboard)Resources["MouseLeaveStoryboard"]);
			// The click layer is only faded when a click image exists; without one its opacity
			// stays 0.
			if (ClickImageSource != null)
				BeginStoryboard((Storyboard)Resources["MouseUpStoryboard"]);
		}

		/// <summary>
		/// Maustaste auf dem Button gedrückt
		/// </summary>
		private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (!IsEnabled)
				return;
			m_bMouseDown = true;
			if (ClickImageSource != null)
				BeginStoryboard((Storyboard)Resources["MouseDownStoryboard"]);
			// Click fires on mouse down, before release; Pressed fires later on mouse up, and only
			// if the press started on this control.
			if (Click != null)
				Click(this, System.EventArgs.Empty);
			// Marking the event handled stops the press from bubbling to parent elements.
			e.Handled = true;
		}

		/// <summary>
		/// Maustaste auf dem Button losgelassen
		/// </summary>
		private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (!IsEnabled)
				return;
			if (ClickImageSource != null)
				BeginStoryboard((Storyboard)Resources["MouseUpStoryboard"]);
			// Pressed needs a matching MouseDown on this control; a button released here after a
			// press elsewhere does not raise it.
			if (m_bMouseDown)
				if (Pressed != null)
					Pressed(this, System.EventArgs.Empty);
			e.Handled = true;
		}

		/// <summary>
		/// is called if ImageSize or TextSize has changed
		/// </summary>
		/// <param name="button"></param>
		private static void HandleUpdateSize(ImageButtonEx button)
		{
			// The image layers may still be null if a property callback runs before
			// InitializeComponent has created the named parts.
			if (button.NormalImage != null)
				button.NormalImage.ScaleSizes = button.TextBorder;
			if (button.HoverImage != null)
				button.HoverImage.ScaleSizes = button.TextBorder;
			if (button.ClickImage != null)
				button.ClickImage.ScaleSizes = button.TextBorder;
			// Width is the larger of the artwork's natural width and the measured caption plus
			// left and right borders, so the button never shrinks below its image. Example: image
			// 80 wide, text 60, borders 5 and 5 gives 80; text 90 gives 100.
			button.Width = System.Math.Max(button.m_sImageSourceSize.Width, button.m_sTextSize.Width + button.TextBorder.Left + button.TextBorder.Right);
			// Height follows the same rule as width, using the top and bottom borders.
			button.Height = System.Math.Max(button.m_sImageSourceSize.Height, button.m_sTextSize.Height + button.TextBorder.Top + button.TextBorder.Bottom);
		}

		/// <summary>
		/// is called if TextBorder has changed
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		public static void OnTextBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ImageButtonEx button = (ImageButtonEx)d;
			HandleUpdateSize(button);
		}

		/// <summary>
		/// is called if FontSize has changed
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		public static void OnFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ImageButtonEx button = (ImageButtonEx)d;
			button.Label.FontSize = (double)e.NewValue;
			// Text must be measured again before sizing because a new font size changes the
			// caption size.
			MeasureText(button);
			HandleUpdateSize(button);
		}

		/// <summary>
		/// measure text
		/// </summary>
		/// <param name="button"></param>
		public static void MeasureText(ImageButtonEx button)
		{
			try
			{
				// Arial is used as the fallback face when the label's font family cannot supply a
				// glyph.
				Typeface tf = new Typeface(button.Label.FontFamily, button.Label.FontStyle, button.Label.FontWeight, button.Label.FontStretch, new System.Windows.Media.FontFamily("Arial"));
				if (button.Content != null)
				{

					string text = button.Content.ToString();
					if (text != null)
					{
						// The label's font size is multiplied by 4/3 to get the em size passed to
						// FormattedText. Example: 12 becomes 16.
						FormattedText txt = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, button.Label.FontSize * 4.0 / 3.0, new SolidColorBrush(button.TextColor), VisualTreeHelper.GetDpi(button).PixelsPerDip);
						// Ten units are added to the measured width as extra room around the
						// caption.
						button.m_sTextSize = new Size(txt.WidthIncludingTrailingWhitespace + 10, txt.Height);
					}
				}
				else
					button.m_sTextSize = new Size(0, 0);
			}
			catch (System.Exception e)
			{
				// If measuring fails, a fixed size of 100 by 25 is used so the button still gets a
				// usable layout.
				button.m_sTextSize = new Size(100, 25);
				log.Exception(e);
			}
		}

		/// <summary>
		/// is called if TextColor has changed
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		public static void OnTextColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ImageButtonEx button = (ImageButtonEx)d;
			// The brush is rebuilt from the property value, which already holds the new color when
			// this callback runs.
			button.Label.Foreground = new SolidColorBrush(button.TextColor);
		}

		/// <summary>
		/// is called if Content has changed
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		public static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ImageButtonEx button = (ImageButtonEx)d;
			object v = e.NewValue;
			button.Label.Content = v;
			if (v != null)
			{
				string text = v.ToString();
				// An empty string hides the label by opacity while leaving it in the layout.
				button.Label.Opacity = text != null && text.Length > 0 ? 1 : 0;
			}
			// The caption must be measured before HandleUpdateSize, which reads the stored text
			// size.
			MeasureText(button);
			HandleUpdateSize(button);
		}

		/// <summary>
		/// is called if NormalImageSource has changed
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		public static void OnNormalImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ImageButtonEx button = (ImageButtonEx)d;
			System.Windows.Media.Imaging.BitmapSource source = (System.Windows.Media.Imaging.BitmapSource)e.NewValue;
			button.NormalImage.ImageSource = source;
			// Only the normal image sets the natural size; hover and click images are stretched to
			// whatever size the button ends up with.
			button.m_sImageSourceSize = source != null ? new Size(source.Width, source.Height) : new Size(0, 0);
			HandleUpdateSize(button);
		}

		/// <summary>
		/// is called if ClickImageSource has changed
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		public static void OnClickImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ImageButtonEx button = (ImageButtonEx)d;
			button.ClickImage.ImageSource = (System.Windows.Media.Imaging.BitmapSource)e.NewValue;
		}

		/// <summary>
		/// is called if HoverSourceImage has changed
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		public static void OnHoverImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ImageButtonEx button = (ImageButtonEx)d;
			button.HoverImage.ImageSource = (System.Windows.Media.Imaging.BitmapSource)e.NewValue;
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		public ImageButtonEx()
		{
			InitializeComponent();
			// The image size starts at zero, so width and height come from the text and borders
			// until a normal image is set.
			m_sImageSourceSize = new Size(0, 0);
		}

		/// <summary>
		/// Dependency Property für Textfarbe
		/// </summary>
		public static readonly System.Windows.DependencyProperty TextColorProperty = System.Windows.DependencyProperty.Register("TextColor", typeof(System.Windows.Media.Color), typeof(ImageButtonEx),
																							new PropertyMetadata(System.Windows.Media.Color.FromRgb(0, 0, 0), new PropertyChangedCallback(OnTextColorChanged)));

		/// <summary>
		/// Button-Caption
		/// </summary>
		public static readonly System.Windows.DependencyProperty ContentProperty = System.Windows.DependencyProperty.Register("Content", typeof(object), typeof(ImageButtonEx),
																			new PropertyMetadata(null, new PropertyChangedCallback(OnContentChanged)));

		/// <summary>
		/// Dependency Property für NormalImageSource
		/// </summary>
		public static readonly System.Windows.DependencyProperty NormalImageSourceProperty = System.Windows.DependencyProperty.Register("NormalImageSource", typeof(System.Windows.Media.Imaging.BitmapSource), typeof(ImageButtonEx),
						new PropertyMetadata(null, new PropertyChangedCallback(OnNormalImageSourceChanged)));

		/// <summary>
		/// Dependency Property für HoverImageSource
		/// </summary>
		public static readonly System.Windows.DependencyProperty HoverImageSourceProperty = System.Windows.DependencyProperty.Register("HoverImageSource", typeof(System.Windows.Media.Imaging.BitmapSource), typeof(ImageButtonEx),
						new PropertyMetadata(null, new PropertyChangedCallback(OnHoverImageSourceChanged)));

		/// <summary>
		/// Dependency Property für ClickImageSource
		/// </summary>
		public static readonly System.Windows.DependencyProperty ClickImageSourceProperty = System.Windows.DependencyProperty.Register("ClickImageSource", typeof(System.Windows.Media.Imaging.BitmapSource), typeof(ImageButtonEx),
						new PropertyMetadata(null, new PropertyChangedCallback(OnClickImageSourceChanged)));

		/// <summary>
		/// Dependency Property für TextBorder
		/// </summary>
		public static readonly System.Windows.DependencyProperty TextBorderProperty = System.Windows.DependencyProperty.Register("TextBorder", typeof(System.Windows.Thickness), typeof(ImageButtonEx),
						new PropertyMetadata(new Thickness(5.0), new PropertyChangedCallback(OnTextBorderChanged)));

		/// <summary>
		/// Dependency Property für FontSize
		/// </summary>
		public static readonly System.Windows.DependencyProperty FontSizeProperty = System.Windows.DependencyProperty.Register("FontSize", typeof(double), typeof(ImageButtonEx),
						new PropertyMetadata(12.0, new PropertyChangedCallback(OnFontSizeChanged)));

		/// <summary>
		/// The stored image and text sizes are the inputs HandleUpdateSize uses.
		/// </summary>
		private System.Windows.Size m_sImageSourceSize, m_sTextSize;
		/// <summary>
		/// Set on press, cleared on leave; it decides whether mouse up raises Pressed.
		/// </summary>
		private bool m_bMouseDown;
		/// <summary>
		/// Event tritt auf, wenn Button geklickt wurde
		/// </summary>
		public event System.EventHandler Click;
		/// <summary>
		/// Event tritt auf, wenn der Button gedrückt wurde
		/// </summary>
		public event System.EventHandler Pressed;
	}
}
