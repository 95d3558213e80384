/*
 * Extends Range with an interactive edit mode in which one end of the range follows a moving time,
 * such as a pointer drag. StartEdit records which marker is held (negative for From, positive for
 * To, zero to start a new range at the given time) and an optional kickoff distance;
 * MoveSelectedMarkerToTime then updates From or To on each move. With a kickoff distance set, a
 * new range stays unchanged until the time moves farther than that distance from the start, and
 * then spans from the start to the new time. RestrictedToPoint makes From and To move together.
 */
using System;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Classes.Editor
{
    public class EditableRange : Range
    {
        private int m_nSelectedMarker;
        private double m_fOldTime;
        private double m_fTempStartTime;
        /// <summary>
        /// Distance the time must move away from m_fTempStartTime before a new range begins; values
        /// at or below 0.00001 count as no kickoff.
        /// </summary>
        private double m_fKickofDelta;

        public EditableRange(bool bRestrictedToPoint)
        {
            m_nSelectedMarker = 0;
            m_fOldTime = 0;
            m_fTempStartTime = 0;

            RestrictedToPoint = bRestrictedToPoint;
        }

        public EditableRange(double fPoint, bool bRestrictedToPoint)
        {
            From = fPoint;
            To = fPoint;
            RestrictedToPoint = bRestrictedToPoint;
        }


        public EditableRange(double fFrom, double fTo, bool bRestrictedToPoint)
            : base(fFrom, fTo)
        {
            m_nSelectedMarker = 0;
            m_fOldTime = 0;
            m_fTempStartTime = 0;

            RestrictedToPoint = bRestrictedToPoint;
        }

        /// <summary>
        /// A point-restricted range reports zero length even if From and To differ.
        /// </summary>
        public override double GetDistanceAbs()
        {
            if (RestrictedToPoint)
            {
                return 0;
            }

            double fDistance = To - From;
            if (fDistance < 0)
            {
                fDistance *= -1;
            }
            return fDistance;
        }

        public bool RestrictedToPoint { get; set; }

        public override bool IsPoint
        {
            get
            {
                bool bIsMarker = Math.Abs(From - To) < 0.01;
                return bIsMarker || RestrictedToPoint;
            }
        }

        public override object Clone()
        {
            return new EditableRange(From, To, RestrictedToPoint);
        }


        /// <summary>
        /// Shifts the range by fDelta and keeps its length; From is clamped with fMaxLimit minus
        /// the length as its upper bound so that To does not pass fMaxLimit. Example: From 2, To 5,
        /// delta 10, limits 0..10 gives From 7, To 10.
        /// </summary>
        public void MoveByDelta(double fDelta, double fMinLimit, double fMaxLimit)
        {
            double fDistance = GetDistanceAbs();

            From += fDelta;
            From = Utils.Clamp(From, fMinLimit, fMaxLimit-fDistance);
            To = From + fDistance;
        }

        public bool KickoffArmed()
        {
            return (m_nSelectedMarker == 0) && (m_fKickofDelta > 0.00001);
        }

        public void StartEdit(double fStart, int nSelectedMarker, double fInitKickofDelta)
        {
            m_nSelectedMarker = nSelectedMarker;
            m_fTempStartTime = 0;
            m_fKickofDelta = 0;
            if (m_nSelectedMarker == 0)
            {
                m_fKickofDelta = fInitKickofDelta;
                if (m_fKickofDelta > 0.00001)
                {
                    m_fTempStartTime = fStart;
                }
                else
                {
                    m_fOldTime = fStart;
                    From = m_fOldTime;
                    To = m_fOldTime;
                }
            }
            else if (m_nSelectedMarker < 0)
            {
                m_fOldTime = From;
                From = fStart;
                if (RestrictedToPoint)
                {
                    To = fStart;
                }
            }
            else
            {
                m_fOldTime = To;
                To = fStart;
                if (RestrictedToPoint)
                {
                    From = fStart;
                }
            }

            // A new range without kickoff has been collapsed to fStart above; switching to marker
            // 1 makes later moves drag To.
            if ((m_nSelectedMarker == 0) && (!KickoffArmed()))
            {
                m_nSelectedMarker = 1;
            }
        }

        public void MoveSelectedMarkerToTime(double fNewTimeAbsolute)
        {
            if (RestrictedToPoint)
            {
                From = fNewTimeAbsolute;
                To = fNewTimeAbsolute;
            }
            else if (m_nSelectedMarker < 0)
            {
                From = fNewTimeAbsolute;
            }
            else if (m_fKickofDelta > 0.00001)
            {
                if (Math.Abs(fNewTimeAbsolute - m_fTempStartTime) > m_fKickofDelta)
                {
                    m_nSelectedMarker = 1;
                    m_fKickofDelta = 0;
                    m_fOldTime = m_fTempStartTime;
                    From = m_fOldTime;
                    To = fNewTimeAbsolute;
                }
            }
            else
            {
                To = fNewTimeAbsolute;
            }
        }
    }
}
