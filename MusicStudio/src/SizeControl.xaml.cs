/*
 * Shows the current music project's total duration and estimated file size in two labels. The
 * constructor subscribes to the project's property-change notifications when the project supports
 * them, and then shows a zero duration. After that, the handler refreshes whichever label matches
 * the changed property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Ash_Lang2.Interop;
using MusicStudio.Interfaces;
using System.ComponentModel;

namespace MusicStudio
{
    public partial class SizeControl : UserControl
    {
        IMusicTracks project;

        public SizeControl()
        {
            InitializeComponent();

            // Without a project implementing IMusicTracks, no handler is attached, so the labels
            // stay at their initial values.
            if(AppInfo.Project is IMusicTracks)
            {
                project = AppInfo.Project as IMusicTracks;
                if(project is INotifyPropertyChanged)
                {
                    (project as INotifyPropertyChanged).PropertyChanged+=new PropertyChangedEventHandler(SizeControl_PropertyChanged);
                }
            }

            updateDuration(0);
        }

        private void updateDuration(int duration)
        {
            string durationFormat = Lang._("MusicStudio.Controls.SizeControl.CompleteDuration", "Duration: %DURATION%");

            // The format string uses Hours, the hour component below one day, so 3725 seconds
            // shows as 01:02:05.
            TimeSpan currentTime = TimeSpan.FromSeconds(duration);

            string durationString = String.Format("{0:D2}:{1:D2}:{2:D2}",
                currentTime.Hours,
                currentTime.Minutes,
                currentTime.Seconds,
                currentTime.Milliseconds);

            labelDuration.Content = durationFormat.Replace("%DURATION%", durationString);
        }

        private void updateFileSize(Int64 fileSize)
        {
            labelFileSize.Content = fileSize.ToString();
        }

        void SizeControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName=="CompleteDuration")
            {
                // The handler relies on the event's sender being the IMusicTracks project that
                // raised it.
                updateDuration((int)(sender as IMusicTracks).CompleteDuration);
            }
            else if(e.PropertyName=="EstimatedSize")
            {
                updateFileSize((sender as IMusicTracks).EstimatedSize);
            }
        }
    }
}
