/*
 * Builds a display string for a MusicTrack from a format template passed as the binding parameter.
 * A null value passes through as null, while any other non-track value or a missing parameter
 * throws ArgumentException. %TRACKNUMBER% is filled here. Outside design mode,
 * FilenameGenerator.ReplaceTrackValuesInFormatString fills the rest of the template from the
 * track.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using MusicStudio.Interfaces;
using System.Runtime.CompilerServices;

namespace MusicStudio.Classes.Converters
{
    [ValueConversion(typeof(MusicTrack), typeof(String))]
    public class MusicTrackDisplayConverter : IValueConverter
    {
        public static readonly bool IsInDesignMode;

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            MusicTrack t = value as MusicTrack;
            if (t == null || parameter == null)
                throw new ArgumentException("No MusicTrack");

            string sFormatString = parameter as string;
            if (sFormatString == null || sFormatString.Length < 0)
                throw new ArgumentException("No format string");

            string sTrackNubmer = t.TrackNumber;
            // A null track number becomes 0, and a value like 21/22 is inserted as it stands.
            if (sTrackNubmer == null || sTrackNubmer.Length < 0) sTrackNubmer = "0";
            sFormatString = sFormatString.Replace("%TRACKNUMBER%", sTrackNubmer);


            // While IsInDesignMode is true, only the track number is replaced and other markers
            // stay in the text.
            if (!IsInDesignMode)
            {
                sFormatString = FilenameGenerator.ReplaceTrackValuesInFormatString(t, sFormatString, false);
            }
            return sFormatString;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) 
        {
            throw new NotImplementedException();
        }
    }
}
