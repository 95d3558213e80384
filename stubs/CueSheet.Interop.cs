// Stand-in for the maker's CueSheet.Interop library: writes cue sheets (one FILE per entry, TRACK/INDEX 01 mm:ss:ff) in managed code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Peru;

namespace CueSheet.Interop
{
    public class CueSheetTrack : IDisposable
    {
        public string Title { get; set; }

        public string Performer { get; set; }

        public string Genre { get; set; }

        public string Date { get; set; }

        /// <summary>Start of the track in the file, in seconds.</summary>
        public double SourceStartTime { get; set; }

        public void Dispose() { }
    }

    /// <summary>An audio file of the cue sheet and its tracks.</summary>
    public class CueSheetFileEntry : IDisposable
    {
        private readonly List<CueSheetTrack> m_tracks = new List<CueSheetTrack>();

        public CueSheetFileEntry(Peru.Uri file)
        {
            File = file;
        }

        public Peru.Uri File { get; }

        /// <summary>Keeps a copy, so the caller may dispose its track.</summary>
        public void AddTrack(CueSheetTrack track)
        {
            m_tracks.Add(new CueSheetTrack { Title = track.Title, Performer = track.Performer, Genre = track.Genre, Date = track.Date, SourceStartTime = track.SourceStartTime });
        }

        internal IReadOnlyList<CueSheetTrack> Tracks => m_tracks;

        public void Dispose() { }
    }

    public class CueSheetFile : IDisposable
    {
        public const string COMMON_FILE_EXTENSION = ".cue";

        private readonly List<CueSheetFileEntry> m_files = new List<CueSheetFileEntry>();

        public string Album { get; set; }

        public string AlbumArtist { get; set; }

        public void AddFile(CueSheetFileEntry entry) => m_files.Add(entry);

        /// <summary>
        /// Writes the cue sheet (UTF-8). With bRelativePaths a file in or below the cue sheet's
        /// folder is named relative to it, as players expect; otherwise by its full path.
        /// </summary>
        public bool Save(Peru.Uri target, bool bRelativePaths)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(AlbumArtist)) sb.Append("PERFORMER ").Append(Quote(AlbumArtist)).Append("\r\n");
            if (!string.IsNullOrEmpty(Album)) sb.Append("TITLE ").Append(Quote(Album)).Append("\r\n");
            int number = 0;
            foreach (var entry in m_files)
            {
                string path = Pathes.UriToNativePath(entry.File);
                if (bRelativePaths && Pathes.IsChildOf(entry.File, target.FolderURI))
                {
                    var relative = new Peru.Uri(entry.File.ToString());
                    relative.MakeRelative(target);
                    path = Pathes.UriToNativePath(relative);
                }
                string ext = entry.File.FileExtension.ToLowerInvariant();
                sb.Append("FILE ").Append(Quote(path)).Append(ext == ".mp3" ? " MP3" : ext == ".aif" || ext == ".aiff" ? " AIFF" : " WAVE").Append("\r\n");
                foreach (var track in entry.Tracks)
                {
                    sb.Append("  TRACK ").Append((++number).ToString("00")).Append(" AUDIO\r\n");
                    if (!string.IsNullOrEmpty(track.Genre)) sb.Append("    REM GENRE ").Append(Quote(track.Genre)).Append("\r\n");
                    if (!string.IsNullOrEmpty(track.Date)) sb.Append("    REM DATE ").Append(track.Date).Append("\r\n");
                    if (!string.IsNullOrEmpty(track.Title)) sb.Append("    TITLE ").Append(Quote(track.Title)).Append("\r\n");
                    if (!string.IsNullOrEmpty(track.Performer)) sb.Append("    PERFORMER ").Append(Quote(track.Performer)).Append("\r\n");
                    sb.Append("    INDEX 01 ").Append(Time(track.SourceStartTime)).Append("\r\n");
                }
            }
            global::System.IO.File.WriteAllText(Pathes.UriToNativePath(target), sb.ToString(), new UTF8Encoding(false));
            return true;
        }

        private static string Quote(string text) => "\"" + text.Replace("\"", "'") + "\"";

        /// <summary>mm:ss:ff with 75 frames a second; minutes may exceed 99.</summary>
        private static string Time(double seconds)
        {
            long frames = (long)Math.Round(Math.Max(0, seconds) * 75);
            return (frames / 4500).ToString("00") + ":" + (frames / 75 % 60).ToString("00") + ":" + (frames % 75).ToString("00");
        }

        public void Dispose() { }
    }
}

// Imported by the project without taking anything from it.
namespace CueSheet.Interop.Classes { internal static class NamespaceMarker { } }
