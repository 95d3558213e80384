/*
 * Converts between a number of seconds and a TimeSpan-style text. Convert truncates to whole
 * seconds and lets TimeSpan fold hours above 23 into days, so 3725.9 gives 01:02:05 and 90000
 * gives 1.01:00:00. ConvertBack accepts s, m:s or h:m:s made of digits and returns the total as a
 * double. Any other text gives 0.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;

namespace MusicStudio.Classes.Converters
{
    public class TimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double s = (double)value;
            int h = 0;
            int m = 0;
            int sec = 0;
            sec = (int)(s % 60);
            double min = s / 60;
            m = (int)(min % 60);
            h = (int)(min / 60);
            TimeSpan ts = new TimeSpan(h, m, sec);
            return string.Format("{0}", ts);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string strValue = value.ToString();
            Regex r = new Regex(@"^(((?<hour>\d+):)?(?<minute>\d+):)?(?<second>\d+)$");
            TimeSpan ts;
            Match m = r.Match(strValue);
            if (m.Success)
            {
                int h;
                // An absent group has an empty value, so TryParse fails and leaves 0. The seconds
                // group is always present when the pattern matches.
                int.TryParse(m.Groups["hour"].Value, out h);
                int min;
                int.TryParse(m.Groups["minute"].Value, out min);
                int s = System.Convert.ToInt32(m.Groups["second"].Value);
                // Fields are not range-checked, so 90 reads as 90 seconds and 1:75:00 as 8100
                // seconds.
                ts = new TimeSpan(h, min, s);
            }
            else
            {
                ts = new TimeSpan();
            }
            return ts.TotalSeconds;
        }
    }
}
