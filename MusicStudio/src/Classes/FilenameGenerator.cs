/*
 * Turns a user-defined naming pattern with %NAME% placeholders into a relative file path for a
 * track, and then into a concrete target location that does not collide with an existing file.
 * ReplaceTrackValuesInFormatString cleans the pattern and fills each placeholder through
 * replacePlaceholder, taking values from the track, its source URI, its tag capabilities and the
 * current project's codec, and then strips control characters. Generate adds
 * MakeFormatFilesystemFriendly, which trims and sanitizes each folder segment. GenerateTargetUri
 * and GenerateFolder then resolve such a relative path against a target folder, and
 * GenerateTargetUri adds "(n)" before the extension until the name is free.
 */
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using Peru;
using String = System.String;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MusicStudio.Classes
{
    public static class FilenameGenerator
    {
        static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Order matters: slashes are protected before invalid-char fixing, %TITLE_OR_FILENAME% is
        /// rewritten before %FILENAME% and %TITLE% are filled, and checkFormatString runs before
        /// the file name and tag placeholders so user text with '%' is cleaned but inserted values
        /// are not.
        /// With bReplaceSlashes, slashes inside tag values become '-' so a value cannot create
        /// subfolders.
        /// </summary>
        public static string ReplaceTrackValuesInFormatString(MusicTrack track, string format, bool bReplaceSlashes = false)
        {
            string nameFormat = format;
            // Problem: Der Nutzer kann Schrägstriche im Format verwenden, um Unterordner anzugeben.
            // Der FixInvalidChars behandelt aber auch Schrägstriche, da sich diese Methode auch bei anderen Funktionen verwendet wird.
            // Daher werden die Schrägstriche zuerst mit anderem String ersetzt, dann der Filename geprüft und dann die Schrägstriche wieder hergestellt.
            nameFormat = nameFormat.Replace("\\", "%~SLASH~%").Replace("/", "%~SLASH~%");
            // Path-invalid characters are fixed with an empty replacement while every separator is
            // hidden behind the marker. Restoring the marker turns both '\' and '/' into '/', so
            // "A\B/C" comes out as "A/B/C".
            nameFormat = Peru.System.FixInvalidCharsInPath(nameFormat, "", false);
            nameFormat = nameFormat.Replace("%~SLASH~%", "/");

            // filename is an exception
            string filenameWithoutExtension = "";
            string currentFileExtension = "";
            // A source URI takes precedence over the stored Filename and yields both the name
            // without extension and the extension trimmed of dots and spaces. The Filename branch
            // only trims leading spaces and trailing spaces and dots, and leaves the extension
            // empty, so %CURRENT_FORMAT% then becomes empty.
            if (track.SourceURI != null && !track.SourceURI.IsEmpty)
            {
                filenameWithoutExtension = Pathes.GetFileNameWithoutExtension(track.SourceURI);
                currentFileExtension = track.SourceURI.FileExtension.Trim(new char[] { '.', ' ' });
            }
            else if (track.Filename != null)
            {
                filenameWithoutExtension = track.Filename.TrimStart(new char[] { ' ' }).TrimEnd(new char[] { ' ', '.' });
            }

            // The combined placeholder is rewritten to one of the two simple ones before
            // checkFormatString runs and before %FILENAME% and %TITLE% are filled, so the later
            // replacements handle it. A null or empty title selects the file name.
            if (nameFormat.Contains("%TITLE_OR_FILENAME%"))
            {
                if (track.Title == null || track.Title.Length < 1)
                {
                    nameFormat = nameFormat.Replace("%TITLE_OR_FILENAME%", "%FILENAME%");
                }
                else
                {
                    nameFormat = nameFormat.Replace("%TITLE_OR_FILENAME%", "%TITLE%");
                }
            }

            // At this point only user text and placeholder names are present, so stray '%' signs
            // are cleaned without touching inserted values. For example, "%ARTIST% - 50% off"
            // becomes "%ARTIST% - 50", because the unmatched '%' and the text after it are
            // dropped.
            nameFormat = checkFormatString(nameFormat);

            // %FILENAME% uses the file name as its own default, so a missing name yields an empty
            // string. %TARGETFILENAME% falls back to "---", and %CURRENT_FORMAT% gets the
            // upper-cased source extension, so "flac" becomes "FLAC".
            nameFormat = replacePlaceholder(nameFormat, "%FILENAME%", filenameWithoutExtension, filenameWithoutExtension, bReplaceSlashes);
            nameFormat = replacePlaceholder(nameFormat, "%TARGETFILENAME%", track.TargetFilename, "---", bReplaceSlashes);
            nameFormat = replacePlaceholder(nameFormat, "%CURRENT_FORMAT%", currentFileExtension.ToUpper(), "", bReplaceSlashes);

            if (nameFormat.Contains("%DISC%"))
            {
                string sDiscNo = track.DiscNumber;
                if (!string.IsNullOrEmpty(sDiscNo))
                {
                    // Only the digits at the start, after leading whitespace, are kept: " 2/3"
                    // becomes "2", and "CD1" becomes "", which then takes the empty default.
                    sDiscNo = (new string(sDiscNo.TrimStart().TakeWhile(char.IsDigit).ToArray()));
                }

                nameFormat = replacePlaceholder(nameFormat, "%DISC%", sDiscNo, "", bReplaceSlashes);
            }
			

            // The tag object is used only to ask which fields the file's format can hold. A
            // supported but empty field gets a localized "Unknown ..." text, and an unsupported
            // one is replaced with an empty string. If anything in this block throws, the
            // exception is logged, and any of these placeholders not yet replaced stay in the text
            // as written.
            using (TrackFileTag tag = new TrackFileTag(track, track.SourceURI))
            {
                try
                {
                    // Track
                    string customText = String.Empty;
                    if (tag.canHave(FileTag.Caps.Track))
                    {
                        customText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownTrack", "Unknown Track number");
                    }
                    else
                    {
                        customText = "";
                    }
					nameFormat = replacePlaceholder(nameFormat, "%TRACK%", track.TrackNumber, customText, bReplaceSlashes);

                    // Title
                    if (tag.canHave(FileTag.Caps.Title))
                    {
                        customText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownTitle", "Unknown title");
                    }
                    else
                    {
                        customText = "";
                    }
					nameFormat = replacePlaceholder(nameFormat, "%TITLE%", track.Title, customText, bReplaceSlashes);
                  
                    // Album
                    if (tag.canHave(FileTag.Caps.Album))
                    {
                        customText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownAlbum", "Unknown album");
                    }
                    else
                    {
                        customText = "";
                    }
					nameFormat = replacePlaceholder(nameFormat, "%ALBUM%", track.Album, customText, bReplaceSlashes);
 
                    // Albumartist
                    if (tag.canHave(FileTag.Caps.AlbumArtist))
                    {
                        customText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownAlbumArtist", "Unknown album artist");
                    }
                    else
                    {
                        customText = "";
                    }
					nameFormat = replacePlaceholder(nameFormat, "%ALBUMARTIST%", track.AlbumArtist, customText, bReplaceSlashes);
					
                    // Genre
                    if (tag.canHave(FileTag.Caps.Genre))
                    {
                        customText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownGenre", "Unknown genre");
                    }
                    else
                    {
                        customText = "";
                    }
					nameFormat = replacePlaceholder(nameFormat, "%GENRE%", track.Genre, customText, bReplaceSlashes);

                    // Year
                    if (tag.canHave(FileTag.Caps.Year))
                    {
                        customText = Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownYear", "Unknown year");
                    }
                    else
                    {
                        customText = "";
                    }
					nameFormat = replacePlaceholder(nameFormat, "%YEAR%", track.Year, customText, bReplaceSlashes);
                }
                catch (FileTagException ex)
                {
                    log.Exception(ex);
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }

            // Artist = AlbumArtist oder Artist
            string artistText = "";
            // Artist is checked after AlbumArtist, so a non-empty Artist wins and AlbumArtist is
            // only the fallback. For example, AlbumArtist "Various" with Artist "Band" yields
            // "Band".
            if (track.AlbumArtist != null && track.AlbumArtist.Length > 0)
            {
                artistText = track.AlbumArtist;
            }
            if (track.Artist != null && track.Artist.Length > 0)
            {
                artistText = track.Artist;
            }
            nameFormat = replacePlaceholder(nameFormat, "%ARTIST%", artistText, Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownArtist", "Unknown artist"), bReplaceSlashes);

            // Format
            string formatText = "";
            // %FORMAT% is the name of the codec selected in the current project, not the track's
            // own format. Without a project or a codec, the localized unknown text is used.
            ISelectedCodec sProject = AppInfo.GetProjectAs<ISelectedCodec>();
            if (sProject != null && sProject.Codec != null)
            {
                formatText = sProject.Codec.Name;
            }
            nameFormat = replacePlaceholder(nameFormat, "%FORMAT%", formatText, Ash_Lang2.Interop.Lang._("MusicStudio.FilenameGenerator.UnknownFormat", "Unknown Format"), bReplaceSlashes);

            
			// see ID3MetaData.xml for the defintion of the encoded control characters 
			// insert the space so the control characters get interpreted correctly in the next step
			nameFormat = Regex.Replace(nameFormat, @"%([0-9A-F][0-9A-F])", @"% $1");

            // remove control characters
            nameFormat = Utils.StripControlCharacters(nameFormat, false);

            // The hex-escape spacing above also applies to inserted tag values, so a title
            // "100%AB" becomes "100% AB" before control characters are stripped. The result may
            // still contain '/' separators and has not been checked for filename-invalid
            // characters; Generate passes it on to MakeFormatFilesystemFriendly for that.
            return nameFormat;
        }


        /// <summary>
        /// ensure correct specifier through replaction or deletion
        /// %/Trac% - exception
        /// %/TRAC%/ - exception
        /// 
        /// %tRACK% - correct
        /// %Trac% - invalid = correct
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private static string checkFormatString(string format)
        {
            // Scans once, using a flag that is set while a '%' is open. Plain text outside markers
            // is copied directly. Text from an opening '%' is buffered until the closing one and
            // copied only if the pair encloses at least one character. So "A%%B" becomes "AB",
            // "%TITLE%" is kept, and a final unmatched '%' is dropped together with everything
            // after it.
            string resultString = "";
            string currentString = "";
            Boolean bFoundStart = false;

            for (int i = 0; i < format.Length; i++)
            {
                Char c = format[i];
                currentString += c.ToString();

                // %Trac%
                if (c.Equals('%') && bFoundStart == false)
                {
                    bFoundStart = true;
                }
                // %Trac%
                else if (c.Equals('%') && bFoundStart == true)
                {
                    bFoundStart = false;
                    // %Trac% starts with %tr and ends with %
                    // if length > 2 => %Trac% entered by user! => not control marker
                    if (currentString.Length > 2)
                        resultString += currentString;

                    currentString = "";
                }
                else
                {
                    // without %
                    if (!c.Equals('%') && bFoundStart == false)
                    {
                        resultString += c.ToString();
                        currentString = "";
                    }
                }
            }
            return resultString;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="track"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string Generate(MusicTrack track, string format)
        {
            // Slashes inside tag values are turned into '-' first, so only separators written in
            // the pattern become folder levels. Each level is then trimmed and its invalid
            // characters are fixed with an empty replacement.
            return MakeFormatFilesystemFriendly(ReplaceTrackValuesInFormatString(track, format, true), true);
        }

        /// <summary>
        /// Ensures a filesystem-friendly folder format
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string MakeFormatFilesystemFriendly(string format, bool doReplaceInvalidChars, string replaceInvalidCharsBy = "")
        {
            // Both separator styles are unified to '\', and each segment is trimmed of leading
            // spaces and of trailing spaces and dots. A separator is appended before an empty
            // segment is skipped, which leaves doubled backslashes that the loop below collapses.
            // For example, "Artist/ /Album./Title" becomes "Artist\Album\Title". A leading
            // separator disappears and a trailing one is kept.
            string[] lParts = format.Replace("/", "\\").Split('\\');
            string nameFormatCopy = "";
            foreach (string part in lParts)
            {
                if (nameFormatCopy != "")
                    nameFormatCopy += "\\";

                if (!string.IsNullOrEmpty(part))
                {
                    string filenameWithoutExtension = part.TrimStart(new char[] { ' ' }).TrimEnd(new char[] { ' ', '.' });

                    // make sure we have a filename
                    if (filenameWithoutExtension.Length < 1)
                        continue;

                    // Segments are sanitized only when requested and not in design mode, using
                    // replaceInvalidCharsBy as the replacement text.
                    if (doReplaceInvalidChars && !AppInfo.IsDesignMode)
                        filenameWithoutExtension = Peru.System.FixInvalidCharsInFilename(filenameWithoutExtension, replaceInvalidCharsBy);

                    nameFormatCopy += filenameWithoutExtension;
                }
            }

            while (nameFormatCopy.Contains("\\\\"))
            {
                nameFormatCopy = nameFormatCopy.Replace("\\\\", "\\");
            }
            return nameFormatCopy;
        }
        


        /// <summary>
        /// Replaces every occurrence of the placeholder. With bReplaceSlashes, both slash kinds in
        /// the value become '-', so "AC/DC" becomes "AC-DC". A null or empty value puts defaultText
        /// in instead.
        /// </summary>
        private static string replacePlaceholder(string inputText, string placeholder, string value, string defaultText, bool bReplaceSlashes)
        {
            string strValue = value;
            if (bReplaceSlashes && strValue != null)
            {
                // avoid missformed urls or filenames with incorrect backslashes
                strValue = strValue.Replace("\\", "-").Replace("/", "-");
            }

            if (strValue != null && strValue.Length > 0)
            {
                return inputText.Replace(placeholder, strValue);
            }
            else
            {
                return inputText.Replace(placeholder, defaultText);
            }
        }
		
        /// <summary>
        /// This overload always checks for an existing file.
        /// </summary>
        public static Peru.Uri GenerateTargetUri(Peru.Uri targetFolderUri, string filename, Peru.Uri allowedUri)
        {
            return GenerateTargetUri(targetFolderUri, filename, true, allowedUri);
        }
        /// <summary>
        /// A null or non-folder target, and any later failure, surfaces as an Exception that names
        /// the requested filename and carries the cause as inner exception.
        /// </summary>
        public static Peru.Uri GenerateTargetUri(Peru.Uri targetFolderUri, string filename, bool bEnsureNotExisting = true, Peru.Uri allowedUri = null)
        {
            try
            {
                if (targetFolderUri == null)
                    throw new Exception(String.Format("Missing target folder for '{0}'", filename));

                if (!targetFolderUri.IsFolder)
                    throw new Exception(String.Format("Failed to create filename for folder '{0}'", Utils.PeruUriToString(targetFolderUri)));

                // If the format contains subfolders, we move the target folder into a new sub folder
                Peru.Uri filteredFilenameUri = Utils.getRelativePeruUriFromString(filename, false); // Relative Uri ohne leading %20
                Peru.Uri subfolderUri = null;
                // When the parsed name is not relative, its parent folder becomes the source
                // folder and the name is made relative to it. Otherwise the target folder is
                // passed as both source and destination of the conversion.
                if (!filteredFilenameUri.IsRelative)
                {
                    subfolderUri = filteredFilenameUri.ParentFolderURI;
                    filteredFilenameUri.MakeRelative(subfolderUri);
                }

                string sFileExtension = filteredFilenameUri.FileExtension;
                string sFilename = filteredFilenameUri.ToString();
                string sSourceFolderOfUri = (subfolderUri != null ? subfolderUri : targetFolderUri).ToString();
                string sTargetFolderOfUri = targetFolderUri.ToString();

                //Generate the target within the specific folder
                Peru.Uri targetFolderedUri = Peru.System.ConvertUriFromSourceToDestinationFolder(sFilename, sSourceFolderOfUri, sTargetFolderOfUri);

                // Check if the target already exists. Increment the filename if so.
                if (bEnsureNotExisting && targetFolderedUri != null && Peru.System.FileExists(targetFolderedUri))
                {
                    // allow self referencing in case of metadata changes
                    if (allowedUri == null ||
                        targetFolderedUri.ToString() != allowedUri.ToString())
                    {                                           
                        // An existing "(n)" just before the extension is taken as the starting
                        // index and removed, so "Song(2)" plus extension continues with "(3)"
                        // instead of becoming "Song(2)(1)"; otherwise counting starts at 1. The
                        // loop stops at the first name that does not exist, or when the candidate
                        // equals allowedUri.
                        int nIndex = 0;
                        // Is the Filename already incremented with a number?
                        Match m = Regex.Match(sFilename, @"\((\d+)\)" + sFileExtension, RegexOptions.IgnoreCase);
                        if (m != null && m.Success)
                        {
                            if (!int.TryParse(m.Value.Replace(sFileExtension, "").Trim(new char[] { '(', ')' }), out nIndex))
                                nIndex = 0;
                            sFilename = sFilename.Replace(m.Value, sFileExtension);
                        }

                        do
                        {
                            nIndex++;
                            string sFinalFilename = sFilename.Replace(sFileExtension, "(" + nIndex + ")" + sFileExtension);

                            // Each rejected candidate is disposed before the next one replaces it.
                            // The parsed and subfolder URIs are disposed below, and only the
                            // returned URI is left for the caller.
                            targetFolderedUri.Dispose();
                            targetFolderedUri = Peru.System.ConvertUriFromSourceToDestinationFolder(sFinalFilename, sSourceFolderOfUri, sTargetFolderOfUri);
                        }
                        while (Peru.System.FileExists(targetFolderedUri) &&
                                (allowedUri == null ||
                                 targetFolderedUri.ToString() != allowedUri.ToString()));
                    }
                }

                if (subfolderUri != null)
                    subfolderUri.Dispose();
                filteredFilenameUri.Dispose();

                return targetFolderedUri;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to create filename from '{0}'", filename), ex);
            }
        }

        /// <summary>
        /// Resolves the name against the target folder the same way as GenerateTargetUri, but
        /// passes true to getRelativePeruUriFromString and never checks whether the result already
        /// exists.
        /// </summary>
        public static Peru.Uri GenerateFolder(Peru.Uri targetFolderUri, string subfoldername)
        {
            try
            {
                if (targetFolderUri == null)
                    throw new Exception(String.Format("Missing target folder for sub folder '{0}'", subfoldername));

                if (!targetFolderUri.IsFolder)
                    throw new Exception(String.Format("Failed to create sub folder for folder '{0}'", Utils.PeruUriToString(targetFolderUri)));

                // If the format contains subfolders, we move the target folder into a new sub folder
                Peru.Uri filteredFilenameUri = Utils.getRelativePeruUriFromString(subfoldername, true);
                Peru.Uri subfolderUri = null;
                if (!filteredFilenameUri.IsRelative)
                {
                    subfolderUri = filteredFilenameUri.ParentFolderURI;
                    filteredFilenameUri.MakeRelative(subfolderUri);
                }

                Peru.Uri resultUri = Peru.System.ConvertUriFromSourceToDestinationFolder(filteredFilenameUri, subfolderUri != null ? subfolderUri : targetFolderUri, targetFolderUri);

                if (subfolderUri != null)
                    subfolderUri.Dispose();

                filteredFilenameUri.Dispose();
                return resultUri;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Failed to create sub folder from '{0}'", subfoldername), ex);
            }
        }
    }
}
