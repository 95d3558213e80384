/*
 * Adjusts a playback loop range after the time span of a selection has been cut out of the tracks,
 * shortening or shifting the loop so it fits the timeline with that span removed.
 */
using System;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Classes.Editor
{
    public class RangeUtils
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Correct playbackloop range after a cut to fit into the modified tracks. 
        /// </summary>
        /// <param name="playbackloopRange">The playbackloop range.</param>
        /// <param name="selectionRange">The selection range.</param>
        public static EditableRange correctPlaybackLoopAfterCut(EditableRange playbackloopRange, EditableRange selectionRange)
        {
            // Loops that do not touch the selection, and any loop when the selection is only a
            // point, come back unchanged; a loop lying wholly inside the selection becomes 0..0.
            if ((playbackloopRange.To < selectionRange.From) || (playbackloopRange.From > selectionRange.To))
            {
                return playbackloopRange;
            }

            if (selectionRange.IsPoint)
            {
                return playbackloopRange;
            }

            if (selectionRange.Contains(playbackloopRange.From) && selectionRange.Contains(playbackloopRange.To))
            {
                return new EditableRange(0, 0, playbackloopRange.RestrictedToPoint);
            }

            double fPBDistance = playbackloopRange.GetDistanceAbs();
            double fSRDistance = selectionRange.GetDistanceAbs();

            // Otherwise the passed loop object is modified in place and returned. Example with
            // selection 4..6: loop 2..10 becomes 2..8, loop 2..5 becomes 2..4, and loop 5..10
            // becomes 4..8.
            if ((playbackloopRange.From <= selectionRange.From) && (playbackloopRange.To >= selectionRange.To))
            {
                playbackloopRange.To = playbackloopRange.From + fPBDistance - fSRDistance;
            }
            else if (playbackloopRange.From <= selectionRange.From)
            {
                playbackloopRange.To = selectionRange.From;
            }
            else
            {
                // range.To >= selectionRange.To
                playbackloopRange.From = selectionRange.From;
                playbackloopRange.To = playbackloopRange.To - fSRDistance;
            }

            return playbackloopRange;
        }

    }
}
