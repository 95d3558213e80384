// Stand-in for the maker's Playlist.Interop library: reads and writes m3u, m3u8, pls, wpl, xspf and cue playlists in managed code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Peru;

namespace Playlist.Interop
{
    /// <summary>A playlist format and its file extensions (with dot).</summary>
    public class PlaylistType : IDisposable
    {
        internal PlaylistType(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }

        public string Name { get; }

        public string[] Extensions { get; }

        public void Dispose() { }
    }

    /// <summary>One entry: a file (or a part of it, for cue sheets) and its tags.</summary>
    public class PlaylistItem : IDisposable
    {
        internal PlaylistItem(Peru.Uri uri, string title)
        {
            Uri = uri;
            Title = title;
        }

        public Peru.Uri Uri { get; }

        public string Title { get; internal set; }

        public string Artist { get; internal set; }

        public string Album { get; internal set; }

        /// <summary>Start within the file in seconds.</summary>
        public double SourceStartOffset { get; internal set; }

        /// <summary>Length in seconds; 0 when it runs to the end of the file or is not known.</summary>
        public double Duration { get; internal set; }

        public void Dispose() { }
    }

    public class PlaylistFile : IDisposable
    {
        private readonly List<PlaylistItem> m_items = new List<PlaylistItem>();

        public string Album { get; set; }

        public string AlbumArtist { get; set; }

        public int ItemCount => m_items.Count;

        public PlaylistItem GetItem(int index) => index >= 0 && index < m_items.Count ? m_items[index] : null;

        /// <summary>Adds a file; a relative URI is written as a path relative to the playlist.</summary>
        public void AddItem(Peru.Uri uri, string title) => m_items.Add(new PlaylistItem(uri, title));

        internal void Add(PlaylistItem item) => m_items.Add(item);

        internal IEnumerable<PlaylistItem> Items => m_items;

        public void Dispose() { }
    }

    public static class PlaylistFactory
    {
        private static readonly PlaylistType[] s_types =
        {
            new PlaylistType("M3U", ".m3u"),
            new PlaylistType("M3U (UTF-8)", ".m3u8"),
            new PlaylistType("PLS", ".pls"),
            new PlaylistType("WPL", ".wpl"),
            new PlaylistType("XSPF", ".xspf"),
            new PlaylistType("CUE", ".cue")
        };

        public static int PlaylistTypeCount => s_types.Length;

        public static PlaylistType GetPlayListType(int index) => index >= 0 && index < s_types.Length ? s_types[index] : null;

        public static PlaylistFile GetEmptyPlaylist() => new PlaylistFile();

        private static string Extension(Peru.Uri uri) => uri?.FileExtension.ToLowerInvariant() ?? string.Empty;

        public static bool IsPlaylistSupported(Peru.Uri uri)
        {
            string ext = Extension(uri);
            return ext.Length > 0 && Array.Exists(s_types, t => Array.IndexOf(t.Extensions, ext) >= 0);
        }

        /// <summary>Writes the playlist in the format of the target's extension; false when it is not supported or cannot be written.</summary>
        public static bool SavePlaylist(PlaylistFile playlist, Peru.Uri target)
        {
            if (playlist == null || !IsPlaylistSupported(target)) return false;
            string text;
            Encoding encoding = new UTF8Encoding(false);
            switch (Extension(target))
            {
                case ".m3u": text = WriteM3u(playlist); encoding = Encoding.Latin1; break;
                case ".m3u8": text = WriteM3u(playlist); break;
                case ".pls": text = WritePls(playlist); break;
                case ".wpl": text = WriteXml(playlist, true); break;
                case ".xspf": text = WriteXml(playlist, false); break;
                default: text = WriteCue(playlist); break;
            }
            try
            {
                File.WriteAllText(Pathes.UriToNativePath(target), text, encoding);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>Reads a playlist; relative entries are resolved against its folder. Null when it cannot be read.</summary>
        public static PlaylistFile LoadPlaylist(Peru.Uri source)
        {
            if (!IsPlaylistSupported(source) || !Peru.System.FileExists(source)) return null;
            try
            {
                byte[] data = File.ReadAllBytes(Pathes.UriToNativePath(source));
                string text;
                try { text = new UTF8Encoding(false, true).GetString(data); }
                catch (DecoderFallbackException) { text = Encoding.Latin1.GetString(data); }
                if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
                Peru.Uri folder = source.FolderURI;
                switch (Extension(source))
                {
                    case ".pls": return ReadPls(text, folder);
                    case ".wpl": return ReadXml(text, folder, "media", "src");
                    case ".xspf": return ReadXml(text, folder, "track", "location");
                    case ".cue": return ReadCue(text, folder);
                    default: return ReadM3u(text, folder);
                }
            }
            catch (IOException) { return null; }
            catch (XmlException) { return null; }
        }

        /// <summary>The path written for an entry: native for files, the URI text for anything else.</summary>
        private static string EntryText(Peru.Uri uri)
        {
            if (uri.Scheme == null || uri.Scheme.Equals("file", StringComparison.OrdinalIgnoreCase)) return Pathes.UriToNativePath(uri);
            return uri.ToString();
        }

        /// <summary>An entry read from a playlist: a URI, an absolute native path or a path relative to the playlist.</summary>
        private static Peru.Uri EntryUri(string entry, Peru.Uri folder, bool bUriReference = false)
        {
            entry = entry.Trim();
            if (entry.Length == 0) return null;
            if (entry.IndexOf("://", StringComparison.Ordinal) > 1) return new Peru.Uri(entry);
            Peru.Uri uri = bUriReference ? new Peru.Uri(entry) : Pathes.NativePathToUri(entry);
            return uri.IsRelative ? new Peru.Uri(folder, uri) : uri;
        }

        private static string WriteM3u(PlaylistFile playlist)
        {
            var sb = new StringBuilder("#EXTM3U\r\n");
            foreach (var item in playlist.Items)
            {
                sb.Append("#EXTINF:-1,").Append(item.Title ?? item.Uri.Filename).Append("\r\n");
                sb.Append(EntryText(item.Uri)).Append("\r\n");
            }
            return sb.ToString();
        }

        private static PlaylistFile ReadM3u(string text, Peru.Uri folder)
        {
            var playlist = new PlaylistFile();
            string title = null;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.StartsWith("#EXTINF:", StringComparison.OrdinalIgnoreCase))
                {
                    int comma = line.IndexOf(',');
                    title = comma >= 0 ? line.Substring(comma + 1) : null;
                }
                else if (line.Length > 0 && !line.StartsWith("#"))
                {
                    Peru.Uri uri = EntryUri(line, folder);
                    if (uri != null) playlist.AddItem(uri, title);
                    title = null;
                }
            }
            return playlist;
        }

        private static string WritePls(PlaylistFile playlist)
        {
            var sb = new StringBuilder("[playlist]\r\n");
            int n = 0;
            foreach (var item in playlist.Items)
            {
                n++;
                sb.Append("File").Append(n).Append('=').Append(EntryText(item.Uri)).Append("\r\n");
                sb.Append("Title").Append(n).Append('=').Append(item.Title ?? item.Uri.Filename).Append("\r\n");
                sb.Append("Length").Append(n).Append("=-1\r\n");
            }
            sb.Append("NumberOfEntries=").Append(n).Append("\r\nVersion=2\r\n");
            return sb.ToString();
        }

        private static PlaylistFile ReadPls(string text, Peru.Uri folder)
        {
            var files = new SortedDictionary<int, string>();
            var titles = new Dictionary<int, string>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line.Substring(0, eq).ToLowerInvariant();
                if (key.StartsWith("file") && int.TryParse(key.Substring(4), out int f)) files[f] = line.Substring(eq + 1);
                else if (key.StartsWith("title") && int.TryParse(key.Substring(5), out int t)) titles[t] = line.Substring(eq + 1);
            }
            var playlist = new PlaylistFile();
            foreach (var pair in files)
            {
                Peru.Uri uri = EntryUri(pair.Value, folder);
                if (uri != null) playlist.AddItem(uri, titles.TryGetValue(pair.Key, out string title) ? title : null);
            }
            return playlist;
        }

        private static string WriteXml(PlaylistFile playlist, bool wpl)
        {
            var stream = new MemoryStream();
            var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = wpl, Encoding = new UTF8Encoding(false) };
            using (var w = XmlWriter.Create(stream, settings))
            {
                if (wpl)
                {
                    w.WriteProcessingInstruction("wpl", "version=\"1.0\"");
                    w.WriteStartElement("smil");
                    w.WriteStartElement("head");
                    w.WriteElementString("title", playlist.Album ?? string.Empty);
                    w.WriteEndElement();
                    w.WriteStartElement("body");
                    w.WriteStartElement("seq");
                    foreach (var item in playlist.Items)
                    {
                        w.WriteStartElement("media");
                        w.WriteAttributeString("src", EntryText(item.Uri));
                        w.WriteEndElement();
                    }
                }
                else
                {
                    const string ns = "http://xspf.org/ns/0/";
                    w.WriteStartElement("playlist", ns);
                    w.WriteAttributeString("version", "1");
                    w.WriteStartElement("trackList", ns);
                    foreach (var item in playlist.Items)
                    {
                        w.WriteStartElement("track", ns);
                        w.WriteElementString("location", ns, item.Uri.ToString());
                        if (!string.IsNullOrEmpty(item.Title)) w.WriteElementString("title", ns, item.Title);
                        w.WriteEndElement();
                    }
                }
                w.WriteEndDocument();
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>Entries are the elements named element: their attribute (wpl) or child element (xspf) named field holds the location.</summary>
        private static PlaylistFile ReadXml(string text, Peru.Uri folder, string element, string field)
        {
            var doc = new XmlDocument();
            doc.LoadXml(text);
            var playlist = new PlaylistFile();
            foreach (XmlNode node in doc.GetElementsByTagName("*"))
            {
                if (node.LocalName != element) continue;
                string location = null, title = null, creator = null, album = null;
                if (node.Attributes?[field] != null) location = node.Attributes[field].Value;
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.LocalName == field) location = child.InnerText;
                    else if (child.LocalName == "title") title = child.InnerText;
                    else if (child.LocalName == "creator") creator = child.InnerText;
                    else if (child.LocalName == "album") album = child.InnerText;
                }
                Peru.Uri uri = location == null ? null : EntryUri(location, folder, field == "location");
                if (uri == null) continue;
                playlist.Add(new PlaylistItem(uri, title) { Artist = creator, Album = album });
            }
            return playlist;
        }

        private static string WriteCue(PlaylistFile playlist)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(playlist.AlbumArtist)) sb.Append("PERFORMER \"").Append(playlist.AlbumArtist).Append("\"\r\n");
            if (!string.IsNullOrEmpty(playlist.Album)) sb.Append("TITLE \"").Append(playlist.Album).Append("\"\r\n");
            int n = 0;
            foreach (var item in playlist.Items)
            {
                sb.Append("FILE \"").Append(EntryText(item.Uri)).Append("\" WAVE\r\n");
                sb.Append("  TRACK ").Append((++n).ToString("00")).Append(" AUDIO\r\n");
                if (!string.IsNullOrEmpty(item.Title)) sb.Append("    TITLE \"").Append(item.Title).Append("\"\r\n");
                sb.Append("    INDEX 01 00:00:00\r\n");
            }
            return sb.ToString();
        }

        /// <summary>Each TRACK becomes an item; its start is INDEX 01 (mm:ss:ff, 75 frames a second) and it lasts until the next track in the same file.</summary>
        private static PlaylistFile ReadCue(string text, Peru.Uri folder)
        {
            var playlist = new PlaylistFile();
            Peru.Uri file = null;
            PlaylistItem current = null, previous = null;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                int space = line.IndexOf(' ');
                string keyword = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
                string quoted = rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0 ? rest.Substring(1, rest.IndexOf('"', 1) - 1) : rest;
                switch (keyword)
                {
                    case "FILE":
                        file = EntryUri(quoted, folder);
                        previous = null;
                        break;
                    case "TRACK":
                        if (current != null) previous = current;
                        current = file == null ? null : new PlaylistItem(file, null);
                        if (current != null) playlist.Add(current);
                        break;
                    case "TITLE":
                        if (current == null) playlist.Album = quoted; else current.Title = quoted;
                        break;
                    case "PERFORMER":
                        if (current == null) playlist.AlbumArtist = quoted; else current.Artist = quoted;
                        break;
                    case "INDEX":
                        string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (current == null || parts.Length < 2 || parts[0] != "01") break;
                        string[] t = parts[1].Split(':');
                        if (t.Length != 3) break;
                        current.SourceStartOffset = int.Parse(t[0], CultureInfo.InvariantCulture) * 60 + int.Parse(t[1], CultureInfo.InvariantCulture)
                                                    + int.Parse(t[2], CultureInfo.InvariantCulture) / 75.0;
                        if (previous != null && previous.Uri.Equals(current.Uri))
                            previous.Duration = current.SourceStartOffset - previous.SourceStartOffset;
                        break;
                }
            }
            return playlist;
        }
    }
}
