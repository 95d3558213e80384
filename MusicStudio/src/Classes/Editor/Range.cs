/*
 * Holds a From-To pair of times, which may be in either order until SortValues is called. Its
 * length is the absolute difference, and it counts as a point when From and To lie within 0.01 of
 * each other; EditableRange overrides both rules.
 */
using System;
using System.Collections.Generic;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Classes.Editor
{
    /* Class for From-To values */
    public class Range : ICloneable
    {
        public Range()
        {
            From = 0;
            To = 0;
        }

        public Range(double fPoint)
        {
            From = fPoint;
            To = fPoint;
        }

        public Range(double fFrom, double fTo)
        {
            From = fFrom;
            To = fTo;
        }

        /// <summary>
        /// Missing list entries become 0: an empty list gives 0..0, and a single value v gives
        /// v..0.
        /// </summary>
        public Range(IList<double> aValues)
        {
            From = aValues.Count > 0 ? aValues[0] : 0;
            To = aValues.Count > 1 ? aValues[1] : 0;
        }

        public double From { get; set; }

        public double To { get; set; }

        public virtual double GetDistanceAbs()
        {
            double fDistance = To - From;
            if (fDistance < 0)
            {
                fDistance *= -1;
            }

            return fDistance;
        }

        public void SortValues()
        {
            if (From > To)
            {
                double fTemp = From;
                From = To;
                To = fTemp;
            }
        }

        /// <summary>
        /// Inclusive at both ends and relies on From &lt;= To; an unsorted range contains no
        /// position at all.
        /// </summary>
        public bool Contains(double fPosition)
        {
            return (From <= fPosition) && (To >= fPosition);
        }

        public virtual object Clone()
        {
            Range clonedRange = new Range();
            clonedRange.From = From;
            clonedRange.To = To;
            return clonedRange;
        }

        public virtual bool IsPoint
        {
            get
            {
                return Math.Abs(From - To) < 0.01;
            }
        }
    }
}
