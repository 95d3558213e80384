/*
 * Provides result types for album lookups and two online lookup helpers that yield nothing.
 * CdInfoAlbumResult trims every string it stores and turns null into an empty string, so its
 * properties never hold null. DiscogsResult fixes its title and cover address at construction and
 * raises a change notice for both. QueryDiscogsForReleases returns an empty list and
 * DownloadCoverImageToCache returns null, so callers must cope with having no results and no cache
 * file.
 */
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;
using System;
using System.Collections.Generic;
using Common.Logging.Classes;
using Adav2.Interop;
using MusicStudio.Interop;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Common;
using System.Windows;
using static MusicStudio.Interop.Types;
using Peru;

namespace MusicStudio.Classes
{
    public static class DiscInfoHelper
    {
        private static readonly string COVER_CACHE_SUB_DIR = Codeman.ApplicationNameNoSpace + ".cover.cache";

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public class CdInfoAlbumResult : BaseBindingItem
        {
            private string sGenre = "";
            private string sID = "";
            private string sArtist = "";
            private string sAlbumName = "";
            private string sYear = "";

            /// <summary>
            /// A null title leaves AlbumName empty; any other title has its surrounding white space
            /// removed, as the setter does.
            /// </summary>
            public CdInfoAlbumResult(string sTitle)
            {
                if(sTitle != null)
                {
                    sAlbumName = sTitle.Trim();
                }
            }
            public CdInfoAlbumResult()
            {

            }
            public string Genre
            {
                get
                {
                    return sGenre;
                }
                set
                {
                    // Every setter in this class maps null to an empty string and trims, so for
                    // example "  Rock " is stored as "Rock"; none of them raises a change notice.
                    sGenre = value != null ? value.Trim() : "";
                }
            }
            public string ID
            {
                get
                {
                    return sID;
                }
                set
                {
                    sID = value != null ? value.Trim() : "";
                }
            }
            public string Artist
            {
                get
                {
                    return sArtist;
                }
                set
                {
                    sArtist = value != null ? value.Trim() : "";
                }
            }
            public string AlbumName
            {
                get
                {
                    return sAlbumName;
                }
                set
                {
                    sAlbumName = value != null ? value.Trim() : "";
                }
            }
            public string Year
            {
                get
                {
                    return sYear;
                }
                set
                {
                    sYear = value != null ? value.Trim() : "";
                }
            }
            public override string ToString()
            {
                // With no artist set, the result still carries the separator: Artist "" and
                // AlbumName "Album 1" give " - Album 1".
                return Artist + " - " + AlbumName;
            }
        }


        /// <summary>
        /// Stand-in for the release search of the Discogs online service, which is not reached:
        /// it finds nothing.
        /// </summary>
        public static List<DiscogsResult> QueryDiscogsForReleases(string sSearchString)
        {
            // Returning an empty, non-null list lets callers loop over the result without a null
            // check.
            return new List<DiscogsResult>();
        }

        /// <summary>
        /// Stand-in for loading a release cover of the Discogs online service into the local
        /// cache: nothing is loaded, so there is no cache file (null).
        /// </summary>
        public static string DownloadCoverImageToCache(string sCoverUri)
        {
            return null;
        }

        public class DiscogsResult : BaseBindingItem
        {
            /// <summary>
            /// The cover address defaults to an empty string, not null.
            /// </summary>
            public DiscogsResult(string title, string onlineCoverImage = "")
            {
                init(title, onlineCoverImage);
            }

            /// <summary>
            /// Sets both values, then raises a change notice for each; the protected setters raise
            /// none themselves.
            /// </summary>
            private void init(string title, string onlineCoverImage)
            {
                Title = title;
                OnlineCoverImage = onlineCoverImage;
                OnPropertyChanged("Title");
                OnPropertyChanged("OnlineCoverImage");
            }

            public string Title { get; protected set; }
            public string OnlineCoverImage { get; protected set; }

            public override string ToString()
            {
                // Lists that show this object without a template display the title alone.
                return Title;
            }
        }
    }
}
