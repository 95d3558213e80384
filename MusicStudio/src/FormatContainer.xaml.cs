/*
 * Hosts a list of output-format controls and keeps the current project's output format in step
 * with the control that is checked. Add registers each control and its Checked handler.
 * control_Checked writes the chosen format into the project and unchecks the others, and Update
 * checks the control matching the project's format, falling back to the first. The Track setter
 * passes the track to each control added so far. Update and control_Checked act only while
 * AppInfo.Project implements IOutputFormat.
 */
using System.Collections.Generic;
using Common;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Ash_Lang2.Interop;
using System.Reflection;

namespace MusicStudio
{
    public partial class FormatContainer : UserControl
    {
        private PropertyInfo propInfoOutputFormat;
        private List<IOutputFormatControl> controls = new List<IOutputFormatControl>();
        private MusicTrack track;

        public FormatContainer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each control whose format equals the project's format is checked; non-matching controls
        /// are not unchecked here.
        /// </summary>
        public void Update()
        {           
            bool CheckFirst = true;
            if (AppInfo.Project is IOutputFormat)
            {
                IOutputFormat fmt = AppInfo.Project as IOutputFormat;
                for (int i = 0; i < controls.Count; i++)
                {
                    IOutputFormatControl control = controls[i];
                    if (control.OutputFormat == fmt.OutputFormat)
                    {
                        control.IsChecked = true;
                        CheckFirst = false;
                    }
                }
                // if no control was found that matches the profile, check the first
                if (CheckFirst && controls.Count > 0)
                {
                    controls[0].IsChecked = true;
                    CheckFirst = false;
                }
            }
        }

        public MusicTrack Track
        {
            get
            {
                return this.track;
            }
            set
            {
                // Only controls already added receive the track; controls added later keep
                // whatever track they had.
                this.track = value;
                foreach (IOutputFormatControl c in this.controls)
                {
                    c.Track = value;
                }
            }
        }

        /// <summary>
        /// Add IOutputFormatControl to a list
        /// </summary>
        public void Add(IOutputFormatControl control)
        {
            // The order of adding decides which control Update checks as the fallback. Controls
            // that are not UserControls are tracked and wired but not shown in FormatList.
            controls.Add(control);
            if (control is UserControl)
            {
                this.FormatList.Children.Add(control as UserControl);
            }
            control.Checked += new RoutedEventHandler(control_Checked);            
        }

        /// <summary>
        /// Keeps a single selection: the sender's format is written to the project's
        /// OutputFileFormat, and every other control is unchecked. Nothing happens if the sender is
        /// not an output-format control or the project has no output format.
        /// </summary>
        void control_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is IOutputFormatControl && AppInfo.Project is IOutputFormat)
            {
                IOutputFormat fmt = AppInfo.Project as IOutputFormat;
                IOutputFormatControl control = sender as IOutputFormatControl;
                fmt.OutputFileFormat = control.OutputFormat;
                foreach (IOutputFormatControl c in controls)
                {
                    if (c != control)
                    {
                        c.IsChecked = false;
                    }
                }
            }
        }
        
    }

    
}
