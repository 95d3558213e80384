/*
 * Converts a bool to a Visibility and back, with the binding parameter naming one of four modes.
 * Normal and NormalHide show the element for true, while Inverted and InvertedHide flip the value
 * first. The Hide modes use Hidden, which keeps the element's layout space; the other two use
 * Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace MusicStudio.Classes.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InvertableBooleanToVisibilityConverter : IValueConverter
    {
        private enum Parameters
        {
            Normal, Inverted, NormalHide, InvertedHide
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var boolValue = (bool)value;
            var direction = Parameters.Normal;
            // An empty or missing parameter means Normal. Other text goes through Enum.Parse,
            // which is case-sensitive here and throws for names outside the four modes.
            if (parameter != null && ((string)parameter).Length > 0)
                direction = (Parameters)Enum.Parse(typeof(Parameters), (string)parameter);

            if (direction == Parameters.Inverted || direction == Parameters.InvertedHide)
                boolValue = !boolValue;

            if (boolValue)
                return Visibility.Visible;
            if (direction == Parameters.NormalHide || direction == Parameters.InvertedHide)
                return Visibility.Hidden;
            return Visibility.Collapsed;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = (Visibility)value;
            var direction = Parameters.Normal;
            if (parameter != null && ((string)parameter).Length > 0)
                direction = (Parameters)Enum.Parse(typeof(Parameters), (string)parameter);
            // Only Visible maps back to true, or to false when inverted; Hidden and Collapsed are
            // treated alike.
            if (direction == Parameters.Inverted || direction == Parameters.InvertedHide)
                return visibility != Visibility.Visible;
            return visibility == Visibility.Visible;
        }
    }
}
