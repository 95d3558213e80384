/*
 * Wraps a slider for one equalizer band: the constructor takes the band index, stores it as
 * FrequencyName and makes the control its own DataContext so its XAML binds to its own properties.
 * Every slider movement raises ValueSliderChanged with no arguments; listeners read the level
 * through Value, which reads and writes the slider directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MusicStudio.Controls
{
    /// <summary>
    /// Interaction logic for EqualizeControl.xaml
    /// </summary>
    public partial class EqualizeControl : NotifyPropertyChangedUserControl
    {
        private enum Frequency
        {
            freq_NO = -1,
            freq_32 = 0,
            freq_64 = 1,
            freq_125 = 2,
            freq_250 = 3,
            freq_500 = 4,
            freq_1K = 5,
            freq_2K = 6,
            freq_4K = 7,
            freq_8K = 8,
            freq_16K = 9
        };

        public delegate void EqualizeSliderChanged();
        public event EqualizeSliderChanged ValueSliderChanged;

        private Frequency m_freq = Frequency.freq_NO;

        public EqualizeControl(int frequencyIndex)
        {
            InitializeComponent();
            DataContext = this;

            this.DBSlider.ValueChanged += DBSlider_ValueChanged;

            FrequencyName = frequencyIndex;
        }

        private void DBSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ValueSliderChanged?.Invoke();
        }

        public double Value
        {
            get { return DBSlider.Value; }
            set { DBSlider.Value = value; }
        }

        public int FrequencyName
        {
            get { return (int)m_freq; }
            set
            {
                // The int is cast to Frequency without a range check; -1 maps to freq_NO and 0 to
                // 9 map to the named bands.
                m_freq = (Frequency)value;
                OnPropertyChanged("FrequencyName");
            }
        }
    }
}
