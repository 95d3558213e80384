/*
 * Formats a beats-per-minute value as text for WPF bindings. The parameter is a template in which
 * %BPM% marks where the number and the word bpm go. An empty parameter yields just that part, and
 * a template without the marker gets it appended. The value is unboxed as Double.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Converters
{
    [ValueConversion(typeof(Int64), typeof(String))]
    public class DoubleToBpmStringConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            Double dBpm = (Double)value;
            string sFormatString = parameter as string;
            if (sFormatString == null || sFormatString.Length < 1)
            {
                sFormatString = "{0:0.0#} bpm";
            }
            else if (sFormatString.Contains("%BPM%"))
            {
                sFormatString = sFormatString.Replace("%BPM%", "{0:0.0#} bpm");
            }
            else
            {
                sFormatString += "{0:0.0#} bpm";
            }
            string sReturnValue;
            // Zero or negative values swap the number placeholder for dashes, so 0 shows as "---
            // bpm". Otherwise 0.0# keeps one or two decimals, using the current culture's
            // separator: 120 gives "120.0 bpm" and 98.456 gives "98.46 bpm".
            if (dBpm <= 0)
            {
                sReturnValue = sFormatString.Replace("{0:0.0#}", "---");
            }
            else
            {
                sReturnValue = String.Format(sFormatString, dBpm);
            }
            return sReturnValue;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
