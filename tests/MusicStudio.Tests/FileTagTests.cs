/*
 * Writes tags and covers into small generated WAV files in a temporary folder and reads them back
 * through new FileTag instances, so each check after a Store sees what reached the file and not
 * what the writing object holds. The tests cover field values, cover types and MIME types, loading
 * from another file, and the repair of a cover whose MIME type did not fit its content. The last
 * test covers non-audio content, a missing file and a cdda URI, where reading a field throws
 * FileTagException.
 */
using System;
using System.IO;
using System.Linq;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using Xunit;

namespace MusicStudio.Tests
{
    public class FileTagTests : IDisposable
    {
        /// <summary>
        /// Both arrays start with the PNG and JPEG (JFIF) signatures; the mismatch test relies on
        /// the JPEG one being recognised from the content.
        /// </summary>
        private static readonly byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4 };
        private static readonly byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0 };

        private readonly string folder = Path.Combine(Path.GetTempPath(), "FileTagTests_" + Guid.NewGuid().ToString("N"));

        public FileTagTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A 0.1 s mono 16-bit PCM WAV file of silence in folder.
        /// </summary>
        internal static string makeWav(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            // BinaryWriter writes integers little-endian, as WAV needs, and each char of these
            // ASCII tags as one byte.
            using (var w = new BinaryWriter(System.IO.File.Create(path))) {
                // Data size: 0.1 s × 44100 samples × 2 bytes = 8820.
                int n = 8820;
                // The RIFF size counts everything after its own 8 bytes: 4 for "WAVE", 24 for the
                // fmt chunk and 8 for the data header make 36, plus n.
                w.Write("RIFF".ToCharArray()); w.Write(36 + n); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                // Byte rate 88200 = 44100 × block align 2, which is 1 channel × 16 bits / 8.
                w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(n); w.Write(new byte[n]);
            }
            return path;
        }

        private static FileTag tagOf(string path)
        {
            // FileTag takes a Peru.Uri, so the native path is turned into one first.
            return new FileTag(Peru.Pathes.NativePathToUri(path));
        }

        private static string uriOf(string path)
        {
            return Peru.Pathes.NativePathToUri(path).ToString();
        }

        [Fact]
        public void StoredTagsAndFrontCoverReadBackFromTheFile()
        {
            string wav = makeWav(folder, "song.wav");
            long size = new FileInfo(wav).Length;
            using (FileTag tag = tagOf(wav)) {
                Assert.True(tag.canHave(FileTag.Caps.Cover));
                tag.Title = "Title"; tag.Artist = "Artist; Second"; tag.Album = "Album"; tag.AlbumArtist = "Various";
                tag.Genre = "Rock"; tag.Year = "1999"; tag.TrackNumber = "3/12"; tag.DiscNumber = "2";
                tag.Comment = "Comment"; tag.Composer = "Composer"; tag.Conductor = "Conductor"; tag.Lyrics = "La la";
                tag.Lyricist = "Lyricist"; tag.OriginalArtist = "Orig Artist"; tag.OriginalAlbum = "Orig Album";
                tag.OriginalYear = "1970"; tag.OriginalLyricist = "Orig Lyricist"; tag.IsCompilation = true;
                Assert.True(tag.setCoverArtWork(CoverArtWork.Types.COVERARTTYPE_FRONTCOVER, png, "image/png"));
                Assert.True(tag.setCoverArtWork(CoverArtWork.Types.COVERARTTYPE_BACKCOVER, jpeg, "image/jpeg"));
                // The back cover is set and deleted again before the Store, so only the front
                // cover reaches the file.
                Assert.True(tag.deleteCoverArtWork(CoverArtWork.Types.COVERARTTYPE_BACKCOVER));
                tag.Store();
            }
            Assert.True(new FileInfo(wav).Length > size);

            using (FileTag tag = tagOf(wav)) {
                // TrackNumber "3/12" reads back as "3", and the two artists come back as the
                // single string they were written as.
                Assert.Equal(new[] { "Title", "Artist; Second", "Album", "Various", "Rock", "1999", "3", "2", "Comment", "Composer", "Conductor", "La la",
                                     "Lyricist", "Orig Artist", "Orig Album", "1970", "Orig Lyricist" },
                             new[] { tag.Title, tag.Artist, tag.Album, tag.AlbumArtist, tag.Genre, tag.Year, tag.TrackNumber, tag.DiscNumber,
                                     tag.Comment, tag.Composer, tag.Conductor, tag.Lyrics, tag.Lyricist, tag.OriginalArtist,
                                     tag.OriginalAlbum, tag.OriginalYear, tag.OriginalLyricist });
                Assert.True(tag.IsCompilation);
                Assert.Equal(1, tag.NumCoverArts);
                Assert.Equal(-1, tag.getCoverArtIndexForType(CoverArtWork.Types.COVERARTTYPE_BACKCOVER));
                using (CoverArtWork cover = tag.getCoverArtWork(tag.getCoverArtIndexForType(CoverArtWork.Types.COVERARTTYPE_FRONTCOVER))) {
                    Assert.Equal(CoverArtWork.Types.COVERARTTYPE_FRONTCOVER, cover.Type);
                    Assert.Equal("image/png", cover.MimeType);
                    Assert.Equal(png, cover.Data);
                    Assert.False(cover.WasCorrected);
                }
                // An index past the only cover gives null rather than an exception.
                Assert.Null(tag.getCoverArtWork(1));

                // The writers set every field from what they read: a title edit keeps both artists.
                tag.Title = "Edited"; tag.Artist = tag.Artist;
                tag.Store();
            }
            // TagLib reads the same file and sees the artist string as two performers.
            Assert.Equal(new[] { "Artist", "Second" }, TagLib.File.Create(wav).Tag.Performers);
        }

        [Fact]
        public void LoadFromFileTakesTheSourcesFieldsAndCoversAndKeepsOwnWhereSourceIsEmpty()
        {
            string source = makeWav(folder, "source.wav"), target = makeWav(folder, "target.wav");
            using (FileTag tag = tagOf(source)) {
                tag.Title = "Source title";
                tag.OriginalArtist = "Source original artist";
                tag.setCoverArtWork(CoverArtWork.Types.COVERARTTYPE_MEDIA, jpeg, "image/jpeg");
                tag.Store();
            }
            using (FileTag tag = tagOf(target)) {
                tag.Album = "Target album";
                Assert.True(tag.LoadFromFile(uriOf(source)));
                // A missing source returns false, and the values taken from the first call stay
                // for the Store.
                Assert.False(tag.LoadFromFile(uriOf(Path.Combine(folder, "missing.wav"))));
                tag.Store();
            }
            using (FileTag tag = tagOf(target)) {
                Assert.Equal("Source title", tag.Title);
                Assert.Equal("Source original artist", tag.OriginalArtist);
                // The source has no album, so the target's own one is kept.
                Assert.Equal("Target album", tag.Album);
                // The source's media cover is copied over and found at index 0.
                Assert.Equal(0, tag.getCoverArtIndexForType(CoverArtWork.Types.COVERARTTYPE_MEDIA));
            }
        }

        [Fact]
        public void CoverWithWrongMimeTypeIsReportedCorrectedAndRepairedOnStore()
        {
            string wav = makeWav(folder, "cover.wav");
            using (FileTag tag = tagOf(wav)) {
                // JPEG bytes are stored with the PNG MIME type.
                tag.setCoverArtWork(CoverArtWork.Types.COVERARTTYPE_FRONTCOVER, jpeg, "image/png");
                tag.Store();
            }
            using (FileTag tag = tagOf(wav)) {
                using (CoverArtWork cover = tag.getCoverArtWork(0)) {
                    // On reading, the MIME type is taken from the content and the cover is flagged
                    // as corrected.
                    Assert.True(cover.WasCorrected);
                    Assert.Equal("image/jpeg", cover.MimeType);
                }
                // Only after the repair and a Store does the file hold the corrected type, so the
                // next read no longer flags it.
                tag.RepairAutoCorrectedCoverArtWorks();
                tag.Store();
            }
            using (FileTag tag = tagOf(wav))
            using (CoverArtWork cover = tag.getCoverArtWork(0)) {
                Assert.False(cover.WasCorrected);
                Assert.Equal("image/jpeg", cover.MimeType);
            }
        }

        [Fact]
        public void UnsupportedAndMissingFilesRaiseFileTagException()
        {
            string text = Path.Combine(folder, "notes.txt");
            System.IO.File.WriteAllText(text, "no audio");
            string fakeWav = Path.Combine(folder, "fake.wav");
            System.IO.File.WriteAllText(fakeWav, "no audio");

            // A plain file name is judged by its extension; this file does not exist.
            Assert.True(FileTag.AreSupported("Artist - Title.mp3"));
            Assert.True(FileTag.AreSupported(Peru.Pathes.NativePathToUri(makeWav(folder, "x.wav"))));
            Assert.False(FileTag.AreSupported(text));
            Assert.False(FileTag.AreSupported("noextension"));

            foreach (Peru.Uri uri in new[] { Peru.Pathes.NativePathToUri(text), Peru.Pathes.NativePathToUri(fakeWav),
                                              Peru.Pathes.NativePathToUri(Path.Combine(folder, "missing.wav")), new Peru.Uri("cdda://D:/1") }) {
                using (FileTag tag = new FileTag(uri)) {
                    // Opening the tag does not throw; reading a field does.
                    Assert.Throws<FileTagException>(() => tag.Title);
                    // canHave answers false for these sources instead of throwing.
                    Assert.False(tag.canHave(FileTag.Caps.Title));
                }
            }
            // Opening a missing file for tags does not create it.
            Assert.False(System.IO.File.Exists(Path.Combine(folder, "missing.wav")));
        }
    }
}
