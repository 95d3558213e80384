/*
 * Holds a volume factor and a damping factor for a time span of a track. CutAt splits the span in
 * two via Clone, and both halves keep the same factors.
 */
using System;

namespace MusicStudio.Classes.Editor
{
    public class TrackModifierNormalize : ITrackModifier
    {
         public TrackModifierNormalize()
        {
            VolumeFactor = 1;
            // Evaluates to 0.15, the same default the XML reader uses when Damping is missing.
            DampingFactor = 15 / 100.0;
            // A new instance has an empty span, so CutAt returns null for every time stamp until
            // Duration is set.
            this.Duration = 0;
            this.Timestamp = 0;
        }
        #region ITrackModifier Members

        public double Timestamp { get; set; }
        public double Duration { get; set; }
        public double VolumeFactor { get; set; }
        public double DampingFactor { get; set; }

        #endregion

        #region ITrackModifier Members


        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            if (Timestamp >= fAtTimeStamp || ((Timestamp + Duration) <= fAtTimeStamp))
                return null;

            var trackModifierCut = (TrackModifierNormalize )this.Clone();
            trackModifierCut.Timestamp = fAtTimeStamp;

            double fOldDuration = Duration;
            Duration = fAtTimeStamp - Timestamp;
            trackModifierCut.Duration = trackModifierCut.Duration - Duration;

            
            return trackModifierCut;
        }


        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return new TrackModifierNormalize { VolumeFactor = this.VolumeFactor, DampingFactor = this.DampingFactor, Duration = this.Duration, Timestamp = this.Timestamp };
        }

        #endregion
    }

}
