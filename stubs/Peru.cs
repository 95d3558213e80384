// Stand-in for the maker's Peru core library (not rebuilt): managed code over System.IO for files, URIs, logs and value stores; no native call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Peru
{
    /// <summary>Holds a native handle; the stand-in frees nothing, it only forgets the handle.</summary>
    public class BaseObject : IDisposable
    {
        protected IntPtr instance;

        public BaseObject(IntPtr instance)
        {
            this.instance = instance;
        }

        public IntPtr Instance => instance;

        public virtual void Dispose()
        {
            DisposeInstance();
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeInstance()
        {
            instance = IntPtr.Zero;
        }
    }

    public static class DisposableExtensions
    {
        /// <summary>Disposes the object if there is one; a failure while disposing is swallowed.</summary>
        public static void TryDispose(this IDisposable obj)
        {
            try { obj?.Dispose(); } catch (Exception) { }
        }
    }

    /// <summary>Native wide string (UTF-16, zero terminated).</summary>
    public class String : BaseObject
    {
        public String(IntPtr ptr) : base(ptr) { }

        public static string getString(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUni(ptr);
        }

        public override string ToString()
        {
            return getString(instance) ?? string.Empty;
        }
    }

    /// <summary>Native memory block: a 32-bit little-endian byte count followed by the bytes.</summary>
    public static class MemoryBlock
    {
        public static byte[] toByteArray(IntPtr block)
        {
            if (block == IntPtr.Zero) return null;
            int size = Marshal.ReadInt32(block);
            var data = new byte[Math.Max(0, size)];
            Marshal.Copy(block + 4, data, 0, data.Length);
            return data;
        }
    }

    public static class TimeManager
    {
        public static long TimeMillis => Environment.TickCount64;
    }

    public static class Debug
    {
        public static void OutputDebugString(string text) => global::System.Diagnostics.Debug.WriteLine(text);
        public static void WriteLine(string text) => global::System.Diagnostics.Debug.WriteLine(text);
    }

    /// <summary>Peru's pending-error slot. The stand-in's own functions throw at once, so no error is ever pending.</summary>
    public static class Error
    {
        public static void ThrowLastIfAvailable()
        {
        }
    }

    public enum DllPathSelection
    {
        KeepStandardSearchOrdering
    }

    public static class DllUtils
    {
        /// <summary>KeepStandardSearchOrdering (the only selection) leaves the search order as it is.</summary>
        public static void LimitDllSearchpathes(DllPathSelection selection)
        {
        }
    }

    /// <summary>Writes a crash file for an unhandled managed exception.</summary>
    public static class CrashHandler
    {
        private static string s_crashFile;

        public static void init(string crashFile, string module, string extra)
        {
            if (s_crashFile == null)
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    try { File.AppendAllText(s_crashFile, DateTime.Now.ToString("s") + " crash in " + e.ExceptionObject + Environment.NewLine); }
                    catch (Exception) { }
                };
            s_crashFile = crashFile;
        }
    }

    /// <summary>Enumeration handed out by Peru functions.</summary>
    public class Enum : IDisposable
    {
        protected readonly IList items;
        protected int position;

        public Enum(IList items)
        {
            this.items = items ?? new ArrayList();
        }

        public bool HasMore() => position < items.Count;

        internal object NextObject() => HasMore() ? items[position++] : null;

        public void Dispose() { }
    }

    public class TypedEnum<T> : Enum
    {
        public TypedEnum(IList<T> items) : base(new List<T>(items)) { }

        public T GetNext() => (T)NextObject();
    }

    /// <summary>
    /// An RFC 3986 URI kept in its escaped string form: "file:///C:/Music/a%20b.mp3", a relative
    /// "Artist/Title.mp3", or other schemes ("registry:", "shellid:", "winresicon:").
    /// </summary>
    public class Uri : IDisposable
    {
        private string m_uri;

        public Uri(string uri)
        {
            m_uri = EscapeLoose(uri ?? string.Empty);
        }

        /// <summary>Resolves a relative URI against a base (RFC 3986 section 5.2).</summary>
        public Uri(Uri baseUri, Uri relativeUri)
        {
            if (relativeUri == null || relativeUri.IsEmpty) { m_uri = baseUri?.m_uri ?? string.Empty; return; }
            if (baseUri == null || baseUri.IsEmpty || relativeUri.Scheme != null) { m_uri = relativeUri.m_uri; return; }
            string rel = relativeUri.m_uri;
            string head = baseUri.Scheme != null ? baseUri.Scheme + ":" : string.Empty;
            if (baseUri.Authority != null) head += "//" + baseUri.Authority;
            string path;
            if (rel.StartsWith("/")) path = rel;
            else
            {
                string basePath = baseUri.EscapedPath;
                path = basePath.Substring(0, basePath.LastIndexOf('/') + 1) + rel;
            }
            m_uri = head + RemoveDotSegments(path);
        }

        /// <summary>Builds a URI from its parts; callers pass scheme and an unescaped path, the rest may be null.</summary>
        public Uri(string scheme, string path, string host, string port, string userInfo, string query, string fragment)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(scheme)) sb.Append(scheme).Append(':');
            if (!string.IsNullOrEmpty(host))
            {
                sb.Append("//");
                if (!string.IsNullOrEmpty(userInfo)) sb.Append(Escape(userInfo)).Append('@');
                sb.Append(host);
                if (!string.IsNullOrEmpty(port)) sb.Append(':').Append(port);
            }
            sb.Append(Escape(path ?? string.Empty));
            if (!string.IsNullOrEmpty(query)) sb.Append('?').Append(Escape(query));
            if (!string.IsNullOrEmpty(fragment)) sb.Append('#').Append(Escape(fragment));
            m_uri = sb.ToString();
        }

        public bool IsEmpty => m_uri.Length == 0;

        /// <summary>The scheme, or null for a relative URI.</summary>
        public string Scheme
        {
            get
            {
                int colon = m_uri.IndexOf(':');
                if (colon < 2) return null; // none, or a drive letter
                for (int i = 0; i < colon; i++)
                {
                    char c = m_uri[i];
                    if (!(char.IsAsciiLetter(c) || (i > 0 && (char.IsAsciiDigit(c) || c == '+' || c == '-' || c == '.'))))
                        return null;
                }
                return m_uri.Substring(0, colon);
            }
        }

        public bool IsRelative => Scheme == null;

        private string AfterScheme => Scheme == null ? m_uri : m_uri.Substring(Scheme.Length + 1);

        internal string Authority
        {
            get
            {
                string s = AfterScheme;
                if (!s.StartsWith("//")) return null;
                int end = s.IndexOfAny(new[] { '/', '?', '#' }, 2);
                return end < 0 ? s.Substring(2) : s.Substring(2, end - 2);
            }
        }

        public string EscapedPath
        {
            get
            {
                string s = AfterScheme;
                if (s.StartsWith("//")) { int slash = s.IndexOfAny(new[] { '/', '?', '#' }, 2); s = slash < 0 ? string.Empty : s.Substring(slash); }
                int end = s.IndexOfAny(new[] { '?', '#' });
                return end < 0 ? s : s.Substring(0, end);
            }
        }

        public string Path => global::System.Uri.UnescapeDataString(EscapedPath);

        /// <summary>The fragment with its leading '#', or an empty string.</summary>
        public string EscapedFragment
        {
            get { int hash = m_uri.IndexOf('#'); return hash < 0 ? string.Empty : m_uri.Substring(hash); }
        }

        public string Fragment => global::System.Uri.UnescapeDataString(EscapedFragment);

        public bool IsFolder => EscapedPath.EndsWith("/");

        /// <summary>The top folder of a file system ("file:///", "file:///C:/").</summary>
        public bool IsRoot => EscapedPath == "/" || (EscapedPath.Length == 4 && IsDrive(EscapedPath.Substring(0, 3)) && EscapedPath[3] == '/');

        public bool HasFileExtension => FileExtension.Length > 0;

        public string Filename
        {
            get { string p = EscapedPath; return global::System.Uri.UnescapeDataString(p.Substring(p.LastIndexOf('/') + 1)); }
        }

        /// <summary>The extension with its dot (".mp3"), or an empty string.</summary>
        public string FileExtension
        {
            get { string name = Filename; int dot = name.LastIndexOf('.'); return dot < 0 ? string.Empty : name.Substring(dot); }
        }

        private string Head => m_uri.Substring(0, m_uri.Length - AfterScheme.Length) + (Authority != null ? "//" + Authority : string.Empty);

        /// <summary>The folder a file is in, or the folder itself.</summary>
        public Uri FolderURI
        {
            get { string p = EscapedPath; return new Uri(Head + p.Substring(0, p.LastIndexOf('/') + 1)); }
        }

        /// <summary>The folder above: for a file its folder, for a folder the one that holds it; null at the top.</summary>
        public Uri ParentFolderURI
        {
            get
            {
                string p = EscapedPath;
                if (p.EndsWith("/")) p = p.Substring(0, p.Length - 1);
                int slash = p.LastIndexOf('/');
                if (slash < 0 || (slash == 0 && p.Length <= 1) || IsDrive(p)) return null;
                return new Uri(Head + p.Substring(0, slash + 1));
            }
        }

        private static bool IsDrive(string path) => path.Length == 3 && path[0] == '/' && path[2] == ':';

        /// <summary>Turns this URI into one relative to the folder of baseUri ("../" where needed); false for another scheme, host or drive.</summary>
        public bool MakeRelative(Uri baseUri)
        {
            if (baseUri == null || IsRelative || !string.Equals(Head, baseUri.Head, StringComparison.OrdinalIgnoreCase)) return false;
            string[] mine = EscapedPath.Split('/');
            string[] theirs = baseUri.FolderURI.EscapedPath.Split('/');
            // A file on another drive has no relative form.
            if ((mine[1].EndsWith(":") || theirs[1].EndsWith(":")) && !string.Equals(mine[1], theirs[1], StringComparison.OrdinalIgnoreCase)) return false;
            int common = 0;
            while (common < theirs.Length - 1 && common < mine.Length - 1 && string.Equals(mine[common], theirs[common], StringComparison.OrdinalIgnoreCase))
                common++;
            var sb = new StringBuilder();
            for (int i = common; i < theirs.Length - 1; i++) sb.Append("../");
            sb.Append(string.Join("/", mine, common, mine.Length - common));
            m_uri = sb.ToString() + EscapedFragment;
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && string.Equals(Normalized, other.Normalized, "file".Equals(Scheme) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        private string Normalized => global::System.Uri.UnescapeDataString(m_uri);

        public override int GetHashCode() => Normalized.ToLowerInvariant().GetHashCode();

        public override string ToString() => m_uri;

        public void Dispose() { }

        internal static string RemoveDotSegments(string path)
        {
            var output = new List<string>();
            string[] segs = path.Split('/');
            for (int i = 0; i < segs.Length; i++)
            {
                string s = segs[i];
                bool last = i == segs.Length - 1;
                if (s == ".") { if (last) output.Add(string.Empty); continue; }
                if (s == "..")
                {
                    if (output.Count > 1 || (output.Count == 1 && output[0].Length > 0)) output.RemoveAt(output.Count - 1);
                    if (last) output.Add(string.Empty);
                    continue;
                }
                output.Add(s);
            }
            return string.Join("/", output);
        }

        private const string Unreserved = "-._~!$&'()*+,;=:@/";

        /// <summary>Percent-encodes everything but letters, digits and the path characters.</summary>
        internal static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (b < 128 && (char.IsAsciiLetterOrDigit(c) || Unreserved.IndexOf(c) >= 0)) sb.Append(c);
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>Escapes characters that may not stand in a URI (spaces, backslashes...), leaving '%', '?' and '#' as given.</summary>
        private static string EscapeLoose(string s)
        {
            var sb = new StringBuilder();
            int start = 0;
            for (int i = 0; i <= s.Length; i++)
            {
                if (i < s.Length && !(s[i] == '%' || s[i] == '?' || s[i] == '#' || s[i] == '\\' || (s[i] < 128 && (char.IsAsciiLetterOrDigit(s[i]) || Unreserved.IndexOf(s[i]) >= 0))))
                    continue;
                sb.Append(Escape(s.Substring(start, i - start)));
                if (i < s.Length) sb.Append(s[i] == '\\' ? '/' : s[i]);
                start = i + 1;
            }
            return sb.ToString();
        }
    }

    /// <summary>Conversions between native paths and file: URIs.</summary>
    public static class Pathes
    {
        /// <summary>"C:\a b\" becomes "file:///C:/a%20b/", "\\srv\share\x" "file://srv/share/x", "/home/x" "file:///home/x"; a relative path stays relative.</summary>
        public static Uri NativePathToUri(string path)
        {
            if (string.IsNullOrEmpty(path)) return new Uri(string.Empty);
            string p = path.Replace('\\', '/');
            if (p.StartsWith("//")) return new Uri("file:" + Uri.Escape(p));
            if (p.Length >= 2 && p[1] == ':' && char.IsAsciiLetter(p[0])) return new Uri("file:///" + Uri.Escape(p));
            if (p.StartsWith("/")) return new Uri("file://" + Uri.Escape(p));
            return new Uri(Uri.Escape(p));
        }

        /// <summary>The native path of a file: or relative URI; other schemes throw ArgumentException.</summary>
        public static string UriToNativePath(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            if (uri.Scheme != null && !uri.Scheme.Equals("file", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Not a file URI: " + uri);
            string path = uri.Path;
            string authority = uri.Authority;
            if (!string.IsNullOrEmpty(authority)) path = "//" + authority + path;
            else if (path.Length >= 3 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
            return path.Replace('/', global::System.IO.Path.DirectorySeparatorChar);
        }

        public static string GetFileExtension(Uri uri) => uri.FileExtension;

        public static string GetFileNameWithoutExtension(Uri uri)
        {
            string name = uri.Filename;
            return name.Substring(0, name.Length - uri.FileExtension.Length);
        }

        public static bool HasParentFolder(Uri uri) => uri.ParentFolderURI != null;

        public static Uri GetParentFolderUri(Uri uri) => uri.ParentFolderURI;

        /// <summary>True when child lies somewhere below the folder parent.</summary>
        public static bool IsChildOf(Uri child, Uri parent)
        {
            if (child == null || parent == null) return false;
            string c = child.ToString(), p = parent.FolderURI.ToString();
            return c.Length > p.Length && c.StartsWith(p, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>File system functions over file: URIs.</summary>
    public static class System
    {
        public enum UserFilesFolderTypes
        {
            Documents,
            Music,
            NETWORK,
            OutputFolders
        }

        /// <summary>Called while copying; returning false aborts the copy.</summary>
        public delegate bool CopyFileProgressCallback(long position, long maxBytes);

        private static readonly List<string> s_tempFiles = new List<string>();

        private static string Native(Uri uri) => Pathes.UriToNativePath(uri);

        public static bool FileExists(Uri uri)
        {
            try { return uri != null && !uri.IsEmpty && File.Exists(Native(uri)); } catch (Exception) { return false; }
        }

        public static bool FolderExists(Uri uri)
        {
            try { return uri != null && !uri.IsEmpty && Directory.Exists(Native(uri)); } catch (Exception) { return false; }
        }

        /// <summary>Creates the folder and any missing parents; with bFailIfExists an existing folder gives false.</summary>
        public static bool CreateFolder(Uri uri, bool bFailIfExists)
        {
            string path = Native(uri);
            if (Directory.Exists(path)) return !bFailIfExists;
            Directory.CreateDirectory(path);
            return true;
        }

        /// <summary>Creates an empty file with a unique name in the temp folder.</summary>
        public static Uri CreateTempFile(string prefix, string extension)
        {
            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith(".")) extension = "." + extension;
            string path;
            do path = global::System.IO.Path.Combine(global::System.IO.Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + extension);
            while (File.Exists(path));
            using (new FileStream(path, FileMode.CreateNew)) { }
            lock (s_tempFiles) s_tempFiles.Add(path);
            return Pathes.NativePathToUri(path);
        }

        /// <summary>Creates a new empty folder below the temp folder; the URI ends with a slash.</summary>
        public static Uri CreateTempFolder(string appName, string id)
        {
            string path = global::System.IO.Path.Combine(global::System.IO.Path.GetTempPath(), appName + "_" + id + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            lock (s_tempFiles) s_tempFiles.Add(path);
            return Pathes.NativePathToUri(path + global::System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>Deletes the temp files and folders that CreateTempFile/CreateTempFolder made and that are still there.</summary>
        public static void DeleteAllCreatedTempFiles()
        {
            lock (s_tempFiles)
            {
                foreach (string path in s_tempFiles)
                {
                    try
                    {
                        if (File.Exists(path)) File.Delete(path);
                        else if (Directory.Exists(path)) Directory.Delete(path, true);
                    }
                    catch (Exception) { }
                }
                s_tempFiles.Clear();
            }
        }

        public static bool DeleteFile(Uri uri)
        {
            string path = Native(uri);
            if (!File.Exists(path)) return false;
            File.Delete(path);
            return true;
        }

        /// <summary>Moves the file to the recycle bin where there is one (Windows), else deletes it.</summary>
        public static bool DeleteFileToRecycleBin(Uri uri)
        {
            string path = Native(uri);
            if (!File.Exists(path)) return false;
            if (OperatingSystem.IsWindows())
                SendToRecycleBin(path);
            else
                File.Delete(path);
            return true;
        }

        /// <summary>Kept apart so that only Windows loads the desktop assembly it needs.</summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SendToRecycleBin(string path)
        {
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        }

        public static bool DeleteNonEmptyFolder(Uri uri)
        {
            string path = Native(uri);
            if (!Directory.Exists(path)) return false;
            Directory.Delete(path, true);
            return true;
        }

        public static long GetFileSize(Uri uri)
        {
            var info = new FileInfo(Native(uri));
            return info.Exists ? info.Length : 0L;
        }

        /// <summary>Moves a file; with a callback it reports progress and can be aborted (then the source stays).</summary>
        public static bool MoveFile(Uri source, Uri target, bool bOverwrite, CopyFileProgressCallback callback = null)
        {
            string src = Native(source), dst = Native(target);
            bool sameVolume = string.Equals(global::System.IO.Path.GetPathRoot(global::System.IO.Path.GetFullPath(src)),
                                            global::System.IO.Path.GetPathRoot(global::System.IO.Path.GetFullPath(dst)), StringComparison.OrdinalIgnoreCase);
            if (callback == null || sameVolume)
            {
                File.Move(src, dst, bOverwrite);
                long size = new FileInfo(dst).Length;
                callback?.Invoke(size, size);
                return true;
            }
            if (!CopyWithProgress(src, dst, bOverwrite, callback)) return false;
            File.Delete(src);
            return true;
        }

        private static bool CopyWithProgress(string src, string dst, bool bOverwrite, CopyFileProgressCallback callback)
        {
            bool aborted = false;
            using (var input = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var output = new FileStream(dst, bOverwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
            {
                long total = input.Length, done = 0;
                var buffer = new byte[1 << 20];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    done += read;
                    if (!callback(done, total)) { aborted = true; break; }
                }
            }
            if (aborted) File.Delete(dst);
            return !aborted;
        }

        private const string InvalidFilenameChars = "<>:\"/\\|?*";

        /// <summary>Replaces the characters a Windows file name may not hold (and control characters).</summary>
        public static string FixInvalidCharsInFilename(string filename, string replacement)
        {
            return Fix(filename, replacement, InvalidFilenameChars, false);
        }

        /// <summary>Like FixInvalidCharsInFilename but keeps the separators; with bAllowDrive a leading "C:" stays.</summary>
        public static string FixInvalidCharsInPath(string path, string replacement = "_", bool bAllowDrive = true)
        {
            return Fix(path, replacement, "<>:\"|?*", bAllowDrive);
        }

        private static string Fix(string s, string replacement, string invalid, bool keepDrive)
        {
            if (s == null) return null;
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                bool drive = keepDrive && i == 1 && c == ':' && char.IsAsciiLetter(s[0]);
                if (!drive && (c < 32 || invalid.IndexOf(c) >= 0)) sb.Append(replacement);
                else sb.Append(c);
            }
            return sb.ToString();
        }

        public static Uri GetUserFilesFolder(UserFilesFolderTypes type)
        {
            Environment.SpecialFolder folder = type switch
            {
                UserFilesFolderTypes.Documents => Environment.SpecialFolder.MyDocuments,
                UserFilesFolderTypes.NETWORK => Environment.SpecialFolder.NetworkShortcuts,
                _ => Environment.SpecialFolder.MyMusic
            };
            string path = Environment.GetFolderPath(folder);
            if (string.IsNullOrEmpty(path)) path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            return Pathes.NativePathToUri(path.TrimEnd('/', '\\') + "/");
        }

        public static Uri GetMainExecutableFile()
        {
            return Pathes.NativePathToUri(Environment.ProcessPath);
        }

        /// <summary>Places a file given relative to (or inside) sourceFolder at the same place below targetFolder.</summary>
        public static Uri ConvertUriFromSourceToDestinationFolder(Uri file, Uri sourceFolder, Uri targetFolder)
        {
            var relative = new Uri(file.ToString());
            if (!relative.IsRelative) relative.MakeRelative(sourceFolder);
            return new Uri(targetFolder, relative);
        }

        public static Uri ConvertUriFromSourceToDestinationFolder(string file, string sourceFolder, string targetFolder)
        {
            return ConvertUriFromSourceToDestinationFolder(new Uri(file), new Uri(sourceFolder), new Uri(targetFolder));
        }
    }

    /// <summary>
    /// A store of named values (registry-like). The stand-in keeps each store in a text file: a
    /// file: URI names the file itself, any other URI a file below the local application data
    /// folder. Sub-stores are name prefixes inside the same file.
    /// </summary>
    public class ValueStore : BaseObject
    {
        [Flags]
        public enum Access
        {
            Read = 0x1,
            Write = 0x2,
            ReadWrite = Read | Write
        }

        public const Access READ = Access.Read;

        private sealed class Backing
        {
            public string File;
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        private readonly Backing m_backing;
        private readonly string m_prefix;

        private ValueStore(Backing backing, string prefix) : base(IntPtr.Zero)
        {
            m_backing = backing;
            m_prefix = prefix;
        }

        /// <summary>Opens the store; opened for reading only, a store that does not exist gives null.</summary>
        public static ValueStore CreateValueStore(Uri uri, Access access)
        {
            string file = "file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)
                ? Pathes.UriToNativePath(uri)
                : global::System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValueStores",
                                                 System.FixInvalidCharsInFilename(uri.ToString(), "_") + ".txt");
            if (!File.Exists(file) && (access & Access.Write) == 0) return null;
            var backing = new Backing { File = file };
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0) backing.Values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                }
            }
            return new ValueStore(backing, string.Empty);
        }

        public ValueStore OpenSubStore(string name, Access access)
        {
            return new ValueStore(m_backing, m_prefix + name.Trim('/', '\\') + "/");
        }

        /// <summary>The names of the values directly in this store (not in its sub-stores).</summary>
        public TypedEnum<string> GetValueNameEnum()
        {
            var names = new List<string>();
            lock (m_backing)
                foreach (string key in m_backing.Values.Keys)
                    if (key.StartsWith(m_prefix, StringComparison.OrdinalIgnoreCase) && key.IndexOf('/', m_prefix.Length) < 0)
                        names.Add(key.Substring(m_prefix.Length));
            return new TypedEnum<string>(names);
        }

        private string Load(string name)
        {
            lock (m_backing)
                return m_backing.Values.TryGetValue(m_prefix + name, out string value) ? value : null;
        }

        private bool Store(string name, string value)
        {
            lock (m_backing)
            {
                m_backing.Values[m_prefix + name] = value;
                var sb = new StringBuilder();
                foreach (var pair in m_backing.Values)
                    sb.Append(Escape(pair.Key)).Append('\t').Append(Escape(pair.Value)).Append('\n');
                Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(global::System.IO.Path.GetFullPath(m_backing.File)));
                File.WriteAllText(m_backing.File, sb.ToString(), Encoding.UTF8);
            }
            return true;
        }

        public string LoadString(string name, string defaultValue) => Load(name) ?? defaultValue;

        public int LoadInt(string name, int defaultValue) =>
            int.TryParse(Load(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;

        public double LoadDouble(string name, double defaultValue) =>
            double.TryParse(Load(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : defaultValue;

        public bool LoadBool(string name, bool defaultValue) =>
            int.TryParse(Load(name), out int v) ? v != 0 : defaultValue;

        public bool StoreString(string name, string value) => Store(name, value ?? string.Empty);

        public bool StoreInt(string name, int value) => Store(name, value.ToString(CultureInfo.InvariantCulture));

        public bool StoreDouble(string name, double value) => Store(name, value.ToString("R", CultureInfo.InvariantCulture));

        public bool StoreBool(string name, bool value) => Store(name, value ? "1" : "0");

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }

    /// <summary>A log that writes lines at or above its MinLogLevel into a text file.</summary>
    public class Log : BaseObject
    {
        /// <summary>Same numbers as the engine's log levels: 0 is the most severe.</summary>
        public enum LogLevel
        {
            ERROR = 0,
            WARNING = 1,
            INFO = 2,
            DEBUG = 3
        }

        private readonly string m_file;

        public LogLevel MinLogLevel { get; set; } = LogLevel.INFO;

        protected Log(string file) : base(IntPtr.Zero)
        {
            m_file = file;
        }

        /// <summary>
        /// Opens (creates or appends to) the log file. A file that another process holds open for
        /// writing throws IOException, so callers can pick another name. Lock name and backup
        /// marker belong to the engine's file rotation, which the stand-in does not do.
        /// </summary>
        public static Log CreateTextFileLog(Uri file, string lockName, string backupMarker)
        {
            string path = Pathes.UriToNativePath(file);
            Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(global::System.IO.Path.GetFullPath(path)));
            using (new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read)) { }
            return new Log(path);
        }

        public void logError(string component, string text) => log(LogLevel.ERROR, component, text);
        public void logWarning(string component, string text) => log(LogLevel.WARNING, component, text);
        public void logInfo(string component, string text) => log(LogLevel.INFO, component, text);
        public void logDebug(string component, string text) => log(LogLevel.DEBUG, component, text);
        public void logException(string component, string text) => log(LogLevel.ERROR, component, "Exception: " + text);

        internal void log(LogLevel level, string component, string text)
        {
            if (level <= MinLogLevel) write(level, component, text);
        }

        protected virtual void write(LogLevel level, string component, string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                          + " [" + level + "] " + (string.IsNullOrEmpty(component) ? string.Empty : component + ": ") + text + Environment.NewLine;
            lock (this)
            {
                using (var stream = new FileStream(m_file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (var writer = new StreamWriter(stream, Encoding.UTF8))
                    writer.Write(line);
            }
        }
    }

    /// <summary>The process-wide log: passes each entry at or above its own MinLogLevel on to every added log.</summary>
    public class LogManager : Log
    {
        public static new LogManager Instance { get; } = new LogManager();

        private readonly List<Log> m_logs = new List<Log>();

        private LogManager() : base(null) { }

        /// <summary>Adds a log; it stays in use after the caller disposes its own reference.</summary>
        public void addLog(string component, Log log)
        {
            lock (m_logs) m_logs.Add(log);
        }

        protected override void write(LogLevel level, string component, string text)
        {
            Log[] logs;
            lock (m_logs) logs = m_logs.ToArray();
            foreach (Log l in logs)
            {
                try { l.log(level, component, text); } catch (IOException) { }
            }
        }
    }
}

namespace Peru
{
    /// <summary>A file or folder of the file system.</summary>
    public class FileObject : IDisposable
    {
        private readonly Uri m_uri;

        internal FileObject(Uri uri)
        {
            m_uri = uri;
        }

        public Uri GetURI() => m_uri;

        /// <summary>The URI to load the item's icon from: the item itself.</summary>
        public Uri GetIconURI(bool bOpen) => m_uri;

        /// <summary>The display name: the file or folder name, or the drive path for a root.</summary>
        public string GetName()
        {
            string name = m_uri.IsFolder ? m_uri.EscapedPath.TrimEnd('/') : m_uri.EscapedPath;
            name = global::System.Uri.UnescapeDataString(name.Substring(name.LastIndexOf('/') + 1));
            return name.Length > 0 ? name : Pathes.UriToNativePath(m_uri);
        }

        public void Dispose() { }
    }

    /// <summary>Walks the entries of a folder: sub-folders first, then files, each in name order.</summary>
    public class FileObjectCursor : IDisposable
    {
        private readonly List<Uri> m_entries = new List<Uri>();
        private int m_index = -1;

        internal FileObjectCursor(string folder)
        {
            var dirs = new List<string>(Directory.GetDirectories(folder));
            var files = new List<string>(Directory.GetFiles(folder));
            dirs.Sort(StringComparer.CurrentCultureIgnoreCase);
            files.Sort(StringComparer.CurrentCultureIgnoreCase);
            foreach (string d in dirs) m_entries.Add(Pathes.NativePathToUri(d + global::System.IO.Path.DirectorySeparatorChar));
            foreach (string f in files) m_entries.Add(Pathes.NativePathToUri(f));
        }

        public bool Next() => ++m_index < m_entries.Count;

        public bool IsFolder() => m_entries[m_index].IsFolder;

        /// <summary>Every real folder may hold real files.</summary>
        public bool MightContainNonVirtualItems() => IsFolder();

        public Uri GetURI() => m_entries[m_index];

        public Uri GetIconURI(bool bOpen) => new FileObject(GetURI()).GetIconURI(bOpen);

        public string GetName() => new FileObject(GetURI()).GetName();

        public void Dispose() { }
    }

    /// <summary>
    /// The drives and folders. Volume change notifications are a device service the stand-in does
    /// not provide: listeners are kept but never called.
    /// </summary>
    public static class FileSystemManager
    {
        private static readonly List<Interfaces.IFileSystemVolumeListener> s_listeners = new List<Interfaces.IFileSystemVolumeListener>();

        public static bool AddVolumeListener(Interfaces.IFileSystemVolumeListener listener)
        {
            lock (s_listeners) s_listeners.Add(listener);
            return true;
        }

        public static bool RemoveVolumeListener(Interfaces.IFileSystemVolumeListener listener)
        {
            lock (s_listeners) return s_listeners.Remove(listener);
        }

        /// <summary>The roots of the ready drives.</summary>
        public static Enum GetRootURIEnum()
        {
            var roots = new List<Uri>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                try
                {
                    if (drive.IsReady && drive.DriveType != DriveType.Ram && drive.DriveType != DriveType.Unknown)
                        roots.Add(Pathes.NativePathToUri(drive.RootDirectory.FullName.TrimEnd('/', '\\') + "/"));
                }
                catch (Exception) { }
            }
            return new Enum(roots);
        }

        public static Uri GetNextRootURI(Enum en) => (Uri)en.NextObject();

        /// <summary>The file or folder at uri, or null when there is none.</summary>
        public static FileObject GetFileObject(Uri uri)
        {
            if (uri == null || !(System.FileExists(uri) || System.FolderExists(uri))) return null;
            return new FileObject(uri);
        }

        /// <summary>A cursor over the folder's entries, or null when uri is no readable folder.</summary>
        public static FileObjectCursor CreateVirtualFolderContentsCursor(Uri uri)
        {
            if (!System.FolderExists(uri)) return null;
            try { return new FileObjectCursor(Pathes.UriToNativePath(uri)); }
            catch (UnauthorizedAccessException) { return null; }
            catch (IOException) { return null; }
        }
    }

    /// <summary>Maps shell URIs to file: URIs. The stand-in hands out only file: URIs, so only those map.</summary>
    public class FileSystemWin32 : IDisposable
    {
        public Uri ToFileUri(Uri uri)
        {
            return uri != null && "file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase) ? uri : null;
        }

        public void Dispose() { }
    }

    /// <summary>A decoded image (Bgra32 pixels). Icons are drawn by the engine, which the stand-in does not have: LoadIcon loads nothing.</summary>
    public class PeruImageObject : BaseObject
    {
        private PeruImageObject() : base(IntPtr.Zero) { }

        public static PeruImageObject LoadIcon(Uri uri, global::System.Drawing.Size size) => null;

        public int GetWidth() => 0;

        public int GetHeight() => 0;

        public int GetStride() => 0;

        public IntPtr GetBuffer() => instance;
    }
}

namespace Peru.Interfaces
{
    public interface IFileSystemVolumeListener
    {
        void OnVolumeAdded(string sAddedUri);

        void OnVolumeRemoved(string sRemovedUri);
    }
}

namespace Peru
{
    public static class Utils
    {
        /// <summary>Removes control characters; with allowMultiLine line breaks and tabs stay.</summary>
        public static string StripControlCharacters(string text, bool allowMultiLine = false)
        {
            if (text == null) return null;
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
                if (!char.IsControl(c) || (allowMultiLine && (c == '\r' || c == '\n' || c == '\t')))
                    sb.Append(c);
            return sb.ToString();
        }

        /// <summary>Peru time counts milliseconds since 1900-01-01 00:00 UTC; the result is local time.</summary>
        public static DateTime getDateTimeFromPeruTime(long peruTime)
        {
            return DateTime.FromFileTime(peruTime * 10000 + 94354848000000000);
        }
    }

    /// <summary>A running process.</summary>
    public class ProcessInformation : IDisposable
    {
        internal ProcessInformation(int processId, string executableName)
        {
            ProcessId = processId;
            ExecutableName = executableName;
        }

        public int ProcessId { get; }

        public string ExecutableName { get; }

        /// <summary>Parent links are not known to the stand-in: -1.</summary>
        public int ParentProcessId => -1;

        /// <summary>Parent links are not known to the stand-in: no children.</summary>
        public TypedEnum<ProcessInformation> GetChildProcesses() => new TypedEnum<ProcessInformation>(new List<ProcessInformation>());

        public void Dispose() { }
    }

    public static class SystemInformation
    {
        /// <summary>The first running process the predicate accepts, or null.</summary>
        public static ProcessInformation FindProcessFor(Func<ProcessInformation, bool> predicate)
        {
            foreach (var process in global::System.Diagnostics.Process.GetProcesses())
            {
                using (process)
                {
                    var info = new ProcessInformation(process.Id, process.ProcessName + ".exe");
                    if (predicate(info)) return info;
                }
            }
            return null;
        }

        /// <summary>DPI of a monitor; the stand-in gives the system DPI for every monitor (96 off Windows).</summary>
        public static int GetMonitorDPI(int monitorIndex)
        {
            if (!OperatingSystem.IsWindows()) return 96;
            using (var graphics = global::System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                return (int)graphics.DpiX;
        }
    }

    /// <summary>A file type registered with the system (Windows registry, classes root).</summary>
    public class FileType : IDisposable
    {
        public string DisplayName { get; internal set; }

        public string AssociatedApplicationName { get; internal set; }

        public Uri AssociatedApplicationUri { get; internal set; }

        public void Dispose() { }
    }

    public static class FileTypesManager
    {
        /// <summary>The registered type of an extension ("m3u" or ".m3u"), or null when none is registered or there is no registry.</summary>
        public static FileType GetFileTypeFromExtension(string extension)
        {
            if (!OperatingSystem.IsWindows() || string.IsNullOrEmpty(extension)) return null;
            if (!extension.StartsWith(".")) extension = "." + extension;
            var root = Microsoft.Win32.Registry.ClassesRoot;
            string progId;
            using (var extKey = root.OpenSubKey(extension))
                progId = extKey?.GetValue(null) as string;
            if (string.IsNullOrEmpty(progId)) return null;
            var type = new FileType();
            using (var progKey = root.OpenSubKey(progId))
            {
                if (progKey == null) return null;
                type.DisplayName = progKey.GetValue(null) as string ?? progId;
                using (var command = progKey.OpenSubKey(@"shell\open\command"))
                {
                    string exe = ExecutableOf(command?.GetValue(null) as string);
                    if (exe != null)
                    {
                        type.AssociatedApplicationUri = Pathes.NativePathToUri(exe);
                        try { type.AssociatedApplicationName = global::System.Diagnostics.FileVersionInfo.GetVersionInfo(exe).FileDescription; } catch (Exception) { }
                        if (string.IsNullOrEmpty(type.AssociatedApplicationName)) type.AssociatedApplicationName = global::System.IO.Path.GetFileNameWithoutExtension(exe);
                    }
                }
            }
            return type;
        }

        private static string ExecutableOf(string command)
        {
            if (string.IsNullOrWhiteSpace(command)) return null;
            command = Environment.ExpandEnvironmentVariables(command.Trim());
            if (command.StartsWith("\"")) { int end = command.IndexOf('"', 1); return end > 1 ? command.Substring(1, end - 1) : null; }
            int exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe > 0 ? command.Substring(0, exe + 4) : command.Split(' ')[0];
        }
    }
}

// Namespaces the project imports without taking anything from them.
namespace Peru.Interop { internal static class NamespaceMarker { } }
namespace Peru.Collections { internal static class NamespaceMarker { } }
namespace Peru.FileSystems { internal static class NamespaceMarker { } }
namespace Peru.Classes { internal static class NamespaceMarker { } }
