/*
 * Keeps the genre choices shown to the user: the built-in tag genres merged with user-defined ones
 * read from a UTF-8 text file in the local application data folder. GetGenres and StoreGenreList
 * move the list to and from that file. AddGenreIfNotInList and DeleteGenreIfUserDefined edit the
 * live AppInfo.GenreList.
 */
using MusicStudio.Dialogs;
using MusicStudio.Interop.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace MusicStudio.Classes
{
    public static class GenreListHelper
    {
        static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        #region Configuration handling

        // Name of File with their own Genre Files
        static readonly private string GENRE_FILE_NAME = "userdefined_genres.txt";
        static List<string> m_aRemovedUserGenres = new List<string>();

        /// <summary>
        /// Built-in genres come first, then every non-empty line of the user file, whose name is
        /// appended to the app data path without a separator. A missing path, a missing file or any
        /// read error leaves only the built-in genres. Duplicates are not removed. After sorting,
        /// an empty entry is inserted at index 0.
        /// </summary>
        public static List<string> GetGenres()
        {
            List<string> genreList = new List<string>();
            genreList.AddRange(FileTag.GenreList);

            try
            {
                string fn = AppInfo.GetCurrentLocalAppDataPath();
                if (fn != null)
                {
                    fn += GENRE_FILE_NAME;

                    if (System.IO.File.Exists(fn))
                    {
                        foreach (string readGenre in System.IO.File.ReadAllLines(fn, Encoding.UTF8))
                        {
                            if (readGenre != null && readGenre.Length > 0)
                            {
                                genreList.Add(readGenre);
                            }
                        }

                    }
                }

            }
            catch (Exception)
            {
            }
            genreList.Sort();
            // first entry schould always be empty ...
            genreList.Insert(0, "");

            return genreList;
        }

        public static void StoreGenreList(IEnumerable<string> aGenres)
        {
            try
            {
                // Only entries not in the built-in list are saved, each once because Except yields
                // distinct values. If none remain, the method returns without writing, so the file
                // keeps its previous content. Write errors are ignored.
                List<string> userGenres = new List<string>(aGenres.Except(FileTag.GenreList));
                if (userGenres == null || userGenres.Count < 1)
                    return;

                string fn = AppInfo.GetCurrentLocalAppDataPath();
                if (fn == null)
                    return;

                fn += GENRE_FILE_NAME;
                System.IO.File.WriteAllLines(fn, userGenres.ToArray(), Encoding.UTF8);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Null, empty and already listed genres are ignored.
        /// </summary>
        public static void AddGenreIfNotInList(string sGenre)
        {
            if (sGenre == null || sGenre.Length <  1 || 
                AppInfo.GenreList.Contains(sGenre))
                return;

            AppInfo.GenreList.Add(sGenre);
        }

        /// <summary>
        /// Null, empty or built-in genres only get an informational message. Otherwise the
        /// confirmation is queued on the UI dispatcher, so this method returns before the user
        /// answers. The genre is removed from AppInfo.GenreList only when the user confirms, and
        /// the user file is not touched here.
        /// </summary>
        public static void DeleteGenreIfUserDefined(string sGenre)
        {
            if (sGenre == null || sGenre.Length < 1 ||
                FileTag.GenreList.Contains(sGenre))
            {
                string msg = Ash_Lang2.Interop.Lang._("MusicStudio.GenreComboBox.Message.CanNotDeleteGenre.Text", "The genre '%GENRE_NAME%' is a default value and cannot be deleted.");
                MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                                    Ash_Lang2.Interop.Lang._("MusicStudio.GenreComboBox.Message.DeleteGenre.Caption", "Delete genre"),
                                                    msg.Replace("%GENRE_NAME%", sGenre), false);
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action<string>((string _genre) =>
                {
                    string msg = Ash_Lang2.Interop.Lang._("MusicStudio.GenreComboBox.Message.DeleteGenre.Text", "Do you really want to remove the genre '%GENRE_NAME%'?");
                    if (MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow,
                                                Ash_Lang2.Interop.Lang._("MusicStudio.GenreComboBox.Message.DeleteGenre.Caption", "Delete genre"),
                                                msg.Replace("%GENRE_NAME%", _genre), true))
                    {
                        AppInfo.GenreList.Remove(_genre);
                    }
                    return;
                }), sGenre);

            return;
        }

        #endregion
    }
}
