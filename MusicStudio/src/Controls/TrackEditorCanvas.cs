/*
 * Maps timeline seconds to pixels through ZoomFactor, which is the canvas width divided by the
 * length of m_currentViewRange. Most view changes go through UpdateViewRange, which clamps the
 * range and raises ScrollbarRangeChanged. Mouse input works as a small state machine: a press
 * picks a DragMode and sets up the object being moved, mouse moves update it, and the release
 * commits it. Tracks and cut markers belong to TrackManager. A committed track move records an
 * undo point and calls UpdateSelections, and a cut marker moved or deleted by mouse or arrow key
 * records a cut undo point. OnRender redraws everything from this state whenever InvalidateVisual
 * is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MusicStudio.Classes.Editor
{
    /// <summary>
    /// Timeline canvas of the track editors. Positions are seconds on the timeline ("virtual"
    /// units); the visible part is m_currentViewRange and is stretched over the canvas width.
    /// Draws the time header, the rows of TrackManager with their amplitude images, the selection,
    /// the play loop, the cut markers and the player marker; the mouse selects tracks and ranges,
    /// moves tracks and drags or deletes cut markers.
    /// </summary>
    public class TrackEditorCanvas : FrameworkElement, INotifyPropertyChanged
    {
        /// <summary>
        /// OnPropertyChanged raises this name whenever the selection range is replaced or edited,
        /// so listeners can compare against it.
        /// </summary>
        public static readonly string SelectionRangePropertyName = "SelectionRange";
        /// <summary>
        /// Rows the editor manages; saved projects hold row indices 0..2.
        /// </summary>
        internal const int MaxRowCount = 3;
        /// <summary>
        /// Shortest view span in seconds. ZoomIn halves the span, and UpdateViewRange raises
        /// anything shorter back to this value.
        /// </summary>
        private const double MinViewDuration = 0.5;
        /// <summary>
        /// Pixel distance around a cut marker line or a selection edge that still counts as a hit.
        /// </summary>
        private const double MouseCatchDistance = 4;
        /// <summary>
        /// Height in pixels of the strip at the top of a row where pressing on a track starts a
        /// move instead of a selection.
        /// </summary>
        private const double TrackGripHeight = 12;

        /// <summary>
        /// Passes the visible range and the end of the content, so the scrollbar can size its thumb
        /// and its span.
        /// </summary>
        public delegate void ScrollbarRangeChangedEventHandler(TrackEditorCanvas sender, Range viewableRange, double fMax);
        public event ScrollbarRangeChangedEventHandler ScrollbarRangeChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Before any zoom or layout, the view shows 0 to 10 seconds.
        /// </summary>
        protected Range m_currentViewRange = new Range(0, 10);
        protected EditableRange m_SelectionRange = new EditableRange(false);
        /// <summary>
        /// Null means that playback does not loop.
        /// </summary>
        protected EditableRange m_PlaybackRange = null;
        /// <summary>The cut marker under the mouse, or -1.</summary>
        protected double m_fHighlightedCutMarker = -1;
        /// <summary>The position a dragged cut marker would be dropped at, or -1 while none is dragged.</summary>
        protected double m_fMovingCutMarkerNewPos = -1;
        /// <summary>
        /// Last mouse position in canvas pixels. Each mouse handler sets it first, and the cut
        /// marker hit tests read it.
        /// </summary>
        protected Point m_mousePosition;

        /// <summary>
        /// Drawn only when it is 0 or more; getPlayMarkerPositionOrSelection falls back to the
        /// selection start while it is negative.
        /// </summary>
        private double m_fPlayerMarker = 0;
        private bool m_bOnlySingleRow;
        /// <summary>
        /// Receives MaxRowCount - 1, which is 2, the highest row index.
        /// </summary>
        private SelectedRowList m_selectedRows = new SelectedRowList(MaxRowCount - 1);
        /// <summary>
        /// A mouse press sets the mode, OnMouseMove and OnMouseLeftButtonUp act on it, and the
        /// release resets it to None.
        /// </summary>
        private enum DragMode { None, Selection, CutMarker, Track }
        private DragMode m_dragMode = DragMode.None;
        /// <summary>
        /// The marker's value before the drag. The list entry stays unchanged until release, so
        /// this value finds the entry again by IndexOf.
        /// </summary>
        private double m_fDraggedCutMarker = -1;
        /// <summary>
        /// Index of the marker placed by the last drag; -1 makes the arrow keys move the cursor
        /// instead. Deleting a marker or pressing away from the markers resets it.
        /// </summary>
        private int m_nSelectedCutMarkerIndex = -1;
        /// <summary>
        /// The real track, which is changed only on release. m_movingTrackObject is the preview
        /// whose TrackStart follows the mouse and which OnRender draws in m_nMovingTrackRow.
        /// </summary>
        private Track m_movingTrack;
        private MovingTrackObject m_movingTrackObject;
        private int m_nMovingTrackRow = -1;
        /// <summary>
        /// Seconds between the track start and the point that was grabbed, so the track does not
        /// jump to the pointer. For example, a track starting at 10 grabbed at 13 gives 3; with the
        /// mouse at 20 the preview starts at 17.
        /// </summary>
        private double m_fMovingGrabOffset;

        /// <summary>
        /// Frozen brushes and pens cannot be changed anymore, which lets these static instances be
        /// shared by every canvas and drawn without change tracking.
        /// </summary>
        private static readonly Brush HeaderBrush = Freeze(new SolidColorBrush(Color.FromRgb(0x2A, 0x2A, 0x2A)));
        private static readonly Brush RowBrush = Freeze(new SolidColorBrush(Color.FromArgb(0x30, 0x80, 0x80, 0x80)));
        private static readonly Brush TrackBrush = Freeze(new SolidColorBrush(Color.FromArgb(0x60, 0x1E, 0x64, 0xA0)));
        private static readonly Brush SelectedTrackBrush = Freeze(new SolidColorBrush(Color.FromArgb(0xA0, 0x1E, 0x82, 0xD2)));
        private static readonly Brush SelectionBrush = Freeze(new SolidColorBrush(Color.FromArgb(0x50, 0xFF, 0xFF, 0xFF)));
        private static readonly Brush PlaybackRangeBrush = Freeze(new SolidColorBrush(Color.FromArgb(0x80, 0x3C, 0xB4, 0x3C)));
        private static readonly Brush TextBrush = Freeze(new SolidColorBrush(Colors.LightGray));
        private static readonly Pen AmplitudePen = Freeze(new Pen(new SolidColorBrush(Color.FromRgb(0x9C, 0xD2, 0xFF)), 1));
        private static readonly Pen TickPen = Freeze(new Pen(new SolidColorBrush(Colors.Gray), 1));
        private static readonly Pen CursorPen = Freeze(new Pen(new SolidColorBrush(Colors.White), 1));
        private static readonly Pen PlayerMarkerPen = Freeze(new Pen(new SolidColorBrush(Colors.OrangeRed), 1.5));
        private static readonly Pen CutMarkerPen = Freeze(new Pen(new SolidColorBrush(Colors.Gold), 1.5));
        private static readonly Pen HighlightedCutMarkerPen = Freeze(new Pen(new SolidColorBrush(Colors.Yellow), 2.5));

        /// <summary>
        /// Returns the same object it froze, so the call can sit inside the static field
        /// initializers.
        /// </summary>
        private static T Freeze<T>(T freezable) where T : Freezable
        {
            freezable.Freeze();
            return freezable;
        }

        public TrackEditorCanvas()
        {
            // Starts with three rows; OnlySingleRow swaps in a one-row manager while the editor is
            // empty.
            TrackManager = new TrackEditorManager(MaxRowCount);
            TrackManager.CollectionChanged += TrackManager_CollectionChanged;
            SelectedTracks = new List<Track>();
            // Needed so that the Focus call on a mouse press succeeds and key input reaches the
            // canvas.
            Focusable = true;
            // Cuts off drawing that reaches past the edges, such as ticks and cut marker icons
            // just outside the view.
            ClipToBounds = true;
            // ZoomFactor depends on ActualWidth, so a resize reapplies the range; this repaints
            // the canvas and updates the scrollbar.
            SizeChanged += (s, e) => UpdateViewRange(m_currentViewRange.From, m_currentViewRange.To);
        }

        #region public properties

        public TrackEditorManager TrackManager { get; private set; }

        public List<Track> SelectedTracks { get; private set; }

        public List<int> SelectedRows
        {
            get { return m_selectedRows.SelectedRows; }
        }

        /// <summary>
        /// The cut markers are the manager's, so its cut undo stack restores them.
        /// </summary>
        public List<double> CutMarkers
        {
            // Returns the manager's live list, so callers such as SetCutMarker change it in place.
            get { return TrackManager.CutMarkers; }
            set
            {
                TrackManager.CutMarkers = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Playback position; the view follows it when it leaves the visible range.
        /// </summary>
        public double PlayerMarker
        {
            // When the marker leaves the view, the view jumps so the marker sits at the left edge
            // while the span stays the same. For example, with a view of 0..10 and a marker at 12,
            // the view becomes 12..22.
            get { return m_fPlayerMarker; }
            set
            {
                m_fPlayerMarker = value;
                double fViewDuration = m_currentViewRange.To - m_currentViewRange.From;
                if (value > m_currentViewRange.To || value < m_currentViewRange.From)
                    UpdateViewRange(value, value + fViewDuration);
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Left edge of the view as set by the editor's scrollbar.
        /// </summary>
        public double ScrollbarOffset
        {
            get { return m_currentViewRange.From; }
            set
            {
                double fViewDuration = m_currentViewRange.To - m_currentViewRange.From;
                // Sets the range directly, not through UpdateViewRange. Therefore no
                // ScrollbarRangeChanged is raised and no minimum span is applied; a negative
                // offset becomes 0.
                m_currentViewRange = new Range(Math.Max(0, value), Math.Max(0, value) + fViewDuration);
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The play loop set by the repeat section button; null when playback does not loop.
        /// </summary>
        public EditableRange PlaybackRange
        {
            get { return m_PlaybackRange; }
            set
            {
                m_PlaybackRange = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Shows and fills only the first row (cut room and start/end editor).
        /// </summary>
        public bool OnlySingleRow
        {
            get { return m_bOnlySingleRow; }
            set
            {
                m_bOnlySingleRow = value;
                // The manager is replaced only while it is empty. With tracks present the
                // three-row manager stays, and VisibleRowCount alone limits drawing to the first
                // row.
                if (value && TrackManager.TrackCount() == 0)
                {
                    // Unsubscribing keeps the discarded manager's events from triggering redraws
                    // of this canvas.
                    TrackManager.CollectionChanged -= TrackManager_CollectionChanged;
                    TrackManager = new TrackEditorManager(1);
                    TrackManager.CollectionChanged += TrackManager_CollectionChanged;
                }
                InvalidateVisual();
            }
        }

        #endregion

        #region selection

        public EditableRange GetSelectionRange()
        {
            return m_SelectionRange;
        }

        public void SetSelectionRange(EditableRange range)
        {
            // Null clears the selection to an empty range but keeps the old RestrictedToPoint
            // flag.
            m_SelectionRange = range ?? new EditableRange(m_SelectionRange.RestrictedToPoint);
            OnPropertyChanged(SelectionRangePropertyName);
            InvalidateVisual();
        }

        /// <summary>
        /// Brings selection and view in line with the tracks after undo, redo or a load.
        /// </summary>
        public void UpdateSelections()
        {
            // Selected tracks that undo or a load removed are dropped from the selection.
            List<Track> tracks = TrackManager.CreateTrackList();
            SelectedTracks.RemoveAll(t => !tracks.Contains(t));
            double fMax = GetMaxDuration();
            // Clamps the selection to the content end. For example, with content ending at 30, a
            // selection of 25..40 becomes 25..30.
            if (m_SelectionRange.From > fMax || m_SelectionRange.To > fMax)
                SetSelectionRange(new EditableRange(Math.Min(m_SelectionRange.From, fMax), Math.Min(m_SelectionRange.To, fMax), m_SelectionRange.RestrictedToPoint));
            // Clearing the caches makes the amplitude images render anew for the current tracks.
            TrackManager.ClearTrackCaches();
            UpdateViewRange(m_currentViewRange.From, m_currentViewRange.To);
            OnPropertyChanged(SelectionRangePropertyName);
        }

        #endregion

        #region view

        public void ZoomIn()
        {
            // Zooms around the play marker or the selection start, or around the view center when
            // that point is out of view.
            double fCenter = getPlayMarkerPositionOrSelection();
            if (fCenter < m_currentViewRange.From || fCenter > m_currentViewRange.To)
                fCenter = (m_currentViewRange.From + m_currentViewRange.To) / 2;
            // Halves the span around the center. For example, a view of 0..10 centered on 4 gives
            // fHalf = 2.5 and a view of 1.5..6.5.
            double fHalf = Math.Max(MinViewDuration, m_currentViewRange.To - m_currentViewRange.From) / 4;
            UpdateViewRange(fCenter - fHalf, fCenter + fHalf);
        }

        public void ZoomOut()
        {
            // Doubles the span around the center. For example, 10..20 becomes 5..25, and 0..4 asks
            // for -2..6, which UpdateViewRange turns into 0..8.
            double fDuration = (m_currentViewRange.To - m_currentViewRange.From) * 2;
            double fMax = GetMaxDuration();
            // Once doubling would reach the content length, the view shows the whole content
            // instead. With no content, fMax is 0 and the span keeps doubling.
            if (fMax > 0 && fDuration >= fMax)
            {
                ZoomAll();
                return;
            }
            double fCenter = (m_currentViewRange.From + m_currentViewRange.To) / 2;
            UpdateViewRange(fCenter - fDuration / 2, fCenter + fDuration / 2);
        }

        public void ZoomAll()
        {
            double fMax = GetMaxDuration();
            // With no tracks, the default span of 10 seconds is shown.
            UpdateViewRange(0, fMax > 0 ? fMax : 10);
        }

        /// <summary>
        /// Sets the visible range (kept at or after 0 and at least MinViewDuration long) and tells
        /// the scrollbar.
        /// </summary>
        protected void UpdateViewRange(double fFrom, double fTo)
        {
            // The span is taken before From is clamped, so a negative start shifts the range right
            // without shortening it: -2..6 becomes 0..8.
            double fDuration = Math.Max(MinViewDuration, fTo - fFrom);
            fFrom = Math.Max(0, fFrom);
            m_currentViewRange = new Range(fFrom, fFrom + fDuration);
            ScrollbarRangeChanged?.Invoke(this, m_currentViewRange, GetMaxDuration());
            InvalidateVisual();
        }

        /// <summary>Pixels per second of the current view.</summary>
        protected double ZoomFactor
        {
            get
            {
                double fDuration = m_currentViewRange.To - m_currentViewRange.From;
                // Falls back to 1 pixel per second while the canvas has no width yet, so the
                // conversions never divide by zero.
                return (fDuration > 0 && ActualWidth > 0) ? ActualWidth / fDuration : 1;
            }
        }

        /// <summary>Converts a length in seconds to pixels.</summary>
        protected double getPixelPositionFromVirtual(double fVirtual)
        {
            // Converts lengths only; callers subtract the view start first to get a canvas x
            // coordinate.
            return fVirtual * ZoomFactor;
        }

        /// <summary>Converts a length in pixels to seconds.</summary>
        protected double getVirtualPositionFromPixel(double fPixel)
        {
            return fPixel / ZoomFactor;
        }

        /// <summary>The timeline position under a canvas x coordinate.</summary>
        protected double getTimeFromPixel(double fPixel)
        {
            return m_currentViewRange.From + getVirtualPositionFromPixel(fPixel);
        }

        /// <summary>The end of the timeline content.</summary>
        protected double getMaxVirtualWidth()
        {
            return GetMaxDuration();
        }

        protected int VisibleRowCount
        {
            get { return OnlySingleRow ? 1 : TrackManager.GetRowCount(); }
        }

        protected double RowHeight
        {
            // The height below the header panel is split evenly between the visible rows; both
            // Math.Max calls keep the result at least 1 for zero rows or a tiny canvas.
            get { return Math.Max(1, (ActualHeight - TrackConstants.HeaderPanelHeight) / Math.Max(1, VisibleRowCount)); }
        }

        protected int getRowFromPixel(double fY)
        {
            if (fY < TrackConstants.HeaderPanelHeight)
                return -1;
            // Points in the header give -1, and points below the last row count as the last row.
            return Math.Min(VisibleRowCount - 1, (int)((fY - TrackConstants.HeaderPanelHeight) / RowHeight));
        }

        #endregion

        #region markers and playback

        public double GetMaxDuration()
        {
            List<Track> tracks = TrackManager.CreateTrackList();
            // The content ends at the latest TrackEnd over all rows, or at 0 when there are no
            // tracks.
            return tracks.Count > 0 ? tracks.Max(t => t.TrackEnd) : 0;
        }

        /// <summary>
        /// The play marker, or else the selection start; -1 when there are no tracks.
        /// </summary>
        public double getPlayMarkerPositionOrSelection()
        {
            if (!TrackManager.HasTracks())
                return -1;
            if (m_fPlayerMarker >= 0)
                return m_fPlayerMarker;
            return m_SelectionRange.From;
        }

        /// <summary>
        /// Adds a cut marker at the play position unless one is already there.
        /// </summary>
        public void SetCutMarker()
        {
            double fPosition = getPlayMarkerPositionOrSelection();
            // No marker is placed at or before 0 or at or after the content end. IsDoubleEqual
            // treats nearly equal positions as duplicates.
            if (fPosition <= 0 || fPosition >= GetMaxDuration())
                return;
            if (CutMarkers.Any(m => Utils.IsDoubleEqual(m, fPosition)))
                return;
            CutMarkers.Add(fPosition);
            // The list is kept ascending. MoveSelectedMarker uses the list neighbours as bounds,
            // and AutoCutMarker reads the last entry as the latest cut.
            CutMarkers.Sort();
            InvalidateVisual();
        }

        /// <summary>
        /// Sets cut markers over the whole content: with fVolumeLevel below 0 every
        /// fMinLengthOfPart seconds; otherwise at the first spot quieter than fVolumeLevel percent
        /// of full scale once a part is at least fMinLengthOfPart long.
        /// </summary>
        public void AutoCutMarker(double fVolumeLevel, double fMinLengthOfPart)
        {
            CutMarkers.Clear();
            double fMax = GetMaxDuration();
            if (fMinLengthOfPart <= 0 || fMax <= 0)
            {
                InvalidateVisual();
                return;
            }

            if (fVolumeLevel < 0)
            {
                // Fixed interval: with parts of 60 and content ending at 200, the markers are 60,
                // 120 and 180.
                for (double fCut = fMinLengthOfPart; fCut < fMax; fCut += fMinLengthOfPart)
                    CutMarkers.Add(fCut);
            }
            else
            {
                // The percentage becomes a fraction, so a level of 5 compares amplitudes against
                // 0.05.
                double fThreshold = fVolumeLevel / 100.0;
                // Tracks are taken in start order, and fLastCut carries over from the previous
                // track, so the minimum part length also holds across track borders.
                foreach (Track track in TrackManager.CreateTrackList().OrderBy(t => t.TrackStart))
                {
                    float[] aAmplitudes = track.ScaledChannelAmplitudes;
                    if (aAmplitudes == null)
                        continue;
                    double fLastCut = CutMarkers.Count > 0 ? CutMarkers[CutMarkers.Count - 1] : 0;
                    // Amplitude index nFirst is the sample at the track's source start; index i
                    // lies (i - nFirst) sample intervals after TrackStart on the timeline.
                    int nFirst = (int)(track.SourceStartTime / TrackConstants.TrackValueInterval);
                    for (int i = Math.Max(0, nFirst); i < aAmplitudes.Length; i++)
                    {
                        double fTime = track.TrackStart + (i - nFirst) * TrackConstants.TrackValueInterval;
                        if (fTime >= track.TrackEnd || fTime >= fMax)
                            break;
                        // Only the first quiet sample after a part has reached the minimum length
                        // gets a marker; the following part is then counted from that marker.
                        if (fTime - fLastCut >= fMinLengthOfPart && Math.Abs(aAmplitudes[i]) <= fThreshold)
                        {
                            CutMarkers.Add(fTime);
                            fLastCut = fTime;
                        }
                    }
                }
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Moves the cut marker picked last by one second in the given direction (its neighbours
        /// bound it), or else the cursor.
        /// </summary>
        public void MoveSelectedMarker(int nDirection)
        {
            double fMax = GetMaxDuration();
            if (m_nSelectedCutMarkerIndex >= 0 && m_nSelectedCutMarkerIndex < CutMarkers.Count)
            {
                // Sorting first keeps the neighbours at index - 1 and index + 1 the nearest
                // markers on either side.
                CutMarkers.Sort();
                double fLow = m_nSelectedCutMarkerIndex > 0 ? CutMarkers[m_nSelectedCutMarkerIndex - 1] : 0;
                double fHigh = m_nSelectedCutMarkerIndex < CutMarkers.Count - 1 ? CutMarkers[m_nSelectedCutMarkerIndex + 1] : fMax;
                // Moves the marker by one second and keeps it between its neighbours. For markers
                // 10, 20 and 30 with index 1, +1 gives 21; a marker at 29.5 moving up stops at 30.
                double fNew = Utils.Clamp(CutMarkers[m_nSelectedCutMarkerIndex] + nDirection, fLow, fHigh);
                // An undo point is recorded only when the clamp left the marker at a new value.
                if (!Utils.IsDoubleEqual(fNew, CutMarkers[m_nSelectedCutMarkerIndex]))
                {
                    CutMarkers[m_nSelectedCutMarkerIndex] = fNew;
                    TrackManager.CreateUndoPointCut();
                }
                InvalidateVisual();
                return;
            }

            // With no tracks the position source returns -1, which Math.Max raises to 0 before the
            // step. The result is kept within 0 and the content end.
            double fPosition = Utils.Clamp(Math.Max(0, getPlayMarkerPositionOrSelection()) + nDirection, 0, fMax);
            SetSelectionRange(new EditableRange(fPosition, m_SelectionRange.RestrictedToPoint));
            // Going through the property lets the view follow the cursor when it leaves the
            // visible range.
            PlayerMarker = fPosition;
        }

        public void SetCursorToEnd()
        {
            double fEnd = GetMaxDuration();
            SetSelectionRange(new EditableRange(fEnd, m_SelectionRange.RestrictedToPoint));
            PlayerMarker = fEnd;
        }

        public void SetCursortToHome()
        {
            SetSelectionRange(new EditableRange(0, m_SelectionRange.RestrictedToPoint));
            PlayerMarker = 0;
        }

        /// <summary>
        /// Playback starts at the loop, else at the selection start.
        /// </summary>
        public double GetPlaybackStartPosition()
        {
            // A loop that is only a point counts as no loop.
            if (m_PlaybackRange != null && !m_PlaybackRange.IsPoint)
                return m_PlaybackRange.From;
            return m_SelectionRange.From;
        }

        public double GetPlaybackLoopStartPosition()
        {
            return GetPlaybackStartPosition();
        }

        public bool PlayerMarkerReachedPlaybackLoopEnd()
        {
            // True once the player marker has reached or passed the end of a real loop.
            return m_PlaybackRange != null && !m_PlaybackRange.IsPoint && m_fPlayerMarker >= m_PlaybackRange.To;
        }

        /// <summary>
        /// Loops the selected range, or ends the loop when one is set.
        /// </summary>
        public void OnRepeatSectionButtonClick()
        {
            // A second click ends the loop. A point selection leaves no loop, so the click then
            // does nothing.
            if (m_PlaybackRange != null && !m_PlaybackRange.IsPoint)
                m_PlaybackRange = null;
            else if (!m_SelectionRange.IsPoint)
            {
                // The clone keeps later selection edits from changing the loop, and SortValues
                // puts From before To for a selection dragged from right to left.
                m_PlaybackRange = (EditableRange)m_SelectionRange.Clone();
                m_PlaybackRange.SortValues();
            }
            InvalidateVisual();
        }

        #endregion

        #region cut marker hit tests (overridden by the start/end editor)

        /// <summary>
        /// Lets a derived editor hide the delete icon for certain markers.
        /// </summary>
        protected virtual bool canDeleteCutMarkerVisible(double cutMarker)
        {
            return true;
        }

        /// <summary>
        /// The delete icon sits right of the marker just below the header panel.
        /// </summary>
        protected virtual bool checkIsMouseOverDeleteIconOnCutMarker(double cutMarker)
        {
            // A negative value means that no marker is given.
            if (cutMarker < 0)
                return false;
            return getDeleteIconRect(cutMarker).Contains(m_mousePosition);
        }

        /// <summary>
        /// Returns the cut marker whose line or move icon is under the mouse, or -1.
        /// </summary>
        protected virtual double checkIsMouseOverCutMarker()
        {
            foreach (double cutMarker in CutMarkers)
            {
                double fX = getPixelPositionFromVirtual(cutMarker - m_currentViewRange.From);
                // Inside the header a marker catches the mouse within half the move icon width;
                // below it, within MouseCatchDistance pixels.
                double fCatch = (m_mousePosition.Y < TrackConstants.HeaderPanelHeight) ? TrackConstants.CutMoveIconWidth / 2 : MouseCatchDistance;
                // The first marker in list order that matches is returned, whether through its
                // line or its delete icon.
                if (Math.Abs(m_mousePosition.X - fX) <= fCatch || (canDeleteCutMarkerVisible(cutMarker) && checkIsMouseOverDeleteIconOnCutMarker(cutMarker)))
                    return cutMarker;
            }
            return -1;
        }

        private Rect getDeleteIconRect(double cutMarker)
        {
            double fX = getPixelPositionFromVirtual(cutMarker - m_currentViewRange.From);
            // The delete icon sits CutDeleteDistanceToCutMarker pixels right of the marker line,
            // just below the header panel.
            return new Rect(fX + TrackConstants.CutDeleteDistanceToCutMarker,
                            TrackConstants.HeaderPanelHeight + TrackConstants.CutDeleteDistanceToHeaderPanel,
                            TrackConstants.CutMoveIconWidth, TrackConstants.CutMoveIconHeight);
        }

        #endregion

        #region drawing

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            double fWidth = ActualWidth, fHeight = ActualHeight;
            if (fWidth <= 0 || fHeight <= 0)
                return;

            double fHeader = TrackConstants.HeaderPanelHeight;
            // The transparent fill makes the whole canvas hit-testable, so mouse events also
            // arrive over empty areas.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, fWidth, fHeight));
            dc.DrawRectangle(HeaderBrush, null, new Rect(0, 0, fWidth, fHeader));
            drawTimeline(dc);

            if (m_PlaybackRange != null && !m_PlaybackRange.IsPoint)
                dc.DrawRectangle(PlaybackRangeBrush, null, getRangeRect(m_PlaybackRange.From, m_PlaybackRange.To, fHeader - 6, 6));

            double fRowHeight = RowHeight;
            for (int nRow = 0; nRow < VisibleRowCount; nRow++)
            {
                double fTop = fHeader + nRow * fRowHeight;
                dc.DrawRectangle(RowBrush, null, new Rect(0, fTop + 1, fWidth, Math.Max(0, fRowHeight - 2)));
                foreach (Track track in TrackManager.GetRow(nRow))
                    drawTrack(dc, track, fTop, fRowHeight);
            }

            // While a track is dragged, its preview is outlined in the row it would be dropped on.
            if (m_movingTrackObject != null && m_nMovingTrackRow >= 0)
                dc.DrawRectangle(SelectionBrush, CursorPen, getRangeRect(m_movingTrackObject.TrackStart, m_movingTrackObject.TrackEnd, fHeader + m_nMovingTrackRow * fRowHeight + 1, fRowHeight - 2));

            if (!m_SelectionRange.IsPoint)
                dc.DrawRectangle(SelectionBrush, null, getRangeRect(Math.Min(m_SelectionRange.From, m_SelectionRange.To), Math.Max(m_SelectionRange.From, m_SelectionRange.To), fHeader, fHeight - fHeader));
            // The cursor line marks the selection start even when a range is selected; it starts
            // below the header.
            drawMarkerLine(dc, CursorPen, m_SelectionRange.From, fHeader);

            drawCutMarkers(dc);

            // Drawn last and from the top edge, so the player marker lies over everything else,
            // header included.
            if (m_fPlayerMarker >= 0)
                drawMarkerLine(dc, PlayerMarkerPen, m_fPlayerMarker, 0);
        }

        private Rect getRangeRect(double fFrom, double fTo, double fTop, double fHeight)
        {
            double fX = getPixelPositionFromVirtual(fFrom - m_currentViewRange.From);
            // A negative length becomes an empty rectangle.
            return new Rect(fX, fTop, Math.Max(0, getPixelPositionFromVirtual(fTo - fFrom)), Math.Max(0, fHeight));
        }

        private void drawMarkerLine(DrawingContext dc, Pen pen, double fPosition, double fTop)
        {
            double fX = getPixelPositionFromVirtual(fPosition - m_currentViewRange.From);
            // Lines outside the canvas are skipped.
            if (fX >= 0 && fX <= ActualWidth)
                dc.DrawLine(pen, new Point(fX, fTop), new Point(fX, ActualHeight));
        }

        private void drawTimeline(DrawingContext dc)
        {
            // A tick every 1, 2, 5, 10, ... seconds, so labels stay about 80 pixels apart.
            double fStep = 1;
            double[] aFactors = { 1, 2, 5 };
            // Steps run 1, 2, 5, 10, 20, 50, 100 and so on, until a step spans 80 pixels; n < 30
            // bounds the loop. At 10 pixels per second, 1, 2 and 5 are too narrow, so the step is
            // 10 (100 pixels).
            for (int n = 0; getPixelPositionFromVirtual(fStep) < 80 && n < 30; n++)
                fStep = aFactors[(n + 1) % 3] * Math.Pow(10, (n + 1) / 3);
            // When zoomed in, steps wider than 160 pixels are halved down to a floor of 0.01. At
            // 400 pixels per second, 1 becomes 0.5 and then 0.25 (100 pixels), and the labels show
            // hundredths.
            while (getPixelPositionFromVirtual(fStep) > 160 && fStep > 0.01)
                fStep /= 2;

            double fFontSize = 10;
            // The first tick is rounded down to a multiple of the step, so ticks fall on round
            // times; it may lie left of the view and be clipped.
            for (double fTime = Math.Floor(m_currentViewRange.From / fStep) * fStep; fTime <= m_currentViewRange.To; fTime += fStep)
            {
                double fX = getPixelPositionFromVirtual(fTime - m_currentViewRange.From);
                dc.DrawLine(TickPen, new Point(fX, TrackConstants.HeaderPanelHeight - 8), new Point(fX, TrackConstants.HeaderPanelHeight));
                TimeSpan time = TimeSpan.FromSeconds(Math.Max(0, fTime));
                string sLabel = (fStep < 1) ? time.ToString(@"m\:ss\.ff") : time.ToString(time.TotalHours >= 1 ? @"h\:mm\:ss" : @"m\:ss");
                FormattedText text = new FormattedText(sLabel, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                                       new Typeface("Segoe UI"), fFontSize, TextBrush, 1.0);
                dc.DrawText(text, new Point(fX + 2, 4));
            }
        }

        private void drawTrack(DrawingContext dc, Track track, double fTop, double fRowHeight)
        {
            // Tracks that lie entirely outside the view are skipped.
            if (track.TrackEnd < m_currentViewRange.From || track.TrackStart > m_currentViewRange.To)
                return;

            Rect trackRect = getRangeRect(track.TrackStart, track.TrackEnd, fTop + 1, fRowHeight - 2);
            dc.DrawRectangle(SelectedTracks.Contains(track) ? SelectedTrackBrush : TrackBrush, null, trackRect);

            // Seconds of the track inside the view. Below one pixel, or when the row is too low,
            // only the track rectangle is drawn.
            double fVisible = Math.Min(track.TrackEnd, m_currentViewRange.To) - Math.Max(track.TrackStart, m_currentViewRange.From);
            int nHeight = (int)(fRowHeight - 2);
            if (track.ScaledChannelAmplitudes == null || getPixelPositionFromVirtual(fVisible) < 1 || nHeight < 1)
                return;

            int nCacheOffsetX = 0, nImageWidth = 0;
            // The cache returns, through the ref parameters, the image's x offset from the track's
            // left edge and its width in pixels.
            ImageSource image = track.GetCacheImageAuto(m_currentViewRange, nHeight, AmplitudePen, ZoomFactor, ref nCacheOffsetX, ref nImageWidth);
            if (image != null && nImageWidth > 0)
                dc.DrawImage(image, new Rect(trackRect.X + nCacheOffsetX, fTop + 1, nImageWidth, nHeight));
        }

        /// <summary>
        /// Draws each cut marker as a line with a move icon in the header and, where allowed, a
        /// delete icon; a dragged marker is drawn at its new position.
        /// </summary>
        protected virtual void drawCutMarkers(DrawingContext dc)
        {
            double fHeader = TrackConstants.HeaderPanelHeight;
            foreach (double cutMarker in CutMarkers)
            {
                bool bHighlighted = Utils.IsDoubleEqual(cutMarker, m_fHighlightedCutMarker);
                // The highlighted marker is the dragged one during a drag, because a mouse press
                // set it and moves leave it unchanged. It is therefore drawn at its new position.
                double fPosition = (bHighlighted && m_fMovingCutMarkerNewPos >= 0) ? m_fMovingCutMarkerNewPos : cutMarker;
                double fX = getPixelPositionFromVirtual(fPosition - m_currentViewRange.From);
                // Markers more than one icon width outside the canvas are skipped; closer ones may
                // still show part of their icon.
                if (fX < -TrackConstants.CutMoveIconWidth || fX > ActualWidth + TrackConstants.CutMoveIconWidth)
                    continue;

                Pen pen = bHighlighted ? HighlightedCutMarkerPen : CutMarkerPen;
                dc.DrawLine(pen, new Point(fX, fHeader - TrackConstants.CutMoveIconHeight), new Point(fX, ActualHeight));

                double fIconHalf = TrackConstants.CutMoveIconWidth / 2;
                // The move icon is a filled triangle in the header, pointing down to the header's
                // lower edge at the marker line.
                StreamGeometry arrow = new StreamGeometry();
                using (StreamGeometryContext ctx = arrow.Open())
                {
                    ctx.BeginFigure(new Point(fX - fIconHalf, fHeader - TrackConstants.CutMoveIconHeight), true, true);
                    ctx.LineTo(new Point(fX + fIconHalf, fHeader - TrackConstants.CutMoveIconHeight), true, false);
                    ctx.LineTo(new Point(fX, fHeader), true, false);
                }
                dc.DrawGeometry(pen.Brush, null, arrow);

                // The delete icon shows only while the marker is hovered and not being dragged.
                if (bHighlighted && m_fMovingCutMarkerNewPos < 0 && canDeleteCutMarkerVisible(cutMarker))
                {
                    Rect deleteRect = getDeleteIconRect(cutMarker);
                    dc.DrawRectangle(HeaderBrush, pen, deleteRect);
                    // The two diagonals, inset by 4 pixels, draw the cross inside the delete box.
                    dc.DrawLine(pen, deleteRect.TopLeft + new Vector(4, 4), deleteRect.BottomRight - new Vector(4, 4));
                    dc.DrawLine(pen, deleteRect.TopRight + new Vector(-4, 4), deleteRect.BottomLeft + new Vector(4, -4));
                }
            }
        }

        #endregion

        #region mouse

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Takes keyboard focus, so arrow and other keys go to this canvas after a click.
            Focus();
            m_mousePosition = e.GetPosition(this);
            double fTime = Math.Max(0, getTimeFromPixel(m_mousePosition.X));
            // The hit test also covers the delete icon, so the following check tells a delete
            // click apart from a drag start.
            m_fHighlightedCutMarker = checkIsMouseOverCutMarker();

            if (m_fHighlightedCutMarker >= 0)
            {
                if (canDeleteCutMarkerVisible(m_fHighlightedCutMarker) && checkIsMouseOverDeleteIconOnCutMarker(m_fHighlightedCutMarker))
                {
                    // Deleting a marker also clears the picked index and records a cut undo point;
                    // no drag starts.
                    CutMarkers.Remove(m_fHighlightedCutMarker);
                    m_fHighlightedCutMarker = -1;
                    m_nSelectedCutMarkerIndex = -1;
                    TrackManager.CreateUndoPointCut();
                    InvalidateVisual();
                    e.Handled = true;
                    return;
                }
                m_dragMode = DragMode.CutMarker;
                m_fDraggedCutMarker = m_fHighlightedCutMarker;
                m_fMovingCutMarkerNewPos = m_fHighlightedCutMarker;
            }
            else
            {
                // Pressing away from the markers unpicks the marker, so the arrow keys move the
                // cursor again.
                m_nSelectedCutMarkerIndex = -1;
                startTrackOrSelectionDrag(fTime, Keyboard.Modifiers);
            }

            // Mouse capture keeps moves and the release coming to this canvas when the pointer
            // leaves it during a drag.
            CaptureMouse();
            InvalidateVisual();
            e.Handled = true;
        }

        private void startTrackOrSelectionDrag(double fTime, ModifierKeys modifiers)
        {
            int nRow = getRowFromPixel(m_mousePosition.Y);
            // The pressed track is the one in the pressed row whose span contains the pressed
            // time.
            Track track = TrackManager.GetRow(nRow).FirstOrDefault(t => t.TrackStart <= fTime && t.TrackEnd >= fTime);
            bool bToggle = (modifiers & ModifierKeys.Control) != 0;

            if (nRow >= 0)
            {
                // Shift extends the row selection, Ctrl adds a row that is not yet selected, and a
                // plain click selects only the pressed row. Ctrl on a row that is already selected
                // leaves the rows unchanged.
                if ((modifiers & ModifierKeys.Shift) != 0)
                    m_selectedRows.ChangeRange(nRow);
                else if (!bToggle || !m_selectedRows.Contains(nRow))
                {
                    if (!bToggle)
                        m_selectedRows.Clear();
                    m_selectedRows.Add(nRow);
                }
            }

            // Without Ctrl the track selection is replaced; with Ctrl the pressed track is
            // toggled.
            if (!bToggle)
                SelectedTracks.Clear();
            if (track != null)
            {
                if (bToggle && SelectedTracks.Contains(track))
                    SelectedTracks.Remove(track);
                else if (!SelectedTracks.Contains(track))
                    SelectedTracks.Add(track);

                // The grip at the top of a track moves it (not in single row mode).
                double fRowTop = TrackConstants.HeaderPanelHeight + nRow * RowHeight;
                if (!OnlySingleRow && m_mousePosition.Y - fRowTop <= TrackGripHeight)
                {
                    m_dragMode = DragMode.Track;
                    m_movingTrack = track;
                    m_movingTrackObject = new MovingTrackObject(track);
                    m_nMovingTrackRow = nRow;
                    m_fMovingGrabOffset = fTime - track.TrackStart;
                    return;
                }
            }

            // Pressing near an end of the selection drags that end; elsewhere a new selection
            // starts once the mouse has moved a few pixels.
            int nMarker = 0;
            // The catch distance is converted to seconds; at 100 pixels per second, 4 pixels are
            // 0.04 seconds.
            double fCatch = getVirtualPositionFromPixel(MouseCatchDistance);
            // Marker -1 edits the selection start, 1 its end, and 0 starts a new selection whose
            // kickoff distance is the catch distance.
            if (!m_SelectionRange.IsPoint && Math.Abs(fTime - m_SelectionRange.From) <= fCatch)
                nMarker = -1;
            else if (!m_SelectionRange.IsPoint && Math.Abs(fTime - m_SelectionRange.To) <= fCatch)
                nMarker = 1;
            m_SelectionRange.StartEdit(fTime, nMarker, nMarker == 0 ? fCatch : 0);
            // When KickoffArmed reports true, the selection collapses to the pressed time right
            // away.
            if (nMarker == 0 && m_SelectionRange.KickoffArmed())
            {
                m_SelectionRange.From = fTime;
                m_SelectionRange.To = fTime;
            }
            m_dragMode = DragMode.Selection;
            OnPropertyChanged(SelectionRangePropertyName);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            m_mousePosition = e.GetPosition(this);
            double fMax = getMaxVirtualWidth();
            // Cut marker and selection drags are clamped to 0 through the content end. A track
            // drag below uses the unclamped time and stops only at 0.
            double fTime = Utils.Clamp(getTimeFromPixel(m_mousePosition.X), 0, Math.Max(0, fMax));

            switch (m_dragMode)
            {
                case DragMode.CutMarker:
                    m_fMovingCutMarkerNewPos = fTime;
                    break;
                case DragMode.Selection:
                    m_SelectionRange.MoveSelectedMarkerToTime(fTime);
                    OnPropertyChanged(SelectionRangePropertyName);
                    break;
                case DragMode.Track:
                    m_movingTrackObject.TrackStart = Math.Max(0, getTimeFromPixel(m_mousePosition.X) - m_fMovingGrabOffset);
                    int nRow = getRowFromPixel(m_mousePosition.Y);
                    // In the header the row is -1, so the preview keeps its last row.
                    if (nRow >= 0)
                        m_nMovingTrackRow = nRow;
                    break;
                default:
                    double fHighlighted = checkIsMouseOverCutMarker();
                    // Returning early skips the repaint on mouse moves that do not change the
                    // hovered marker.
                    if (Utils.IsDoubleEqual(fHighlighted, m_fHighlightedCutMarker))
                        return;
                    m_fHighlightedCutMarker = fHighlighted;
                    Cursor = (fHighlighted >= 0) ? Cursors.SizeWE : null;
                    break;
            }
            InvalidateVisual();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            m_mousePosition = e.GetPosition(this);

            switch (m_dragMode)
            {
                case DragMode.CutMarker:
                    // The list still holds the original value, so IndexOf finds the exact entry.
                    int nIndex = CutMarkers.IndexOf(m_fDraggedCutMarker);
                    if (nIndex >= 0 && m_fMovingCutMarkerNewPos >= 0)
                    {
                        bool bMoved = !Utils.IsDoubleEqual(CutMarkers[nIndex], m_fMovingCutMarkerNewPos);
                        CutMarkers[nIndex] = m_fMovingCutMarkerNewPos;
                        CutMarkers.Sort();
                        // After sorting, the index is looked up again, so the arrow keys go on
                        // moving the marker that was dragged.
                        m_nSelectedCutMarkerIndex = CutMarkers.IndexOf(m_fMovingCutMarkerNewPos);
                        // An undo point is recorded only when the marker really moved.
                        if (bMoved)
                            TrackManager.CreateUndoPointCut();
                    }
                    // The highlight follows the marker to its new position.
                    m_fHighlightedCutMarker = m_fMovingCutMarkerNewPos;
                    m_fMovingCutMarkerNewPos = -1;
                    break;
                case DragMode.Selection:
                    m_SelectionRange.SortValues();
                    if (m_SelectionRange.IsPoint)
                        m_fPlayerMarker = m_SelectionRange.From;
                    OnPropertyChanged(SelectionRangePropertyName);
                    break;
                case DragMode.Track:
                    finishTrackMove();
                    break;
            }

            m_dragMode = DragMode.None;
            ReleaseMouseCapture();
            InvalidateVisual();
        }

        /// <summary>
        /// Puts the dragged track at its new start, in the row it was dropped on when that row
        /// has room.
        /// </summary>
        private void finishTrackMove()
        {
            Track track = m_movingTrack;
            double fNewStart = m_movingTrackObject.TrackStart;
            int nOldRow = TrackManager.GetRowOf(track);
            bool bChanged = false;

            // The track changes rows only when the target row has room at the new start. It is
            // deleted and inserted again, because rows hold their tracks.
            if (m_nMovingTrackRow != nOldRow && TrackManager.FitsInSwitchRow(track, fNewStart, m_nMovingTrackRow))
            {
                TrackManager.DeleteTrack(track);
                track.TrackStart = fNewStart;
                TrackManager.InsertTrack(track, m_nMovingTrackRow);
                bChanged = true;
            }
            else if (m_nMovingTrackRow == nOldRow)
            {
                // On the same row the manager decides whether the move applies and reports it. A
                // drop on a full row changes nothing.
                bChanged = TrackManager.MoveTrackToStartPosition(track, fNewStart);
            }

            m_movingTrack = null;
            m_movingTrackObject = null;
            m_nMovingTrackRow = -1;
            // Only a real change records an undo point and brings the selection, caches and
            // scrollbar in line.
            if (bChanged)
            {
                TrackManager.CreateUndoPoint();
                UpdateSelections();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Only a hover highlight is cleared here; during a drag the mouse capture keeps the
            // state.
            if (m_dragMode == DragMode.None && m_fHighlightedCutMarker >= 0)
            {
                m_fHighlightedCutMarker = -1;
                Cursor = null;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The wheel scrolls the view; with Ctrl it zooms.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (e.Delta > 0)
                    ZoomIn();
                else
                    ZoomOut();
            }
            else
            {
                // Each wheel step scrolls by a tenth of the span: turning up moves a view of
                // 10..20 to 9..19, and the left edge stops at 0.
                double fShift = (m_currentViewRange.To - m_currentViewRange.From) * (e.Delta > 0 ? -0.1 : 0.1);
                UpdateViewRange(m_currentViewRange.From + fShift, m_currentViewRange.To + fShift);
            }
            e.Handled = true;
        }

        #endregion

        private void TrackManager_CollectionChanged()
        {
            // Tracks that left the manager are removed from the selection.
            SelectedTracks.RemoveAll(t => !TrackManager.CreateTrackList().Contains(t));
            // The content end may have changed, so the scrollbar gets the current range again.
            ScrollbarRangeChanged?.Invoke(this, m_currentViewRange, GetMaxDuration());
            InvalidateVisual();
        }

        protected void OnPropertyChanged(string name)
        {
            // Raised without a check for an actual change, so listeners hear every call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
