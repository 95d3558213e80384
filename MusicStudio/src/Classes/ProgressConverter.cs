/*
 * A one-way WPF binding converter that turns a progress ratio into a percent label.
 */
using System;
using System.Windows.Data;

namespace MusicStudio.Classes
{
	[ValueConversion(typeof(int), typeof(string))]
	public class ProgressConverter : IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value is unboxed as a double ratio. The cast to int truncates, so 0.257 becomes
			// 25.7 and is shown as "25%".
			double progressRatio = (double) value;
			int percent = (int) (progressRatio * 100.0);
			return string.Format("{0}%", percent);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
