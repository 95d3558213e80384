/*
 * Holds shared numeric settings for the track editor: the amplitude sampling interval, panel and
 * row heights, track spacing, cut-marker distances, icon size and snap distance.
 */
namespace MusicStudio.Classes.Editor
{

    class TrackConstants
    {
        /// <summary>
        /// Instances carry nothing; all values are static and read-only.
        /// </summary>
        public TrackConstants()
        {

        }

        // equivalent to 10 ms interval time
        public static readonly double TrackValueInterval = 0.01;
        public static readonly double HeaderPanelHeight = 40;
        public static readonly double TrackRowHeightDistance = 35;
        public static readonly double TrackDistance = 0.001;

        public static readonly double CutDeleteDistanceToHeaderPanel = 2;
        public static readonly double CutDeleteDistanceToCutMarker = 4;

        public static readonly double CutMoveIconHeight = 16;
        public static readonly double CutMoveIconWidth = 16;

        public static readonly double SnapDelta = 10; // 10 ms

    }
}
