using System.ComponentModel;

namespace MusicStudio.Classes
{
    /// <summary>
    /// What a CD track, a disc-info result track and a MusicTrack share: the main tags, the
    /// source and the length in seconds. Bindable; any tag change calls OnTagChanged.
    /// </summary>
    public class TrackBase : INotifyPropertyChanged
    {
        private string m_sTitle;
        private string m_sArtist;
        private string m_sAlbum;
        private string m_sComposer;
        private string m_sLyricist;
        private string m_sTrackNumber;
        private Peru.Uri m_sourceURI;
        private double m_fLength;

        public TrackBase()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Called after a tag value has really changed.
        /// </summary>
        protected virtual void OnTagChanged()
        {
        }

        protected void SetTag(ref string field, string value, string name)
        {
            if (field == value)
                return;
            field = value;
            OnPropertyChanged(name);
            OnTagChanged();
        }

        public string Title { get { return m_sTitle; } set { SetTag(ref m_sTitle, value, nameof(Title)); } }
        public string Artist { get { return m_sArtist; } set { SetTag(ref m_sArtist, value, nameof(Artist)); } }
        public string Album { get { return m_sAlbum; } set { SetTag(ref m_sAlbum, value, nameof(Album)); } }
        public string Composer { get { return m_sComposer; } set { SetTag(ref m_sComposer, value, nameof(Composer)); } }
        public string Lyricist { get { return m_sLyricist; } set { SetTag(ref m_sLyricist, value, nameof(Lyricist)); } }
        public string TrackNumber { get { return m_sTrackNumber; } set { SetTag(ref m_sTrackNumber, value, nameof(TrackNumber)); } }

        /// <summary>
        /// Track numbers are written with two digits: 3 becomes "03".
        /// </summary>
        public void SetTrackNumber(int nTrackNumber)
        {
            TrackNumber = nTrackNumber.ToString("00");
        }

        public Peru.Uri SourceURI
        {
            get { return m_sourceURI; }
            set { m_sourceURI = value; OnPropertyChanged(nameof(SourceURI)); }
        }

        /// <summary>
        /// Length in seconds.
        /// </summary>
        public double Length
        {
            get { return m_fLength; }
            set { m_fLength = value; OnPropertyChanged(nameof(Length)); }
        }
    }
}
