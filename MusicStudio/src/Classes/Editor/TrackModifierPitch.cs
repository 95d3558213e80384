/*
 * Holds a pitch factor for a time span of a track. The factory spans the parent's whole source
 * range, and CutAt splits the span into two parts with the same factor.
 */
using System;

namespace MusicStudio.Classes.Editor {
    public class TrackModifierPitch : ITrackModifier {

        public TrackModifierPitch()
        {
            // 1 is the default both here and in the XML reader when PitchFactor is missing.
            PitchFactor = 1;
        }

        public static TrackModifierPitch createPitchModifier(double fPitchFactor, Track parentTrack) {
            return new TrackModifierPitch() {
                PitchFactor = fPitchFactor,
                Duration = parentTrack.SourceEndTime - parentTrack.SourceStartTime,
                Timestamp = parentTrack.SourceStartTime
            };
        }

        #region ITrackModifier Members

        public double Timestamp { get; set; }
        public double Duration { get; set; }
        public double PitchFactor { get; set; }
        #endregion


        #region ITrackModifier Members


        /// <summary>
        /// A cut at or outside the span edges does not split. Otherwise this instance keeps
        /// Timestamp up to the cut and the returned copy takes the rest; for example, 0..8 cut at 3
        /// gives 0..3 and 3..8.
        /// </summary>
        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            if (Timestamp >= fAtTimeStamp || ((Timestamp + Duration) <= fAtTimeStamp))
                return null;

            var trackModifierCut = (TrackModifierPitch)this.Clone();
            trackModifierCut.Timestamp = fAtTimeStamp;

            double fOldDuration = Duration;
            Duration = fAtTimeStamp - Timestamp;
            trackModifierCut.Duration = trackModifierCut.Duration - Duration;

            trackModifierCut.PitchFactor = this.PitchFactor;

            return trackModifierCut;
        }


        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return new TrackModifierPitch { PitchFactor = this.PitchFactor, Duration = this.Duration, Timestamp = this.Timestamp };
        }

        #endregion
    }
}
