/*
 * Describes a checkable control that supplies an output file-name format for a music track.
 */
using System.Windows;
using MusicStudio.Classes;

namespace MusicStudio.Interfaces
{
    public interface IOutputFormatControl
    {
        event RoutedEventHandler Checked;
        string OutputFormat { get; }

        bool IsChecked { get; set; }

        MusicTrack Track { get; set; }
    }
}
