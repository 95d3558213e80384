/*
 * Keeps an audio timeline as rows of tracks, and edits it through insertion of silence, cutting at
 * markers, range deletion, fades and clipboard cut, copy and paste. AddTrack places a track via
 * findRowIndex and fitInRow in the lowest row where its time span overlaps nothing. InsertTrack
 * puts a track into a given row with no such check, which is how edits that take a track out and
 * rebuild it keep its pieces in the same row. CollectionChanged is raised by many edits so views
 * can redraw. Two undo stacks hold deep copies of the rows and copies of the cut-marker list.
 * Callers push states with CreateUndoPoint and CreateUndoPointCut, and Undo and Redo replace the
 * live collections with copies of the stored states.
 */
using MusicStudio.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Classes.Editor {
    public class TrackEditorManager {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        #region public methods

        public event CollectionChangedHandler CollectionChanged;
        public delegate void CollectionChangedHandler();

        /// <summary>
        /// One inner collection per row. Undo and Redo replace this field with a new object rather
        /// than changing it, so collections obtained earlier through GetRow can stop being the live
        /// rows.
        /// </summary>
        private ObservableCollection<ObservableCollection<Track>> m_rowList = new ObservableCollection<ObservableCollection<Track>>();
        /// <summary>
        /// Timeline positions used as cut markers. CutMarkers hands this list out and takes it in
        /// by reference, while the cut undo stack stores copies of it.
        /// </summary>
        private List<double> m_pCutMarkers = new List<double>(); 
        /// <summary>
        /// Row count built by the constructor, by ClearRows and by the empty undo state.
        /// optimizeRows can remove a row, so the live count can drop below this value.
        /// </summary>
        private int m_maxRowCount;
        private UndoStack<ObservableCollection<ObservableCollection<Track>>> m_UndoStack;
        private UndoStack<List<double>> m_UndoStackCutMarks;
        /// <summary>
        /// Scale and offset for the automatic fade-in start value in FadeSelection. The maximum
        /// also scales how far the automatic fade-out drops.
        /// </summary>
        private const double auto_fade_max_ = 1.0;
        private const double auto_fade_min_ = 0.0;

        /// <summary>
        /// Builds maxRow empty rows and seeds both undo stacks with an empty state matching an
        /// empty timeline. CollectionChanged is not raised here.
        /// </summary>
        public TrackEditorManager(int maxRow) {
            m_maxRowCount = maxRow;
            m_UndoStack = new UndoStack<ObservableCollection<ObservableCollection<Track>>>();
            m_UndoStackCutMarks = new UndoStack<List<double>>();
            Clipboard = new List<Track>();
            

            for (int i = 0; i < m_maxRowCount; i++) {
                m_rowList.Add(new ObservableCollection<Track>());
                
            }
            ClearUndoStack();
            ClearUndoStackCut();
        }


        /// <summary>
        /// Clears all rows
        /// </summary>
        public void ClearRows() {
            // Replaces the content with m_maxRowCount fresh empty rows, which also restores any
            // row removed by optimizeRows. It neither raises CollectionChanged nor touches the
            // undo stacks.
            m_rowList.Clear();
            for (int i = 0; i < m_maxRowCount; i++) {
                m_rowList.Add(new ObservableCollection<Track>());

            }
        }

        /// <summary>
        /// Add a track to one of the rowLists.
        /// The method searches the -not full- list for one that has space for the new track.
        /// </summary>
        /// <param name="newTrack">The new track</param>
        public int AddTrack(Track newTrack) {

            // Returns the index of the row used, or -1 after the max-row dialog has been shown.
            // Rows are scanned from 0, so the track goes to the lowest row that is empty or has no
            // overlapping track.
            int insertRowIndex = findRowIndex(newTrack);

            if (insertRowIndex >= 0) {
                ObservableCollection<Track> rowList = m_rowList[insertRowIndex];
                // A negative start is clamped to 0 before the track is stored in the row.
                if (newTrack.TrackStart < 0) {
                    newTrack.TrackStart = 0;
                }
                rowList.Add(newTrack);
                CollectionChanged();
            } else {
                MaxRowCountReachedDialog(newTrack.TrackStart);
            }
            return insertRowIndex;
        }


        /// <summary>
        /// Adds without any overlap check, so callers that reinsert pieces of a track they just
        /// removed keep those pieces in the original row. A negative row falls back to AddTrack's
        /// search.
        /// </summary>
        public void InsertTrack(Track newTrack, int insertRow) {


            if (insertRow < 0) {
                AddTrack(newTrack);
                return;
            }

            ObservableCollection<Track> coll = m_rowList[insertRow];
            if (newTrack.TrackStart < 0) {
                newTrack.TrackStart = 0;
            }
            coll.Add(newTrack);
            CollectionChanged();

        }


        /// <summary>
        /// Update a given track.
        /// </summary>
        /// <param name="track">The track that should be updated.</param>
        /// <param name="optimize">If true try to optimize the rows. Please note: This can be a slow operation.</param>
        public void UpdateTrack(Track track, bool optimize = false) {
            // The old row must be read before DeleteTrack, because afterwards GetRowOf returns -1
            // for this track.
            int nOldRow = GetRowOf(track);
            DeleteTrack(track);
            // AddTrack re-places the track in the first row with room, which can be a lower row
            // than before. If no row has room, the dialog has already been shown and the track
            // goes back to its old row, even where it now overlaps.
            int startingRow = AddTrack(track);
            if (startingRow < 0 && nOldRow >= 0) {
                InsertTrack(track, nOldRow);
            }
            // Optimization starts at the row the track landed in. It is skipped when the track was
            // only put back into its old row.
            if (optimize && startingRow >= 0) {
                optimizeRows(startingRow);
            }
        }


        /// <summary>
        /// Tracks in the row that start at or after the timestamp move right by the silence length.
        /// The selected track is taken out first and put back: cut at the timestamp when it lies
        /// strictly inside it, else moved like the others.
        /// </summary>
        public void InsertSilence(Track selectedTrack, double fTimestamp, double fSilenceDuration) {

            // The row is captured before DeleteTrack, so the selected track is out of the row
            // while its neighbours shift and is not moved twice by the loop.
            if (selectedTrack != null) {
                int nSelectedTrackRow = GetRowOf(selectedTrack);
                DeleteTrack(selectedTrack);

                foreach (Track checkTrack in m_rowList[nSelectedTrackRow]) {
                    if (checkTrack.TrackStart >= fTimestamp) {
                        checkTrack.TrackStart += fSilenceDuration;
                    }
                }
                // Only a timestamp strictly between the track's start and end hands it to CutAt.
                // With silence inserted at 10 s, a track starting exactly at 10 is shifted like
                // the others, and a track ending at 10 or earlier stays where it is.
                if (selectedTrack.TrackStart < fTimestamp && fTimestamp < selectedTrack.TrackEnd) {
                    var aftertrack = selectedTrack.CutAt(fTimestamp, fSilenceDuration);
                    InsertTrack(selectedTrack, nSelectedTrackRow);

                    // CutAt may return null, in which case only the left part goes back into the
                    // row.
                    if (aftertrack != null) {
                        InsertTrack(aftertrack, nSelectedTrackRow);
                    }
                } else {
                    if (selectedTrack.TrackStart >= fTimestamp) {
                        selectedTrack.TrackStart += fSilenceDuration;
                    }
                    InsertTrack(selectedTrack, nSelectedTrackRow);
                }

                
            } 
        }


        public void HandleTrackSpeedChanged(Track selectedTrack, double fOldSpeedFactor) {

            if (selectedTrack != null) {
                // Duration is read after HandleSpeedChanged and compared with the duration the
                // track would have at the old factor.
                selectedTrack.HandleSpeedChanged(fOldSpeedFactor);

                // The delta is positive when the track got longer and negative when it got
                // shorter. For example, 10 s becoming 12.5 s gives 2.5, and every later track in
                // the row moves 2.5 s right.
                double fOverlapDelta = selectedTrack.Duration - selectedTrack.getDurationForSpeedFactor(fOldSpeedFactor);

                int nSelectedTrackRow = GetRowOf(selectedTrack);
                double fSelectedTrackStart = selectedTrack.TrackStart;

                foreach (Track checkTrack in m_rowList[nSelectedTrackRow]) {
                    if (checkTrack != selectedTrack) {
                        // Only tracks that start strictly after the changed track move. The
                        // changed track keeps its own start.
                        if (checkTrack.TrackStart > fSelectedTrackStart) {
                            checkTrack.TrackStart += fOverlapDelta;
                        }
                    }
                }
                
            }
            
        }


        /// <summary>
        /// Delegates to DeleteSelection with bKeepSilentGap left at true, so the right part is not
        /// pulled left over the removed span.
        /// </summary>
        public void ReplaceWithSilence(Track selectedTrack, double fTimestamp, double fStartNewTrack) {
            if (selectedTrack != null) {
                DeleteSelection(selectedTrack, new Range(fTimestamp, fStartNewTrack));
            }
        }

        /// <summary>
        /// Cuts every track in every row at each marker that lies strictly inside it. The pieces go
        /// back into the row their track came from.
        /// </summary>
        public void TrackSplitter(List<double> cutMarkers) {
            for (int rows = 0; rows < m_rowList.Count; rows++) {
                ObservableCollection<Track> coll = m_rowList[rows];
                // The count is fixed before the loop and coll[0] is taken each time. Each original
                // track is therefore handled once, and pieces appended at the back are not taken
                // again.
                for (int row = coll.Count, i = 0; i < row; i++) {
                    Track checkTrack = coll[0];
                    coll.Remove(checkTrack);
                    // Cutting works on a clone, so the original track object is no longer in the
                    // row afterwards.
                    Track tt = (Track)checkTrack.Clone();

                    foreach (double fMarkerTime in cutMarkers) {
                        // Markers past the current piece are skipped here, and markers before it
                        // fail the inside test below. After a cut, tt is the piece returned by
                        // CutAt, so a track with two markers inside it goes through two cuts, the
                        // second on that returned piece.
                        if (tt.TrackEnd < fMarkerTime) {
                            continue;
                        }
                        if (tt.TrackStart < fMarkerTime && fMarkerTime < tt.TrackEnd) {

                            Track trackRight = tt.CutAt(fMarkerTime, 0);
                            coll.Add(tt);
                            if (trackRight != null) {
                                tt = trackRight;

                            } else {
                                tt = null;
                            }
                            continue;
                        }
                    }
                    if (tt != null) {
                    coll.Add(tt);
                    }

                }

                foreach (Track t in coll) {
                    t.TrackStart = 0;
                }
                
            }
        }


        /// <summary>
        /// Works like TrackSplitter, but when Guids is given only tracks whose Guid is listed are
        /// cut and all others stay unchanged. A null Guids cuts every track.
        /// </summary>
        public void TrackSplitterEx(List<double> cutMarkers, List<UInt64> Guids) {
            for (int rows = 0; rows < m_rowList.Count; rows++) {
                var coll = m_rowList[rows];
                // Results are gathered in res and appended once the row is drained, so the while
                // loop only ever sees original tracks. The row's new order is processing order,
                // with the pieces of one track next to each other.
                var res = new List<Track>();
                while (coll.Count > 0) {
                    Track checkTrack = coll[0];
                    coll.Remove(checkTrack);
                    if (Guids != null && !Guids.Contains(checkTrack.Guid)) {
                        res.Add(checkTrack);
                        continue;
                    }

                    Track tt = (Track)checkTrack.Clone();

                    foreach (double fMarkerTime in cutMarkers) {
                        // tt becomes null when CutAt returns nothing, and the remaining markers
                        // are then skipped for that track.
                        if (tt == null || tt.TrackEnd < fMarkerTime) {
                            continue;
                        }
                        if (tt.TrackStart < fMarkerTime && fMarkerTime < tt.TrackEnd) {
                            Track newTrack = tt.CutAt(fMarkerTime, 0);
                            res.Add(tt);
                            tt = newTrack;
                        }
                    }
                    if (tt != null) {
                        res.Add(tt);
                    }

                }

                foreach (Track track in res) {
                    coll.Add(track);
                }

            }
        }


        /// <summary>
        /// Fills the clipboard with clones of the selected tracks, trimmed to the selected range.
        /// The tracks on the timeline are not changed.
        /// </summary>
        public void HandleCopyTracksToClipboard(List<Track> selectedTracks, Range selectedRange) {

            if (selectedTracks == null) {
                return;
            }
            List<Track> copiedClipboard = new List<Track>();

            foreach (Track track in selectedTracks) {
                
                // make sure we work on a clone of original track
                Track cutTrack = (Track)track.Clone();
                // A point range copies each selected track whole.
                if (selectedRange.IsPoint) {
                    copiedClipboard.Add(cutTrack);
                } else {
                    // here the track has to be cut first
                    if (cutTrack.IsInside(selectedRange)) {

                        // Tracks for which IsInside is false are left out. Example: a track at 10
                        // s with source 0–20 and range 15–25 gives fStart 5 and a source of 5–15.
                        // A track at 18 s with the same range gives offset 3 and a source of 0–7,
                        // covering 18 s to 25 s.
                        double offset = 0;
                        double fStart = selectedRange.From - track.TrackStart;
                        if (fStart > 0) {
                            cutTrack.SourceStartTime = cutTrack.SourceStartTime + fStart;
                        } else {
                            offset += (fStart * -1);
                        }

                        double fEnd = cutTrack.SourceEndTime;
                        fEnd = cutTrack.SourceStartTime + (selectedRange.To - selectedRange.From) - offset;
                        // The source end is only ever pulled in, so a range running past the track
                        // keeps the track's own end.
                        if (fEnd <= cutTrack.SourceEndTime) {
                            cutTrack.SourceEndTime = fEnd;
                        }

                        copiedClipboard.Add(cutTrack);
                    }
                }
            }
            // The previous clipboard list is replaced, not merged.
            Clipboard = copiedClipboard;
            CollectionChanged();
        }


        /// <summary>
        /// Pastes clones of the clipboard into one row after a chosen point and shifts the later
        /// tracks of that row right by the pasted span. It returns false only when the clipboard is
        /// empty.
        /// </summary>
        public bool HandlePasteTracksFromClipboard(List<Track> selectedTracks, double fInsertTimestamp) {
            if (IsClipboardEmpty) {
                // nothing to do
                return false;
            }
            // first paste clipboard tracks after selected Tracks
            // and move rows right of selected tracks to the right
            double fPasteTimestamp = -1;
            int nPasteRow = -1;
            // First choice: the row of the first selected track, pasting after the latest end
            // among the selected tracks in that same row.
            if (selectedTracks != null && selectedTracks.Count > 0) {
                // find row where to insert
                nPasteRow = GetRowOf(selectedTracks[0]);
                if (nPasteRow >= 0) {
                    foreach (Track track in selectedTracks) {
                        if (GetRowOf(track) == nPasteRow) {
                            fPasteTimestamp = Math.Max(fPasteTimestamp, track.TrackEnd);
                        }
                    }
                }
            }

            // Second choice: row 0 at fInsertTimestamp, pushed to the end of any row-0 track that
            // straddles it so the paste does not land inside a track.
            if (nPasteRow < 0 || fPasteTimestamp < 0) {
                if (fInsertTimestamp >= 0) {
                    nPasteRow = 0;
                    fPasteTimestamp = fInsertTimestamp;
                    foreach (Track track in GetRow(0)) {
                        if (track.TrackStart < fPasteTimestamp && track.TrackEnd > fPasteTimestamp) {
                            fPasteTimestamp = track.TrackEnd;
                        }
                    }
                }
            }

            // Last choice: row 0 after the latest track end in it, or at 0 when that row is empty.
            if (nPasteRow < 0 || fPasteTimestamp < 0) {
                nPasteRow = 0;
                fPasteTimestamp = 0;
                foreach (Track track in GetRow(0)) {
                    fPasteTimestamp = Math.Max(fPasteTimestamp, track.TrackEnd);
                }
            }

            // Layout example: with paste point P, gap d equal to TrackDistance and clip durations
            // 4 and 6, fPasteTimestamp becomes P+d. The first clip then starts at P+2d and the
            // second at P+4+3d, and fAccumulatedDuration ends at 10+2d.
            fPasteTimestamp += TrackConstants.TrackDistance;
            List<Track> copyTrackList = CloneClipboard();
            double fAccumulatedDuration = 0;
            foreach (Track track in copyTrackList) {
                //this track comes after the new tracks
                track.TrackStart = fPasteTimestamp + fAccumulatedDuration + TrackConstants.TrackDistance;
                fAccumulatedDuration = fAccumulatedDuration + track.Duration + TrackConstants.TrackDistance;
            }

            // move all tracks right of paste tracks
            ObservableCollection<Track> selectedRowList = GetRow(nPasteRow);
            foreach (Track track1 in selectedRowList) {
                // Tracks ending at or after the gap-adjusted paste point move by the whole pasted
                // span. A track straddling that point moves whole and is not split.
                if (track1.TrackEnd >= fPasteTimestamp) {
                    track1.TrackStart = track1.TrackStart + fAccumulatedDuration;
                }
            }

            // The laid-out tracks are cloned once more on insert, and InsertTrack adds them
            // without an overlap check.
            foreach (Track track in copyTrackList) {
                Track newTrack = (Track)track.Clone();
                InsertTrack(newTrack, nPasteRow);
            }
            return true;
        }

        /// <summary>
        /// Returns false when the start is unchanged within Utils.IsDoubleEqual, or when no row has
        /// room. The new position is tested on a clone, so the live track only changes once a place
        /// has been found.
        /// </summary>
        public bool MoveTrackToStartPosition(Track track, double fNewStartPosition) {
            if (Utils.IsDoubleEqual(track.TrackStart, fNewStartPosition) == true) {
                return false;
            }
            Track trackTemp = (Track)track.Clone();
            trackTemp.TrackStart = fNewStartPosition;
            // If the new position clashes with nothing else in its own row, the track object moves
            // in place.
            if (FitsInRow(track, trackTemp)) {
                track.TrackStart = fNewStartPosition;
            } else {
                // Otherwise the clone goes to the first row with room and the original is deleted,
                // so the timeline then holds the clone, not the object that was passed in.
                int nRowIndex = AddTrack(trackTemp);
                if (nRowIndex < 0) {
                    return false;
                }
                DeleteTrack(track);
            }
            return true;
        }

        /// <summary>
        /// HandleSplitTracksInRow
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="selectedTrack"></param>
        /// <param name="selectedRange"></param>
        /// <param name="tracksToReplace"></param>
        /// <param name="trackPartsBeforeSplits"></param>
        /// <param name="trackPartsBetweenSplits"></param>
        /// <param name="trackPartsAfterSplits"></param>
        private void HandleSplitTracksInRow(List<Track> selectedTracks, Range selectedRange, int nRow, ref List<Track> tracksToReplace, ref List<Track> trackPartsBeforeSplits, ref List<Track> trackPartsBetweenSplits, ref List<Track> trackPartsAfterSplits) {

            // Sorts the selected tracks that lie in row nRow into the ref lists, by how the range
            // meets each track, using TrackDistance as a margin at both ends. The caller clears
            // the lists per row. A point range or an empty selection adds nothing.
            if (selectedTracks == null ||
                selectedTracks.Count == 0) {
                return;
            }

            if (selectedRange.IsPoint) {
                return;
            }

            foreach (Track track in selectedTracks) {
                if (GetRowOf(track) != nRow) {
                    continue;
                }

                // A track whose overlap with the range is no wider than the TrackDistance margin
                // counts as untouched.
                if (track.TrackStart + TrackConstants.TrackDistance >= selectedRange.To) {
                    // this track starts after to the right of the selection
                    continue;
                }
                if (track.TrackEnd - TrackConstants.TrackDistance <= selectedRange.From) {
                    // this track starts before to the left of the selection
                    continue;
                }

                // Range strictly inside the track gives three pieces. Example: a track at 10 s
                // with source start 0 and range 13–16 gives offsets 3 and 6. Before keeps the
                // source up to 3, between takes source 3–6 placed at 13, and after takes the
                // source from 6 placed at 16.
                if (selectedRange.To < track.TrackEnd - TrackConstants.TrackDistance && selectedRange.From > track.TrackStart + TrackConstants.TrackDistance) {
                    // here the track has to be split
                    tracksToReplace.Add(track);

                    // get the length of the new track parts
                    double rangeStartOffset = selectedRange.From - track.TrackStart;
                    double rangeEndOffset = selectedRange.To - track.TrackStart;

                    //create the track part before the two splits
                    Track beforeSplit = (Track)track.Clone();
                    beforeSplit.SourceEndTime = track.SourceStartTime + rangeStartOffset;

                    //create the track part between the two splits
                    Track between = (Track)track.Clone();
                    between.SourceStartTime = track.SourceStartTime + rangeStartOffset;
                    between.SourceEndTime = track.SourceStartTime + rangeEndOffset;
                    between.TrackStart = track.TrackStart + rangeStartOffset;

                    //create the track part after the two splits
                    Track afterSplit = (Track)track.Clone();
                    afterSplit.SourceStartTime = track.SourceStartTime + rangeEndOffset;
                    afterSplit.TrackStart = track.TrackStart + rangeEndOffset;

                    trackPartsBeforeSplits.Add(beforeSplit);
                    trackPartsBetweenSplits.Add(between);
                    trackPartsAfterSplits.Add(afterSplit);
                }
                else if (selectedRange.To > track.TrackEnd - TrackConstants.TrackDistance && selectedRange.From < track.TrackStart + TrackConstants.TrackDistance) {
                    // the track is full inside range

                    // here the track has to be split
                    tracksToReplace.Add(track);
                    // Range covers the whole track, margin included: the whole clone goes to the
                    // between list and nothing stays behind in the row.
                    Track between = (Track)track.Clone();
                    trackPartsBetweenSplits.Add(between);
                }
                else if (selectedRange.To > track.TrackEnd - TrackConstants.TrackDistance) {
                    // here the track has to be split
                    tracksToReplace.Add(track);

                    // get the length of the new track parts
                    double rangeStartOffset = selectedRange.From - track.TrackStart;

                    //create the track part before the split
                    Track beforeSplit = (Track)track.Clone();
                    // Range runs past the track's end: the part from the range start onward is
                    // taken, and the head keeps its old start.
                    beforeSplit.SourceEndTime = track.SourceStartTime + rangeStartOffset;

                    //create the track part after the split
                    Track between = (Track)track.Clone();
                    between.SourceStartTime = track.SourceStartTime + rangeStartOffset;
                    between.TrackStart = track.TrackStart + rangeStartOffset;

                    trackPartsBeforeSplits.Add(beforeSplit);
                    trackPartsBetweenSplits.Add(between);
                } else if (selectedRange.From < track.TrackStart + TrackConstants.TrackDistance) {
                    // here the track has to be split
                    tracksToReplace.Add(track);

                    // get the length of the new track parts
                    double rangeEndOffset = selectedRange.To - track.TrackStart;

                    //create the track part before the split
                    Track between = (Track)track.Clone();
                    // Range starts before the track: the head up to the range end is taken and
                    // keeps the track's start, while the tail is placed where the range ends.
                    between.SourceEndTime = track.SourceStartTime + rangeEndOffset;

                    //create the track part after the split
                    Track afterSplit = (Track)track.Clone();
                    afterSplit.SourceStartTime = track.SourceStartTime + rangeEndOffset;
                    afterSplit.TrackStart = track.TrackStart + rangeEndOffset;

                    trackPartsBetweenSplits.Add(between);
                    trackPartsAfterSplits.Add(afterSplit);
                }
            }
        }

        /// <summary>
        /// Deletes the selected tracks whole and makes exactly those that were found in a row the
        /// new clipboard. The clipboard is replaced even when nothing was deleted.
        /// </summary>
        private void HandleDeleteTracksToClipboard(List<Track> selectedTracks) {
            List<Track> deletedClipboard = new List<Track>();

            if (selectedTracks != null && selectedTracks.Count > 0) {
                foreach (Track track in selectedTracks) {
                    if (DeleteTrack(track)) {
                        deletedClipboard.Add(track);
                    }
                }
            }
            Clipboard = deletedClipboard;
            CollectionChanged();
        }

        /// <summary>
        /// For a real range, cuts the selected tracks row by row. The originals leave the row, the
        /// pieces outside the range return to the same row at their old timeline positions, and the
        /// pieces inside the range go to the clipboard, so a gap is left and nothing shifts.
        /// </summary>
        public void HandleCutTracksToClipboard(List<Track> selectedTracks, Range selectedRange) {

            // the selectedRange cannot be an area!
            if (selectedRange.IsPoint) {
                HandleDeleteTracksToClipboard(selectedTracks);
                return;
            }

            // clear the clipboard first
            ClearClipboard();

            List<Track> tracksToReplace = new List<Track>();
            List<Track> trackPartsBeforeSplit = new List<Track>();
            List<Track> trackPartsBetweenSplits = new List<Track>();
            List<Track> trackPartsAfterSplit = new List<Track>();


            // Working row by row keeps each piece in the row its track came from, since
            // InsertTrack needs the row index.
            for (int nRow = 0; nRow < GetRowCount(); nRow++) {
                // first check all tracks of the row to split them and put the split sound to the clipboard
                // this to work on the dedicated row
                tracksToReplace.Clear();
                trackPartsBeforeSplit.Clear();
                trackPartsBetweenSplits.Clear();
                trackPartsAfterSplit.Clear();

                HandleSplitTracksInRow(selectedTracks, selectedRange, nRow, ref tracksToReplace, ref trackPartsBeforeSplit, ref trackPartsBetweenSplits, ref trackPartsAfterSplit);

                foreach (Track track in tracksToReplace) {
                    DeleteTrack(track);
                }
                foreach (Track track in trackPartsBeforeSplit) {
                    InsertTrack(track, nRow);
                }
                foreach (Track track in trackPartsBetweenSplits) {
                    Clipboard.Add(track);
                }
                foreach (Track track in trackPartsAfterSplit) {
                    InsertTrack(track, nRow);
                }
            }
            CollectionChanged();
        }


        /// <summary>
        /// Returns the track with the greatest end, the earlier one on ties, or null for an empty
        /// list.
        /// </summary>
        private Track findLastSelectedTrack(List<Track> selectedTracks) {
            Track retValue = null;
            foreach (Track track in selectedTracks) {
                if (retValue == null) {
                    retValue = track;
                    continue;
                }
                if (retValue.TrackEnd < track.TrackEnd) {
                    retValue = track;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Replaces the selected track on the timeline with only its part inside the range and
        /// returns that part in a list. The list is empty when that part has no positive duration.
        /// </summary>
        public List<Track> CopySelectionDeleteRest(Track selectedTrack, Range selectedRangeIn, bool bChangeGivenTrack = true) {
            List<Track> retValueList = new List<Track>();

            Track rightTrack = null;
            if (selectedTrack != null) {
                int nSelectedTrackRow = GetRowOf(selectedTrack);
                DeleteTrack(selectedTrack);


                rightTrack = (Track)selectedTrack.Clone();
                // The range is clipped to the track. Example: a track at 10 s ending at 20 s with
                // source start 2, and range 12–30, gives the window 12–20. The clone's source then
                // starts at 4 and ends at 12.
                double fNewRangeFrom = Math.Max(selectedRangeIn.From, rightTrack.TrackStart);
                double fNewRangeTo = Math.Min(selectedRangeIn.To, rightTrack.TrackEnd);

                rightTrack.SourceStartTime = selectedTrack.SourceStartTime + fNewRangeFrom - selectedTrack.TrackStart;
                rightTrack.SourceEndTime = rightTrack.SourceStartTime + fNewRangeTo - fNewRangeFrom;

                // change selected track, set SourceEndTime to missing area
                if (bChangeGivenTrack) {
                    // The given track object is trimmed to end where the kept part begins, but
                    // this method does not put it back into any row.
                    selectedTrack.SourceEndTime = rightTrack.SourceStartTime;
                }
                // The kept part is placed at the range start as given, not at the clipped start.
                rightTrack.TrackStart = selectedRangeIn.From;

                if (rightTrack.Duration <= 0) {
                    return retValueList;
                }

                // Goes into the selected track's old row without an overlap check.
                InsertTrack(rightTrack, nSelectedTrackRow);
            }
            retValueList.Add(rightTrack);
            CollectionChanged();
            return retValueList;
        }

        public bool IsClipboardEmpty {
            get {
                return (Clipboard == null || Clipboard.Count == 0);
            }
        }
        public void ClearClipboard() {
            Clipboard = new List<Track>();
        }


        /// <summary>
        /// Stores the caller's list itself, so later changes to that list show up in the clipboard
        /// until a cut, a copy or ClearClipboard replaces it.
        /// </summary>
        public void PutTracksToClipboard(List<Track> tracks) {
            Clipboard = tracks;
        }

        #endregion



        #region private methods

        private List<Track> Clipboard { get; set; }

        /// <summary>
        /// Paste works on clones, so the same clipboard can be pasted several times without the
        /// pasted tracks sharing objects with it.
        /// </summary>
        private List<Track> CloneClipboard() {
            List<Track> clone = new List<Track>();
            if (Clipboard != null) {
                foreach (Track track in Clipboard) {
                    clone.Add((Track)track.Clone());
                }
            }
            return clone;
        }

        /// <summary>
        /// Removes the track from every row that contains it and reports whether any row held it.
        /// CollectionChanged is raised even when nothing was removed.
        /// </summary>
        public bool DeleteTrack(Track track) {
            bool bDeleted = false;

            if (track == null) {
                return false;
            }
            for (int rows = 0; rows < m_rowList.Count; rows++) {
                ObservableCollection<Track> coll = m_rowList[rows];
                if (coll.Contains(track)) {
                    coll.Remove(track);
                    bDeleted = true;
                }
            }
            CollectionChanged();
            return bDeleted;
        }


        /// <summary>
        /// Single-track form. It does nothing when the track is in no row.
        /// </summary>
        public void DeleteSelection(Track track, Range range, bool bKeepSilentGap = true) {
            List<Track> tracks = new List<Track>();
            tracks.Add(track);
            List<int> rows = new List<int>();
            int nRow = GetRowOf(track);
            
            if (nRow < 0) {
                return;
            }
            rows.Add(nRow);
            DeleteSelection(tracks, range, rows, bKeepSilentGap);
        }



        /// <summary>
        /// Removes the range from each selected track in the selected rows. It returns false only
        /// for null or empty inputs, and it sorts the caller's selectedTracks list in place by
        /// start time.
        /// </summary>
        public bool DeleteSelection(List<Track> selectedTracks, Range selectedRange, List<int> selectedRows, bool bKeepSilentGap = true) {
            if (selectedTracks == null) {
                return false;
            }
            if (selectedTracks.Count <= 0) {
                return false;
            }
            if (selectedRows.Count <= 0) {
                return false;
            }

            double fDuration = selectedRange.To - selectedRange.From;
            selectedTracks.Sort(delegate (Track track1, Track track2) {
                if (track1.TrackStart == track2.TrackStart)
                    return 0;
                if (track1.TrackStart < track2.TrackStart)
                    return -1;
                else
                    return 1;
            });

            foreach (int nRow in selectedRows) {
                foreach (Track track in selectedTracks) {
                    if (GetRowOf(track) == nRow) {
                        DeleteTrack(track);
                        // A track the range fully covers matches neither branch below and so stays
                        // deleted.
                        Track leftTrack = track;
                        Track rightTrack = (Track)leftTrack.Clone();

                        // Offset of the range start into the track. A positive value means the
                        // range begins after the track's start.
                        double fNewRangeFrom = selectedRange.From - leftTrack.TrackStart;

                        // Range begins inside the track, so left keeps the head. Example: a track
                        // at 10 s with source 0–20 and range 14–17 gives left a source of 0–4. The
                        // right clone gets its source from 7 and is placed 3 s after left's end
                        // with bKeepSilentGap, or directly at left's end otherwise.
                        if (fNewRangeFrom > 0) {
                            leftTrack.SourceEndTime = leftTrack.SourceStartTime + fNewRangeFrom;
                            if (bKeepSilentGap) {
                                rightTrack.TrackStart = leftTrack.TrackEnd + fDuration;
                            } else {
                                rightTrack.TrackStart = leftTrack.TrackEnd;
                            }

                            rightTrack.SourceStartTime = leftTrack.SourceEndTime + fDuration;
                            // Pieces whose Duration is not positive are dropped, for example the
                            // right piece when the range runs past the track's end.
                            if (leftTrack.Duration > 0) {
                                InsertTrack(leftTrack, nRow);
                            }
                            if (rightTrack.Duration > 0) {
                                InsertTrack(rightTrack, nRow);
                            }
                        } else if (selectedRange.To < leftTrack.TrackEnd) {
                            // Range begins at or before the track and ends inside it. leftTrack is
                            // trimmed to the range end only to find the cut point; it is not
                            // reinserted, and the right clone carries on from that point.
                            leftTrack.SourceEndTime = leftTrack.SourceStartTime + (selectedRange.To - leftTrack.TrackStart);

                            // With bKeepSilentGap the remainder stays at the cut point. Otherwise
                            // it moves left to the range start.
                            rightTrack.TrackStart = bKeepSilentGap ? leftTrack.TrackEnd : selectedRange.From;
                            rightTrack.SourceStartTime = leftTrack.SourceEndTime;

                            if (rightTrack.Duration > 0) {
                                InsertTrack(rightTrack, nRow);
                            }
                        }
                    }
                }
            }
            CollectionChanged();

            return true;
        }


        /// <summary>
        /// With no volumes given, builds automatic fades from how the range meets the track's
        /// edges. Otherwise it adds a single fade over the whole range, from startVolume to
        /// endVolume.
        /// </summary>
        public void FadeSelection(Track track, Range selectedRange, double startVolume = -1, double endVolume = -1) {
            if (track == null) {
                return;
            }

            if (startVolume < 0 && endVolume < 0) {
                // Fade-in when the range holds the track's start and ends inside the track.
                // Example: range 10–14 and track start 12 give a 2 s fade from the source start,
                // beginning at 0.5 of full volume.
                if (selectedRange.Contains(track.TrackStart) && selectedRange.To <= track.TrackEnd) {
                    var fadeInModifier = new TrackModifierFade();
                    fadeInModifier.Timestamp = track.SourceStartTime;
                    fadeInModifier.Duration = selectedRange.To - track.TrackStart;
                    fadeInModifier.StartValue = (((track.TrackStart - selectedRange.From) / (selectedRange.To - selectedRange.From)) * auto_fade_max_) + auto_fade_min_;
                    fadeInModifier.EndValue = 1;
                    track.TrackModifier.Add(fadeInModifier);
                }

                // Fade-out when the range holds the track's end and the track starts at or before
                // the range start. Example: range 20–24 and track end 22 give Duration 2.05 and
                // EndValue 1 − 2.05/4 = 0.4875.
                if (selectedRange.Contains(track.TrackEnd) && track.TrackStart <= selectedRange.From) {
                    var fadeOutModifier = new TrackModifierFade();
                    fadeOutModifier.Timestamp = track.SourceStartTime + (selectedRange.From - track.TrackStart);
                    fadeOutModifier.Duration = track.TrackEnd - selectedRange.From + 0.05;
                    fadeOutModifier.StartValue = 1;
                    fadeOutModifier.EndValue = ((fadeOutModifier.Duration / (selectedRange.To - selectedRange.From)) * auto_fade_max_ * (-1)) + 1;
                    track.TrackModifier.Add(fadeOutModifier);
                }
            } else {
                var fadeOutModifier = new TrackModifierFade();
                // The timestamp is in source time: the range start shifted by the track's offset
                // on the timeline.
                fadeOutModifier.Timestamp = track.SourceStartTime + (selectedRange.From - track.TrackStart);
                fadeOutModifier.Duration = selectedRange.To - selectedRange.From;
                fadeOutModifier.StartValue = startVolume;
                fadeOutModifier.EndValue = endVolume;
                track.TrackModifier.Add(fadeOutModifier);
            }
            
        }

        /// <summary>
        /// Repacks rows from startingRow. The tracks of each following row are pulled out and
        /// re-placed through UpdateTrack, which puts each into the lowest row with room, so tracks
        /// can move up. An empty row is removed and the pass ends there.
        /// </summary>
        private void optimizeRows(int startingRow) {

            for (int i = startingRow; i < m_rowList.Count; i++) {
                ObservableCollection<Track> actColl = m_rowList[i];
                if (actColl.Count == 0) {
                    //if the row is empty the row should be deleted
                    m_rowList.Remove(actColl);
                    return;

                } else {
                    if (i + 1 < m_rowList.Count) {
                        ObservableCollection<Track> coll = m_rowList[i + 1];
                        // put the track collection to optimize to another collection to iterate over
                        ObservableCollection<Track> collCopy = new ObservableCollection<Track>(coll);
                        coll.Clear();
                        // update each track of the row
                        foreach (Track tr in collCopy) {
                            // UpdateTrack runs without optimize here, so there is no recursion.
                            // Its DeleteTrack finds nothing because the row was just cleared.
                            UpdateTrack(tr);
                        }
                    }
                }
            }
        }

        public int GetRowCount() {
            return m_rowList.Count;
        }

        /// <summary>
        /// An out-of-range index yields a new empty collection that belongs to no row, so adding to
        /// it changes nothing.
        /// </summary>
        public ObservableCollection<Track> GetRow(int index) {
            if (index < 0 || index >= m_rowList.Count) {
                return new ObservableCollection<Track>();
            }
            return m_rowList[index];
        }

        public bool HasTracks() {
            for (int rows = 0; rows < m_rowList.Count; rows++) {
                if (m_rowList[rows].Count > 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a list with all tracks
        /// </summary>
        /// <returns>The list of represented tracks</returns>
        public List<Track> CreateTrackList(bool bCloneTracks = false) {
            // Tracks are listed row by row, in each row's stored order. With bCloneTracks the
            // caller gets clones and can change them without touching the timeline.
            List<Track> trackList = new List<Track>();
            for (int rows = 0; rows < m_rowList.Count; rows++) {
                ObservableCollection<Track> coll = m_rowList[rows];

                for (int j = 0; j < coll.Count; j++) {
                    if (bCloneTracks) {
                        trackList.Add((Track)coll[j].Clone());
                    } else {
                        trackList.Add(coll[j]);
                    }
                }
            }
            return trackList;
        }

        public Peru.Uri GetFileTagSourceUri() {
            
            // Yields a Uri only when the whole timeline holds exactly one track. For example, two
            // rows with one track each, or one row with two tracks, yield null.
            Peru.Uri trackForFileTag = null;
            for (int rows = 0; rows < m_rowList.Count; rows++) {
                ObservableCollection<Track> coll = m_rowList[rows];
                if (coll.Count > 0) {
                    if (trackForFileTag != null || coll.Count > 1) {
                        trackForFileTag = null;
                        break;
                    }
                    trackForFileTag = coll[0].Uri;
                }
            }
            return trackForFileTag;
        }


        public int TrackCount() {
            int ret = 0;
            for (int i = 0; i < m_rowList.Count; i++) {
                ret = ret + m_rowList[i].Count;
            }
            return ret;
        }

        /// <summary>
        /// gets the row of the given track
        /// </summary>
        /// <param name="track">the track that should be found</param>
        /// <returns>the index of the row or -1 if not found</returns>
        public int GetRowOf(Track track) {
            // The first row whose Contains matches wins.
            for (int i = 0; i < m_rowList.Count; i++) {
                if (m_rowList[i].Contains(track)) {
                    return i;
                }
            }
            return -1;
        }

        public bool FitsInRow(Track sourceTrack, Track track)
        {
            // Tells whether the candidate placement track would clash with any track in
            // sourceTrack's row other than sourceTrack itself. It returns false when sourceTrack
            // is in no row.
            int nRowIndex = GetRowOf(sourceTrack);
            if (nRowIndex < 0)
            {
                return false;
            }
            ObservableCollection<Track> trackRow = m_rowList[nRowIndex];

            for (int i = 0; i < trackRow.Count; i++)
            {
                Track checkTrack = trackRow[i];
                if (checkTrack == sourceTrack)
                {
                    continue;
                }
                if (CheckTrackOverlapes(checkTrack, track))
                {
                    return false;
                }
            }
            return true;
        }

        public bool FitsInSwitchRow(Track sourceTrack, double fNewStart, int switchRowIndex)
        {
            // Same test against a chosen row, using sourceTrack's Duration from fNewStart. A
            // negative index gives false, and the index must be below GetRowCount().
            if (switchRowIndex < 0)
            {
                return false;
            }

            ObservableCollection<Track> trackRow = m_rowList[switchRowIndex];

            for (int i = 0; i < trackRow.Count; i++)
            {
                Track checkTrack = trackRow[i];
                if (checkTrack == sourceTrack)
                {
                    continue;
                }
                if (CheckRangesOverlap(checkTrack.TrackStart, checkTrack.TrackEnd, fNewStart, fNewStart+sourceTrack.Duration))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region private helpers
        /// <summary>
        /// An empty row is taken at once. Otherwise the first row where the track clashes with
        /// nothing is used, and -1 means every row is occupied at that time span.
        /// </summary>
        private int findRowIndex(Track track) {
            for (int i = 0; i < m_rowList.Count; i++) {
                ObservableCollection<Track> trackRow = m_rowList[i];

                if (trackRow.Count == 0) {
                    return i;
                }
                if (fitInRow(track, trackRow)) {
                    return i;
                }
            }
            return -1;
        }

        private bool fitInRow(Track track, ObservableCollection<Track> trackList) {
            for (int i = 0; i < trackList.Count; i++) {
                Track checkTrack = trackList[i];
                if (CheckTrackOverlapes(checkTrack, track)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Half-open test: ranges that only touch don't overlap, so 0–5 and 5–8 can share a row. A
        /// zero-length range at 3 does overlap 0–5.
        /// </summary>
        public bool CheckRangesOverlap(double fStart1, double fEnd1, double fStart2, double fEnd2) {
            if (fStart1 <= fStart2 && fEnd1 > fStart2) {
                return true;
            }
            if (fStart2 <= fStart1 && fEnd2 > fStart1) {
                return true;
            }
            return false;
        }

        public bool CheckTrackOverlapes(Track track1, Track track2) {
            double fStart1 = track1.TrackStart;
            double fEnd1 = track1.TrackEnd;
            double fStart2 = track2.TrackStart;
            double fEnd2 = track2.TrackEnd;
            return CheckRangesOverlap(fStart1, fEnd1, fStart2, fEnd2);
        }

        public void MaxRowCountReachedDialog(double timestamp) {
            // Shows the max-row message with the timestamp as hours, minutes and seconds. Example:
            // 3725.456 rounds to 3725.46, which gives 5 s, 2 min and 1 h and is shown as 01:02:05,
            // with the fraction dropped.
            var time = Math.Round(timestamp, 2);
            var hr = 0;
            var min = 0;
            var sec = 0;

            sec = (int)(time % 60);
            var tmp = time / 60;
            min = (int)(tmp % 60);
            tmp = tmp / 60;
            hr = (int)(tmp);

            TimeSpan ts = new TimeSpan(hr, min, sec);

            // Localized texts with English fallbacks. %TIMESTAMP% in the message is replaced by
            // the formatted time.
            string title = Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.OverMaxRow.Caption", "Could not add file");
            string text = Ash_Lang2.Interop.Lang._("MusicStudio.EditTracksPage.OverMaxRow.Message", "The maximum number of rows has been reached. Could not be added your file on %TIMESTAMP%");

            text = text.Replace("%TIMESTAMP%", string.Format("{0}", ts));

            MusicStudioMessagebox.ShowMessage(AppInfo.MainWindow, title, text, false);
        }

        #endregion

        #region Undo/Redo
        /// <summary>
        /// Clears the undo stack
        /// </summary>
        /// <param name="bAddEmptyEntry">Add an initial, empty state to the stack</param>
        internal void ClearUndoStack(bool bAddEmptyEntry = true) {
            // The initial state has m_maxRowCount empty rows, matching a freshly built timeline.
            m_UndoStack.Clear();
            if (bAddEmptyEntry) {
                // Add initial state to stack.
                ObservableCollection<ObservableCollection<Track>> emptyRowList = new ObservableCollection<ObservableCollection<Track>>();
                for (int i = 0; i < m_maxRowCount; i++) {
                    emptyRowList.Add(new ObservableCollection<Track>());
                }
                m_UndoStack.PushState(emptyRowList);
            }
        }


        /// <summary>
        /// Copy the given rowlist
        /// </summary>
        /// <param name="rowList">the row list to be cloned</param>
        /// <returns>a cloned row list</returns>
        private ObservableCollection<ObservableCollection<Track>> copyRowList(ObservableCollection<ObservableCollection<Track>> rowList) {

            // Deep copy: every track is cloned, so snapshots don't share track objects with the
            // live rows.
            ObservableCollection<ObservableCollection<Track>> copyList = new ObservableCollection<ObservableCollection<Track>>();
            for (int i = 0; i < rowList.Count; i++) {
                ObservableCollection<Track> newTrackRow = new ObservableCollection<Track>();
                copyList.Add(newTrackRow);
                foreach (Track track in rowList[i]) {
                    newTrackRow.Add((Track)track.Clone());
                }
            }
            return copyList;

        }
        

        /// <summary>
        /// Appends each saved row's tracks to the live row at the same index without clearing it
        /// first. The saved list must not have more rows than the live one. No event is raised and
        /// no undo point is made.
        /// </summary>
        public void LoadManagerRowListFromSavedProject(ObservableCollection<ObservableCollection<Track>> rowList) {
            for (int i = 0; i < rowList.Count; i++) {
                foreach (Track track in rowList[i]) {
                    m_rowList[i].Add(track);
                }
            }

        }

        public void ClearTrackCaches() {
            for (int rows = 0; rows < m_rowList.Count; rows++) {
                ObservableCollection<Track> coll = m_rowList[rows];

                for (int i = 0; i < coll.Count; i++) {
                    coll[i].clearDrawingCache();
                }
            }
        }

        public void CreateUndoPoint() {
            ClearTrackCaches();
            // Track drawing caches are cleared first, then a deep copy of the current rows is
            // pushed.
            m_UndoStack.PushState(copyRowList(m_rowList));
        }

        public void Undo() {
            var state = m_UndoStack.Undo();
            if (state != null) {
                // The live rows become a fresh copy of the state, so later edits do not alter the
                // stored snapshot. Collections handed out earlier by GetRow are no longer the live
                // rows.
                m_rowList = copyRowList(state);
            }
            ClearTrackCaches();
            CollectionChanged();
        }

        public void Redo() {
            var state = m_UndoStack.Redo();
            if (state != null) {
                // Same as Undo: the restored rows are a copy, and caches are cleared afterwards.
                m_rowList = copyRowList(state);
            }
            ClearTrackCaches();
            CollectionChanged();
        }


        public bool CanDoRedo {
            get {
                return m_UndoStack.CanDoRedo;
            }
        }

        public bool CanDoUndo {
            get {
                return m_UndoStack.CanDoUndo;
            }
        }
        #endregion



        #region UndoCut


        /// <summary>
        /// Clears the undo stack
        /// </summary>
        /// <param name="bAddEmptyEntry">Add an initial, empty state to the stack</param>
        internal void ClearUndoStackCut(bool bAddEmptyEntry = true) {
            m_UndoStackCutMarks.Clear();
            if (bAddEmptyEntry) {
                // Add initial state to stack.
                m_UndoStackCutMarks.PushState(new List<double>());
            }
        }

        /// <summary>
        /// Get and set pass the list by reference; CreateUndoPointCut stores a copy instead.
        /// </summary>
        public List<double> CutMarkers {
            get { return m_pCutMarkers; }
            set { m_pCutMarkers = value; }
        }

        public void CreateUndoPointCut() {
            // The snapshot is a copy, so later changes to CutMarkers don't alter it.
            m_UndoStackCutMarks.PushState(new List<double>(m_pCutMarkers));
        }

        public void UndoCut() {
            var state = m_UndoStackCutMarks.Undo();
            if (state != null) {
                // Restores a copy of the state, so the stack entry stays untouched. A list taken
                // earlier from CutMarkers is no longer the live one.
                m_pCutMarkers = new List<double>(state);
            }
            CollectionChanged();
        }

        public void RedoCut() {
            var state = m_UndoStackCutMarks.Redo();
            if (state != null) {
                m_pCutMarkers = new List<double>(state);
            }
            CollectionChanged();
        }


        public bool CanDoRedoCut {
            get {
                return m_UndoStackCutMarks.CanDoRedo;
            }
        }

        public bool CanDoUndoCut {
            get {
                return m_UndoStackCutMarks.CanDoUndo;
            }
        }

        #endregion
    }
}
