/*
 * Holds one file to be added: its URI both as the given string and as a Peru.Uri, an optional
 * start offset and duration within the source, and optional title, album and artist. The string
 * constructor converts the text through Utils. The Uri constructor takes the object, derives the
 * string from it, and leaves offset, duration and tags at their defaults of 0 and null.
 */
using Peru;
using System;

namespace MusicStudio.Classes
{
    public class AddFileInfo
    {
        private string m_sUri;
        private Peru.Uri m_uri;
        private double m_fSourceStartOffset;
        private double m_fDuration;
        private string m_sTitle;
        private string m_sAlbum;
        private string m_sArtist;

        public AddFileInfo(string sUri,
                           double fSourceStartOffset = 0.0F,
                           double fDuration = 0.0F,
                           string sTitle = null, string sAlbum = null, string sArtist = null)
        {
            this.m_sUri = sUri;
            // The input string is stored as well, so OriginalUri hands back the caller's text as
            // given, not one rebuilt from m_uri.
            m_uri = Utils.PeruUriFromString(sUri, false);
            this.m_fSourceStartOffset = fSourceStartOffset;
            this.m_fDuration = fDuration;
            this.m_sTitle = sTitle;
            this.m_sAlbum = sAlbum;
            this.m_sArtist = sArtist;
        }


        public AddFileInfo(Peru.Uri uri)
        {
            m_uri = Utils.ClonePeruUri(uri);
            this.m_sUri = Utils.PeruUriToString(uri);
        }

        public Peru.Uri Uri
        {
            get { return m_uri; }
        }

        public string OriginalUri
        {
            get { return this.m_sUri; }
        }

        public string Title
        {
            get { return m_sTitle; }
            set { m_sTitle = value; }
        }

        public string Album
        {
            get { return m_sAlbum; }
            set { m_sAlbum = value; }
        }

        public string Artist
        {
            get { return m_sArtist; }
            set { m_sArtist = value; }
        }

        public double SourceStartOffset
        {
            get { return this.m_fSourceStartOffset; }
            set { this.m_fSourceStartOffset = value; }
        }

        public double Duration
        {
            get { return this.m_fDuration; }
            set { this.m_fDuration = value; }
        }

        /// <summary>
        /// Adds the range only when the offset or duration is positive. For example, a.mp3 with
        /// 12.5 and 30 gives a.mp3 @ 12.5 + 30, while 0 and 0 give just a.mp3. The numbers are
        /// formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            string sResult = this.m_sUri;
            if (this.m_fSourceStartOffset > 0 || this.m_fDuration > 0)
                sResult += " @ " + this.m_fSourceStartOffset.ToString() + " + " + this.m_fDuration.ToString();

            return sResult;
        }
    }
}
