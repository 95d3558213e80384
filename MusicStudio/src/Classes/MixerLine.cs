/*
 * Exposes an audio input mixer line's name, enabled flag and volume as properties, passing reads
 * and writes straight to that line and calling OnPropertyChanged after each Enabled or Volume
 * write.
 */
namespace MusicStudio.Classes
{
    public class MixerLine : BaseBindingItem
    {
        private Peru.Media.AudioInDeviceMixerLine mixerLine;

        public MixerLine(Peru.Media.AudioInDeviceMixerLine mixerLine)
        {
            this.mixerLine = mixerLine;
        }

        public string Name
        {
            get { return mixerLine.Name; }
        }

        public bool Enabled
        {
            get { return mixerLine.Enabled; }
            set
            {
                mixerLine.Enabled = value;
                this.OnPropertyChanged("Enabled");
            }
        }

        public double Volume
        {
            get { return mixerLine.Volume; }
            set
            {
                // The value is passed on unchanged, with no range check here.
                mixerLine.Volume = value;
                this.OnPropertyChanged("Volume");
            }
        }
    }
}
