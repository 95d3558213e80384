/*
 * Names seven positions for help content, numbered from TopLeft at 0 through Center at 6.
 */
namespace Common
{
    public static class HelpPlacements
    {
        public enum HelpPlacement
        {
            TopLeft = 0,
            TopCenter,
            TopRight,
            BottomLeft,
            BottomCenter,
            BottomRight,
            Center
        }
    }

}
