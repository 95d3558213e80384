/*
 * Draws a bitmap as a nine-patch: the corners keep their pixel size, the edge strips stretch along
 * one axis and the center stretches both ways. Changing ImageSource or ScaleSizes runs
 * updateGridSizesAndBitmapResource, which cuts the bitmap into nine CroppedBitmap pieces stored
 * row by row in croppedImages and then invalidates the visual. OnRender then works out target
 * rectangles from ActualWidth and ActualHeight and draws each non-null piece into its cell. The
 * piece order in the list and the rectangle order in OnRender must match. ScaleSizes gives the
 * fixed left, top, right and bottom border sizes in source pixels.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Common
{
	/// <summary>
	/// Interaction logic for NinePatchImage.xaml
	/// </summary>
	public partial class NinePatchImage : UserControl
	{
		public NinePatchImage()
		{
			this.InitializeComponent();
		}

		#region Dependency Properties
		
		/// <summary>
		/// Bitmap to slice. Setting it to null leaves croppedImages as they were, and OnRender then
		/// draws nothing.
		/// </summary>
		public BitmapSource ImageSource
		{
			get { return (BitmapSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public static readonly DependencyProperty SourceProperty =
			DependencyProperty.Register("ImageSource", typeof(BitmapSource), typeof(NinePatchImage),
				new PropertyMetadata(null, OnImageSourceChanged));


		/// <summary>
		/// Border thickness in source pixels for each side; a side larger than the bitmap is
		/// clamped to the bitmap's size.
		/// </summary>
		public Thickness ScaleSizes
		{
			get { return (Thickness)GetValue(ScaleSizesProperty); }
			set { SetValue(ScaleSizesProperty, value); }
		}

		public static readonly DependencyProperty ScaleSizesProperty =
			DependencyProperty.Register("ScaleSizes", typeof(Thickness), typeof(NinePatchImage),
				new PropertyMetadata(new Thickness(0), OnScaleSizesChanged));


		/// <summary>
		/// Rebuilds the nine pieces and forces OnRender to run again with them.
		/// </summary>
		public static void OnScaleSizesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NinePatchImage img = (NinePatchImage)d;
			img.updateGridSizesAndBitmapResource();
			img.InvalidateVisual();
		}
		
		/// <summary>
		/// Same rebuild as for ScaleSizes, because the pieces are cut from the bitmap itself.
		/// </summary>
		public static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			NinePatchImage img = (NinePatchImage)d;
			img.updateGridSizesAndBitmapResource();            
			img.InvalidateVisual();
		}
		#endregion

        /// <summary>
        /// Nine pieces in row-major order: top-left, top, top-right, left, center, right,
        /// bottom-left, bottom, bottom-right. An entry is null when its region has no width or
        /// height.
        /// </summary>
        List<ImageSource> croppedImages = new List<ImageSource>();

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc); 
            if (ImageSource == null)
                return;

			BitmapSource bitmapResource = ImageSource;
			Thickness scaleSizes = ScaleSizes;

		    if (ImageSource == null) return;

		    double imageWidth = bitmapResource.PixelWidth;
		    double imageHeight = bitmapResource.PixelHeight;

		    // Borders are clamped to the bitmap size in the same way as when cropping, so each
		    // border cell is drawn at its piece's size.
		    double imageLeftWidth = (imageWidth < scaleSizes.Left) ? imageWidth : scaleSizes.Left;
		    double imageRightWidth = (imageWidth < scaleSizes.Right) ? imageWidth : scaleSizes.Right;
		    double imageTopHeight = (imageHeight < scaleSizes.Top) ? imageHeight : scaleSizes.Top;
		    double imageBottomHeight = (imageHeight < scaleSizes.Bottom) ? imageHeight : scaleSizes.Bottom;

		    // The middle cell takes whatever space the borders leave, with at least one unit.
		    // Example: a 30x30 image with borders of 10 in a 100x50 control gives middleWidth 80
		    // and middleHeight 30, so the 10-pixel-wide center piece is stretched to 80.
		    double middleWidth = System.Math.Max(1, ActualWidth - imageLeftWidth - imageRightWidth);
		    double middleHeight = System.Math.Max(1, ActualHeight - imageTopHeight - imageBottomHeight);


			// Guidelines at the four column and four row boundaries make WPF snap those edges to
			// device pixels.
			GuidelineSet guidelineSet = new GuidelineSet();
			guidelineSet.GuidelinesX.Add(0);
			guidelineSet.GuidelinesX.Add(imageLeftWidth);
			guidelineSet.GuidelinesX.Add(imageLeftWidth + middleWidth);
			guidelineSet.GuidelinesX.Add(imageLeftWidth + middleWidth + imageRightWidth);
			guidelineSet.GuidelinesY.Add(0);
			guidelineSet.GuidelinesY.Add(imageTopHeight);
			guidelineSet.GuidelinesY.Add(imageTopHeight + middleHeight);
			guidelineSet.GuidelinesY.Add(imageTopHeight + middleHeight + imageBottomHeight);
		    dc.PushGuidelineSet(guidelineSet);

            if (croppedImages[0] != null)
                dc.DrawImage(croppedImages[0], new Rect(0, 0, imageLeftWidth, imageTopHeight));
            if (croppedImages[1] != null)
                dc.DrawImage(croppedImages[1], new Rect(imageLeftWidth, 0, middleWidth, imageTopHeight));
            if (croppedImages[2] != null)
                dc.DrawImage(croppedImages[2], new Rect(imageLeftWidth + middleWidth, 0, imageRightWidth, imageTopHeight));

            if (croppedImages[3] != null)
                dc.DrawImage(croppedImages[3], new Rect(0, imageTopHeight, imageLeftWidth, middleHeight));
            if (croppedImages[4] != null)
                dc.DrawImage(croppedImages[4], new Rect(imageLeftWidth, imageTopHeight, middleWidth, middleHeight));
            if (croppedImages[5] != null)
                dc.DrawImage(croppedImages[5], new Rect(imageLeftWidth + middleWidth, imageTopHeight, imageRightWidth, middleHeight));

            if (croppedImages[6] != null)
                dc.DrawImage(croppedImages[6], new Rect(0, imageTopHeight + middleHeight, imageLeftWidth, imageBottomHeight));
            if (croppedImages[7] != null)
                dc.DrawImage(croppedImages[7], new Rect(imageLeftWidth, imageTopHeight + middleHeight, middleWidth, imageBottomHeight));
            if (croppedImages[8] != null)
                dc.DrawImage(croppedImages[8], new Rect(imageLeftWidth + middleWidth, imageTopHeight + middleHeight, imageRightWidth, imageBottomHeight));

		    // Removes the guideline set pushed above.
		    dc.Pop();
        }

        /// <summary>
        /// Cuts the bitmap into the nine pieces. It is called from the two property change
        /// callbacks, so croppedImages gets filled once a non-null ImageSource is set.
        /// </summary>
        void updateGridSizesAndBitmapResource()
        {
            BitmapSource bitmapResource = ImageSource;
            Thickness scaleSizes = ScaleSizes;
            
            if (bitmapResource == null)
                return; 
            
            // Note that these values don't necessarily have to be correct: even if the actual values are greater than imageWidth, we're fine. 
            // That's ok because we care more about having a control that is large enough, than having such a control that doesn't get clipped. 
            int imageWidth = bitmapResource.PixelWidth;
            int imageHeight = bitmapResource.PixelHeight;

            // Values are truncated to whole pixels because Int32Rect takes integers; a border of
            // 10.7 becomes 10.
            int imageLeftWidth = (int)(imageWidth < scaleSizes.Left ? imageWidth : scaleSizes.Left);
            int imageRightWidth = (int)(imageWidth < scaleSizes.Right ? imageWidth : scaleSizes.Right); 
            int imageTopHeight = (int)(imageHeight < scaleSizes.Top ? imageHeight : scaleSizes.Top);
            int imageBottomHeight = (int)(imageHeight < scaleSizes.Bottom ? imageHeight : scaleSizes.Bottom);

            // Middle size on the source side. If left plus right exceeds the width, for example 20
            // + 20 on a 30-pixel image, this is -10 and the middle column's pieces come back null.
            int imageMiddleWidth = imageWidth - imageLeftWidth - imageRightWidth;
            int imageMiddleHeight = imageHeight - imageTopHeight - imageBottomHeight;


            croppedImages.Clear();

            croppedImages.Add( createCroppedBitmap(0, 0, imageLeftWidth, imageTopHeight));
            croppedImages.Add( createCroppedBitmap(imageLeftWidth, 0, imageMiddleWidth, imageTopHeight));
            croppedImages.Add( createCroppedBitmap(imageLeftWidth + imageMiddleWidth, 0, imageRightWidth, imageTopHeight));

            croppedImages.Add( createCroppedBitmap(0, imageTopHeight, imageLeftWidth, imageMiddleHeight));
            croppedImages.Add( createCroppedBitmap(imageLeftWidth, imageTopHeight, imageMiddleWidth, imageMiddleHeight));
            croppedImages.Add( createCroppedBitmap(imageLeftWidth + imageMiddleWidth, imageTopHeight, imageRightWidth, imageMiddleHeight));

            croppedImages.Add( createCroppedBitmap(0, imageTopHeight + imageMiddleHeight, imageLeftWidth, imageBottomHeight));
            croppedImages.Add( createCroppedBitmap(imageLeftWidth, imageTopHeight + imageMiddleHeight, imageMiddleWidth, imageBottomHeight));
            croppedImages.Add( createCroppedBitmap(imageLeftWidth + imageMiddleWidth, imageTopHeight + imageMiddleHeight, imageRightWidth, imageBottomHeight));
        }

        /// <summary>
        /// Returns null for a zero or negative size, so a border of 0 on one side just drops that
        /// row or column of pieces from drawing.
        /// </summary>
        ImageSource createCroppedBitmap(int x, int y, int w, int h)
        {
            if (w <= 0 || h <= 0)
                return null;

            CroppedBitmap result = new CroppedBitmap(
                ImageSource,
                new Int32Rect(x, y, w, h));
            
            // Without this, the images can be fuzzy because it uses different (half, I think) pixel grid after the cropping.
            result.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
            return result;
        }
	}
}
