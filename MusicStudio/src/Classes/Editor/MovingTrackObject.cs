/*
 * Copies a track's start and duration so a drag can move the start on this copy while the duration
 * stays fixed and TrackEnd follows as start plus duration.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Classes.Editor
{
    /// <summary>
    /// used for keeping track of tracks while dragging
    /// </summary>
    public class MovingTrackObject
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public MovingTrackObject(Track track)
        {
            Duration = track.Duration;
            TrackStart = track.TrackStart;
        }

        public double TrackStart { get; set; }

        public double Duration { get; }

        public double TrackEnd
        {
            get { return TrackStart + Duration; }
        }
    }
}
