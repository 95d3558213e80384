/*
 * Tests the track model and the helpers around it that run without a window: window-title parsing
 * for recorded players and browsers, moving a playback loop after a cut, the undo stack, writing
 * only edited tags, cover stepping, mix speed, target paths, and extension checks against file
 * content. Tests that touch files use generated WAV files in a per-instance temporary folder.
 */
using System;
using System.IO;
using System.Reflection;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Worker;
using MusicStudio.Interop.Classes;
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
        /// Fills a new track from the file's tags through TrackFileTag, as a loaded track starts.
        /// </summary>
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
            // Spotify titles put the artist first and split at the first " - " only, so the title
            // keeps its own dash.
            var spotify = AudioRecordingAppTitle.GetByExeName("Spotify.exe").EvaluateWindowTitle("Daft Punk - One More Time - Radio Edit");
            Assert.Equal("Daft Punk", spotify[TitlePart.CurrentArtist]);
            Assert.Equal("One More Time - Radio Edit", spotify[TitlePart.CurrentTitle]);

            // TIDAL puts the title first and the artist last.
            var tidal = AudioRecordingAppTitle.GetByExeName("TIDAL.exe").EvaluateWindowTitle("One More Time - Daft Punk");
            Assert.Equal("Daft Punk", tidal[TitlePart.CurrentArtist]);
            Assert.Equal("One More Time", tidal[TitlePart.CurrentTitle]);

            // The player's own name alone is cut off: nothing to name a recording after.
            var idle = AudioRecordingAppTitle.GetByExeName("Spotify.exe").EvaluateWindowTitle("Spotify Premium");
            Assert.Equal(0, idle.NumberOfContentParts);

            // A player without a known order keeps the whole title.
            var unknown = AudioRecordingAppTitle.GetByExeName("foobar2000.exe").EvaluateWindowTitle("Queen - Bohemian Rhapsody");
            Assert.Equal("Queen - Bohemian Rhapsody", unknown[TitlePart.CurrentTitle]);
            // Without a known order the artist stays unset.
            Assert.False(unknown.HasValue(TitlePart.CurrentArtist));
        }

        [Fact]
        public void BrowserTitlesAreParsedByTheWebAppTheyShow()
        {
            var chrome = AudioRecordingAppTitle.GetByExeName("chrome.exe");
            var result = chrome.EvaluateWindowTitle("Never Gonna Give You Up - YouTube - Google Chrome");
            // The site and browser names are cut off the title, and the site names the web app.
            Assert.Equal("youtube", result.BrowserAppId);
            Assert.Equal("Never Gonna Give You Up", result[TitlePart.CurrentTitle]);
            Assert.True(chrome.IsBrowserAudioAppWindowTitle("Never Gonna Give You Up - YouTube - Google Chrome"));
            // A browser title without a known audio web app is not taken as one.
            Assert.False(chrome.IsBrowserAudioAppWindowTitle("Search results - Google Chrome"));
            // An empty title gives null, not an empty result.
            Assert.Null(chrome.EvaluateWindowTitle(""));

            // A web app that is not known splits at the bullet.
            result = AudioRecordingAppTitle.GetByExeName("firefox.exe").EvaluateWindowTitle("Bohemian Rhapsody \u2022 Queen - Mozilla Firefox");
            // Unknown web apps get the general id "webapp"; the part before the bullet is the
            // title and the part after it the artist.
            Assert.Equal("webapp", result.BrowserAppId);
            Assert.Equal(new[] { "Bohemian Rhapsody", "Queen" }, new[] { result[TitlePart.CurrentTitle], result[TitlePart.CurrentArtist] });
        }

        // --- Editor: cutting a selection moves the playback loop, undo and redo ---

        [Fact]
        public void PlaybackLoopFollowsACutSelection()
        {
            // The cut lies inside the loop: the loop gets shorter by the cut.
            var loop = RangeUtils.correctPlaybackLoopAfterCut(new EditableRange(10, 50, false), new EditableRange(20, 30, false));
            // Trace: the cut removes 10 units inside 10–50, so the end moves from 50 to 40.
            Assert.Equal(new[] { 10.0, 40.0 }, new[] { loop.From, loop.To });
            // The loop lies inside the cut: nothing is left of it.
            loop = RangeUtils.correctPlaybackLoopAfterCut(new EditableRange(20, 30, false), new EditableRange(10, 50, false));
            Assert.Equal(new[] { 0.0, 0.0 }, new[] { loop.From, loop.To });
            // The cut takes the loop's end or start.
            loop = RangeUtils.correctPlaybackLoopAfterCut(new EditableRange(10, 30, false), new EditableRange(20, 40, false));
            // The loop's part from 20 on is cut away, so it ends where the cut starts.
            Assert.Equal(new[] { 10.0, 20.0 }, new[] { loop.From, loop.To });
            loop = RangeUtils.correctPlaybackLoopAfterCut(new EditableRange(30, 50, false), new EditableRange(20, 40, false));
            // Only 40–50 of the loop survives and moves left by the cut's 20 units, giving 20–30.
            Assert.Equal(new[] { 20.0, 30.0 }, new[] { loop.From, loop.To });
            // A cursor (point) cuts nothing.
            loop = RangeUtils.correctPlaybackLoopAfterCut(new EditableRange(10, 50, false), new EditableRange(20, true));
            // The cursor's range has no length, so the loop is unchanged.
            Assert.Equal(new[] { 10.0, 50.0 }, new[] { loop.From, loop.To });
        }

        [Fact]
        public void UndoStackDropsTheRedoBranchOnANewEdit()
        {
            var stack = new UndoStack<string>();
            Assert.False(stack.CanDoUndo);
            // The last pushed state is the current one, so the first Undo returns the state before
            // it.
            stack.PushState("a"); stack.PushState("b"); stack.PushState("c");
            Assert.Equal("b", stack.Undo());
            Assert.Equal("a", stack.Undo());
            Assert.False(stack.CanDoUndo);
            // Undo at the oldest state returns null.
            Assert.Null(stack.Undo());
            Assert.Equal("b", stack.Redo());
            // Pushing after an Undo drops "c", the state Redo would have reached next.
            stack.PushState("d");
            Assert.False(stack.CanDoRedo);
            Assert.Equal("b", stack.Undo());
            // Redo now reaches the new state "d" instead.
            Assert.Equal("d", stack.Redo());
        }

        // --- Edit file tags: only edited tags are written ---

        private static Features features(bool bAutoRepair)
        {
            // KeepMetadata and AnalyzeAutoRepairSupport are the flags set; the tag test turns auto
            // repair on.
            FeaturesStruct values = new FeaturesStruct { AnalyzeAutoRepairSupport = bAutoRepair, KeepMetadata = true };
            // Features has no public constructor taking these values, so it is created through
            // reflection.
            return (Features)Activator.CreateInstance(typeof(Features), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { values }, null);
        }

        private static string[] titleAndArtist(string path)
        {
            using (var tag = new MusicStudio.Interop.Classes.FileTag(Peru.Pathes.NativePathToUri(path)))
                return new[] { tag.Title, tag.Artist };
        }

        [Fact]
        public void OnlyEditedTagsAreWrittenAndUneditedOnesAreRepaired()
        {
            AppInfo.Features = features(true);
            string wav = FileTagTests.makeWav(folder, "tagged.wav");
            using (var tag = new MusicStudio.Interop.Classes.FileTag(Peru.Pathes.NativePathToUri(wav))) {
                // The title ends in the BEL control character (U+0007), which the repair is
                // expected to strip.
                tag.Title = "Old\u0007"; tag.Artist = "Artist"; tag.Store();
            }

            MusicTrack track = loadTrack(wav);
            // Loading tags does not count as an edit.
            Assert.False(track.FileTagsChanged);
            track.Artist = "Artist";
            // Setting an unchanged value does not count as an edit either.
            Assert.False(track.FileTagsChanged);

            // Unedited: the file keeps its values, auto repair only strips the hidden sign.
            using (TrackFileTag tag = new TrackFileTag(track, track.SourceURI))
                tag.Store(true);
            // Both values stay, with the control character gone from the title.
            Assert.Equal(new[] { "Old", "Artist" }, titleAndArtist(wav));

            track.Title = "New";
            Assert.True(track.FileTagsChanged);
            using (TrackFileTag tag = new TrackFileTag(track, track.SourceURI))
                tag.Store(false);
            // After the edit, Store(false) writes the new title and keeps the artist.
            Assert.Equal(new[] { "New", "Artist" }, titleAndArtist(wav));

            // A copy for a dialog keeps the edited state and can be thrown away.
            MusicTrack copy = new MusicTrack(track);
            copy.Album = "Other";
            Assert.True(copy.FileTagsChanged);
            // The original keeps the empty album the file had.
            Assert.Equal("", track.Album);
        }

        // --- Covers, mixing and data discs: what the track model works out ---

        [Fact]
        public void CoverTypesAreSteppedThroughInOrderAndRoundTheEnd()
        {
            MusicTrack track = new MusicTrack();
            // A track without covers has no type to step to.
            Assert.Equal(CoverArtWork.Types.COVERARTTYPE_ERROR, track.NextAvailableCoverType);
            track.CoverArts[CoverArtWork.Types.COVERARTTYPE_MEDIA] = null;
            track.CoverArts[CoverArtWork.Types.COVERARTTYPE_BACKCOVER] = null;
            // The front cover is shown but not there: the steps start at either end.
            Assert.Equal(CoverArtWork.Types.COVERARTTYPE_BACKCOVER, track.NextAvailableCoverType);
            Assert.Equal(CoverArtWork.Types.COVERARTTYPE_MEDIA, track.PrevAvailableCoverType);
            track.CurrentCoverType = CoverArtWork.Types.COVERARTTYPE_MEDIA;
            // Stepping on from the media cover reaches the back cover.
            Assert.Equal(CoverArtWork.Types.COVERARTTYPE_BACKCOVER, track.NextAvailableCoverType);
            track.CoverArts.Remove(CoverArtWork.Types.COVERARTTYPE_BACKCOVER);
            // With only the current media cover left, there is no other type to step to.
            Assert.Equal(CoverArtWork.Types.COVERARTTYPE_ERROR, track.PrevAvailableCoverType);
        }

        [Fact]
        public void MixSpeedAndDiscPathComeFromTheTrack()
        {
            MusicTrack track = new MusicTrack { BeatsPerMinute = 120 };
            track.updateSpeedFactor(126);
            // The factor is the target tempo over the track's own: 126 / 120 = 1.05.
            Assert.Equal(1.05, track.SpeedFactor, 6);
            // Without a tempo of its own the track keeps its speed.
            track.BeatsPerMinute = 0;
            track.updateSpeedFactor(126);
            Assert.Equal(1.0, track.SpeedFactor);

            track.TargetFilename = "song.mp3";
            Assert.Equal("song.mp3", track.FullTargetFilename);
            track.TargetPath = "./";
            // "./" adds nothing to the file name.
            Assert.Equal("song.mp3", track.FullTargetFilename);
            track.TargetPath = "live/2001/";
            // Any other path is put before the file name as given.
            Assert.Equal("live/2001/song.mp3", track.FullTargetFilename);
        }

        // --- Analyze files: the extension must fit the content ---

        [Fact]
        public void FileExtensionsAreCheckedAgainstTheContent()
        {
            string wav = FileTagTests.makeWav(folder, "sound.wav");
            File.Copy(wav, Path.Combine(folder, "wrong.mp3"));
            // The content decides: WAV data named .mp3 fits only .wav.
            Assert.Equal(new[] { ".wav" }, AnalyzeAudioFilesWorker.GetFittingFileExtensions(Path.Combine(folder, "wrong.mp3")));

            string mp3 = Path.Combine(folder, "tagged.mp3");
            // Ten bytes starting with an "ID3" tag header are enough to count as MP3.
            File.WriteAllBytes(mp3, new byte[] { (byte)'I', (byte)'D', (byte)'3', 4, 0, 0, 0, 0, 0, 0 });
            Assert.Equal(new[] { ".mp3" }, AnalyzeAudioFilesWorker.GetFittingFileExtensions(mp3));

            string text = Path.Combine(folder, "notes.mp3");
            File.WriteAllText(text, "no audio");
            // Content that fits no known type gives null, not an empty array.
            Assert.Null(AnalyzeAudioFilesWorker.GetFittingFileExtensions(text));
        }
    }
}
