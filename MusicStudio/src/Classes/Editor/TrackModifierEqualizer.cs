/*
 * Stores ten band values and a preset index for a time span of a track. CutAt splits the span at a
 * time stamp, uses Clone to build the second half, and shortens this instance in place, with
 * StartValue and EndValue interpolated at the cut.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Classes.Editor
{
    public class TrackModifierEqualizer : ITrackModifier
    {
        /// <summary>
        /// Holds ten entries by default; the XML writer always writes indices 0 to 9, so any array
        /// assigned here needs at least ten entries.
        /// </summary>
        private double[] m_aDBvalues = new double[10];
        private int m_sPresetFilterIndex = -1;
        public TrackModifierEqualizer()
        {
        }
        public TrackModifierEqualizer(double[] dbValues)
        {
            m_aDBvalues = dbValues;
            m_sPresetFilterIndex = -1;
            Timestamp = 0;
        }
        public TrackModifierEqualizer(double[] dbValues, int presetFilterIndex)
        {
            m_aDBvalues = dbValues;
            m_sPresetFilterIndex = presetFilterIndex;
            Timestamp = 0;
        }
        public double[] DBValues
        {
            get
            {
                return m_aDBvalues;
            }
            set
            {
                m_aDBvalues = value;
            }
        }
        public int PresetFilter
        {
            get
            {
                return m_sPresetFilterIndex;
            }
            set
            {
                m_sPresetFilterIndex = value;
            }
        }
        /// <summary>
        /// Only a cut strictly inside the span splits it; any other cut returns null. Example:
        /// Timestamp 10, Duration 4 and values 0 to 1 cut at 11 leave this as 10..11 ending at 0.25
        /// and return 11..14 starting at 0.25.
        /// </summary>
        public ITrackModifier CutAt(double fAtTimeStamp)
        {
            if (Timestamp >= fAtTimeStamp || ((Timestamp + Duration) <= fAtTimeStamp))
                return null;
           
            var trackModifierCut = (TrackModifierEqualizer)this.Clone();
            trackModifierCut.Timestamp = fAtTimeStamp;

            double fOldDuration = Duration;
            Duration = fAtTimeStamp - Timestamp;
            trackModifierCut.Duration = trackModifierCut.Duration - Duration;

            EndValue = ((Duration / fOldDuration) * (EndValue - StartValue)) + StartValue;
            trackModifierCut.StartValue = EndValue;


            return trackModifierCut;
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
            // The copy gets the same DBValues array reference, so after a cut, band edits on
            // either half affect both.
            return new TrackModifierEqualizer { StartValue = StartValue, EndValue = EndValue, Duration = Duration, Timestamp = Timestamp, DBValues = DBValues, PresetFilter = PresetFilter };
        }
        #endregion
    }
}
