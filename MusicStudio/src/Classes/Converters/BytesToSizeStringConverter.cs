/*
 * Turns a byte count into a short size text for WPF bindings. The binding parameter is a template
 * whose %SIZE% marker receives the result of bytesToString. An empty or missing parameter gives
 * the bare size, and a template without the marker gets the size appended at its end. The value is
 * unboxed directly, so it must be a boxed Int64.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Converters
{
    [ValueConversion(typeof(Int64), typeof(String))]
    public class BytesToSizeStringConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            Int64 n = (Int64)value;
            string sFormatString = parameter as string;
            if (sFormatString == null || sFormatString.Length < 1)
            {
                sFormatString = "%SIZE%";
            }
            else if (!sFormatString.Contains("%SIZE%"))
            {
                sFormatString += "%SIZE%";
            }
            return sFormatString.Replace("%SIZE%", bytesToString(n));
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        public static string bytesToString(Int64 bytes)
        {
            string unit = "B";

            Int64 size = bytes;
            // Negative counts show as three dashes instead of a size.
            if (size < 0)
            {
                return "---";
            }

            // Each step divides only when the value is strictly above 1024, truncating to an
            // integer, at most three times: 1536 gives 1 KB, 1024 stays 1024 B, and 5368709120
            // gives 5 GB.
            if (size > 1024)
            {
                size /= 1024; unit = "KB";
            }
            if (size > 1024)
            {
                size /= 1024; unit = "MB";
            }
            if (size > 1024)
            {
                size /= 1024; unit = "GB";
            }

            return size.ToString() + " " + unit;
        }
    }
}
