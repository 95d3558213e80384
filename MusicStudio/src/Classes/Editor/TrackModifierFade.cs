/*
 * Describes a linear ramp from StartValue to EndValue over a time span. Factories create a fade-in
 * at the start or a fade-out at the end of a track, and CutAt splits one ramp into two ramps that
 * meet at the interpolated value.
 */
using System;
using System.Windows;


namespace MusicStudio.Classes.Editor {
    public class TrackModifierFade : ITrackModifier {
        public static TrackModifierFade createFadeInModifier(double fDuration, Track parentTrack) {
            return new TrackModifierFade() {
                StartValue = 0, EndValue = 1, Duration = fDuration, Timestamp = parentTrack.SourceStartTime
            };
        }

        /// <summary>
        /// The fade-out ends at SourceStartTime plus the parent's Duration; for example, start 2,
        /// Duration 10 and fade 3 give Timestamp 9, ending at 12.
        /// </summary>
        public static TrackModifierFade createFadeOutModifier(double fDuration, Track parentTrack) {
            return new TrackModifierFade()
            {
                StartValue = 1,
                EndValue = 0,
                Duration = fDuration,
                Timestamp = parentTrack.SourceStartTime + (parentTrack.Duration - fDuration)
            };
        }

        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            if (Timestamp >= fAtTimeStamp || ((Timestamp + Duration) <= fAtTimeStamp))
                return null;

            // Cloning first keeps the old Duration and EndValue on the copy, and these become the
            // end of the second ramp.
            var trackModifierFadeCut = (TrackModifierFade)this.Clone();
            trackModifierFadeCut.Timestamp = fAtTimeStamp;

            double fOldDuration = Duration;
            Duration = fAtTimeStamp - Timestamp;
            trackModifierFadeCut.Duration = trackModifierFadeCut.Duration - Duration;

            // Scales the change in value by the fraction of the span that is kept: keeping 1 of 4
            // seconds of a 1-to-0 fade-out gives 0.75.
            EndValue = ((Duration / fOldDuration) * (EndValue - StartValue)) + StartValue;
            trackModifierFadeCut.StartValue = EndValue;


            return trackModifierFadeCut;
        }
        #region ITrackModifier Members
        public double Timestamp { get; set; }
        public double Duration { get; set; }
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        #endregion

        #region ICloneable Members
        public object Clone()
        {
            return new TrackModifierFade { StartValue = StartValue, EndValue = EndValue, Duration = Duration, Timestamp = Timestamp };
        }
        #endregion
    }
}
