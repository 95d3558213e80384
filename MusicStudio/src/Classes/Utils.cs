/*
 * Static helpers that convert between Peru.Uri values, native Windows paths and display strings,
 * and build file-dialog filter strings from codec, plugin and playlist extension lists. They also
 * expand playlist files into AddFileInfo entries and create AudioSource objects for a slice of a
 * track. Many helpers build on each other: the display and extension helpers reuse PeruUriToString
 * and PeruUriFromString, the filter builders reuse getSupportedPlaylistFileExtensions, and the
 * track overloads of CreateAudioSourceFromMusicTrack call the Uri-based one. Native interop
 * objects such as PluginExtensions, playlist items and temporary Uris are disposed once their data
 * has been read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Ash_Lang2.Interop;
using CdInfo.Interop;
using MusicStudio.Classes.Editor;
using MusicStudio.Controls;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Peru;
using String = System.String;
using Enum = System.Enum;

namespace MusicStudio.Classes
{
	public static class Utils
	{
		/// <summary>
		/// Makes a separate Uri by round-tripping through its text form. A null or empty input, or
		/// a Uri whose text is empty, gives null rather than an empty Uri.
		/// </summary>
		public static Peru.Uri ClonePeruUri(Peru.Uri uri)
		{
			if ((uri == null) || (uri.IsEmpty))
				return null;

			string sUri = uri.ToString();
			if ((sUri == null) || (sUri.Length < 1))
				return null;

			return new Peru.Uri(sUri);
		}

		/// <summary>
		/// Prefers the native Windows path when the Uri maps to one, and otherwise returns the Uri
		/// text. Any exception from the conversion is swallowed, so the Uri text is returned
		/// instead. A null or empty Uri gives an empty string, never null.
		/// </summary>
		public static string PeruUriToString(Peru.Uri uri)
		{
			if ((uri == null) || (uri.IsEmpty))
				return "";

			string sUri = uri.ToString();
			try
			{
				string sPath = Peru.Pathes.UriToNativePath(uri);
				if ((sPath != null) && (sPath.Length > 0))
				{
					sUri = sPath; // try to use plain windows path
				}
			}
			catch (Exception) { /* ignoring exception */ }

			return sUri;

		}

		/// <summary>
		/// Probes for write access by creating a randomly named file with a one-byte buffer and
		/// DeleteOnClose, so the probe file is removed when the stream is disposed at the end of
		/// the using block. Any failure, such as a missing folder, denied access or an invalid
		/// path, returns false unless throwIfFails rethrows the original exception.
		/// </summary>
		public static bool IsDirectoryWritable(string dirPath, bool throwIfFails = false)
		{
			try
			{
				using (FileStream fs = File.Create(
					Path.Combine(
						dirPath,
						Path.GetRandomFileName()
					),
					1,
					FileOptions.DeleteOnClose)
				)
				{ }
				return true;
			}
			catch
			{
				if (throwIfFails)
					throw;
				else
					return false;
			}
		}

		/// <summary>
		/// Only folder Uris are probed. A null, empty or file Uri, or one without a native path,
		/// returns false without any probe, even when throwIfFails is set.
		/// </summary>
		public static bool IsDirectoryWritable(Peru.Uri uri, bool throwIfFails = false)
		{
			if ((uri == null) || (uri.IsEmpty) || (!uri.IsFolder))
				return false;

			string sPath = Peru.Pathes.UriToNativePath(uri);
			if (string.IsNullOrEmpty(sPath))
				return false;

			return IsDirectoryWritable(sPath, throwIfFails);
		}

		public static string PeruUriToDisplayPath(Peru.Uri uri, bool bRemoveFragment = true, bool bRemoveScheme = true)
		{
			if ((uri == null) || (uri.IsEmpty))
				return "";

			// Starts from PeruUriToString, so for local files the text is already a Windows path
			// rather than Uri text.
			string sUri = Utils.PeruUriToString(uri);
			if (bRemoveScheme)
			{
				string scheme = uri.Scheme;
				if ((scheme != null) && (scheme.Length > 0))
				{
					sUri.Replace(scheme, "");
				}
			}

			while (sUri.StartsWith("/"))
				sUri = sUri.Substring(1);

			// LastIndexOf is used, so only the final '#' and the text after it are cut. A path
			// without '#' is left untouched.
			int nFind = sUri.LastIndexOf("#");
			if (bRemoveFragment && nFind >= 0)
				sUri = sUri.Remove(nFind);

			// remove %20 for example
			sUri = sUri.Replace(uri.EscapedPath, uri.Path);

			return sUri;
		}

		public static string PeruUriToDisplayPath(string sUri, bool bRemoveFragment = true, bool bRemoveScheme = true)
		{
			if ((sUri == null) || (sUri.Length < 1))
				return "";

			string sRet = sUri;
			if (bRemoveScheme)
			{
				int nFind = sRet.IndexOf("://");
				if (nFind >= 0)
					sRet = sRet.Substring(nFind + 3);
			}

			int nFind2 = sRet.LastIndexOf("#");
			if (bRemoveFragment && nFind2 >= 0)
				sRet = sRet.Remove(nFind2);

			return sRet;
		}

		/// <summary>
		/// Accepts both Uri text and plain Windows paths. Parse errors from either branch are
		/// caught, so null means empty input or text that could not be converted.
		/// </summary>
		public static Peru.Uri PeruUriFromString(string sUri, bool bEnsureIsFolderUri = false)
		{
			if ((sUri == null) || (sUri.Length <= 0))
				return null;

			Peru.Uri uri = null;

			try
			{
				if (sUri.IndexOf(":/", 2) >= 0)
				{
					// we have real peru uri format
					if (bEnsureIsFolderUri)
					{
						// ensure that uri is a folder uri
						if (!sUri.EndsWith("/"))
							sUri = sUri + "/";
					}
					uri = new Peru.Uri(sUri);
				}
				else
				{
					// old windows path format
					if (bEnsureIsFolderUri)
					{
						// ensure that path is a folder path
						if (!sUri.EndsWith("\\"))
							sUri = sUri + "\\";
					}
					uri = Peru.Pathes.NativePathToUri(sUri); // get uri
				}
			}
			catch (Exception)
			{
				uri = null;
			}

			return uri;
		}

		/// <summary>
		/// Appends a track file name with a zero-padded index to the drive Uri: index 3 gives
		/// 'Track03.cda' and index 12 gives 'Track12.cda' below the drive folder. A missing '/' is
		/// added first. driveURI must not be null.
		/// </summary>
		public static Peru.Uri makeTrackURI(Peru.Uri driveURI, int nIndex)
		{
			string sDriveUri = driveURI.ToString();
			if (!sDriveUri.EndsWith("/")) sDriveUri += "/";
			sDriveUri += "Track";
			if (nIndex < 10) sDriveUri += "0";
			sDriveUri += nIndex.ToString() + ".cda";
			return new Peru.Uri(sDriveUri);
		}

		/// <summary>
		/// Joins a subfolder and a file-name format into one relative path with backslashes. For
		/// example, 'Artist//Album' with 'track.mp3' becomes 'Artist\Album\track.mp3'. A null or
		/// empty subfolder returns the format unchanged, and the format itself is never normalized.
		/// </summary>
		public static string CombineSubFolderAndFileFormatToSubPath(string sSubFolder, string sFileFormat)
		{
			// init
			if (sSubFolder == null || sSubFolder.Length < 1)
				return sFileFormat;

			string sSubfolder = sSubFolder.Replace("/", "\\");
			if (!sSubfolder.EndsWith("\\"))
				sSubfolder = sSubfolder + "\\";

			// remove double slashes
			while (sSubfolder.IndexOf("\\\\") != -1)
				sSubfolder = sSubfolder.Replace("\\\\", "\\");

			sSubfolder = sSubfolder + sFileFormat;
			return sSubfolder;
		}

		/// <summary>
		/// Builds a temp-file Uri next to the file by adding Constants.MusicStudioTempExtension.
		/// The extension is appended at the end when there is no fragment, and otherwise inserted
		/// just before the escaped fragment text, so the fragment stays last. Null, empty or folder
		/// Uris return null.
		/// </summary>
		public static Peru.Uri getTempFileUri(Peru.Uri fileUri)
		{
			if ((fileUri == null) || (fileUri.IsEmpty) || (fileUri.IsFolder))
				return null;

			string sUri = fileUri.ToString();

			string escapedFrament = fileUri.EscapedFragment;
			if ((escapedFrament == null) || (escapedFrament.Length < 1))
			{
				sUri = sUri + Constants.MusicStudioTempExtension;
			}
			else
			{
				sUri = sUri.Replace(escapedFrament, Constants.MusicStudioTempExtension + escapedFrament);
			}

			Peru.Uri tempFileUri = new Peru.Uri(sUri);

			// If that name is taken, FilenameGenerator picks another name in the same parent
			// folder. The temporary parent-folder Uri is disposed once the new name has been
			// generated.
			if (Peru.System.FileExists(tempFileUri))
			{
				// file already exists, generate a new name
				using (Peru.Uri fileFolderUri = tempFileUri.ParentFolderURI)
				{
					tempFileUri = FilenameGenerator.GenerateTargetUri(fileFolderUri, tempFileUri.Filename, true, null);
				}
			}

			return tempFileUri;
		}

		/// <summary>
		/// Turns slashes into backslashes and, for folders, adds a trailing backslash before the
		/// native-path conversion. For example, 'music/rock' with bIsFolder converts 'music\rock\'.
		/// Unlike PeruUriFromString, conversion errors are not caught here.
		/// </summary>
		public static Peru.Uri getRelativePeruUriFromString(string sPath, bool bIsFolder)
		{
			if ((sPath == null) || (sPath.Length < 1))
				return null;

			string sRelativePathWin = sPath.Replace("/", "\\");
			if (bIsFolder && !sRelativePathWin.EndsWith("\\"))
				sRelativePathWin = sRelativePathWin + "\\";
			return Peru.Pathes.NativePathToUri(sRelativePathWin);
		}

		/// <summary>
		/// Builds a filter string of alternating display names and pattern lists separated by '|'.
		/// The combined 'All Supported Files' entry goes first, ahead of the JPEG, PNG and BMP
		/// entries. Each of those entries is named through the localized '%FILTERNAME% Files'
		/// template.
		/// </summary>
		public static string makeImageFilterStringForCoverArtsDialog()
		{
			string sFilter = string.Empty;

			string sFilterNameFormat = Lang.@_("MusicStudio.codecfactory.filter", "%FILTERNAME% Files");

			string sLangKeyWithName = sFilterNameFormat.Replace("%FILTERNAME%", "JPEG");
			string[] jpegExtensions = new[]{ "*.jpg", "*.jpeg", "*.jpe" };
			sFilter += sLangKeyWithName + "|" + string.Join(";", jpegExtensions) + "|";

			string keyWithName = sFilterNameFormat.Replace("%FILTERNAME%", "PNG");
			string[] pngExtensions = new[] { "*.png" };
			sFilter += keyWithName + "|" + string.Join(";", pngExtensions) + "|";

			keyWithName = sFilterNameFormat.Replace("%FILTERNAME%", "BMP");
			string[] bmpExtensions = new[] { "*.bmp" };
			sFilter += keyWithName + "|" + string.Join(";", bmpExtensions) + "|";

			string sAllFiles = Lang.@_("MusicStudio.codecfactory.filter.allsupportedfiles", "All Supported Files");
			sAllFiles = sAllFiles + "|" + string.Join(";", jpegExtensions) + ";" + string.Join(";", pngExtensions) + ";" + string.Join(";", bmpExtensions) + "|";
			sFilter = sAllFiles + sFilter;

			// Every piece ends in '|', so trimming yields a string of the form 'All Supported
			// Files|*.jpg;*.jpeg;*.jpe;*.png;*.bmp|JPEG Files|*.jpg;*.jpeg;*.jpe|...' that ends in
			// a pattern list.
			return sFilter.TrimEnd('|');
		}

		/// <summary>
		/// Chooses the plugin extension set from the two flags: video only, audio only, or the
		/// combined set when both flags or neither flag is set. The result has one entry for that
		/// set. If withAllSupported is set, a second entry follows with exactly the same patterns.
		/// </summary>
		public static string makeFilterStringForDialog(bool bVideo, bool bAudio, bool withAllSupported)
		{
			PluginExtensions pluginExtensions = null;
			string sFilterName = String.Empty;
			if (bVideo && !bAudio)
			{
				pluginExtensions = new PluginExtensions(PluginExtensions.TypeEnum.Video);
				sFilterName = Lang.@_("MusicStudio.codecfactory.VideoFiles", "Video files");
			}
			else if (!bVideo && bAudio)
			{
				pluginExtensions = new PluginExtensions(PluginExtensions.TypeEnum.Audio);
				sFilterName = Lang.@_("MusicStudio.codecfactory.AudioFiles", "Audio files");
			}
			else
			{
				pluginExtensions = new PluginExtensions(PluginExtensions.TypeEnum.VideoAudio);
				sFilterName = Lang.@_("MusicStudio.codecfactory.AudioVideoFiles", "Audio/Video files");
			}

			if (pluginExtensions == null)
				return "";

			// An empty extension set only logs a warning. The method then returns an empty string,
			// because no entry gets added.
			if (pluginExtensions.Count == 0)
				log.Warning("No plugin extensions found");

			string sAllExt = "";
			string sFilter = "";
			string sExt = "";
			for (int i = 0; i < pluginExtensions.Count; i++)
			{
				string sExtension = pluginExtensions[i];
				sExt = sExt + "*" + sExtension + ";";
				sAllExt = sAllExt + "*" + sExtension + ";";
			}

			if (pluginExtensions != null)
				pluginExtensions.Dispose();
			pluginExtensions = null;

			// The trailing ';' is dropped before the entry is appended. For example, '.mp3' and
			// '.ogg' give 'Audio files|*.mp3;*.ogg|'.
			if (sExt.Length > 0)
			{
				sExt = sExt.Substring(0, sExt.Length - 1);
				sFilter = sFilter + sFilterName + "|" + sExt + "|";
			}

			if (withAllSupported && (sAllExt.Length > 0))
			{
				sAllExt = sAllExt.Substring(0, sAllExt.Length - 1);

				string sAllFilterName = Lang.@_("MusicStudio.codecfactory.filter.allsupportedfiles", "All Supported Files");
				sFilter = sFilter + sAllFilterName + "|" + sAllExt + "|";
			}

			// Removes the final '|' so the string ends with a pattern list; an empty filter stays
			// empty.
			if (sFilter.Length > 0)
			{
				sFilter = sFilter.Substring(0, sFilter.Length - 1);
			}

			log.Info("Created file filter: '" + sFilter + "'");

			return sFilter;
		}

		/// <summary>
		/// Builds the filter as an optional 'All Supported Files' entry, then one '&lt;codec
		/// name&gt; Files' entry for each codec, then an optional 'Playlist Files' entry. The
		/// combined entry takes its audio patterns from the audio plugin set or from the codecs'
		/// own extensions, depending on withPluginExtensions. The codecs are listed one by one in
		/// either case.
		/// </summary>
		public static string makeFilterStringForDialog(ReadOnlyCollection<ICodec> codecs, bool withAllSupported, bool withPluginExtensions, bool withPlaylists)
		{
			string sFilter = "";

			List<string> playlistExtensions = null;
			// Read once and reused for both the combined entry and the playlist entry. The list
			// stays null when withPlaylists is false, so both uses check that flag.
			if (withPlaylists)
				playlistExtensions = getSupportedPlaylistFileExtensions();


			if (withAllSupported)
			{
				string sAllFilterName = Lang.@_("MusicStudio.codecfactory.filter.allsupportedfiles", "All Supported Files");
				string sAllExt = "";

				if (withPluginExtensions)
				{
					PluginExtensions pluginExtensions = new PluginExtensions(PluginExtensions.TypeEnum.Audio);
					for (int i = 0; i < pluginExtensions.Count; i++)
						sAllExt = sAllExt + "*" + pluginExtensions[i] + ";";

					if (pluginExtensions != null)
						pluginExtensions.Dispose();
					pluginExtensions = null;
				}
				else
				{
					foreach (ICodec codec in codecs)
					{
						foreach (string codecExtension in codec.FileExtension)
						{
							sAllExt = sAllExt + "*" + codecExtension + ";";
						}
					}
				}

				if (withPlaylists)
				{
					foreach (string playlistExt in playlistExtensions)
						sAllExt = sAllExt + "*" + playlistExt + ";";
				}

				if (sAllExt.Length > 0)
				{
					sAllExt = sAllExt.Substring(0, sAllExt.Length - 1);
				}

				// Added even when nothing was collected; in that case the entry has an empty
				// pattern list.
				sFilter = sFilter + sAllFilterName + "|" + sAllExt + "|";
			}

			foreach (ICodec codec in codecs)
			{
				string sExt = "";
				foreach (string codecExtension in codec.FileExtension)
				{
					sExt = sExt + "*" + codecExtension + ";";
				}
				if (sExt.Length > 0)
				{
					sExt = sExt.Substring(0, sExt.Length - 1);
				}

				// Every codec gets an entry, even one without extensions. Its name replaces
				// %FILTERNAME% in the localized template, so a codec named MP3 with extension
				// '.mp3' gives 'MP3 Files|*.mp3'.
				string sFilterName;
				{
					sFilterName = Lang.@_("MusicStudio.codecfactory.filter", "%FILTERNAME% Files");
					sFilterName = sFilterName.Replace("%FILTERNAME%", codec.Name);
					sFilter = sFilter + sFilterName + "|" + sExt + "|";
				}
			}

			if (withPlaylists)
			{
				string sExt = "";
				foreach (string playlistExt in playlistExtensions)
					sExt = sExt + "*" + playlistExt + ";";

				// The playlist entry is added only when at least one playlist extension exists.
				if (sExt.Length > 0)
				{
					string sFilterName = Lang.@_("MusicStudio.codecfactory.filter.PlaylistFiles", "Playlist Files");
					sExt = sExt.Substring(0, sExt.Length - 1);
					sFilter = sFilter + sFilterName + "|" + sExt + "|";
				}
			}

			if (sFilter.Length > 0)
			{
				sFilter = sFilter.Substring(0, sFilter.Length - 1);
			}

			log.Info("Created file filter: '" + sFilter + "'");

			return sFilter;
		}

		/// <summary>
		/// Collects the extensions of each playlist type that PlaylistFactory reports, in factory
		/// order, keeping duplicates. Types the factory returns as null are skipped, and each other
		/// type is disposed once its extensions have been added.
		/// </summary>
		public static List<string> getSupportedPlaylistFileExtensions()
		{
			List<string> playlistExtensions = new List<string>();

			int nCount = Playlist.Interop.PlaylistFactory.PlaylistTypeCount;
			for (int nPlaylist = 0; nPlaylist < nCount; nPlaylist++)
			{
				Playlist.Interop.PlaylistType playlistType = Playlist.Interop.PlaylistFactory.GetPlayListType(nPlaylist);
				if (playlistType == null)
					continue;

				string[] extens = playlistType.Extensions;
				if ((extens != null) && (extens.Count() > 0))
				{
					playlistExtensions.AddRange(playlistType.Extensions);
				}

				playlistType.Dispose();
				playlistType = null;
			}

			return playlistExtensions;
		}

		/// <summary>
		/// String overload: parses with PeruUriFromString, delegates to the Uri overload and then
		/// disposes the temporary Uri. Text that cannot be converted gives a null Uri and so an
		/// empty list.
		/// </summary>
		public static List<AddFileInfo> getPlaylistPathsForFile(string sPlaylistFile, PlaylistHandling loadPlaylistAs)
		{
			Peru.Uri playlistFile = PeruUriFromString(sPlaylistFile);
			List<AddFileInfo> playlistPaths = getPlaylistPathsForFile(playlistFile, loadPlaylistAs);

			if (playlistFile != null)
				playlistFile.Dispose();

			return playlistPaths;
		}

		/// <summary>
		/// Turns a supported playlist file into AddFileInfo entries in playlist order. Unsupported,
		/// folder, empty or null inputs and a failed load all return an empty list, never null.
		/// Null items and items without a Uri are skipped.
		/// </summary>
		public static List<AddFileInfo> getPlaylistPathsForFile(Peru.Uri playlistFile, PlaylistHandling loadPlaylistAs)
		{
			List<AddFileInfo> lstPlaylistPaths = new List<AddFileInfo>();

			if ((playlistFile == null) || (playlistFile.IsEmpty) || playlistFile.IsFolder || (Playlist.Interop.PlaylistFactory.IsPlaylistSupported(playlistFile) == false))
				return lstPlaylistPaths;

			Playlist.Interop.PlaylistFile loadedPlaylist = Playlist.Interop.PlaylistFactory.LoadPlaylist(playlistFile);
			if (loadedPlaylist == null)
				return lstPlaylistPaths;

			string sAlbum = loadedPlaylist.Album;
			string sAlbumArtist = loadedPlaylist.AlbumArtist;

			int itemCount = loadedPlaylist.ItemCount;
			for (int nItem = 0; nItem < itemCount; nItem++)
			{
				Playlist.Interop.PlaylistItem plItem = loadedPlaylist.GetItem(nItem);
				if (plItem == null)
					continue;

				Peru.Uri itemUri = plItem.Uri;
				if (itemUri == null || (itemUri.IsEmpty))
					continue;

				AddFileInfo newEntry = new AddFileInfo(itemUri);

				// LoadUniqueFiles keeps only the first entry for each OriginalUri, as compared
				// with ==. Each check scans the list built so far. Modes other than
				// LoadUniqueFiles and LoadTracks add every item with only its Uri.
				if (loadPlaylistAs == PlaylistHandling.LoadUniqueFiles)
				{
					if (lstPlaylistPaths.Any(f => (f.OriginalUri == newEntry.OriginalUri)))
						continue;
				}
				else if (loadPlaylistAs == PlaylistHandling.LoadTracks)
				{
					// LoadTracks also copies the start offset and duration, so several items
					// pointing into one file become separate segments. Title, album and artist
					// come from the item, and album and artist fall back to the playlist's Album
					// and AlbumArtist.
					newEntry.SourceStartOffset = plItem.SourceStartOffset;
					newEntry.Duration = plItem.Duration;
					if (!String.IsNullOrEmpty(plItem.Title))
						newEntry.Title = plItem.Title;

					if (!String.IsNullOrEmpty(plItem.Album))
						newEntry.Album = plItem.Album;
					else if (!String.IsNullOrEmpty(sAlbum))
						newEntry.Album = sAlbum;

					if (!String.IsNullOrEmpty(plItem.Artist))
						newEntry.Artist = plItem.Artist;
					else if (!String.IsNullOrEmpty(sAlbumArtist))
						newEntry.Artist = sAlbumArtist;
				}

				// Each item is disposed once its values have been read into newEntry.
				plItem.Dispose();
				plItem = null;

				lstPlaylistPaths.Add(newEntry);
			}

			loadedPlaylist.Dispose();
			loadedPlaylist = null;

			return lstPlaylistPaths;
		}

		/// <summary>
		/// Uses the Uri's FileExtension first. If parsing fails, including the null that
		/// PeruUriFromString can return, or no extension is found, it falls back to the text from
		/// the last '.', dot included. For example, 'song.flac' gives '.flac', while 'archive.' or
		/// a name without a dot gives null.
		/// </summary>
		public static string getFileExtensionFromFilePath(string filePath)
		{
			if ((filePath == null) || (filePath.Length < 1))
				return null;

			string fileExtension = null;
			try
			{
				fileExtension = PeruUriFromString(filePath).FileExtension;
			}
			catch (Exception) { fileExtension = null; }


			if ((fileExtension == null) || (fileExtension.Length < 1))
			{
				int nFind = filePath.LastIndexOf(".");
				if ((nFind >= 0) && (nFind < filePath.Length - 1))
					fileExtension = filePath.Substring(nFind);
			}

			return fileExtension;
		}

		/// <summary>
		/// Maps one item's progress onto the whole batch as (index + progress) / count. With 4
		/// items, item 2 at 0.5 gives 2.5 / 4 = 0.625. A NaN progress stays NaN, and a sum of zero
		/// or less is returned without division.
		/// </summary>
		public static double calculateAllProgress(double progress, int index, int count)
		{
			double allProgress = Double.NaN;
			if (!Double.IsNaN(progress))
			{
				allProgress = index * 1.0;
				allProgress += progress;
				if (allProgress > 0)
				{
					allProgress /= count;
				}
			}
			return allProgress;
		}

		/// <summary>
		/// Builds a one-line codec description for logs. If reading any property throws, the text
		/// built so far is returned, so the closing parenthesis can be missing.
		/// </summary>
		public static string printCodec(ICodec codec)
		{
			string sTmp = "";

			ICodec codecIntern = codec;
			if (codecIntern == null) return "<unknown codec>";

			sTmp = sTmp + "Name: " + codecIntern.Name;
			try
			{
				sTmp = sTmp + " (SampleRate: " + codecIntern.SampleRate.ToString();
				sTmp = sTmp + ", Channels: " + codecIntern.Channels.ToString();
				sTmp = sTmp + ", BytesPerSample: " + codecIntern.BytesPerSample.ToString();
				sTmp = sTmp + ", AudioQuality: " + codecIntern.AudioQuality.ToString();
				sTmp = sTmp + ", KBitRateNominal: " + codecIntern.KBitRateNominal.ToString();
				sTmp = sTmp + ", KBitRateMin: " + codecIntern.KBitRateMin.ToString();
				sTmp = sTmp + ", KBitRateMax: " + codecIntern.KBitRateMax.ToString();
				sTmp = sTmp + ")";
			}
			catch (Exception) { }
			return sTmp;
		}

		/// <summary>
		/// Walks up the visual tree and returns current itself when it already is T. With
		/// bReturnTopMost it recurses from the parent of each match and prefers any higher match,
		/// so the outermost T on the path is returned. Null input, or a path with no T, gives null.
		/// VisualTreeHelper.GetParent only accepts Visual or Visual3D objects.
		/// </summary>
		public static T FindAnchestor<T>(DependencyObject current, bool bReturnTopMost = false)
			where T : DependencyObject
		{
			do
			{
				if (current is T)
				{
					if (bReturnTopMost)
					{
						DependencyObject uppermostParent = FindAnchestor<T>(VisualTreeHelper.GetParent(current), bReturnTopMost);
						if ((uppermostParent != null) && (uppermostParent is T))
							return (T)(uppermostParent);
					}

					return (T)current;
				}
				if (current == null)
					return null;

				current = VisualTreeHelper.GetParent(current);
			}
			while (current != null);
			return null;
		}

		public static T GetItemAtPosition<T>(UIElement parent, Point point, bool bReturnTopMost = false)
			where T : UIElement
		{
			// Hit-tests point in parent's own coordinates first. If nothing is hit, it treats
			// point as a screen position and retries after PointFromScreen, which needs parent to
			// be connected to a PresentationSource. The hit element is then walked up to the
			// nearest T, or the topmost one when bReturnTopMost is set.
			UIElement element = parent.InputHitTest(point) as UIElement;
			if (element == null)
				element = parent.InputHitTest(parent.PointFromScreen(point)) as UIElement;

			if (element == null)
				return null;

			return FindAnchestor<T>(element, bReturnTopMost);
		}

		/// <summary>
		/// Compares two double-precision floating point numbers and determines whether they are equal.
		/// It can be used to compare NaN as well
		/// see: http://www.peachpit.com/articles/article.aspx?p=1916828&seqNum=3#2176109
		/// </summary>
		/// <param name="first"></param>
		/// <param name="second"></param>
		/// <param name="epsilon">specifies the maximum difference allowed to determine if the two numbers are equal (defaults to System.Double.Epsilon)</param>
		/// <returns></returns>
		public static bool IsDoubleEqual(double first, double second, double epsilon = double.Epsilon)
		{
			// Two NaNs count as equal, and NaN never equals a number, unlike with ==. Two equal
			// infinities compare as unequal, because their difference is NaN. The default epsilon
			// only matches values at most one smallest double apart, so
			// CreateAudioSourceFromMusicTrack passes a tolerance of 0.00001.
			if (double.IsNaN(first) || double.IsNaN(second))
				return double.IsNaN(first) && double.IsNaN(second);

			return Math.Abs(first - second) <= epsilon;
		}

		/// <summary>
		/// Replaces values that are not finite: NaN becomes 0, and each infinity becomes the double
		/// of largest size with the same sign.
		/// </summary>
		public static double EnsureDoubleVal(double fValue)
		{
			if (double.IsNaN(fValue))
				return 0;

			if (double.IsNegativeInfinity(fValue))
				return double.MinValue;

			if (double.IsPositiveInfinity(fValue))
				return double.MaxValue;

			return fValue;
		}

		//http://stackoverflow.com/a/3176228
		public static T Clamp<T>(T val, T min, T max) where T : IComparable<T>
		{
			// Returns min when val is below it, max when val is above it, and val otherwise. val
			// must not be null for reference types, because CompareTo is called on it.
			if (val.CompareTo(min) < 0) return min;
			else if (val.CompareTo(max) > 0) return max;
			else return val;
		}

		/// <summary>
		/// With allowMultiLine, the class [^\P{C}\r\n] matches any character of Unicode category
		/// Other except CR and LF, so line breaks are allowed but tabs are not. Without it, every
		/// \p{C} character counts, including CR, LF and tab.
		/// </summary>
		public static bool StringContainsControlCharacters(string sInput, bool allowMultiLine = false)
		{
			if ((sInput == null) || (sInput.Length < 1))
				return false;

			if (allowMultiLine)
			{
				return Regex.IsMatch(sInput, @"[^\P{C}\r\n]");
			}
			else
			{
				return Regex.IsMatch(sInput, @"[\p{C}]");
			}

		}

		/// <summary>
		/// Removes the same characters that StringContainsControlCharacters finds for the same
		/// flag. Regex works on UTF-16 chars, so each half of a surrogate pair, such as an emoji,
		/// falls in category Cs and is removed too. Null or empty input gives an empty string.
		/// </summary>
		public static string StripControlCharacters(string sInput, bool allowMultiLine = false)
		{
			if ((sInput == null) || (sInput.Length < 1))
				return "";

			if (allowMultiLine)
			{
				return Regex.Replace(sInput, @"[^\P{C}\r\n]", "");
			}
			else
			{
				return Regex.Replace(sInput, @"[\p{C}]", "");
			}
		}

		public static string GetMainMenuButtonTypeRegistryName(MainMenuPageButtonTypeEnum type)
		{
			// The enum member's name replaces %SETTING% in the registry entry template. For a
			// value with no named member, GetName returns null, and Replace then simply removes
			// the placeholder.
			return Constants.Registry_DisplayNewMarker_Entry.Replace("%SETTING%", Enum.GetName(typeof(MainMenuPageButtonTypeEnum), type));
		}

		/// <summary>
		/// Rejects null or unplayable tracks and a null codec, then takes the output sample rate,
		/// channels and bytes per sample from the codec.
		/// </summary>
		public static Interop.Classes.AudioSource CreateAudioSourceFromMusicTrack(MusicTrack track, ICodec codec, bool doLeaveOpenAfterTesting)
		{
			if (
				(track == null) ||
				(track.IsPlayable == false) ||
				(codec == null)
				)
				return null;
			return Utils.CreateAudioSourceFromMusicTrack(
				track.SourceURI, track.SourceStartTime, track.SourceDuration, track.SpeedFactor, codec.SampleRate, codec.Channels, codec.BytesPerSample, doLeaveOpenAfterTesting);
		}

		/// <summary>
		/// Same as the codec overload, but the caller gives the output format directly.
		/// </summary>
		public static Interop.Classes.AudioSource CreateAudioSourceFromMusicTrack(MusicTrack track, int sampleRate, int channels, int bytesPerSample, bool doLeaveOpenAfterTesting)
		{
			if (
				(track == null) ||
				(track.IsPlayable == false)
				)
				return null;
			return Utils.CreateAudioSourceFromMusicTrack(
				track.SourceURI, track.SourceStartTime, track.SourceDuration, track.SpeedFactor, sampleRate, channels, bytesPerSample, doLeaveOpenAfterTesting);
		}

		/// <summary>
		/// Creates an AudioSource for a slice of a source file at the requested PCM format. A
		/// whole-file request at normal speed opens the file directly. Any other request describes
		/// one Track in tracklist XML and renders from that. Null, empty or folder Uris and a start
		/// at or after the file's end return null.
		/// </summary>
		public static Interop.Classes.AudioSource CreateAudioSourceFromMusicTrack(Peru.Uri sourceUri, double fSrcStartTime, double fSrcDuration, double fSrcSpeedFactor, int sampleRate, int channels, int bytesPerSample, bool doLeaveOpenAfterTesting)
		{
			if ((sourceUri == null) || (sourceUri.IsEmpty) || (sourceUri.IsFolder))
				return null;


			Interop.Classes.AudioSource audioSrc = null;

			// Speeds within 0.00001 of 1.0 count as normal, so a factor such as 1.000001 adds no
			// tempo modifier.
			bool bUseSpeedFactor = !Utils.IsDoubleEqual(fSrcSpeedFactor, 1.0, 0.00001);
			// A start and a duration of zero or less mean the whole file. Only then, and only at
			// normal speed, is the Uri opened directly with doLeaveOpenAfterTesting passed to the
			// constructor.
			if ((fSrcStartTime <= 0) && (fSrcDuration <= 0) && (bUseSpeedFactor == false))
			{
				// going to use corrrect pcm extration from pcm stream
				audioSrc = new Interop.Classes.AudioSource(sourceUri, sampleRate, channels, bytesPerSample, doLeaveOpenAfterTesting);
				return audioSrc;
			}

			Track track = null;
			// Without a duration, the end comes from probing the file, and a start at or after
			// that end returns null. With a duration, the end is start + duration, without
			// probing: start 10 and duration 30 give a source end of 40.
			if (fSrcDuration <= 0)
			{
				track = TrackUtils.createTrackFromUri(sourceUri, false, null);
				if (track == null || track.SourceEndTime <= fSrcStartTime)
					return null;
				track.SourceStartTime = fSrcStartTime;
			}
			else
			{
				track = new Track(sourceUri, fSrcStartTime, fSrcStartTime + fSrcDuration);
			}
			// Places the single track at position 0 of the generated tracklist.
			track.TrackStart = 0;

			if (bUseSpeedFactor)
			{
				// The tempo modifier covers the slice from SourceStartTime for the track's
				// Duration at the requested factor. HandleSpeedChanged is called only after the
				// modifier is in the list.
				Editor.TrackModifierTempo tempoM = new TrackModifierTempo();
				tempoM.Timestamp = track.SourceStartTime;
				tempoM.Duration = track.Duration;
				tempoM.SpeedFactor = fSrcSpeedFactor;
				track.TrackModifier.Add(tempoM);

				track.HandleSpeedChanged(1.0);
			}

			List<Track> tracks = new List<Track>() { track };
			string sTracklist = TrackXmlWriter.createXmlFromTracklist(tracks);

			audioSrc = new Interop.Classes.AudioSource(sTracklist, sampleRate, channels, bytesPerSample);
			// A failed source is returned as it is rather than null, so callers must check IsOk. A
			// working source is opened only when doLeaveOpenAfterTesting asks for it and it is not
			// already open.
			if (audioSrc == null || (audioSrc.IsOk == false))
				return audioSrc;

			if (doLeaveOpenAfterTesting == true && audioSrc.IsOpened == false)
				audioSrc.Open();

			return audioSrc;
		}

		/// <summary>
		/// Lists the allowed extensions. With withPluginExtensions they come from the audio plugin
		/// set, each given a leading '.'. Otherwise they come from every codec in
		/// CodecFactory.Codecs as given. Duplicates are kept.
		/// </summary>
		public static List<string> GetAllowedFileExtensions(bool withPluginExtensions)
		{
			List<string> lstAllowedExtensions = new List<string>();
			if (withPluginExtensions)
			{
				PluginExtensions pluginExtensions = new PluginExtensions(PluginExtensions.TypeEnum.Audio);
				for (int i = 0; i < pluginExtensions.Count; i++)
				{
					string sExt = pluginExtensions[i];
					if (!sExt.StartsWith("."))
						sExt = "." + sExt;
					lstAllowedExtensions.Add(sExt);
				}
					
				pluginExtensions.Dispose();
			}
			else
			{
				foreach (ICodec codec in CodecFactory.Codecs)
				{
					foreach (string codecExtension in codec.FileExtension)
						lstAllowedExtensions.Add(codecExtension);
				}
			}

			return lstAllowedExtensions;
		}

		/// <summary>
		/// Class-wide logger that the filter builders use to record each filter string and to warn
		/// about an empty plugin extension set.
		/// </summary>
		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
	}
}
