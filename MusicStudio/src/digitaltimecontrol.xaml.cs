/*
 * A digital clock display built from six digit elements and two colons, driven through write-only
 * hour, minute and second properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MusicStudio.Classes;

namespace MusicStudio
{
    public partial class DigitalTimeControl : UserControl
    {
        public DigitalTimeControl()
        {
            this.InitializeComponent();

            // Just temporarly to ensure that there are not the default values
            Hours = 88;
            Minutes = 88;
            Seconds = 88;
        }
        /// <summary>
        /// Splits the value into ones and tens digits: 47 shows 4 and 7, and values of 100 or more
        /// give a tens digit above 9.
        /// </summary>
        public int Hours
        {
            set
            {
                this.hour_0.Number = value % 10;
                this.hour_1.Number = value / 10;
            }
        }
        public int Minutes
        {
            set
            {
                this.minute_0.Number = value % 10;
                this.minute_1.Number = value / 10;
            }
        }
        public int Seconds
        {
            set
            {
                this.seconds_0.Number = value % 10;
                this.seconds_1.Number = value / 10;
                // Colons show on even seconds only, so they blink as the seconds advance.
                this.colon_0.ColonVisible = this.colon_1.ColonVisible = ((value % 2) == 0);
            }
        }
    }
}
