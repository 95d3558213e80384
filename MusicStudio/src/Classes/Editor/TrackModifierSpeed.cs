/*
 * Holds a speed factor for a time span of a track. The factory covers the parent's range from
 * SourceStartTime to SourceEndTime, and CutAt splits a span into two parts that share the factor.
 */
using System;

namespace MusicStudio.Classes.Editor {
    public class TrackModifierSpeed : ITrackModifierSpeed {
       
        public TrackModifierSpeed()
        {
            // The XML reader falls back to the same 1 when SpeedFactor is missing.
            SpeedFactor = 1;
        }

        //1 is normal speed

        public static TrackModifierSpeed createSpeedModifier(double fSpeedFactor, Track parentTrack) {
            return new TrackModifierSpeed() {
                SpeedFactor = fSpeedFactor,
                Duration = parentTrack.SourceEndTime - parentTrack.SourceStartTime,
                Timestamp = parentTrack.SourceStartTime
            };
        }


        #region ITrackModifier Members

        public double Timestamp { get; set; }
        public double Duration { get; set; }
        public double SpeedFactor { get; set; }
        #endregion

        #region ITrackModifier Members


        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            if (Timestamp >= fAtTimeStamp || ((Timestamp + Duration) <= fAtTimeStamp))
                return null;

            // The copy is made before Duration shrinks, so subtracting the new Duration leaves the
            // copy with exactly the remainder: a 10-second span cut 4 seconds in gives 4 and 6.
            var trackModifierCut = (TrackModifierSpeed)this.Clone();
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
            return new TrackModifierSpeed { SpeedFactor = this.SpeedFactor, Duration = this.Duration, Timestamp = this.Timestamp };
        }

        #endregion
    }
}
