/*
 * Recognises which audio app a name or window title belongs to, and splits such titles into song
 * title and artist. GetByExeName and GetByAppTitle normalise a name for GetByID, which maps known
 * IDs and aliases to a configured instance: part order, app-name fragments to drop, and a browser
 * flag. EvaluateWindowTitle cuts a title at bullets, dashes and similar characters, drops app-name
 * parts and assigns the rest in the configured order. For browsers it first looks for a part
 * naming a known app and delegates to that app's rules. Results travel in an EvaluatedTitle, which
 * also holds counts.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MusicStudio.Classes
{
    public class AudioRecordingAppTitle
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Splits on runs of bullet and dot-like characters (U+2022, U+2023, U+25E6, U+25A0 to
        /// U+25CF, U+2043, U+2219), any dash punctuation including the plain hyphen, control
        /// characters and nonspacing marks. The + makes a run such as "--" a single split point,
        /// while the spaces around it stay on the parts and are trimmed later.
        /// </summary>
        private static readonly Regex splitWindowTitleRegex = new Regex(@"[\u2022\u2023\u25E6\u25A0-\u25CF\u2043\u2219\p{Pd}\p{Cc}\p{Mn}]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// Removes every symbol, punctuation, other-category and nonspacing-mark character and all
        /// whitespace. Together with ToLower, this turns "My Player 2.0" into "myplayer20", the
        /// form that GetByID and the cut-off lists compare against.
        /// </summary>
        private static readonly Regex cleanAppAppendixRegex = new Regex(@"[\p{S}\p{P}\p{C}\p{Mn}\s]", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public string ID
        {
            get;
            protected set;
        }

        /// <summary>
        /// True from the string-list constructor, and from the parts constructor when it gets at
        /// least one part; false from the ID-only constructor.
        /// </summary>
        public bool IsKnownToHaveChangingTitles
        {
            get;
            protected set;
        }

        public bool IsBrowser
        {
            get;
            protected set;
        }

        /// <summary>
        /// Order matters: EvaluateWindowTitle assigns split parts to these entries front to back,
        /// and the last entry takes every remaining part. Every constructor leaves at least one
        /// entry, except the parts constructor called with no parts.
        /// </summary>
        public List<MainWindowTitleParts> KnownMainWindowTitleParts
        {
            get;
            private set;
        } = new List<MainWindowTitleParts>();

        /// <summary>
        /// Holds fragments in normalised form (cleaned and lower-cased) that mark a title part as
        /// the app's own name. Such parts are counted and dropped, and they only match if stored in
        /// that normalised form.
        /// </summary>
        public List<string> MainWindowTitleAppAppendixToCutOff
        {
            get;
            private set;
        } = new List<string>();

        public enum MainWindowTitleParts
        {
            CurrentTitle = 0,
            CurrentArtist
        };

        public class EvaluatedTitle
        {
            /// <summary>
            /// Starts with CurrentTitle holding the trimmed input, so an evaluation that finds
            /// nothing still yields the whole title.
            /// </summary>
            private Dictionary<MainWindowTitleParts, string> m_findings;

            public string BrowserAppId { get; internal set; } = string.Empty;

            public int NumberOfSeparators { get; internal set; }
            public int NumberOfKnownAppAppendixes { get; internal set; }
            public int NumberOfContentParts { get; internal set; }

            public EvaluatedTitle(string sInitialTitle)
            {
                m_findings = new Dictionary<MainWindowTitleParts, string>
                {
                    { MainWindowTitleParts.CurrentTitle, sInitialTitle.Trim() }
                };
            }

            ~EvaluatedTitle()
            {
                m_findings?.Clear();
                m_findings = null;
            }

            public bool HasValue(MainWindowTitleParts type)
            {
                return m_findings?.ContainsKey(type) ?? false;
            }

            /// <summary>
            /// Returns sDefault, an empty string unless one is given, when the part was never set.
            /// The indexer relies on this, so reading an unset artist gives an empty string rather
            /// than an exception.
            /// </summary>
            public string TryGetValue (MainWindowTitleParts type, string sDefault = "")
            {
                if (m_findings?.TryGetValue(type, out string sFound) ?? false)
                {
                    return sFound;
                }
                return sDefault;
            }

            public void SetValue(MainWindowTitleParts type, string sValue)
            {
                // Null or empty values are ignored and never overwrite an earlier value, so an
                // empty artist result leaves CurrentArtist absent and HasValue false. Storing a
                // value equal to the current one is also skipped.
                if (string.IsNullOrEmpty(sValue) || TryGetValue(type) == sValue)
                {
                    return;
                }

                if (m_findings != null)
                {
                    m_findings[type] = sValue;
                }
            }

            public int Count
            {
                get
                {
                    return m_findings?.Count ?? 0;
                }
            }

            public string this[MainWindowTitleParts type]
            {
                get
                {
                    return TryGetValue(type);
                }

                set
                {
                    SetValue(type, value);
                }
            }
        }

        /// <summary>
        /// Keeps the part order as given. For example, CurrentArtist followed by CurrentTitle means
        /// the first split part is read as the artist.
        /// </summary>
        protected AudioRecordingAppTitle(string sID, params MainWindowTitleParts[] titleParts)
        {
            ID = sID;
            KnownMainWindowTitleParts.AddRange(titleParts);
            IsKnownToHaveChangingTitles = KnownMainWindowTitleParts.Count > 0;
        }

        /// <summary>
        /// Uses a title-only layout plus cut-off fragments. GetByID calls it as (sID, sID), so the
        /// app drops any part that is just its own normalised name.
        /// </summary>
        protected AudioRecordingAppTitle(string sID, params string[] cutOffAppendix)
        {
            ID = sID;
            KnownMainWindowTitleParts.Add(MainWindowTitleParts.CurrentTitle);
            MainWindowTitleAppAppendixToCutOff.AddRange(cutOffAppendix);
            IsKnownToHaveChangingTitles = true;
        }

        /// <summary>
        /// Uses a title-only layout with no cut-offs. Overload resolution picks this over the
        /// params constructors when only an ID is passed, as in the empty-ID fallback of GetByID.
        /// </summary>
        protected AudioRecordingAppTitle(string sID)
        {
            ID = sID;
            KnownMainWindowTitleParts.Add(MainWindowTitleParts.CurrentTitle);
            IsKnownToHaveChangingTitles = false;
        }

        public static AudioRecordingAppTitle GetByExeName(string exeName)
        {
            // Lower-cases the name, removes every ".exe" occurrence and maps null to an empty
            // string. GetByID then turns an empty string into a title-only instance with an empty
            // ID, not null.
            return GetByAppTitle(exeName?.ToLower().Replace(".exe", "")??"");
        }

        public static AudioRecordingAppTitle GetByAppTitle(string sAppTitle)
        {
            try
            {
                // Any exception while cleaning or looking up the name, such as a null title, is
                // logged and turns into null. Unknown names still produce an instance, because
                // bReturnNullOnError is false here.
                return GetByID(cleanAppAppendixRegex.Replace(sAppTitle, "").ToLower(), false);
            }
            catch (Exception e)
            {
                log.Warning($"AudioRecordingAppTitle ({sAppTitle}) - Exception while creation");
                log.Exception(e);
                return null;
            }
        }

        public static AudioRecordingAppTitle GetByID(string sID, bool bReturnNullOnError)
        {
            // An empty ID gives null only when bReturnNullOnError is set; otherwise it gives a
            // title-only instance with an empty ID.
            if (string.IsNullOrEmpty(sID))
            {
                return bReturnNullOnError ? null : new AudioRecordingAppTitle("");
            }

            AudioRecordingAppTitle recordingAppTitle = null;
            try
            {
                // Each alias case rewrites sID to the canonical ID and jumps there with goto case,
                // so the returned ID is the canonical one and its cut-off list also covers the
                // alias names.
                switch (sID)
                {
                    case "spotify":
                        // Parts are given artist first, so a title split into two content parts
                        // maps the first to artist and the second to title.
                        recordingAppTitle = new AudioRecordingAppTitle(sID,
                            MainWindowTitleParts.CurrentArtist,
                            MainWindowTitleParts.CurrentTitle);
                        recordingAppTitle.MainWindowTitleAppAppendixToCutOff.Add("spotifyfree");
                        recordingAppTitle.MainWindowTitleAppAppendixToCutOff.Add("spotifypremium");
                        recordingAppTitle.MainWindowTitleAppAppendixToCutOff.Add("spotify");
                        break;
                    case "spotifyfree":
                        sID = "spotify";
                        goto case "spotify";
                    case "spotifypremium":
                        sID = "spotify";
                        goto case "spotify";
                    case "tidal":
                        // Same layout as the previous mapping, but title first.
                        recordingAppTitle = new AudioRecordingAppTitle(sID,
                            MainWindowTitleParts.CurrentTitle,
                            MainWindowTitleParts.CurrentArtist);
                        break;
                    case "tidalplayer":
                        sID = "tidal";
                        goto case "tidal";
                    case "amplibraryagent":
                    case "amazonmusic":
                    case "applemusic":
                    case "deezer":
                    case "itunes":
                    case "microsoftmediaplayer":
                    case "wmplayer":
                        // These IDs keep the whole remaining title as CurrentTitle and are not
                        // marked as having changing titles.
                        recordingAppTitle = new AudioRecordingAppTitle(sID);
                        break;
                    case "discord":
                    case "soundcloud":
                    case "youtube":
                    case "youtubemusic":
                        // Passing sID twice selects the string constructor, so the app's own
                        // normalised name is cut off from titles.
                        recordingAppTitle = new AudioRecordingAppTitle(sID, sID);
                        break;
                    case "vlc":
                        recordingAppTitle = new AudioRecordingAppTitle(sID,
                            MainWindowTitleParts.CurrentArtist,
                            MainWindowTitleParts.CurrentTitle);
                        recordingAppTitle.MainWindowTitleAppAppendixToCutOff.Add("vlcmediaplayer");
                        recordingAppTitle.MainWindowTitleAppAppendixToCutOff.Add("vlcplayer");
                        break;
                    case "vlcmediaplayer":
                        sID = "vlc";
                        goto case "vlc";
                    case "vlcplayer":
                        sID = "vlc";
                        goto case "vlc";
                    case "vivaldi":
                    case "opera":
                        // The browser flag turns on the known-app lookup and the bullet heuristic
                        // in EvaluateWindowTitle and IsBrowserAudioAppWindowTitle.
                        recordingAppTitle = new AudioRecordingAppTitle(sID, sID) { IsBrowser = true };
                        break;
                    case "firefox":
                        recordingAppTitle = new AudioRecordingAppTitle(sID, "mozillafirefox", "firefox") { IsBrowser = true };
                        break;
                    case "mozillafirefox":
                        sID = "firefox";
                        goto case "firefox";
                    case "msedge":
                        recordingAppTitle = new AudioRecordingAppTitle(sID, new string[] { "microsoftedge", "microsoftedgeforbusiness" ,"geschäftlich" }) { IsBrowser = true };
                        break;
                    case "microsoftedge":
                        sID = "msedge";
                        goto case "msedge";
                    case "chrome":
                        recordingAppTitle = new AudioRecordingAppTitle("chrome", "googlechrome", "chrome") { IsBrowser = true };
                        break;
                    case "googlechrome":
                        sID = "chrome";
                        goto case "chrome";
                    default:
                        // Callers probing title parts pass true, so unknown words give null
                        // silently. Otherwise a warning is logged and a title-only instance is
                        // returned.
                        if (bReturnNullOnError)
                        {
                            recordingAppTitle = null;
                        }
                        else
                        {
                            log.Warning("AudioRecordingAppTitle - Unknown ID: " + sID);
                            recordingAppTitle = new AudioRecordingAppTitle(sID);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                log.Warning($"AudioRecordingAppTitle ({sID}) - Exception while creation");
                log.Exception(e);
                // On an exception, the fallback follows the same null-or-plain-instance rule as
                // for unknown IDs.
                recordingAppTitle = bReturnNullOnError ? null : new AudioRecordingAppTitle(sID);
            }
            return recordingAppTitle;
        }

        /// <summary>
        /// Returns true if a part names a known app ID, or if the bullet heuristic places an artist
        /// among two or more content parts. Instances that are not browsers always get false.
        /// </summary>
        public bool IsBrowserAudioAppWindowTitle(string sNewTitle)
        {
            if (string.IsNullOrEmpty(sNewTitle) || !IsBrowser)
            {
                return false;
            }

            bool bFound = false;
            try
            {
                string[] parts = splitWindowTitleRegex.Split(sNewTitle.Trim());

                int nPartsCount = parts?.Length ?? 0;
                if (nPartsCount > 0)
                {
                    List<string> partList = new List<string>(nPartsCount);
                    AudioRecordingAppTitle subapp = null;
                    foreach (string p in parts)
                    {
                        if (!string.IsNullOrEmpty(p))
                        {
                            // Parts are normalised the same way as app names, so they can be
                            // compared with the cut-off list and passed to GetByID.
                            string sNewNormalizedPart = cleanAppAppendixRegex.Replace(p, "").ToLower();
                            if (!MainWindowTitleAppAppendixToCutOff.Contains(sNewNormalizedPart))
                            {
                                if (IsBrowser && subapp == null)
                                {
                                    // Any known ID matches, including other browsers, and the
                                    // first match ends the scan because the answer is already
                                    // true.
                                    subapp = GetByID(sNewNormalizedPart, true);
                                    if (subapp != null)
                                    {
                                        break;
                                    }
                                }

                                // Only parts that are neither cut off nor a known app reach
                                // partList, which feeds the heuristic below.
                                partList.Add(p.Trim().Trim());
                            }
                        }
                    }

                    if (IsBrowser)
                    {
                        if (subapp != null)
                        {
                            bFound = true;
                        }
                        else if (partList.Count > 1)
                        {
                            // With no known app found, the title counts only when a bullet
                            // character sits past its first character and some content part ends
                            // after it.
                            int nArtistPos = TryGetWebAppArtistPositionByUnicodeBulletSplitter(sNewTitle, partList);
                            bFound = nArtistPos >= 0 && nArtistPos < partList.Count;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Warning($"AudioRecordingAppTitle ({ID}) - Exception in IsAudioAppWindowTitle: '{sNewTitle}");
                log.Exception(e);
                bFound = false;
            }
            return bFound;
        }

        /// <summary>
        /// Returns null for null or empty input; otherwise an EvaluatedTitle whose CurrentTitle
        /// defaults to the trimmed input. Example: with parts CurrentArtist then CurrentTitle and
        /// cut-off "myplayer", "Band - Song - My Player" splits into three parts. That gives
        /// NumberOfSeparators 2, one known appendix, two content parts, CurrentArtist "Band" and
        /// CurrentTitle "Song".
        /// </summary>
        public EvaluatedTitle EvaluateWindowTitle(string sNewTitle)
        {
            if (string.IsNullOrEmpty(sNewTitle))
            {
                return null;
            }

            EvaluatedTitle evals = new EvaluatedTitle(sNewTitle.Trim());
            try
            {
                string sPreCleaned = evals.TryGetValue(MainWindowTitleParts.CurrentTitle);
                string[] parts = splitWindowTitleRegex.Split(sPreCleaned);

                int nParts = (parts?.Length ?? 0);
                if (nParts == 0)
                {
                    // nothing to do
                    return evals;
                }

                // Separators start at parts minus one and drop by one for each empty part, so
                // leading, trailing or adjacent separators are not counted. For example, "- Song"
                // splits into "" and " Song" and ends with 0.
                evals.NumberOfSeparators = nParts - 1;

                List<string> partList = new List<string>(parts.Length);
                AudioRecordingAppTitle subapp = null;

                foreach (string pPart in parts)
                {
                    string sNewPart = pPart.Trim().Trim();
                    if (string.IsNullOrEmpty(sNewPart))
                    {
                        // Remove empty parts
                        evals.NumberOfSeparators--;
                        continue;
                    }

                    string sNewNormalizedPart = cleanAppAppendixRegex.Replace(sNewPart, "").ToLower();
                    // A part equal to a cut-off fragment is counted in NumberOfKnownAppAppendixes
                    // and dropped from the content.
                    if (MainWindowTitleAppAppendixToCutOff.Contains(sNewNormalizedPart))
                    {
                        evals.NumberOfKnownAppAppendixes++;
                        continue;
                    }

                    // Only browsers probe parts for a known app ID, and only until the first hit.
                    // The hit part counts as an appendix, while later parts are kept even if they
                    // name an app, unless they are cut off.
                    if (IsBrowser && subapp == null)
                    {
                        subapp = GetByID(sNewNormalizedPart, true);
                        if (subapp != null)
                        {
                            evals.NumberOfKnownAppAppendixes++;
                            continue;
                        }
                    }

                    partList.Add(sNewPart);
                    evals.NumberOfContentParts++;
                }

                if (IsBrowser)
                {
                    if (subapp != null)
                    {
                        evals.BrowserAppId = subapp.ID;
                        // All content parts, including those before the app name, are rejoined
                        // with " - " and evaluated under the found app's own layout and cut-offs.
                        // Its title and artist replace the browser's values only where non-empty,
                        // appendix counts are added, and the content count is taken over.
                        var subEvals = subapp.EvaluateWindowTitle(string.Join(" - ", partList));
                        if (subEvals != null)
                        {
                            evals[MainWindowTitleParts.CurrentTitle] = subEvals.TryGetValue(MainWindowTitleParts.CurrentTitle);
                            evals[MainWindowTitleParts.CurrentArtist] = subEvals.TryGetValue(MainWindowTitleParts.CurrentArtist);
                            evals.NumberOfKnownAppAppendixes += subEvals.NumberOfKnownAppAppendixes;
                            evals.NumberOfContentParts = subEvals.NumberOfContentParts;
                        }
                        return evals;
                    }
                    else if (partList.Count > 1)
                    {
                        // Without a known app, two or more content parts try the bullet heuristic.
                        // A -1 result falls through to the generic mapping below, which for these
                        // browser instances puts everything in CurrentTitle.
                        int nArtistPos = TryGetWebAppArtistPositionByUnicodeBulletSplitter(sNewTitle, partList);
                        if (nArtistPos >= 0 && nArtistPos < partList.Count)
                        {
                            // Position 0 occurs when all text before the bullet was dropped. For
                            // example, a browser whose cut-off is its own name "mybrowser" turns
                            // "My Browser • Song - Band" into title "Song" and artist "Band".
                            if (nArtistPos == 0)
                            {
                                evals.SetValue(MainWindowTitleParts.CurrentTitle, partList[0]);
                                partList.RemoveAt(0);
                                evals.SetValue(MainWindowTitleParts.CurrentArtist, string.Join(" - ", partList.ToArray()));
                            }
                            else
                            {
                                // The parts before the artist position form the title and the rest
                                // form the artist, each rejoined with " - ". For example, "Song •
                                // Band" gives position 1, title "Song" and artist "Band".
                                evals.SetValue(MainWindowTitleParts.CurrentTitle, string.Join(" - ", partList.ToArray(), 0, nArtistPos));
                                evals.SetValue(MainWindowTitleParts.CurrentArtist, string.Join(" - ", partList.ToArray(), nArtistPos, partList.Count - nArtistPos));
                            }
                            if (!string.IsNullOrEmpty(evals.TryGetValue(MainWindowTitleParts.CurrentArtist)))
                            {
                                evals.BrowserAppId = "webapp"; // Unknown because not introduced yet, but seems to be a streaming service ...
                            }
                            return evals;
                        }
                    }
                }

                // In the generic mapping, a single content part is the title. With more parts,
                // each known part except the last takes one part in order and the last takes the
                // rest joined with " - ". So "A - B - C" under artist-then-title gives artist "A"
                // and title "B - C", and other dash kinds come back as " - ".
                if (partList.Count == 1)
                {
                    evals.SetValue(MainWindowTitleParts.CurrentTitle, partList[0]);
                }
                else if (partList.Count > 1)
                {
                    int i = 0;
                    for (i = 0; i < KnownMainWindowTitleParts.Count - 1; i++)
                    {
                        evals.SetValue(KnownMainWindowTitleParts[i], partList[0]);
                        partList.RemoveAt(0);
                    }
                    evals.SetValue(KnownMainWindowTitleParts[i], string.Join(" - ", partList.ToArray()));
                }
            }
            catch (Exception e)
            {
                log.Warning($"AudioRecordingAppTitle ({ID}) - Exception handling window title: '{sNewTitle}");
                log.Exception(e);
                // On any failure, the title falls back to the raw, untrimmed input, while counts
                // and other findings made so far stay.
                evals.SetValue(MainWindowTitleParts.CurrentTitle, sNewTitle);
            }
            return evals;
        }

        /// <summary>
        /// Returns the index of the first content part whose last character lies after the first
        /// bullet. It returns -1 when there is no bullet, the bullet is the first character, or no
        /// part ends after it. Part positions come from IndexOf on the full title, so the first
        /// occurrence of each part's text is used.
        /// </summary>
        private static int TryGetWebAppArtistPositionByUnicodeBulletSplitter(string sNewTitle, List<string> partList)
        {
            // This set is narrower than the splitter: shapes from U+25A0 to U+25CF split titles
            // but do not count here. For example, in "Song • Band" the bullet is at 5, "Song" ends
            // at 3 and "Band" ends at 10, so the result is 1.
            Match m = Regex.Match(sNewTitle, @"[\u2022\u2023\u25E6\u2043\u2219]", RegexOptions.CultureInvariant);
            if (m.Success && m.Index > 0)
            {
                // Troubleshooting found one case that title words usually are after the unicode bullet char and no blank separating the words
                // But this is additional, only used if unicode bullet char found...
                int i = 0;
                for (i = 0; i < partList.Count; i++)
                {
                    if (sNewTitle.IndexOf(partList[i]) + partList[i].Length - 1 > m.Index)
                    {
                        break;
                    }
                }
                if (i < partList.Count)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
