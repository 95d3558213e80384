using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;


namespace MusicStudio.Controls
{
	/// <summary>
	/// Playlist toggle button user control
	/// </summary>
	public class PlaylistToggleButton : ToggleButton
	{
		#region construction

		/// <summary>
		/// Constructs the control
		/// </summary>
		public PlaylistToggleButton()
		{
		}
		#endregion

		#region properties

		/// <summary>
		/// Registers ApplicationName as a dependency property
		/// </summary>
		public static readonly DependencyProperty ApplicationNameProperty = DependencyProperty.Register("ApplicationName",
			typeof(string), typeof(PlaylistToggleButton),
			new PropertyMetadata(string.Empty));

		/// <summary>
		/// Gets or sets the name of application for playlist format.
		/// </summary>
		[System.ComponentModel.Description("Gets or sets the name of application for playlist format.")]
		[System.ComponentModel.Category("Appearance")]
		public string ApplicationName
		{
			get { return (string)this.GetValue(ApplicationNameProperty); }
			set { this.SetValue(ApplicationNameProperty, value); }
		}

		/// <summary>
		/// Registers DisplayName as a dependency property
		/// </summary>
		public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName",
			typeof(string), typeof(PlaylistToggleButton),
			new PropertyMetadata(string.Empty));

		/// <summary>
		/// Gets or sets the displayname for ApplicationName.
		/// </summary>
		[System.ComponentModel.Description("Gets or sets the displayname for ApplicationName.")]
		[System.ComponentModel.Category("Appearance")]
		public string DisplayName
		{
			get { return (string)this.GetValue(DisplayNameProperty); }
			set { this.SetValue(DisplayNameProperty, value); }
		}

		/// <summary>
		/// Registers ApplicationIcon as a dependency property
		/// </summary>
		public static readonly DependencyProperty ApplicationIconProperty = DependencyProperty.Register("ApplicationIcon",
			typeof(BitmapSource), typeof(PlaylistToggleButton),
			new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the icon of application for playlist format.
		/// </summary>
		[System.ComponentModel.Description("Gets or sets the icon of application for playlist format.")]
		[System.ComponentModel.Category("Appearance")]
		public BitmapSource ApplicationIcon
		{
			get { return (BitmapSource)this.GetValue(ApplicationIconProperty); }
			set { this.SetValue(ApplicationIconProperty, value); }
		}
		#endregion

		#region protected methods

		/// <summary>
		/// Called when the toggle button is toggled
		/// </summary>
		protected override void OnToggle()
		{
			// Will toggle only if unchecked
			// To ensure toggle with one slot will always keep being checked
			if (!IsChecked.GetValueOrDefault())
				base.OnToggle();
		}
		#endregion
	}
}
