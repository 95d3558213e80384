/*
 * Holds one piece of track cover artwork: its type, MIME type, raw image bytes and an optional
 * source path, with full and thumbnail bitmaps decoded from the bytes only when first asked for.
 * Instances come from the interop cover object, from a copy, or from a path through SetImage. The
 * static creators show a file dialog or an internet search dialog and then pass the chosen
 * location through LoadCoverFromUriString, which checks it before building the instance. Every
 * constructor calls Init first, so an instance stays not OK until a type, MIME type and data are
 * set. Setters raise HasChanged only when a value really differs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Common.Logging.Interfaces;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;

namespace MusicStudio.Classes
{
    public class TrackCoverArtWork : IDisposable
    {
        /// <summary>
        /// Shared by all instances; LoadCoverFromUriString writes to it when loading throws.
        /// </summary>
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private MusicStudio.Interop.Classes.CoverArtWork.Types m_artWorkType;
        private string m_mimetype;
        /// <summary>
        /// Raw encoded image bytes, the source both bitmap caches are decoded from; the copy
        /// constructor shares the same array with the source instance rather than duplicating it.
        /// </summary>
        private byte[] m_data;
        /// <summary>
        /// Decoded bitmap caches, filled on first access to CoverImage and CoverImageThumbnail and
        /// rebuilt by SetImage.
        /// </summary>
        private BitmapSource m_image;
        private BitmapSource m_imageThumb;
        /// <summary>
        /// Location the image was loaded from, kept as a string; null when there is none, as the
        /// Uri setter maps blank text to null.
        /// </summary>
        private string m_imageUri;
        
        private bool m_bIsDisposed = false;

        #region Constructors and inits

        /// <summary>
        /// With bInitialHasChanged false, a new cover of the given type starts unmodified and with
        /// no data, so IsOk stays false until data arrives. In the designer a bundled icon is shown
        /// instead, with an empty byte array and "image/png", and HasChanged is forced to false.
        /// </summary>
        public TrackCoverArtWork(MusicStudio.Interop.Classes.CoverArtWork.Types coverType, bool bInitialHasChanged = false)
            : base()
        {
            Init();
            this.m_artWorkType = coverType;
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                this.m_image = new BitmapImage(new Uri("/MusicStudio;component/Resources/icon_cdcase.png", UriKind.Relative));
                this.m_imageThumb = this.m_image;
                // An empty, non-null array still meets the data part of IsOk, so the design-time
                // object counts as OK.
                this.m_data = new byte[] { };
                this.m_mimetype = "image/png";
                this.WasCorrected = false;
                bInitialHasChanged = false;
            }
            this.HasChanged = bInitialHasChanged;
        }

        /// <summary>
        /// Copies type, MIME type, bytes and the WasCorrected flag from the interop object; no
        /// bitmap is decoded here, as the properties decode on demand. A null argument leaves the
        /// Init state, where IsOk is false.
        /// </summary>
        public TrackCoverArtWork(MusicStudio.Interop.Classes.CoverArtWork coverArtWork)
            : base()
        {
            Init();
            if (coverArtWork == null)
            {
                return;
            }
            this.m_artWorkType = coverArtWork.Type;
            this.m_mimetype = coverArtWork.MimeType;
            this.m_data = coverArtWork.Data;
            this.WasCorrected = coverArtWork.WasCorrected;
            this.HasChanged = false;
        }

        /// <summary>
        /// Copies another instance; the thumbnail is cloned but the full image is not, so
        /// CoverImage on the copy decodes again from the shared bytes. HasChanged carries over from
        /// the source instead of being reset.
        /// </summary>
        public TrackCoverArtWork(TrackCoverArtWork trackCoverArtWork)
            : base()
        {
            Init();
            if (trackCoverArtWork == null)
            {
                return;
            }
            this.m_artWorkType = trackCoverArtWork.CoverType;
            this.m_mimetype = trackCoverArtWork.MimeTypeString;
            this.m_data = trackCoverArtWork.m_data;
            this.m_imageThumb = (trackCoverArtWork.CoverImageThumbnail != null ? trackCoverArtWork.CoverImageThumbnail.Clone() : null);
            this.m_imageUri = trackCoverArtWork.Uri;
            this.WasCorrected = trackCoverArtWork.WasCorrected;
            this.HasChanged = trackCoverArtWork.HasChanged;
        }

        /// <summary>
        /// SetImage's result is ignored; when it rejects the path the Init state remains, and
        /// callers detect that through IsOk, as LoadCoverFromUriString does.
        /// </summary>
        public TrackCoverArtWork(Peru.Uri uri, MusicStudio.Interop.Classes.CoverArtWork.Types coverType)
            : base()
        {
            Init();
            this.SetImage(uri, coverType);
        }
        #endregion

        #region Static creators

        /// <summary>
        /// Lets the user pick one image file and returns the loaded cover, or null when the dialog
        /// is cancelled or no path comes back. Error messages for unusable files come from
        /// LoadCoverFromUriString.
        /// </summary>
        public static TrackCoverArtWork CreateFromLoadedFile(Window parentWindow, MusicStudio.Interop.Classes.CoverArtWork.Types coverType)
        {
            string sCoverPath = null;
            using (System.Windows.Forms.OpenFileDialog oOpenFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                oOpenFileDialog.Title = Ash_Lang2.Interop.Lang._("MusicStudio.Controls.CoverImageControl.SelectNewCover.Title", "Select new cover image");
                oOpenFileDialog.Multiselect = false;
                oOpenFileDialog.Filter = Utils.makeImageFilterStringForCoverArtsDialog();
                oOpenFileDialog.RestoreDirectory = true;
                // set initial directory to last used
                string sLastDir = AppInfo.ValueStore.LoadString(Constants.Registry_Pages_CoverImage_OpenFilePath, String.Empty);
                if (!String.IsNullOrWhiteSpace(sLastDir) && Peru.System.FileExists(Peru.Pathes.NativePathToUri(sLastDir)))
                {
                    oOpenFileDialog.InitialDirectory = Peru.Pathes.UriToNativePath(new Peru.Uri(sLastDir));
                }

                if (oOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string sLastSelectedFilePath = oOpenFileDialog.FileNames[0];
                    if (!String.IsNullOrWhiteSpace(sLastSelectedFilePath))
                    {
                        Peru.Uri uri = Peru.Pathes.NativePathToUri(sLastSelectedFilePath);
                        // Only the parent folder is stored, so the next dialog opens where this
                        // file was found.
                        if (uri.ParentFolderURI != null)
                        {
                            string sFolder = uri.ParentFolderURI.ToString();
                            // save last used directory
                            AppInfo.ValueStore.StoreString(Constants.Registry_Pages_CoverImage_OpenFilePath, sFolder);
                        }
                    }
                    sCoverPath = oOpenFileDialog.FileNames[0];
                }
                oOpenFileDialog.Dispose();
            }

            if (String.IsNullOrEmpty(sCoverPath))
            {
                return null;
            }
            return LoadCoverFromUriString(sCoverPath, parentWindow, coverType);
        }

        /// <summary>
        /// Builds a search text from the provider's artist and album and, for any type other than
        /// the front cover, the type's display name. For example, artist "A", album "B" and a back
        /// cover give "A B Back cover"; with no artist the leading space is trimmed, so "B" alone
        /// is left. With a null provider the search starts empty.
        /// </summary>
        public static TrackCoverArtWork CreateFromInternetSearch(Window parentWindow, MusicStudio.Interfaces.ICoverSearchDataProvider dataProvider, MusicStudio.Interop.Classes.CoverArtWork.Types coverType)
        {
            TrackCoverArtWork retval = null;
            
            string sInitialSearch = "";
            if (dataProvider != null)
            {
                if (dataProvider.Artist != null)
                {
                    sInitialSearch += dataProvider.Artist;
                }
                if (dataProvider.AlbumName != null)
                {
                    sInitialSearch += " " + dataProvider.AlbumName;
                }
                if (coverType != MusicStudio.Interop.Classes.CoverArtWork.Types.COVERARTTYPE_FRONTCOVER)
                {
                    sInitialSearch += " " + GetCoverTypeDisplayName(coverType);
                }
            }
            sInitialSearch = sInitialSearch.Trim();

            MusicStudio.Interfaces.ICoverSearchDialog coverSearchDialog = new MusicStudio.Dialogs.DragDropCoverSearchDialog(AppInfo.MainWindow, sInitialSearch);
            // Only a confirmed dialog leads anywhere; a confirmed dialog without a cover location
            // shows an information message and returns null, and a cancelled one returns null
            // silently.
            if (coverSearchDialog.HandleShowModal())
            {
                string sUriString = coverSearchDialog.CoverUriString;
                if (String.IsNullOrEmpty(sUriString))
                {
                    Dialogs.MusicStudioMessagebox.ShowMessage(parentWindow,
                        Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Ash_Lang2.Interop.Lang._("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.NoCoverSelected", "Could not set cover artwork. Please try again and select a release with a valid cover image."),
                        false);
                }
                else
                {
                    retval = LoadCoverFromUriString(sUriString, parentWindow, coverType);
                }
            }
            // The dialog reference is dropped and a full collection with pending finalizers is run
            // before returning, whatever the dialog's result.
            coverSearchDialog = null;
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            return retval;
        }

        /// <summary>
        /// Checks run in order and each failure shows its own message and returns null: the text
        /// must become a non-empty, non-folder location, its MIME type must map to a known image
        /// format GUID, and the constructed cover must report IsOk. An exception on the way is only
        /// logged, and the method then returns whatever retval holds at that point.
        /// </summary>
        private static TrackCoverArtWork LoadCoverFromUriString(string sCoverUri, Window parentWindow, MusicStudio.Interop.Classes.CoverArtWork.Types coverType)
        {
            TrackCoverArtWork retval = null;
            Peru.Uri coverArtUri = null;
            try
            {
                coverArtUri = Utils.PeruUriFromString(sCoverUri, false);
                if (coverArtUri == null || coverArtUri.IsEmpty || coverArtUri.IsFolder)
                {
                    Dialogs.MusicStudioMessagebox.ShowMessage(parentWindow,
                        Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Ash_Lang2.Interop.Lang._("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.NoFileSelected", "Could not set cover artwork. Please try again and select a valid image file."),
                        false);
                    return null;
                }
                string coverMimeType = MusicStudio.Interop.Classes.CoverArtWork.getImageMimeType(coverArtUri);
                if (coverMimeType == null || ImageHelper.getImageFormatGuidFromMimeType(coverMimeType) == Guid.Empty)
                {
                    Dialogs.MusicStudioMessagebox.ShowMessage(parentWindow,
                        Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Ash_Lang2.Interop.Lang._("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.WrongType", "Could not set cover artwork. The selected file is not a valid image file."),
                        false);
                    return null;
                }

                // The constructor keeps just the string form of the location, so disposing
                // coverArtUri in the finally block does not affect the returned cover.
                retval = new TrackCoverArtWork(coverArtUri, coverType);
                if (retval == null || !retval.IsOk)
                {
                    Dialogs.MusicStudioMessagebox.ShowMessage(parentWindow,
                        Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                        Ash_Lang2.Interop.Lang._("MusicStudio.Controls.CoverImageControl.Message.ErrorLoadingCoverImage.NoFileDataLoaded", "Could not set cover artwork. Maybe the selected file is not a valid image or corrupted."),
                        false);
                    return null;
                }
            }
            catch (Exception ex) 
            {
                Classes.TrackCoverArtWork.log.Warning("TrackCoverArtWork: LoadFromUri Error.\n" + ex.ToString());
            }
            finally 
            {
                // Runs on every exit, including the early returns, so the temporary location
                // object is always released once created.
                if (coverArtUri != null)
                {
                    coverArtUri.Dispose();
                }
            }
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            return retval;
        }

        #endregion

        #region Destructor
        
        ~TrackCoverArtWork()
        {
            this.Dispose();
        }

        #endregion

        #region Inits and Teardown

        /// <summary>
        /// Puts the instance in its empty state: type COVERARTTYPE_ERROR and an empty MIME type,
        /// which makes IsOk false, and both change flags false.
        /// </summary>
        private void Init()
        {
            this.m_data = null;
            this.m_image = null;
            this.m_imageThumb = null;
            this.m_artWorkType = MusicStudio.Interop.Classes.CoverArtWork.Types.COVERARTTYPE_ERROR;
            this.m_mimetype = "";
            this.m_imageUri = null;
            this.HasChanged = false;
            this.WasCorrected = false;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Set true by the property setters and SetImage only when something really changes;
        /// constructors assign it directly, and nothing in this class resets it after construction.
        /// </summary>
        public bool HasChanged
        {
            get;
            set;
        }

        /// <summary>
        /// True when the type is not the error value, the MIME type is non-empty and either raw
        /// bytes or a thumbnail exist. A copy built from an instance whose thumbnail had been
        /// decoded can therefore be OK even when its byte array is null.
        /// </summary>
        public bool IsOk
        {
            get
            {
                return (this.m_artWorkType != MusicStudio.Interop.Classes.CoverArtWork.Types.COVERARTTYPE_ERROR
                        && this.m_mimetype != null
                        && this.m_mimetype.Length > 0
                        && (this.m_data != null || this.m_imageThumb != null));
            }
        }

        /// <summary>
        /// Taken from the interop object or the copied instance; this class does not otherwise
        /// change it after construction.
        /// </summary>
        public bool WasCorrected
        {
            get;
            protected set;
        }

        /// <summary>
        /// The stored MIME string is exposed as an image format GUID. Setting a GUID that is empty
        /// or has no MIME string throws ArgumentException, and setting the format that is already
        /// stored leaves HasChanged untouched.
        /// </summary>
        public Guid MimeType
        {
            get
            {
                return ImageHelper.getImageFormatGuidFromMimeType(this.m_mimetype);
            }
            set
            {
                string sMimeType = ImageHelper.getMimeTypeFromImageFormatGuid(value);
                if (value == Guid.Empty || sMimeType == null || sMimeType.Length <= 0)
                {
                    throw new ArgumentException("GUID \"" + value.ToString() + "\" is not a valid image format.");
                }
                if (this.m_mimetype == sMimeType)
                {
                    return;
                }
                this.m_mimetype = sMimeType;
                this.HasChanged = true;
            }
        }

        public string MimeTypeString
        {
            get
            {
                return this.m_mimetype;
            }
            // Null is stored as an empty string and empty is accepted, which makes IsOk false.
            // Non-empty text must map to a known format GUID, so "image/png" passes while
            // "text/plain" throws, as long as the image helper maps only image types.
            set
            {
                string sMimeType = (value == null ? "" : value);
                if (!String.IsNullOrEmpty(sMimeType) && ImageHelper.getImageFormatGuidFromMimeType(value) == Guid.Empty)
                {
                    throw new ArgumentException((value == null ? "<empty>" : value) + ") is not a valid image mime type.");
                }
                if (this.m_mimetype == sMimeType)
                {
                    return;
                }
                this.m_mimetype = sMimeType;
                this.HasChanged = true;
            }
        }

        public MusicStudio.Interop.Classes.CoverArtWork.Types CoverType
        {
            get
            {
                return this.m_artWorkType;
            }
            set
            {
                // Assigning the same type again is a no-op, so HasChanged is raised only by a real
                // change.
                if (this.m_artWorkType == value)
                {
                    return;
                }
                this.m_artWorkType = value;
                this.HasChanged = true;
            }
        }

        public string CoverTypeDisplayName
        {
            get
            {
                return GetCoverTypeDisplayName(this.m_artWorkType);
            }
        }

        /// <summary>
        /// COVERARTTYPE_ERROR yields a bracketed prompt such as "&lt;Please select&gt;", so an
        /// unset type shows up as a request to choose. Each named type gets its own label from
        /// Lang._ with a key and English text, and any value not listed, COVERARTTYPE_MAX included,
        /// yields an empty string.
        /// </summary>
        public static string GetCoverTypeDisplayName(MusicStudio.Interop.Classes.CoverArtWork.Types coverType)
        {
            switch (coverType)
            {
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_ERROR:
                    return "<" + Ash_Lang2.Interop.Lang._("MusicStudio.Message.PleaseSelect", "Please select") + ">";
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_FRONTCOVER:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.FrontCover", "Front cover");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_BACKCOVER:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.BackCover", "Back cover");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_OTHER:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.Other", "Other / Miscellaneous");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_FILEICON:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.FileIcon", "File Icon");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_OTHERFILEICON:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.OtherFileIcon", "Big File Icon");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_LEAFLETPAGE:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.LeafletPage", "Booklet / Leaflet");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_MEDIA:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.Media", "Media / Disc");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_LEADARTIST:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.LeadArtist", "Lead Artist");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_ARTIST:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.Artist", "Artist");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_CONDUCTOR:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.Conductor", "Conductor");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_BAND:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.Band", "Band");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_COMPOSER:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.Composer", "Composer");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_LYRICIST:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.Lyricist", "Lyricist");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_RECORDINGLOCATION:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.RecordingLocation", "Recording Location");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_DURINGRECORDING:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.DuringRecording", "During Recording");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_DURINGPERFORMANCE:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.DuringPerformance", "During Performance");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_MOVIESCREENCAPTURE:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.MovieCapture", "Movie capture");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_COLOUREDFISH:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.ColoredFish", "A Colored Fish");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_ILLUSTRATION:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.Illustration", "Illustration");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_BANDLOGO:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.BandLogo", "Band Logo");
                case Interop.Classes.CoverArtWork.Types.COVERARTTYPE_PUBLISHERLOGO:
                    return Ash_Lang2.Interop.Lang._("MusicStudio.CoverArtType.PublisherLogo", "Publisher Logo");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Decodes the bytes once, limited by MAX_TAG_LOADED_COVER_SIZE, and caches the result; it
        /// stays null when there are no bytes and no cached thumbnail.
        /// </summary>
        public BitmapSource CoverImageThumbnail
        {
            get
            {
                if (m_imageThumb == null && m_data != null)
                {
                    this.m_imageThumb = ImageHelper.byteArrayToBitmap(this.m_data, Constants.MAX_TAG_LOADED_COVER_SIZE);
                }
                return this.m_imageThumb;
            }
        }

        /// <summary>
        /// Like the thumbnail, but decoded with a size argument of 0 and cached separately, so the
        /// two bitmaps are built independently from the same bytes.
        /// </summary>
        public BitmapSource CoverImage
        {
            get
            {
                if (m_image == null && m_data != null)
                {
                    this.m_image = ImageHelper.byteArrayToBitmap(this.m_data, 0);
                }
                return this.m_image;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so changes a caller makes to it reach this instance
        /// without raising HasChanged.
        /// </summary>
        public Byte[] Data
        {
            get
            {
                return this.m_data;
            }
        }

        public string Uri
        {
            get
            {
                return this.m_imageUri;
            }
            // Empty or whitespace-only text is stored as null, so "  " and "" both mean no
            // location; assigning null when none is stored raises no change.
            set
            {
                string sImageUri = value;
                if (String.IsNullOrEmpty(sImageUri) || String.IsNullOrWhiteSpace(sImageUri))
                {
                    sImageUri = null;
                }
                if (m_imageUri == sImageUri)
                {
                    return;
                }
                m_imageUri = sImageUri;
                this.HasChanged = true;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns false and leaves every field as it was for a missing, empty or folder location
        /// or for the COVERARTTYPE_MAX type. Otherwise it stores the location text, MIME type and
        /// bytes, rebuilds the thumbnail at once and raises HasChanged.
        /// </summary>
        private bool SetImage(Peru.Uri imgUri, MusicStudio.Interop.Classes.CoverArtWork.Types coverType)
        {
            if (imgUri == null || imgUri.IsEmpty || imgUri.IsFolder || coverType == MusicStudio.Interop.Classes.CoverArtWork.Types.COVERARTTYPE_MAX)
            {
                return false;
            }

            m_imageUri = imgUri.ToString();
            m_mimetype = MusicStudio.Interop.Classes.CoverArtWork.getImageMimeType(imgUri);
            m_data = MusicStudio.Interop.Classes.CoverArtWork.loadImageData(imgUri);
            m_imageThumb = ImageHelper.byteArrayToBitmap(m_data, Constants.MAX_TAG_LOADED_COVER_SIZE);
            // The full image is rebuilt only if one was already decoded; otherwise it stays null
            // and CoverImage decodes it on first access.
            if (m_image != null)
            {
                m_image = ImageHelper.byteArrayToBitmap(m_data, 0);
            }
            m_artWorkType = coverType;
            HasChanged = true;

            // A full collection with pending finalizers runs after each successful load.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            return true;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Synchronized locks on the instance, so the finalizer and an explicit Dispose never run
        /// this body at the same time; the flag makes every call after the first do nothing. Only
        /// the thumbnail and byte references are released here.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
            if (!m_bIsDisposed)
            {
                if (m_imageThumb != null)
                {
                    m_imageThumb = null;
                }
                if (m_data != null)
                {
                    m_data = null;
                }
            }
            m_bIsDisposed = true;
        }

        /// <summary>
        /// Calls DisposeInstance and then suppresses the finalizer, so the cleanup is not repeated
        /// when the object is collected.
        /// </summary>
        public virtual void Dispose()
        {
            this.DisposeInstance();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
