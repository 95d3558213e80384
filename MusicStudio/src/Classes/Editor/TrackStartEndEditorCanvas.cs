/*
 * Specializes the track editor canvas for picking a start and an end point. Cut markers cannot be
 * deleted, hovering a marker computes the range it may move in, and drawing shades the area before
 * the first marker and after the last one with a brush taken from application resources. It relies
 * on the base class for marker hit testing, marker drawing and pixel conversion, and on inherited
 * state for the highlighted marker, its position while dragged and the visible range.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;


namespace MusicStudio.Classes.Editor
{
    //----------------------------------------------------------------------
    //----------------------------------------------------------------------
    class TrackStartEndEditorCanvas : TrackEditorCanvas
    {
        private System.Windows.Media.Brush m_cutOutAreaBrush = null;
        private Range m_fRangeForSelectedCutMarker = new Range();

        //----------------------------------------------------------------------
        public TrackStartEndEditorCanvas()
        {
            m_cutOutAreaBrush = (ImageBrush)Application.Current.Resources["MusicStudio.Style.CutStartEndEditor.CutOutArea"];
            m_SelectionRange.RestrictedToPoint = true;

        }
        //----------------------------------------------------------------------
        ~TrackStartEndEditorCanvas()
        {
            m_cutOutAreaBrush = null;
        }
        //----------------------------------------------------------------------
        protected override bool canDeleteCutMarkerVisible(double cutMarker)
        {
            return false;
        }
        //----------------------------------------------------------------------
        // check if a cutmarker is at the same line and x range
        //----------------------------------------------------------------------
        protected override bool checkIsMouseOverDeleteIconOnCutMarker(double cutMarker)
        {
            // no deleting for cutmarker
            return false;
        }
        //----------------------------------------------------------------------
        // check if a cutmarker is at the same line and x range
        //----------------------------------------------------------------------
        protected override double checkIsMouseOverCutMarker()
        {
            // A negative result is treated as no marker hovered and resets the range.
            double cutmarker = base.checkIsMouseOverCutMarker();
            if (cutmarker >= 0)
            {
                // The range is recomputed only when the hovered marker differs from the
                // highlighted one. The smallest marker may move between 0 and the largest marker;
                // any other marker may move between the smallest marker and the maximum virtual
                // width. For example, markers 5 and 20 give 0..20 for 5 and 5..max for 20.
                if (!Utils.IsDoubleEqual(cutmarker, m_fHighlightedCutMarker))
                {
                    if (Utils.IsDoubleEqual(cutmarker, CutMarkers.Min()))
                    {
                        m_fRangeForSelectedCutMarker.From = 0;
                        m_fRangeForSelectedCutMarker.To = CutMarkers.Max();
                    }
                    else
                    {
                        m_fRangeForSelectedCutMarker.From = CutMarkers.Min();
                        m_fRangeForSelectedCutMarker.To = getMaxVirtualWidth();
                    }
                }
            }
            else
            {
                m_fRangeForSelectedCutMarker = new Range();
            }

            return cutmarker;
        }
        //----------------------------------------------------------------------
        /// cutmarkers are rendered anywhere on the canvas, not aligned with the beatlines
        //----------------------------------------------------------------------
        protected override void drawCutMarkers(System.Windows.Media.DrawingContext dc)
        {
            if (CutMarkers.Count == 0)
                return;

            base.drawCutMarkers(dc);


            // Without the brush, only the markers drawn by the base class appear.
            if (m_cutOutAreaBrush == null)
            {
                return;
            }
            // Starts below the header panel and runs to the bottom of the canvas; X and Width are
            // set for each shaded area.
            Rect cutOutAreaRect = new Rect(0, TrackConstants.HeaderPanelHeight, 0, this.ActualHeight - TrackConstants.HeaderPanelHeight);

            double cutmarker = CutMarkers.Min();
            double posx = 0;

            // While the highlighted marker is being dragged, its new position is used, so the
            // shading follows the drag rather than the stored marker.
            if (cutmarker == m_fHighlightedCutMarker && m_fMovingCutMarkerNewPos >= 0)
                posx = m_fMovingCutMarkerNewPos - m_currentViewRange.From;
            else
                posx = cutmarker - m_currentViewRange.From;

            // posx is relative to the view start, so nothing is shaded when the first marker lies
            // at or left of the visible area.
            if (posx > 0)
            {
                cutOutAreaRect.Width = getPixelPositionFromVirtual(posx);
                dc.DrawRectangle(m_cutOutAreaBrush, null, cutOutAreaRect);
            }
            if (CutMarkers.Count > 1)
            {
                cutmarker = CutMarkers.Max();

                // The drag position applies to the largest marker only when it differs from the
                // smallest, so two markers at one place do not both take the drag position.
                if (cutmarker == m_fHighlightedCutMarker && m_fMovingCutMarkerNewPos >= 0
                    && !Utils.IsDoubleEqual(cutmarker, CutMarkers.Min()))
                    posx = m_fMovingCutMarkerNewPos - m_currentViewRange.From;
                else
                    posx = cutmarker - m_currentViewRange.From;

                cutOutAreaRect.X = getPixelPositionFromVirtual(posx);

                // The right area runs to whichever is farther, the maximum virtual width or the
                // end of the view; a zero or negative width skips the draw.
                posx = getPixelPositionFromVirtual(Math.Max(getMaxVirtualWidth(), m_currentViewRange.To)) - cutOutAreaRect.X;
                if (posx > 0)
                {
                    cutOutAreaRect.Width = posx;
                    dc.DrawRectangle(m_cutOutAreaBrush, null, cutOutAreaRect);
                }

            }




        }
        //----------------------------------------------------------------------
    }
}
