/*
 * Converts cover images between encoded bytes, streams and WPF bitmaps, and maps image formats to
 * and from MIME types. Decoding goes through streamToBitmap, which loads the data completely,
 * shrinks it with ensureMaxBitmapSize when a size limit is given, freezes it and returns a pixel
 * copy from createRealBitmapClone that no longer depends on the stream. Encoding picks a WPF
 * encoder from the System.Drawing format GUID derived from a MIME type. The decoding, cloning,
 * encoding and MIME helpers log failures and return null, an empty array, Guid.Empty or an empty
 * string.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Controls;
using System.Drawing;


namespace MusicStudio.Classes
{
    public static class ImageHelper
    {
        static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        #region BitmapSource Handling

        /// <summary>
        /// A limit of zero or less, or an image whose longer side already fits, skips scaling.
        /// Otherwise both axes use the same factor, so the aspect ratio stays: 2000x1000 with limit
        /// 500 gives 500/2000 = 0.25 and a 500x250 result. The transformed bitmap is frozen only
        /// when the original is, and bReturnRealClone turns either result into an independent pixel
        /// copy.
        /// </summary>
        public static BitmapSource ensureMaxBitmapSize(BitmapSource orgImage, int nMaxSize, bool bReturnRealClone)
        {
			
            if (nMaxSize <= 0 || Math.Max(orgImage.PixelWidth, orgImage.PixelHeight) <= nMaxSize)
			{
				if (!bReturnRealClone)
					return orgImage;

				// We need a real copy, if not, we get problems if we write the original image
				return createRealBitmapClone(orgImage);
			}

			// now we want to decrase the size of our image
            double dScale = (double)nMaxSize / Math.Max(orgImage.PixelWidth, orgImage.PixelHeight);

            TransformedBitmap tbitmap = new TransformedBitmap(orgImage, new ScaleTransform(dScale, dScale));
			// we need to freeze the image, otherwise we will get
			// System.InvalidOperationException
			if (orgImage.IsFrozen && tbitmap.CanFreeze)
				tbitmap.Freeze();

            if (bReturnRealClone)
                return createRealBitmapClone(tbitmap);
            
            return tbitmap;
        }
		
		/// <summary>
		/// Null or empty data and any decoding error give null. The memory stream can be disposed
		/// right after the call because streamToBitmap loads all data at once and returns a copy.
		/// </summary>
		public static BitmapSource byteArrayToBitmap(byte[] imgData, int maxPixelSize)
        {	
			if (imgData == null || imgData.Length == 0)
				return null;

			BitmapSource oResultImg = null;
			try
			{			
				using (MemoryStream sm = new MemoryStream(imgData))
				{
                    oResultImg = streamToBitmap(sm, maxPixelSize);
				}	
				
			}
			catch(Exception x)
			{
				log.Warning("ImageHelper::byteArrayToBitmap -> Exception:\n" + x.ToString());
			}

			return oResultImg;
        }

        public static BitmapSource streamToBitmap(Stream stream, int maxPixelSize)
        {
            // Reading Length requires a stream that supports it. An empty stream gives null.
            if (stream == null || stream.Length <= 0)
                return null;

            BitmapImage bmp = null;

            // Try to read the Stream into the BitmapImage.
            try
            {
                bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad makes EndInit read and decode the whole stream at once, so the image
                // needs no further access to the stream. A decode error is logged and gives null.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();
            }
            catch (Exception x)
            {
                log.Warning("ImageHelper::streamToBitmap -> Exception:\n" + x.ToString());
                bmp = null;
            }

            if (bmp == null)
                return null;

            BitmapSource bm2 = bmp;
            // Scaling happens only above a positive limit. The result is frozen so it can be used
            // across threads, and is then copied into a WriteableBitmap.
            if (maxPixelSize > 0 && Math.Max(bmp.PixelWidth, bmp.PixelHeight) > maxPixelSize)
            {
                bm2 = ensureMaxBitmapSize(bmp, maxPixelSize, false);

                // release the original bitmap, only the resized one is used further
                bmp = null;
            }

            // we need to freeze the image, otherwise we get problem in different contexts for this bitmap image
            if (bm2 != null && bm2.CanFreeze && !bm2.IsFrozen)
            {
                bm2.Freeze();
            }

            // We need a real copy, if not, we get problems if we write the original image
            return createRealBitmapClone(bm2);
        }

        public static BitmapSource createRealBitmapClone(BitmapSource source)
        {
            if (source == null)
                return null;
            
            try
            {
                // Stride is the byte length of one row, rounded up to whole bytes: 101 pixels at
                // 24 bits give (2424 + 7) / 8 = 303, and 10 pixels at 1 bit give 2. All rows are
                // copied into a new WriteableBitmap with the same size, DPI, format and palette,
                // which is then frozen. Any failure is logged and gives null.
                int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
                byte[] data = new byte[stride * source.PixelHeight];
                source.CopyPixels(data, stride, 0);

                WriteableBitmap wbitmap = new WriteableBitmap(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY, source.Format, source.Palette);
                wbitmap.WritePixels(new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight), data, stride, 0);

                if (wbitmap.CanFreeze)
                    wbitmap.Freeze();

                return wbitmap;
            }
            catch (Exception x)
            {
                log.Warning("ImageHelper::createRealBitmapClone -> Exception:\n" + x.ToString());
            }
            return null;
        }


        /// <summary>
        /// Returns an empty array, never null, when the image or MIME type is missing or when the
        /// type has no encoder.
        /// </summary>
        public static byte[] bitmapToByteArray(BitmapSource image, string mimeType)
        {
            if (image == null || mimeType == null || mimeType.Length <= 0)
            {
                log.Warning("ImageHelper::bitmapToByteArray -> No image or mimetype");
                return new byte[0];
            }

            System.Guid imgGuid = getImageFormatGuidFromMimeType(mimeType);
            return bitmapToByteArray(image, imgGuid);
        }


        /// <summary>
        /// Only JPEG, PNG and BMP have encoders here. Every other format, including GIF and TIFF,
        /// which the MIME mapping knows, gives null, and bitmapToByteArray turns that into an empty
        /// byte array.
        /// </summary>
        public static BitmapEncoder createBitmapEncoder(Guid imageFormat)
        {
            /* Load the required encoder */
            if (imageFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg.Guid))
            {
                return new JpegBitmapEncoder();
            }
            if (imageFormat.Equals(System.Drawing.Imaging.ImageFormat.Png.Guid))
            {
                return new PngBitmapEncoder();
            }
            if (imageFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp.Guid))
            {
                return new BmpBitmapEncoder();
            }

            return null;
        }


        /// <summary>
        /// The encoder writes a single frame into memory. An unsupported format leaves the array
        /// empty. The forced garbage collection at the end runs after both success and failure, but
        /// not after the early return for missing input.
        /// </summary>
        public static byte[] bitmapToByteArray(BitmapSource image, System.Guid imgTypeGuid)
        {
            if (image == null || imgTypeGuid == System.Guid.Empty)
            {
                log.Warning("ImageHelper::bitmapToByteArray -> No image or encoding type");
                return new byte[0];
            }

            byte[] imgData = new byte[0];

            try
            {
                using (System.IO.MemoryStream oMemoryStream = new System.IO.MemoryStream())
                {
                    BitmapEncoder oEncoder = ImageHelper.createBitmapEncoder(imgTypeGuid);
                    if (oEncoder != null)
                    {
                        oEncoder.Frames.Add(BitmapFrame.Create(image));

                        oEncoder.Save(oMemoryStream);
                        imgData = oMemoryStream.ToArray();
                    }
                }
                if (imgData == null)
                    imgData = new byte[0];

            }
            catch (Exception x)
            {
                log.Warning("ImageHelper::bitmapToByteArray -> Exception:\n" + x.ToString());
                imgData = new byte[0];
            }

            // Release memory
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return imgData;
        }


        #endregion

        #region Mimetypen

        /// <summary>
        /// Matching is case-insensitive and uses suffixes after the "image/" prefix, so only the
        /// listed spellings are recognized. For example, "image/jpg" and "image/x-icon" give
        /// Guid.Empty, as does any type outside "image/".
        /// </summary>
        public static System.Guid getImageFormatGuidFromMimeType(string sMimeType)
        {
            if (sMimeType == null || sMimeType.Length <= 0)
            {
                log.Warning("ImageHelper::getImageFormatGuidFromMimeType -> No mimetype");
                return System.Guid.Empty;
            }

            sMimeType = sMimeType.ToLower();
            if (sMimeType.StartsWith("image/") == false)
                return System.Guid.Empty;

            System.Guid guidImg = System.Guid.Empty;
            if (sMimeType.EndsWith("/png"))         // ("image/png")   MIME type for PNG
            {
                guidImg = System.Drawing.Imaging.ImageFormat.Png.Guid;
            }
            else if (sMimeType.EndsWith("/jpeg"))   // ("image/jpeg")  MIME type for JPG
            {
                guidImg = System.Drawing.Imaging.ImageFormat.Jpeg.Guid;
            }
            else if (sMimeType.EndsWith("/gif"))    // ("image/gif")   MIME type for GIF
            {
                guidImg = System.Drawing.Imaging.ImageFormat.Gif.Guid;
            }
            else if (sMimeType.EndsWith("/bmp"))    // ("image/bmp")   MIME type for BMP
            {
                guidImg = System.Drawing.Imaging.ImageFormat.Bmp.Guid;
            }
            else if (sMimeType.EndsWith("/x-emf"))  // ("image/x-emf") MIME type for EMF
            {
                guidImg = System.Drawing.Imaging.ImageFormat.Emf.Guid;
            }
            else if (sMimeType.EndsWith("/ico"))    // ("image/ico")   MIME type for ICO
            {
                guidImg = System.Drawing.Imaging.ImageFormat.Icon.Guid;
            }
            else if (sMimeType.EndsWith("/tiff"))   // ("image/tiff")  MIME type for TIF
            {
                guidImg = System.Drawing.Imaging.ImageFormat.Tiff.Guid;
            }
            else if (sMimeType.EndsWith("/wmf"))    // ("image/wmf")   MIME type for WMF
            {
                guidImg = System.Drawing.Imaging.ImageFormat.Wmf.Guid;
            }

            return guidImg;
        }

        /// <summary>
        /// Reverses getImageFormatGuidFromMimeType for the formats listed there. Exif also maps to
        /// "image/jpeg" and MemoryBmp to "image/bmp", and any other GUID gives an empty string.
        /// </summary>
        public static string getMimeTypeFromImageFormatGuid(System.Guid imgGuid)
        {
            if (imgGuid == System.Guid.Empty)
                return "";

            string sMimeType = "";
            if (imgGuid == System.Drawing.Imaging.ImageFormat.Png.Guid)
            {
                sMimeType = "image/png";
            }
            else if (imgGuid == System.Drawing.Imaging.ImageFormat.Bmp.Guid)
            {
                sMimeType = "image/bmp";
            }
            else if (imgGuid == System.Drawing.Imaging.ImageFormat.Emf.Guid)
            {
                sMimeType = "image/x-emf";
            }
            else if (imgGuid == System.Drawing.Imaging.ImageFormat.Exif.Guid)
            {
                sMimeType = "image/jpeg";
            }
            else if (imgGuid == System.Drawing.Imaging.ImageFormat.Gif.Guid)
            {
                sMimeType = "image/gif";
            }
            else if (imgGuid == System.Drawing.Imaging.ImageFormat.Icon.Guid)
            {
                sMimeType = "image/ico";
            }
            else if (imgGuid == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
            {
                sMimeType = "image/jpeg";
            }
            else if (imgGuid == System.Drawing.Imaging.ImageFormat.MemoryBmp.Guid)
            {
                sMimeType = "image/bmp";
            }
            else if (imgGuid == System.Drawing.Imaging.ImageFormat.Tiff.Guid)
            {
                sMimeType = "image/tiff";
            }
            else if (imgGuid == System.Drawing.Imaging.ImageFormat.Wmf.Guid)
            {
                sMimeType = "image/wmf";
            }
            return sMimeType;
        }

        /// <summary>
        /// Null data gives an empty string with a warning. An empty array reaches the stream
        /// overload, where decoding fails and also yields an empty string.
        /// </summary>
        public static string getImageMimeType(byte[] imageData)
        {
            if (imageData == null)
            {
                log.Warning("ImageHelper::getImageMimeType -> No image data");
                return "";
            }
            string sMimeType = "";
            using (MemoryStream ms = new MemoryStream(imageData))
            {
                sMimeType = getImageMimeType(ms);
            }
            // Release memory
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return sMimeType;

        }


        /// <summary>
        /// The format is found by letting System.Drawing decode the stream and reading RawFormat,
        /// so the stream must hold an image that library can open; the stream is not disposed here.
        /// Any decoding error or unmapped format gives an empty string and a warning with the GUID,
        /// which is still empty when decoding failed.
        /// </summary>
        public static string getImageMimeType(Stream imageStream)
        {
            string result = "";

            Guid imgFormat = Guid.Empty;
            try
            {
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(imageStream))
                {
                    imgFormat = img.RawFormat.Guid;
                }

                // Release memory
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (imgFormat != Guid.Empty)
                {
                    result = ImageHelper.getMimeTypeFromImageFormatGuid(imgFormat);
                }
            }
            catch
            {
                result = "";
            }

            if (result.Length <= 0)
            {
                log.Warning("ImageHelper::getImageMimeType -> No valid mime type (Guid: " + imgFormat.ToString() + ")");
            }

            return result;
        }

        #endregion

        
    }
}
