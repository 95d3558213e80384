/*
 * Shows one digit by cross-fading images: setting Number fades out the image for the old value and
 * fades in the one for the new value.
 */
using System.Windows.Controls;

namespace MusicStudio
{
	public partial class SingleDigit : UserControl
	{
		private int m_nCurrentNumber;
		public SingleDigit()
		{
			InitializeComponent();
		}

		public int Number
		{
			get
			{
				return m_nCurrentNumber;
			}
			set
			{
				if (m_nCurrentNumber != value)
				{
					// Setting 7 finds number_7; the field starts at 0, so the first change fades
					// out number_0.
					Image old = (Image)FindName("number_" + m_nCurrentNumber);
					Image @new = (Image)FindName("number_" + value);
					old.BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["fadeOut"]);
					@new.BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["fadeIn"]);
					m_nCurrentNumber = value;
				}
			}
		}
	}
}
