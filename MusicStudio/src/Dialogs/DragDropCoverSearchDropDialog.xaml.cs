/*
 * Lets the user drop a cover image into the dialog and keeps it as a temporary JPEG file.
 * DropArea_DragOver accepts files, bitmaps and text. DropArea_Drop turns the drop into a frozen
 * BitmapSource through loadImage, downloading the bytes first when the text is a web link.
 * saveImage then scales the image down and writes it, and its path goes into CoverUriString before
 * the OK handler is called. Any failure is logged and shown as a message, and the dialog stays
 * open.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Media.Imaging;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Waits for a cover image dragged from the browser the cover search opened: a dropped file,
    /// an image link (downloaded) or bitmap data is stored as a temporary image file no larger
    /// than the given edge size, and CoverUriString names that file.
    /// </summary>
    public partial class DragDropCoverSearchDropDialog : BaseDialog
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Largest width or height, in pixels, of the saved image.
        /// </summary>
        private readonly int m_nMaxImageSize;

        public DragDropCoverSearchDropDialog(Window owner, int nMaxImageSize)
            : base(Constants.HelpTopic_DragDropCoverSearchDialog)
        {
            InitializeComponent();
            Owner = owner;
            m_nMaxImageSize = nMaxImageSize;
            // The dialog has no OK button; a successful drop calls the OK handler itself.
            ShowOkButton = false;
            DropHintText.Text = Lang._("MusicStudio.Dialogs.DragDropCoverSearchDropDialog.DropHint", "Drag the cover image from your browser and drop it here.");
        }

        public string CoverUriString { get; private set; }

        private void DropArea_DragOver(object sender, DragEventArgs e)
        {
            // Text is accepted whatever it says; whether it is a usable link is decided on drop.
            bool bCanDrop = e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.Bitmap)
                            || e.Data.GetDataPresent(DataFormats.UnicodeText) || e.Data.GetDataPresent(DataFormats.Text);
            e.Effects = bCanDrop ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private async void DropArea_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            try
            {
                BitmapSource image = null;
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                string sText = (e.Data.GetData(DataFormats.UnicodeText) ?? e.Data.GetData(DataFormats.Text)) as string;
                // Files come first, then bitmap data, then a link; only the first dropped file is
                // read.
                if (files != null && files.Length > 0)
                {
                    image = loadImage(File.ReadAllBytes(files[0]));
                }
                else if (e.Data.GetDataPresent(DataFormats.Bitmap))
                {
                    image = e.Data.GetData(DataFormats.Bitmap) as BitmapSource;
                }
                else if (sText != null && Uri.TryCreate(sText.Trim().Split('\n').First().Trim(), UriKind.Absolute, out Uri imageUri)
                         && (imageUri.Scheme == Uri.UriSchemeHttp || imageUri.Scheme == Uri.UriSchemeHttps))
                {
                    // Only the first line of the text counts, trimmed, and it must be an absolute
                    // http or https address; the downloaded bytes are decoded the same way as a
                    // dropped file.
                    using (HttpClient client = new HttpClient())
                        image = loadImage(await client.GetByteArrayAsync(imageUri));
                }

                // A drop in none of the three forms, or bitmap data that is not a BitmapSource,
                // ends here and the dialog stays open.
                if (image == null)
                {
                    MusicStudioMessagebox.ShowMessage(this, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Lang._("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.NoFileSelected", "Could not set cover artwork. Please try again and select a valid image file."), false);
                    return;
                }

                CoverUriString = saveImage(image);
                DroppedImage.Source = image;
                // Calls the base dialog's OK handler with the drop event, after CoverUriString has
                // been set.
                m_okButton_MouseButtonUp(this, e);
            }
            catch (Exception ex)
            {
                // The handler is async void, so errors from reading, downloading or decoding have
                // to be caught here, since no caller could see them.
                log.Exception(ex);
                MusicStudioMessagebox.ShowMessage(this, Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                    Lang._("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.NoFileSelected", "Could not set cover artwork. Please try again and select a valid image file."), false);
            }
        }

        private static BitmapSource loadImage(byte[] aData)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes the whole image in EndInit, so the memory stream is not read again
            // later; Freeze makes the image read-only.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(aData);
            image.EndInit();
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Writes the image as JPEG into the temp folder, scaled down to the maximum edge size.
        /// </summary>
        private string saveImage(BitmapSource image)
        {
            // Scale factor for the longer edge, never above 1: with a limit of 500, a 1000 × 600
            // image gets 0.5 and is saved as 500 × 300, while a 400 × 300 image keeps its size.
            double fScale = Math.Min(1.0, (double)m_nMaxImageSize / Math.Max(image.PixelWidth, image.PixelHeight));
            if (fScale < 1.0)
                image = new TransformedBitmap(image, new System.Windows.Media.ScaleTransform(fScale, fScale));

            // A new GUID for each drop gives every image its own file in the temp folder.
            string sPath = Path.Combine(Path.GetTempPath(), "MusicStudioCover_" + Guid.NewGuid().ToString("N") + ".jpg");
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (FileStream stream = File.Create(sPath))
                encoder.Save(stream);
            return sPath;
        }
    }
}
