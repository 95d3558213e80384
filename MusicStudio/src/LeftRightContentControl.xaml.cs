/*
 * Places two given controls side by side in its Left and Right content hosts; as an ICodecControl
 * it has an empty display name and nothing to update.
 */
using MusicStudio.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MusicStudio
{
    /// <summary>
    /// Show a UI for left/right mix
    /// </summary>
    public partial class LeftRightContentControl : UserControl, ICodecControl
    {

        public LeftRightContentControl(UserControl left, UserControl right)
        {
            this.InitializeComponent();

            this.Left.Content = left;
            this.Right.Content = right;
        }

        public string DisplayName
        {
            get
            {
                return "";

            }
        }

        public void Update()
        {
        }




    }
}
