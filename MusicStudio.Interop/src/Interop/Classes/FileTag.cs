using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MusicStudio.Interop.Exceptions;
using TagLib;

namespace MusicStudio.Interop.Classes
{
    /// <summary>
    /// Reads and writes the tag and the cover pictures of one audio file through TagLibSharp. The
    /// file is read on first use (getInstance) and written by Store; failures throw
    /// FileTagException.
    /// </summary>
    public class FileTag : Peru.BaseObject
    {
        /// <summary>
        /// Fields and covers a file format can hold, asked through canHave.
        /// </summary>
        public enum Caps
        {
            Track,
            Title,
            Album,
            AlbumArtist,
            Genre,
            Year,
            Cover
        }

        // Keys of the fields TagLib has no common property for: ID3v2 frame, Xiph/APE/MP4 name, ASF name.
        private static readonly string[] keyLyricist = { "TEXT", "LYRICIST", "WM/Writer" };
        private static readonly string[] keyOriginalArtist = { "TOPE", "ORIGINALARTIST", "WM/OriginalArtist" };
        private static readonly string[] keyOriginalAlbum = { "TOAL", "ORIGINALALBUM", "WM/OriginalAlbumTitle" };
        private static readonly string[] keyOriginalYear = { "TDOR", "ORIGINALYEAR", "WM/OriginalReleaseYear" };
        private static readonly string[] keyOriginalLyricist = { "TOLY", "ORIGINALLYRICIST", "WM/OriginalLyricist" };

        // CoverArtWork.Types 0..4 in TagLib's order; from LeafletPage on both use the ID3v2 numbers.
        private static readonly PictureType[] pictureTypes = {
            PictureType.FrontCover, PictureType.BackCover, PictureType.Other, PictureType.FileIcon, PictureType.OtherFileIcon };

        protected Peru.Uri uri;
        private TagLib.File file;

        public FileTag(Peru.Uri uri)
            : base(IntPtr.Zero)
        {
            this.uri = uri;
        }

        /// <summary>
        /// The genre names every tag format knows (the ID3v1 list).
        /// </summary>
        public static IEnumerable<string> GenreList { get { return Genres.Audio; } }

        /// <summary>
        /// True when the file name (or URI) ends in an extension whose format can be tagged.
        /// </summary>
        public static bool AreSupported(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return false;
            string ext = Path.GetExtension(filename).TrimStart('.').ToLowerInvariant();
            return ext.Length > 0 && SupportedMimeType.AllExtensions.Contains(ext);
        }

        public static bool AreSupported(Peru.Uri uri)
        {
            return uri != null && AreSupported(uri.ToString());
        }

        /// <summary>
        /// Reads the file on first call and returns it; later calls return the same object.
        /// </summary>
        protected TagLib.File getInstance()
        {
            if (file == null) {
                file = open(uri);
            }
            return file;
        }

        /// <summary>
        /// Writes all fields and covers set so far into the file.
        /// </summary>
        public virtual void Store()
        {
            try {
                getInstance().Save();
            }
            catch (FileTagException) {
                throw;
            }
            catch (Exception ex) {
                throw new FileTagException("Could not store the tag of " + file.Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Takes every field and cover that the tag of another file holds (sFileUri); empty ones
        /// keep this tag's value. False when that file cannot be read.
        /// </summary>
        public bool LoadFromFile(string sFileUri)
        {
            try {
                using (Peru.Uri sourceUri = new Peru.Uri(sFileUri))
                using (FileTag source = new FileTag(sourceUri)) {
                    if (source.Title.Length > 0) Title = source.Title;
                    if (source.Artist.Length > 0) Artist = source.Artist;
                    if (source.Album.Length > 0) Album = source.Album;
                    if (source.AlbumArtist.Length > 0) AlbumArtist = source.AlbumArtist;
                    if (source.Genre.Length > 0) Genre = source.Genre;
                    if (source.Year.Length > 0) Year = source.Year;
                    if (source.TrackNumber.Length > 0) TrackNumber = source.TrackNumber;
                    if (source.DiscNumber.Length > 0) DiscNumber = source.DiscNumber;
                    if (source.Comment.Length > 0) Comment = source.Comment;
                    if (source.Composer.Length > 0) Composer = source.Composer;
                    if (source.Conductor.Length > 0) Conductor = source.Conductor;
                    if (source.Lyricist.Length > 0) Lyricist = source.Lyricist;
                    if (source.Lyrics.Length > 0) Lyrics = source.Lyrics;
                    if (source.OriginalArtist.Length > 0) OriginalArtist = source.OriginalArtist;
                    if (source.OriginalAlbum.Length > 0) OriginalAlbum = source.OriginalAlbum;
                    if (source.OriginalYear.Length > 0) OriginalYear = source.OriginalYear;
                    if (source.OriginalLyricist.Length > 0) OriginalLyricist = source.OriginalLyricist;
                    IsCompilation |= source.IsCompilation;
                    if (source.NumCoverArts > 0) getInstance().Tag.Pictures = source.getInstance().Tag.Pictures;
                }
                return true;
            }
            catch (FileTagException) {
                return false;
            }
        }

        /// <summary>
        /// Replaces this tag's covers with all covers of another file. False when that file cannot
        /// be read.
        /// </summary>
        public bool LoadAllCoverArtWorksFromFile(string sFileUri)
        {
            try {
                using (Peru.Uri sourceUri = new Peru.Uri(sFileUri))
                using (TagLib.File source = open(sourceUri)) {
                    getInstance().Tag.Pictures = source.Tag.Pictures;
                }
                return true;
            }
            catch (FileTagException) {
                return false;
            }
        }

        public string Title { get { return getInstance().Tag.Title ?? ""; } set { getInstance().Tag.Title = value; } }
        public string Artist { get { return getInstance().Tag.JoinedPerformers ?? ""; } set { getInstance().Tag.Performers = values(value); } }
        public string Album { get { return getInstance().Tag.Album ?? ""; } set { getInstance().Tag.Album = value; } }
        public string AlbumArtist { get { return getInstance().Tag.JoinedAlbumArtists ?? ""; } set { getInstance().Tag.AlbumArtists = values(value); } }
        public string Genre { get { return getInstance().Tag.JoinedGenres ?? ""; } set { getInstance().Tag.Genres = values(value); } }
        public string Year { get { return text(getInstance().Tag.Year); } set { getInstance().Tag.Year = number(value); } }
        public string TrackNumber { get { return text(getInstance().Tag.Track); } set { getInstance().Tag.Track = number(value); } }
        public string DiscNumber { get { return text(getInstance().Tag.Disc); } set { getInstance().Tag.Disc = number(value); } }
        public string Comment { get { return getInstance().Tag.Comment ?? ""; } set { getInstance().Tag.Comment = value; } }
        public string Composer { get { return getInstance().Tag.JoinedComposers ?? ""; } set { getInstance().Tag.Composers = values(value); } }
        public string Conductor { get { return getInstance().Tag.Conductor ?? ""; } set { getInstance().Tag.Conductor = value; } }
        public string Lyrics { get { return getInstance().Tag.Lyrics ?? ""; } set { getInstance().Tag.Lyrics = value; } }
        public string Lyricist { get { return getText(keyLyricist); } set { setText(keyLyricist, value); } }
        public string OriginalArtist { get { return getText(keyOriginalArtist); } set { setText(keyOriginalArtist, value); } }
        public string OriginalAlbum { get { return getText(keyOriginalAlbum); } set { setText(keyOriginalAlbum, value); } }
        public string OriginalYear { get { return getText(keyOriginalYear); } set { setText(keyOriginalYear, value); } }
        public string OriginalLyricist { get { return getText(keyOriginalLyricist); } set { setText(keyOriginalLyricist, value); } }

        public bool IsCompilation {
            get {
                return tags().Any(t => (t as TagLib.Id3v2.Tag)?.IsCompilation == true || (t as TagLib.Ogg.XiphComment)?.IsCompilation == true
                                       || (t as TagLib.Mpeg4.AppleTag)?.IsCompilation == true);
            }
            set {
                foreach (Tag t in tags()) {
                    if (t is TagLib.Id3v2.Tag id3) id3.IsCompilation = value;
                    else if (t is TagLib.Ogg.XiphComment xiph) xiph.IsCompilation = value;
                    else if (t is TagLib.Mpeg4.AppleTag apple) apple.IsCompilation = value;
                }
            }
        }

        /// <summary>
        /// False when the file cannot be tagged at all; covers need a tag format that holds pictures.
        /// </summary>
        public bool canHave(Caps cap)
        {
            TagTypes types;
            try {
                types = getInstance().TagTypes;
            }
            catch (FileTagException) {
                return false;
            }
            if (cap == Caps.Cover) {
                return (types & (TagTypes.Id3v2 | TagTypes.Xiph | TagTypes.FlacMetadata | TagTypes.Ape | TagTypes.Apple | TagTypes.Asf)) != 0;
            }
            return types != TagTypes.None;
        }

        public int NumCoverArts { get { return getInstance().Tag.Pictures.Length; } }

        /// <summary>
        /// The cover at nIndex, or null. A MIME type that does not fit the image data is replaced by
        /// the right one and the cover reports WasCorrected.
        /// </summary>
        public CoverArtWork getCoverArtWork(int nIndex)
        {
            IPicture[] pictures = getInstance().Tag.Pictures;
            if (nIndex < 0 || nIndex >= pictures.Length) return null;

            IPicture picture = pictures[nIndex];
            string mime = corrected(picture);
            return new CoverArtWork(coverType(picture.Type), mime ?? picture.MimeType, picture.Data.Data, mime != null);
        }

        /// <summary>
        /// Index of the first cover of the type, or -1.
        /// </summary>
        public int getCoverArtIndexForType(CoverArtWork.Types type)
        {
            return Array.FindIndex(getInstance().Tag.Pictures, p => coverType(p.Type) == type);
        }

        /// <summary>
        /// Sets the cover of the type from an image file; false when it cannot be read.
        /// </summary>
        public bool setCoverArtWork(CoverArtWork.Types type, string sUri)
        {
            try {
                using (Peru.Uri imageUri = new Peru.Uri(sUri)) {
                    return setPicture(new Picture(Peru.Pathes.UriToNativePath(imageUri)) { Type = pictureType(type) });
                }
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Sets the cover of the type from image data; an empty MIME type is taken from the data.
        /// </summary>
        public bool setCoverArtWork(CoverArtWork.Types type, byte[] data, string mimeType)
        {
            if (data == null || data.Length == 0) return false;
            if (string.IsNullOrEmpty(mimeType)) mimeType = imageMimeType(data);
            if (string.IsNullOrEmpty(mimeType)) return false;
            return setPicture(new Picture(new ByteVector(data)) { Type = pictureType(type), MimeType = mimeType });
        }

        /// <summary>
        /// Removes every cover of the type; true also when there was none.
        /// </summary>
        public bool deleteCoverArtWork(CoverArtWork.Types type)
        {
            try {
                Tag tag = getInstance().Tag;
                tag.Pictures = tag.Pictures.Where(p => coverType(p.Type) != type).ToArray();
                return true;
            }
            catch (FileTagException) {
                return false;
            }
        }

        /// <summary>
        /// Writes the corrected MIME type (see getCoverArtWork) into every cover that had a wrong one.
        /// </summary>
        public void RepairAutoCorrectedCoverArtWorks()
        {
            Tag tag = getInstance().Tag;
            if (tag.Pictures.Any(p => corrected(p) != null)) {
                tag.Pictures = tag.Pictures.Select(p => corrected(p) == null ? p : new Picture(p) { MimeType = corrected(p) }).ToArray();
            }
        }

        public override void Dispose()
        {
            file?.Dispose();
            file = null;
            base.Dispose();
        }

        /// <summary>
        /// Any failure (no file: URI, missing file, unknown or broken format) throws FileTagException.
        /// </summary>
        private static TagLib.File open(Peru.Uri fileUri)
        {
            try {
                return TagLib.File.Create(Peru.Pathes.UriToNativePath(fileUri));
            }
            catch (Exception ex) {
                throw new FileTagException("Could not read the tag of " + fileUri + ": " + ex.Message);
            }
        }

        private IEnumerable<Tag> tags()
        {
            TagLib.File f = getInstance();
            return new[] { TagTypes.Id3v2, TagTypes.Xiph, TagTypes.Ape, TagTypes.Apple, TagTypes.Asf }
                .Select(type => f.GetTag(type)).Where(t => t != null).ToList();
        }

        private string getText(string[] key)
        {
            foreach (Tag t in tags()) {
                string s = t is TagLib.Id3v2.Tag id3 ? id3.GetTextAsString(key[0])
                         : t is TagLib.Ogg.XiphComment xiph ? xiph.GetFirstField(key[1])
                         : t is TagLib.Ape.Tag ape ? ape.GetItem(key[1])?.ToString()
                         : t is TagLib.Mpeg4.AppleTag apple ? apple.GetDashBox("com.apple.iTunes", key[1])
                         : (t as TagLib.Asf.Tag)?.GetDescriptorString(key[2]);
                if (!string.IsNullOrEmpty(s)) return s;
            }
            return "";
        }

        private void setText(string[] key, string value)
        {
            string[] v = values(value);
            foreach (Tag t in tags()) {
                if (t is TagLib.Id3v2.Tag id3) id3.SetTextFrame(key[0], v);
                else if (t is TagLib.Ogg.XiphComment xiph) xiph.SetField(key[1], v);
                else if (t is TagLib.Ape.Tag ape) ape.SetValue(key[1], v);
                else if (t is TagLib.Mpeg4.AppleTag apple) apple.SetDashBoxes("com.apple.iTunes", key[1], v);
                else if (t is TagLib.Asf.Tag asf) asf.SetDescriptorStrings(v, key[2]);
            }
        }

        private bool setPicture(Picture picture)
        {
            Tag tag = getInstance().Tag;
            tag.Pictures = tag.Pictures.Where(p => p.Type != picture.Type).Append(picture).ToArray();
            return true;
        }

        /// <summary>
        /// Splits on the separator the getters join with, so what is read is written back unchanged.
        /// </summary>
        private static string[] values(string value)
        {
            return string.IsNullOrEmpty(value) ? new string[0] : value.Split(new[] { "; " }, StringSplitOptions.None);
        }

        private static string text(uint number)
        {
            return number == 0 ? "" : number.ToString();
        }

        /// <summary>
        /// The leading digits, so "3/12" gives 3; no digits give 0 (field removed).
        /// </summary>
        private static uint number(string value)
        {
            uint.TryParse(new string((value ?? "").Trim().TakeWhile(c => c >= '0' && c <= '9').ToArray()), out uint n);
            return n;
        }

        private static CoverArtWork.Types coverType(PictureType type)
        {
            int i = Array.IndexOf(pictureTypes, type);
            if (i >= 0) return (CoverArtWork.Types)i;
            if (type >= PictureType.LeafletPage && type <= PictureType.PublisherLogo) return (CoverArtWork.Types)(int)type;
            return CoverArtWork.Types.COVERARTTYPE_OTHER;
        }

        private static PictureType pictureType(CoverArtWork.Types type)
        {
            if (type >= CoverArtWork.Types.COVERARTTYPE_FRONTCOVER && type < CoverArtWork.Types.COVERARTTYPE_LEAFLETPAGE) return pictureTypes[(int)type];
            if (type >= CoverArtWork.Types.COVERARTTYPE_LEAFLETPAGE && type <= CoverArtWork.Types.COVERARTTYPE_PUBLISHERLOGO) return (PictureType)(int)type;
            return PictureType.Other;
        }

        /// <summary>
        /// The MIME type the picture's data shows when the stored one differs from it, else null.
        /// </summary>
        private static string corrected(IPicture picture)
        {
            string mime = imageMimeType(picture.Data.Data);
            return mime != null && !string.Equals(mime, picture.MimeType, StringComparison.OrdinalIgnoreCase) ? mime : null;
        }

        /// <summary>
        /// MIME type read from the image data's signature; null when it is none of JPEG, PNG, GIF, BMP.
        /// </summary>
        private static string imageMimeType(byte[] d)
        {
            if (d.Length > 2 && d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF) return "image/jpeg";
            if (d.Length > 3 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') return "image/png";
            if (d.Length > 2 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F') return "image/gif";
            if (d.Length > 1 && d[0] == 'B' && d[1] == 'M') return "image/bmp";
            return null;
        }
    }
}
