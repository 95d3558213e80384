/*
 * Describes one playlist file format and, when constructed, looks up the application the system
 * associates with its extension through Peru.FileTypesManager. If an association other than the
 * OpenWith.exe or shell32.dll fallbacks is found, it records the application name, the type's
 * display name and a 64x64 icon taken from icon index 0 of the application's file. Otherwise those
 * three properties are empty or null. Name, ID, FileExtension and IsRelativePath are left for the
 * derived format classes to set.
 */
using System;
using System.Windows.Media.Imaging;


namespace MusicStudio.PlaylistExtensions
{
    /// <summary>
    /// Base class for extensions
    /// </summary>
    public class BaseExtensions : Interfaces.IExtension
    {
        #region properties and attributes
        public string Name
        {
            get;
            set;
        }

        public string ID
        {
            get;
            set;
        }

        public string FileExtension
        {
            get;
            set;
        }

        public string ApplicationName
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public System.Windows.Media.Imaging.BitmapSource ApplicationIcon
        {
            get;
            set;
        }

        public bool IsRelativePath
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// CTOR - checks for associated app for that extention and gets icon
        /// </summary>
        /// <param name="fileExtention"></param>
        public BaseExtensions(string fileExtention)
        {
            Peru.FileType fileType = Peru.FileTypesManager.GetFileTypeFromExtension(fileExtention);
            // An unknown extension leaves the three association fields empty or null and returns
            // early; no file type was obtained, so there is nothing to dispose.
            if (fileType == null)
            {
                this.ApplicationName = string.Empty;
                this.DisplayName = string.Empty;
                this.ApplicationIcon = null;
                return;
            }

            Peru.Uri applicationUri = fileType.AssociatedApplicationUri;

            // The file name is lower-cased before comparison, so "OpenWith.EXE" is also treated as
            // having no real player.
            if (applicationUri != null)
            {
                // "OpenWith.exe": No entry for m3u8-extension; assign "no default player"
                // "SHELL32.dll": m3u8 extension => "unknown program" symbol (pic of shell32.dll, model1, DLL-Icon #1)
                if (applicationUri.Filename.ToLower() == "openwith.exe" ||
                    applicationUri.Filename.ToLower() == "shell32.dll")
                    applicationUri = null;
            }
            if ((applicationUri != null) && ! applicationUri.IsEmpty)
            {
                this.ApplicationName = fileType.AssociatedApplicationName;
                this.DisplayName = fileType.DisplayName;
                // Index 0 after the comma picks the first icon resource in the application's file.
                Peru.Uri sIconUri = new Peru.Uri("winresicon", applicationUri.Path + ",0", null, null, null, null, null);
                this.ApplicationIcon = Common.Util.LoadIcon(sIconUri, new System.Drawing.Size(64, 64));
            }
            else
            {
                this.ApplicationName = string.Empty;
                this.DisplayName = string.Empty;
                this.ApplicationIcon = null;
            }
            // The file type is disposed once its name, display name and path have been read.
            if (fileType != null)
            {
                fileType.Dispose();
            }

            fileType = null;
        }
    }
}
