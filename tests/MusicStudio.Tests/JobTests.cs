using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.PlaylistExtensions;
using Xunit;

namespace MusicStudio.Tests
{
    /// <summary>
    /// The jobs of the main menu, as far as their own classes run without WPF and the engine.
    /// </summary>
    public class JobTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "JobTests_" + Guid.NewGuid().ToString("N"));

        public JobTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Projects and playlist formats whose constructors reach WPF (the track list's collection
        /// binding, the player icon) are taken without them; the jobs use only their values.
        /// </summary>
        private static T withoutConstructor<T>()
        {
            return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        }

        private static MusicTrack track(string path)
        {
            return new MusicTrack { SourceURI = Peru.Pathes.NativePathToUri(path), Filename = Path.GetFileName(path) };
        }

        // --- Playlist generator ---

        [Fact]
        public void PlaylistGeneratorWritesEntriesRelativeToThePlaylistsFolder()
        {
            var project = withoutConstructor<PlaylistGeneratorProject>();
            var format = withoutConstructor<M3U8Extension>();
            format.FileExtension = ".m3u8";
            format.IsRelativePath = true;
            project.PlaylistExtension = format;
            project.Filename = "list";
            // SetSelectedFolder goes through Utils, which needs WindowsBase.
            typeof(PlaylistGeneratorProject).GetField("m_selectedFolder", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(project, Peru.Pathes.NativePathToUri(folder + Path.DirectorySeparatorChar));
            string other = Path.Combine(Path.GetDirectoryName(folder), "other", "b.mp3");
            project.Tracks = new ObservableCollection<MusicTrack> { track(Path.Combine(folder, "sub", "a.wav")), track(other) };

            IWorker worker = project.CreateWorker();
            // The engine's temp memory is cleared after every job, the only native call on this path;
            // here it fails after the playlist is written.
            try { worker.Execute(); } catch (DllNotFoundException) { }

            string[] lines = File.ReadAllLines(Path.Combine(folder, "list.m3u8"));
            Assert.Equal(new[] { "#EXTM3U", "#EXTINF:-1,a.wav", Path.Combine("sub", "a.wav"), "#EXTINF:-1,b.mp3", Path.Combine("..", "other", "b.mp3") }, lines);
            // The tracks keep their own paths.
            Assert.Equal(Peru.Pathes.NativePathToUri(Path.Combine(folder, "sub", "a.wav")), project.Tracks[0].SourceURI);
        }

        // --- Settings: a project's "don't show again" answers stay under its own key ---

        [Fact]
        public void DontShowAgainAnswersAreStoredPerProject()
        {
            AppInfo.ValueStore = Peru.ValueStore.CreateValueStore(Peru.Pathes.NativePathToUri(Path.Combine(folder, "settings.txt")), Peru.ValueStore.Access.ReadWrite);
            var tags = withoutConstructor<EditFileTagsProject>();
            var organize = withoutConstructor<OrganizeProject>();

            tags.SetShowMessageDialogForProject(Constants.Registry_ShowMessage_DeleteTracks, false);
            Assert.False(tags.ShowMessageDialogForProject(Constants.Registry_ShowMessage_DeleteTracks));
            Assert.True(organize.ShowMessageDialogForProject(Constants.Registry_ShowMessage_DeleteTracks));
            Assert.True(AppInfo.DoShowMessageDialog(Constants.Registry_ShowMessage_DeleteTracks));
        }

        // --- Editor (cut room, edit tracks): dragging a selection, selecting rows ---

        [Fact]
        public void ASelectionStartsAtThePressPointOnceTheDragPassesTheKickoff()
        {
            var selection = new EditableRange(false);
            selection.StartEdit(10, 0, 0.5);
            Assert.True(selection.KickoffArmed());
            selection.MoveSelectedMarkerToTime(10.3);
            Assert.Equal(new[] { 0.0, 0.0 }, new[] { selection.From, selection.To });
            selection.MoveSelectedMarkerToTime(14);
            Assert.False(selection.KickoffArmed());
            Assert.Equal(new[] { 10.0, 14.0 }, new[] { selection.From, selection.To });
            selection.MoveSelectedMarkerToTime(12);
            Assert.Equal(new[] { 10.0, 12.0 }, new[] { selection.From, selection.To });

            // Grabbing the start marker moves only the start.
            selection.StartEdit(10, -1, 0);
            selection.MoveSelectedMarkerToTime(8);
            Assert.Equal(new[] { 8.0, 12.0 }, new[] { selection.From, selection.To });

            // A cursor moves as one point and has no length.
            var cursor = new EditableRange(5, 9, true);
            cursor.StartEdit(7, 1, 0);
            Assert.Equal(new[] { 7.0, 7.0 }, new[] { cursor.From, cursor.To });
            cursor.MoveSelectedMarkerToTime(3);
            Assert.Equal(new[] { 3.0, 3.0 }, new[] { cursor.From, cursor.To });
        }

        [Fact]
        public void ShiftClickSelectsEveryRowBetweenTheFirstClickedRowAndTheClickedOne()
        {
            var rows = new SelectedRowList(5);
            rows.Add(3);
            rows.Add(3);
            rows.Add(6);
            Assert.Equal(new[] { 3 }, rows.SelectedRows);
            rows.ChangeRange(1);
            Assert.Equal(new[] { 1, 2, 3 }, rows.SelectedRows);
            rows.ChangeRange(5);
            Assert.Equal(new[] { 3, 4, 5 }, rows.SelectedRows);
            rows.ChangeRange(6);
            Assert.Equal(new[] { 3, 4, 5 }, rows.SelectedRows);

            // Without a first row the shift-clicked row becomes it.
            rows.Clear();
            rows.ChangeRange(2);
            rows.ChangeRange(0);
            Assert.Equal(new[] { 0, 1, 2 }, rows.SelectedRows);
        }
    }
}
