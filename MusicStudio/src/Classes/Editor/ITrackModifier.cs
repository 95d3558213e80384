/*
 * Cloneable timeline edits that cover a span, can be split at a timestamp, and optionally carry a
 * speed factor.
 */
namespace MusicStudio.Classes.Editor
{
    public interface ITrackModifier : System.ICloneable
    {
        double Timestamp{ get; set; }
        double Duration{ get; set; }

        ITrackModifier CutAt( double fAtTimeStamp );
    }


    public interface ITrackModifierSpeed : ITrackModifier
    {
        double SpeedFactor { get; set; }
    }
}
