/*
 * WPF value converter between a long timestamp and a short date string: Convert hands the long to
 * Peru.Utils for the DateTime, while ConvertBack parses text and does its own arithmetic on the
 * UTC file time.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Peru;


namespace MusicStudio.Classes.Converters
{
    [ValueConversion( typeof( long ), typeof( string ) )]
    public class LongDateToStringDateConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            DateTime tmp;
            long nPeruTime = 0;
            // Null, or text that is not a whole long such as "12.5", yields an empty string
            // instead of an exception.
            if( value == null || !long.TryParse( value.ToString(), out nPeruTime ) )
            {
                return "";
            }

            tmp = Peru.Utils.getDateTimeFromPeruTime( nPeruTime );
            return tmp.ToShortDateString();
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            DateTime tmp = new DateTime();
            if( !DateTime.TryParse( value.ToString(), out tmp ) )
            {
                return 0;
            }

            // File time counts 100-nanosecond ticks, so dividing the offset difference by 10000
            // gives milliseconds.
            return ( tmp.ToFileTimeUtc() - 94354848000000000 )/ 10000;
        }

        #endregion
    }
}
