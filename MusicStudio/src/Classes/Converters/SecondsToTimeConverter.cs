/*
 * Formats a number of seconds as a time text. The binding parameter gives a TimeSpan custom
 * format, which may carry optional bracketed parts. The brackets are stripped before formatting,
 * and their meaning is rebuilt around the TimeSpan.ToString result: a day count with a word in
 * front, a total-hours prefix, or a millisecond suffix.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes.Converters
{
    [ValueConversion(typeof(Double), typeof(String))]
    public class SecondsToTimeConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            double dValue = 0;
            // The value is read through ToString and double.TryParse, so strings and other numeric
            // types also work. Null or unparsable input yields an empty string.
            if (value == null || !double.TryParse(value.ToString(), out dValue))
            {
                return "";
            }
            TimeSpan ts = TimeSpan.FromSeconds(dValue);
            string sFormatString = parameter as string;
            if (sFormatString == null || sFormatString.Length < 0)
            {
                // In the default format, hh shows only the hours part, from 0 to 23, leaving whole
                // days out.
                sFormatString = "hh\\:mm\\:ss";
            }
            //        d\.hh\:mm\:ss
            // [d\.]hh\:mm\:ss
            // [d\.][h\:]mm\:ss[\.fff]

            bool bUseDays = false;
            bool bUseHours = false;
            // The [d\.] part shows only when the span is at least one day. The word then comes
            // from Lang._ with the day key for exactly 1, or the days key otherwise.
            if (sFormatString.Contains("[d\\.]"))
            {
                sFormatString = sFormatString.Replace("[d\\.]", "");
                bUseDays = (ts.Days > 0);
            }
            if (sFormatString.Contains("[h"))
            {
                // When days are shown, [h\:] and [hh\:] both become a fixed hh\:, so 90000 seconds
                // with [d\.][h\:]mm\:ss gives the day text and then 01:00:00. Without days, the
                // part is removed and total hours are prefixed instead, which can exceed 23.
                if (bUseDays)
                {
                    sFormatString = sFormatString.Replace("[hh", "[h").Replace("[h\\:]", @"hh\:");
                }
                else
                {
                    sFormatString = sFormatString.Replace("[hh", "[h").Replace("[h\\:]", "");
                    bUseHours = (ts.TotalHours >= 1);
                }
            }

            bool bUseMsecs = false;
            if (sFormatString.Contains("[\\.fff]"))
            {
                sFormatString = sFormatString.Replace("[\\.fff]", "");
                bUseMsecs = true;

            }

            string sReturnValue = "";

            sReturnValue = ts.ToString(sFormatString);
            if (bUseDays)
            {
                sReturnValue = ts.Days.ToString() + " " + ((ts.Days == 1) ? Lang._("MusicStudio.SecondsToTimeConverter.day", "Day") : Lang._("MusicStudio.SecondsToTimeConverter.days", "Days")) + " " + sReturnValue;
            }
            else if (bUseHours)
            {
                // Example: 3725.5 seconds with [d\.][h\:]mm\:ss[\.fff] formats mm\:ss as 02:05. It
                // then gets 1: in front and .500 behind, giving 1:02:05.500.
                sReturnValue = ((int)Math.Floor(ts.TotalHours)).ToString() + ":" + sReturnValue;
            }
            if (bUseMsecs)
            {
                sReturnValue = sReturnValue + "." + ts.Milliseconds.ToString("000");
            }
            return sReturnValue;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
