// Stand-in for the maker's FreeDB.Interop disc-database client (not rebuilt): no server is asked, every search finishes and finds nothing.
using System;
using System.Collections.Generic;
using Peru;

namespace FreeDB.Interop
{
    /// <summary>The table of contents of an audio CD, in blocks.</summary>
    public class FreeDBDiscInfo : BaseObject
    {
        public FreeDBDiscInfo(string queryOld, string queryEx) : base(IntPtr.Zero) { }

        public void AddTrack(long startBlock, long pregap, long lengthBlocks) { }

        public bool HasHiddenTrackInPreGap { get; set; }

        public bool UseOldQueryFormat { get; set; }
    }

    /// <summary>One of several discs a search can find.</summary>
    public class FreeDBDiscDesc
    {
    }

    public class AudioTrackInfo : BaseObject
    {
        public AudioTrackInfo() : base(IntPtr.Zero) { }

        public string Title { get; set; }

        public string Artist { get; set; }
    }

    public class AudioCDInfo : BaseObject
    {
        private readonly List<AudioTrackInfo> m_tracks = new List<AudioTrackInfo>();

        public AudioCDInfo() : base(IntPtr.Zero) { }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Genre { get; set; }

        public string Date { get; set; }

        public int TrackCount => m_tracks.Count;

        public AudioTrackInfo GetTrack(int index) => m_tracks[index];
    }

    public class FreeDBInfoRetriever : BaseObject
    {
        public delegate void LogEntryHandler(Log.LogLevel nLogLevel, string sComponent, string sText);

        public delegate FreeDBDiscDesc FoundSeveralDiscsHandler(List<FreeDBDiscDesc> foundDiscs);

        public FreeDBInfoRetriever(FreeDBDiscInfo discInfo, string appNameNoSpace, string appVersion) : base(IntPtr.Zero) { }

        public event LogEntryHandler OnLogEntry { add { } remove { } }

        public event FoundSeveralDiscsHandler OnFoundSeveralDiscs { add { } remove { } }

        /// <summary>One step of the search; true when it is done. With no server it is done at once.</summary>
        public bool Work()
        {
            IsFinished = true;
            return true;
        }

        public bool IsFinished { get; private set; }

        public bool HasError => false;

        public string ErrorDescription => string.Empty;

        /// <summary>The disc found, or null: the stand-in finds none.</summary>
        public AudioCDInfo GetAudioCDInfo() => null;
    }
}
