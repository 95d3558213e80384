/*
 * Holds a drive speed for display, either as a number with a unit or as ready-made text. ToString
 * prefers the text and otherwise formats the number according to the unit.
 */
using System.Windows.Annotations;

namespace MusicStudio.Classes
{
    using System.Windows.Annotations;

    public class DriveSpeed : BaseBindingItem
    {
        private string formatedText;
        private Adav2.Interop.Types.DriveSpeedUnits driveSpeedUnit = Adav2.Interop.Types.DriveSpeedUnits.X;

        public DriveSpeed(double speed, Adav2.Interop.Types.DriveSpeedUnits driveSpeedUnit)
        {
            Speed = speed;
            this.driveSpeedUnit = driveSpeedUnit;
        }

        /// <summary>
        /// The unit keeps its default X here, but ToString returns the text first.
        /// </summary>
        public DriveSpeed(double speed, string text)
        {
            Speed = speed;
            formatedText = text;
        }

        public double Speed { get; set; }

        public Adav2.Interop.Types.DriveSpeedUnits DriveSpeedUnits
        {
            get => driveSpeedUnit;
            set => driveSpeedUnit = value;
        }

        public override string ToString()
        {
            if (formatedText != null)
            {
                return formatedText;
            }

            if (driveSpeedUnit == Adav2.Interop.Types.DriveSpeedUnits.X)
            {
                // The format 0.# drops a zero fraction and keeps at most one decimal, so 48 gives
                // "48x" and 2.5 gives "2.5x".
                return string.Format("{0:0.#}x", Speed);
            }

            if (driveSpeedUnit == Adav2.Interop.Types.DriveSpeedUnits.KBS)
            {
                return string.Format("{0:0.#}kB/s", Speed);
            }

            // Any other unit shows only its enum name, without the number.
            return driveSpeedUnit.ToString();
        }
    }
}
