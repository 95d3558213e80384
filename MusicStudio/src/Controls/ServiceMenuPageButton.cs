/*
 * Builds a styled WPF button for a service menu page in one of two kinds, an in-app message entry
 * or an Ainet menu entry, and the constructor that is called decides which. Each constructor picks
 * a style resource, records the kind in ButtonType, stores its identifiers, fills in text, tooltip
 * and icon, and hooks the caller's click handler. Identifiers that belong to the other kind stay
 * at -1, so a click handler can read ButtonType or the IDs to tell the entries apart.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

using System.ComponentModel;
using System.Resources;
using System.Windows.Input;
using System.Windows.Threading;

using Ash_Lang2.Interop;

using MusicStudio.Classes;
using MusicStudio.Interfaces;

namespace MusicStudio.Controls
{
	public class ServiceMenuPageButton : System.Windows.Controls.Button, IServiceMenuPageButton
	{
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register( "Icon", typeof(ImageSource), typeof(ServiceMenuPageButton), new PropertyMetadata(null));		
		[Description("Gets or sets the icon of the button."), Category("Appearance")]
		public ImageSource Icon { get { return( (ImageSource)GetValue(IconProperty));} set { SetValue( IconProperty, value);}}

		/// <summary>
		/// Visible by default, and SetNewsCountCollapsed is the only code here that hides the news
		/// count.
		/// </summary>
		public static readonly DependencyProperty NewsCountVisibilityProperty = DependencyProperty.Register( "NewsCountVisibility", typeof(Visibility), typeof(ServiceMenuPageButton), new PropertyMetadata( Visibility.Visible) );		
		[Description("Gets or sets the visibility of newsCount."), Category("Appearance")]
		public Visibility NewsCountVisibility { get { return( (Visibility)GetValue(NewsCountVisibilityProperty));} set { SetValue( NewsCountVisibilityProperty, value);}}

		public static readonly DependencyProperty SubTextVisibilityProperty = DependencyProperty.Register( "SubTextVisibility", typeof(Visibility), typeof(ServiceMenuPageButton), new PropertyMetadata( Visibility.Visible) );		
		[Description("Gets or sets the visibility of subtext."), Category("Appearance")]
		public Visibility SubTextVisibility { get { return( (Visibility)GetValue(SubTextVisibilityProperty));} set { SetValue( SubTextVisibilityProperty, value);}}

		[Description("Gets or sets the type enum of the button."), Category("Layout")]
		public ServiceMenuPageButtonTypeEnum ButtonType { get; set; }

		/// <summary>
		/// -1 marks an ID that was never set because the button was built by the other constructor.
		/// </summary>
		private int m_ainetMenuID = -1;
		private int m_inAppMessageType = -1;
		private int m_indexOfMessage = -1;

		public ServiceMenuPageButton( int inAppMessageType, int indexOfMessage, string menuText, string subText, ImageSource image, RoutedEventHandler ServiceEvent )
		{
			Style = (Style)System.Windows.Application.Current.Resources["MusicStudio.Style.ServiceMenuButton.Base"];
			// Tooltip popups are switched off, so the subText stored in ToolTip below does not pop
			// up on hover.
			this.SetValue( ToolTipService.IsEnabledProperty, false);

			ButtonType = ServiceMenuPageButtonTypeEnum.InAppMessage;

			m_inAppMessageType = inAppMessageType;
			m_indexOfMessage = indexOfMessage;

			Content = menuText;
			ToolTip = subText;
			Icon = image;
			Click += ServiceEvent;

			// subText must not be null, since its Length is read, and an empty string collapses
			// the subtext area.
			if( subText.Length <= 0) SubTextVisibility = Visibility.Collapsed;
		}

		public ServiceMenuPageButton( int ainetID, string menuText, string subText, ImageSource image, RoutedEventHandler ServiceEvent )
		{
			Style = (Style)System.Windows.Application.Current.Resources["MusicStudio.Style.ServiceMenuButton.AinetMenu"];
			this.SetValue( ToolTipService.IsEnabledProperty, false);

			ButtonType = ServiceMenuPageButtonTypeEnum.AinetMenu;

			m_ainetMenuID = ainetID;

			Content = menuText;
			ToolTip = subText;
			Icon = image;
			Click += ServiceEvent;

			if( subText.Length <= 0) SubTextVisibility = Visibility.Collapsed;
		}

		public int AinetMenuID { get { return m_ainetMenuID;}}

		public int InAppMessageType { get { return m_inAppMessageType;}}
		public int IndexOfMessage{ get { return m_indexOfMessage;}}

		public void SetNewsCountCollapsed()
		{
			NewsCountVisibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Explicit interface member that forwards to the inherited FrameworkElement.ToolTip, so
		/// interface callers read and write the same value that holds subText.
		/// </summary>
		object IServiceMenuPageButton.ToolTip
		{
			get { return ToolTip;}
			set { ToolTip = value;}
		}

		protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseEnter (e);
		}

		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseLeave (e);
		}
	}
}
