using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;
using Xunit;
using TitlePart = MusicStudio.Classes.AudioRecordingAppTitle.MainWindowTitleParts;

namespace MusicStudio.Tests
{
    public class ModelTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ModelTests_" + Guid.NewGuid().ToString("N"));

        public ModelTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A 0.1 s mono 16-bit PCM WAV file of silence.
        /// </summary>
        private string makeWav(string name)
        {
            string path = Path.Combine(folder, name);
            using (var w = new BinaryWriter(File.Create(path))) {
                int n = 8820;
                w.Write("RIFF".ToCharArray()); w.Write(36 + n); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(n); w.Write(new byte[n]);
            }
            return path;
        }

        private MusicTrack loadTrack(string path)
        {
            MusicTrack track = new MusicTrack { SourceURI = Peru.Pathes.NativePathToUri(path) };
            using (TrackFileTag tag = new TrackFileTag(track, track.SourceURI))
                tag.Load(false);
            return track;
        }

        // --- Recording: artist and title from the window title of the recorded app ---

        [Fact]
        public void RecordedAppTitlesSplitIntoArtistAndTitleByTheAppsOrder()
        {
            var spotify = AudioRecordingAppTitle.GetByExeName("Spotify.exe").EvaluateWindowTitle("Daft Punk - One More Time - Radio Edit");
            Assert.Equal("Daft Punk", spotify[TitlePart.CurrentArtist]);
            Assert.Equal("One More Time - Radio Edit", spotify[TitlePart.CurrentTitle]);

            var tidal = AudioRecordingAppTitle.GetByExeName("TIDAL.exe").EvaluateWindowTitle("One More Time - Daft Punk");
            Assert.Equal("Daft Punk", tidal[TitlePart.CurrentArtist]);
            Assert.Equal("One More Time", tidal[TitlePart.CurrentTitle]);

            // The player's own name alone is cut off: nothing to name a recording after.
            var idle = AudioRecordingAppTitle.GetByExeName("Spotify.exe").EvaluateWindowTitle("Spotify Premium");
            Assert.Equal(0, idle.NumberOfContentParts);
        }

        [Fact]
        public void BrowserTitlesAreParsedByTheWebAppTheyShow()
        {
            var chrome = AudioRecordingAppTitle.GetByExeName("chrome.exe");
            var result = chrome.EvaluateWindowTitle("Never Gonna Give You Up - YouTube - Google Chrome");
            Assert.Equal("youtube", result.BrowserAppId);
            Assert.Equal("Never Gonna Give You Up", result[TitlePart.CurrentTitle]);
            Assert.True(chrome.IsBrowserAudioAppWindowTitle("Never Gonna Give You Up - YouTube - Google Chrome"));
            Assert.False(chrome.IsBrowserAudioAppWindowTitle("Search results - Google Chrome"));
            Assert.Null(chrome.EvaluateWindowTitle(""));
        }

        // --- Editor: cutting a selection moves the playback loop, undo and redo ---

        [Fact]
        public void PlaybackLoopFollowsACutSelection()
        {
            // The cut lies inside the loop: the loop gets shorter by the cut.
            var loop = RangeUtils.correctPlaybackLoopAfterCut(new EditableRange(10, 50, false), new EditableRange(20, 30, false));
            Assert.Equal(new[] { 10.0, 40.0 }, new[] { loop.From, loop.To });
            // The loop lies inside the cut: nothing is left of it.
            loop = RangeUtils.correctPlaybackLoopAfterCut(new EditableRange(20, 30, false), new EditableRange(10, 50, false));
            Assert.Equal(new[] { 0.0, 0.0 }, new[] { loop.From, loop.To });
            // The cut takes the loop's end or start.
            loop = RangeUtils.correctPlaybackLoopAfterCut(new EditableRange(10, 30, false), new EditableRange(20, 40, false));
            Assert.Equal(new[] { 10.0, 20.0 }, new[] { loop.From, loop.To });
            loop = RangeUtils.correctPlaybackLoopAfterCut(new EditableRange(30, 50, false), new EditableRange(20, 40, false));
            Assert.Equal(new[] { 40.0, 50.0 }, new[] { loop.From, loop.To });
            // A cursor (point) cuts nothing.
            loop = RangeUtils.correctPlaybackLoopAfterCut(new EditableRange(10, 50, false), new EditableRange(20, true));
            Assert.Equal(new[] { 10.0, 50.0 }, new[] { loop.From, loop.To });
        }

        [Fact]
        public void UndoStackDropsTheRedoBranchOnANewEdit()
        {
            var stack = new UndoStack<string>();
            Assert.False(stack.CanDoUndo);
            stack.PushState("a"); stack.PushState("b"); stack.PushState("c");
            Assert.Equal("b", stack.Undo());
            Assert.Equal("a", stack.Undo());
            Assert.False(stack.CanDoUndo);
            Assert.Null(stack.Undo());
            Assert.Equal("b", stack.Redo());
            stack.PushState("d");
            Assert.False(stack.CanDoRedo);
            Assert.Equal("b", stack.Undo());
            Assert.Equal("d", stack.Redo());
        }

        // --- File names from tags (rip, convert, organize) ---

        [Fact]
        public void FilenamePatternsAreFilledFromTheTrack()
        {
            MusicTrack track = loadTrack(makeWav("source.wav"));
            track.SetTrackNumber(3);
            track.Artist = "AC/DC";
            track.Title = "Thunderstruck";
            track.DiscNumber = "2/3";

            Assert.Equal("03. AC/DC - Thunderstruck", FilenameGenerator.ReplaceTrackValuesInFormatString(track, "%TRACK%. %ARTIST% - %TITLE%"));
            // Slashes in tag values must not make folders; slashes of the pattern do.
            Assert.Equal("AC-DC/2-03 Thunderstruck", FilenameGenerator.ReplaceTrackValuesInFormatString(track, "%ARTIST%/%DISC%-%TRACK% %TITLE%", true));
            // Unknown placeholders are dropped, an empty title falls back to the file name.
            track.Title = "";
            Assert.Equal("source", FilenameGenerator.ReplaceTrackValuesInFormatString(track, "%NOSUCH%%TITLE_OR_FILENAME%"));
            Assert.Equal("Unknown title", FilenameGenerator.ReplaceTrackValuesInFormatString(track, "%TITLE%"));
        }

        [Fact]
        public void TargetFilesNeverOverwriteAnExistingFile()
        {
            Peru.Uri target = Peru.Pathes.NativePathToUri(folder + Path.DirectorySeparatorChar);
            File.WriteAllText(Path.Combine(folder, "song.mp3"), "");
            Assert.Equal("song(1).mp3", FilenameGenerator.GenerateTargetUri(target, "song.mp3").Filename);
            File.WriteAllText(Path.Combine(folder, "song(1).mp3"), "");
            Assert.Equal("song(2).mp3", FilenameGenerator.GenerateTargetUri(target, "song(1).mp3").Filename);
            // A file may keep its own name (renaming after a tag change).
            Peru.Uri own = Peru.Pathes.NativePathToUri(Path.Combine(folder, "song.mp3"));
            Assert.Equal("song.mp3", FilenameGenerator.GenerateTargetUri(target, "song.mp3", own).Filename);
            Assert.Equal("new.mp3", FilenameGenerator.GenerateTargetUri(target, "new.mp3").Filename);
        }

        // --- Edit file tags: only changed tags are written ---

        [Fact]
        public void LoadedTracksCountAsUnchangedUntilATagChanges()
        {
            string wav = makeWav("tagged.wav");
            using (var tag = new MusicStudio.Interop.Classes.FileTag(Peru.Pathes.NativePathToUri(wav))) {
                tag.Title = "Old"; tag.Artist = "Artist"; tag.Store();
            }

            MusicTrack track = loadTrack(wav);
            Assert.Equal("Old", track.Title);
            Assert.False(track.FileTagsChanged);
            track.Artist = "Artist";
            Assert.False(track.FileTagsChanged);
            track.Title = "New";
            Assert.True(track.FileTagsChanged);

            // A copy for a dialog keeps the changed state and can be thrown away.
            MusicTrack copy = new MusicTrack(track);
            copy.Album = "Other";
            Assert.True(copy.FileTagsChanged);
            Assert.Null(track.Album);
        }

        // --- Adding files: playlists are replaced by their entries ---

        [Fact]
        public void PlaylistsAddEveryEntryOrEachFileOnce()
        {
            string a = makeWav("a.wav"), b = makeWav("b.wav");
            string m3u = Path.Combine(folder, "list.m3u");
            File.WriteAllLines(m3u, new[] { a, b, a });
            Assert.Equal(3, Utils.getPlaylistPathsForFile(m3u, PlaylistHandling.LoadTracks).Count);
            Assert.Equal(2, Utils.getPlaylistPathsForFile(m3u, PlaylistHandling.LoadUniqueFiles).Count);

            // A cue sheet names parts of one file: as tracks they keep their start, length and title.
            string cue = Path.Combine(folder, "album.cue");
            File.WriteAllLines(cue, new[] {
                "PERFORMER \"Band\"", "TITLE \"Album\"", "FILE \"a.wav\" WAVE",
                "  TRACK 01 AUDIO", "    TITLE \"One\"", "    INDEX 01 00:00:00",
                "  TRACK 02 AUDIO", "    TITLE \"Two\"", "    INDEX 01 01:00:00" });
            List<AddFileInfo> parts = Utils.getPlaylistPathsForFile(cue, PlaylistHandling.LoadTracks);
            Assert.Equal(new[] { "One", "Two" }, parts.Select(p => p.Title));
            Assert.Equal(new[] { 0.0, 60.0 }, parts.Select(p => p.SourceStartOffset));
            Assert.Equal(60.0, parts[0].Duration);
            Assert.Equal(new[] { "Album", "Album" }, parts.Select(p => p.Album));
            Assert.Single(Utils.getPlaylistPathsForFile(cue, PlaylistHandling.LoadUniqueFiles));
        }

        // --- Analyze files: the extension must fit the content ---

        [Fact]
        public void FileExtensionsAreCheckedAgainstTheContent()
        {
            string wav = makeWav("sound.wav");
            File.Copy(wav, Path.Combine(folder, "wrong.mp3"));
            Assert.Equal(new[] { ".wav" }, AnalyzeAudioFilesWorker.GetFittingFileExtensions(Path.Combine(folder, "wrong.mp3")));

            string mp3 = Path.Combine(folder, "tagged.mp3");
            File.WriteAllBytes(mp3, new byte[] { (byte)'I', (byte)'D', (byte)'3', 4, 0, 0, 0, 0, 0, 0 });
            Assert.Equal(new[] { ".mp3" }, AnalyzeAudioFilesWorker.GetFittingFileExtensions(mp3));

            string text = Path.Combine(folder, "notes.mp3");
            File.WriteAllText(text, "no audio");
            Assert.Null(AnalyzeAudioFilesWorker.GetFittingFileExtensions(text));
        }
    }
}
