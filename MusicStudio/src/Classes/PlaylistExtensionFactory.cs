/*
 * Keeps a static registry of playlist format handlers and finds them by name, id or file
 * extension. Init fills the list and adds the cue sheet handler only when the AppInfo feature flag
 * enables it. Until Init runs, every lookup returns null and both collections are empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using MusicStudio.Interfaces;
using MusicStudio.PlaylistExtensions;

namespace MusicStudio.Classes
{
    public class PlaylistExtensionFactory
    {
        /// <summary>
        /// Order matters: each finder returns the first entry that matches.
        /// </summary>
        private static List<IExtension> extensions = new List<IExtension>();
        
        /// <summary>
        /// Each call appends another set of handlers without clearing the list.
        /// </summary>
        public static void Init()
        {
            extensions.Add(new M3U8Extension());
            extensions.Add(new M3UExtension());
            extensions.Add(new PLSExtension());
            extensions.Add(new WPLExtension());
            extensions.Add(new XSPFExtension());
            if(AppInfo.Features.EnableCueSheetPlaylists)
                extensions.Add(new CueExtension());
        }

        /// <summary>
        /// Case-insensitive substring match against Name, so a partial query returns the first
        /// handler, in Init order, whose name contains it; a null or empty query returns null.
        /// </summary>
        public static IExtension FindPlaylistExtensionByName(string name)
        {
            if(String.IsNullOrEmpty(name))
                return null;

            name = name.ToLower();

            foreach(IExtension pExtension in extensions)
            {
                if(pExtension.Name.ToLower().Contains(name))
                    return pExtension;
            }
            return null;
        }
        /// <summary>
        /// Same partial, case-insensitive match as the name lookup, applied to ID.
        /// </summary>
        public static IExtension FindPlaylistExtensionById(string id)
        {
            if(String.IsNullOrEmpty(id))
                return null;

            id = id.ToLower();

            foreach(IExtension pExtension in extensions)
            {
                if(pExtension.ID.ToLower().Contains(id))
                    return pExtension;
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive substring match on FileExtension; unlike the other finders there is no
        /// empty check, so ext must not be null.
        /// </summary>
        public static IExtension FindPlaylistExtensionByExtension(string ext)
        {
            foreach(IExtension pExtension in extensions)
            {
                if(pExtension.FileExtension.ToLower().Contains(ext.ToLower()))
                    return pExtension;
            }
            return null;
        }

        public static ObservableCollection<IExtension> CreateObservableExtensionList()
        {
            // Copies the current list into a new collection; later changes to the registry do not
            // appear in it.
            return new ObservableCollection<IExtension>(extensions);
        }

        public static ReadOnlyCollection<IExtension> Extensions
        {
            get
            {
                // Read-only wrapper over the live list, so it reflects entries added later by
                // Init.
                return extensions.AsReadOnly();
            }
        }
    }
}
