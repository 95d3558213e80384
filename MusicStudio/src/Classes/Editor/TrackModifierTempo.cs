/*
 * Holds a speed factor for a time span of a track and also exposes it as a pitch factor, its
 * reciprocal. The factory covers the parent's source range, and CutAt splits the span with the
 * factor kept on both parts.
 */
using System;

namespace MusicStudio.Classes.Editor {
    public class TrackModifierTempo : ITrackModifierSpeed {
        public TrackModifierTempo()
        {
            SpeedFactor = 1;
        }



        //1 is normal speed
        public static TrackModifierTempo createSpeedModifier(double fSpeedFactor, Track parentTrack) {
            return new TrackModifierTempo() {
                SpeedFactor = fSpeedFactor,
                Duration = parentTrack.SourceEndTime - parentTrack.SourceStartTime,
                Timestamp = parentTrack.SourceStartTime
            };
        }

        #region ITrackModifier Members

        public double Timestamp { get; set; }
        public double Duration { get; set; }
        /// <summary>
        /// Only this value is written to and read from XML for this type; PitchFactor is always
        /// derived from it.
        /// </summary>
        public double SpeedFactor { get; set; }

        /// <summary>
        /// Reads as the reciprocal of SpeedFactor: a speed of 2 reads as 0.5, and setting 0.8
        /// stores 1.25. A zero gives infinity rather than an exception.
        /// </summary>
        public double PitchFactor
        {
            get { return (1 / SpeedFactor); }
            set { SpeedFactor = (1 / value); }
        }
        #endregion

        #region ITrackModifier Members


        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            if (Timestamp >= fAtTimeStamp || ((Timestamp + Duration) <= fAtTimeStamp))
                return null;

            var trackModifierCut = (TrackModifierTempo)this.Clone();
            trackModifierCut.Timestamp = fAtTimeStamp;

            double fOldDuration = Duration;
            Duration = fAtTimeStamp - Timestamp;
            trackModifierCut.Duration = trackModifierCut.Duration - Duration;

            trackModifierCut.SpeedFactor = this.SpeedFactor;

            return trackModifierCut;
        }


        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return new TrackModifierTempo { SpeedFactor = this.SpeedFactor, Duration = this.Duration, Timestamp = this.Timestamp };
        }

        #endregion
    }
}
