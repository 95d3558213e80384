/*
 * Maps a band index to a short label for a row of bars, with 0 through 9 giving 32, 64, 125, 250,
 * 500, 1K, 2K, 4K, 8K and 16K.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MusicStudio.Classes.Converters
{
    internal class FrequencyIntToFrequencyStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int; other boxed types throw when unboxed.
            int n = (int)value;
            
            //bar titles
            if (n == 0) return "32";
            else if (n == 1) return "64";
            else if (n == 2) return "125";
            else if (n == 3) return "250";
            else if (n == 4) return "500";
            else if (n == 5) return "1K";
            else if (n == 6) return "2K";
            else if (n == 7) return "4K";
            else if (n == 8) return "8K";
            else if (n == 9) return "16K";

            
            // Indices outside 0 to 9, including negatives, get an empty label.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
