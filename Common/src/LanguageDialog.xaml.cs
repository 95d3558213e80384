/*
 * Shows the languages installed for one application id, sorted by their English names, and
 * preselects the language that is active when the dialog opens. Each selection in the list is
 * applied to AshLangManager at once, so the UI language changes while the dialog is still open.
 * HandleShowModal listens for language changes during ShowDialog so the hyperlink text is
 * translated again. If the dialog is not confirmed, it restores the language stored in
 * CurrentLanguage at construction.
 */
using Ash_Lang2;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using LangID2.Interop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Common.Logging.Interfaces;

namespace Common
{
	/// <summary>
	/// Dialog zur Auswahl der Sprache
	/// </summary>
	public partial class LanguageDialog : AshWindowBase
	{
		#region Properties
		public static readonly DependencyProperty HeaderProperty =
			DependencyProperty.Register( "Header", typeof( UserControl ), typeof( LanguageDialog ) );
		public static readonly DependencyProperty ColumnHeaderStyleProperty =
			DependencyProperty.Register( "ColumnHeaderStyle", typeof( Style ), typeof( LanguageDialog ) );
		public static readonly DependencyProperty ColumnHeaderSortArrowUpProperty =
			DependencyProperty.Register( "ColumnHeaderSortArrowUp", typeof( ImageSource ), typeof( LanguageDialog ) );
		public static readonly DependencyProperty ColumnHeaderSortArrowDownProperty =
			DependencyProperty.Register( "ColumnHeaderSortArrowDown", typeof( ImageSource ), typeof( LanguageDialog ) );
		public static readonly DependencyProperty ListViewStyleProperty =
			DependencyProperty.Register( "ListViewStyle", typeof( Style ), typeof( LanguageDialog ) );
		public static readonly DependencyProperty BackgroundBrushProperty =
			DependencyProperty.Register( "BackgroundBrush", typeof( Brush ), typeof( LanguageDialog ) );
		public static readonly DependencyProperty ButtonGridStyleProperty =
			DependencyProperty.Register( "ButtonGridStyle", typeof( Style ), typeof( LanguageDialog ) );

		/// <summary>
		/// Holds the language that was active when the dialog was built; HandleShowModal restores
		/// it unless the user confirms with Ok.
		/// </summary>
		public LanguageID CurrentLanguage { get; set; }

		public UserControl Header
		{
			get { return (UserControl)GetValue( LanguageDialog.HeaderProperty ); }
			set { SetValue( LanguageDialog.HeaderProperty, value ); }
		}
		/// <summary>
		/// Hides the inherited property but reads and writes the same Control.ForegroundProperty,
		/// so both views of the value stay in sync.
		/// </summary>
		public new Brush Foreground
		{
			get { return (Brush)GetValue( Control.ForegroundProperty ); }
			set { SetValue( Control.ForegroundProperty, value ); }
		}
		public Style ButtonGridStyle
		{
			get { return (Style)GetValue( LanguageDialog.ButtonGridStyleProperty ); }
			set { SetValue( LanguageDialog.ButtonGridStyleProperty, value ); }
		}
		public Style ColumnHeaderStyle
		{
			get { return (Style)GetValue( LanguageDialog.ColumnHeaderStyleProperty ); }
			set { SetValue( LanguageDialog.ColumnHeaderStyleProperty, value ); }
		}
		public ImageSource ColumnHeaderSortArrowUp
		{
			get { return (ImageSource)GetValue( LanguageDialog.ColumnHeaderSortArrowUpProperty ); }
			set { SetValue( LanguageDialog.ColumnHeaderSortArrowUpProperty, value ); }
		}
		public ImageSource ColumnHeaderSortArrowDown
		{
			get { return (ImageSource)GetValue( LanguageDialog.ColumnHeaderSortArrowDownProperty ); }
			set { SetValue( LanguageDialog.ColumnHeaderSortArrowDownProperty, value ); }
		}
		public Brush BackgroundBrush
		{
			get { return (Brush)GetValue( LanguageDialog.BackgroundBrushProperty ); }
			set { SetValue( LanguageDialog.BackgroundBrushProperty, value ); }
		}
		public Style ListViewStyle
		{
			get { return (Style)GetValue( LanguageDialog.ListViewStyleProperty ); }
			set { SetValue( LanguageDialog.ListViewStyleProperty, value ); }
		}
		#endregion

		#region Members
		string appId;
		string skinpathUri;
		Uri navigationUri;
		/// <summary>
		/// Kept in a field so HandleShowModal can detach the handler it attached once ShowDialog
		/// returns.
		/// </summary>
		private EventHandler languageChangedEventHandler = null;
		#endregion
		#region C'tor
		/// <summary>
		/// skinpathUri must not be null, because EndsWith is called on it; a missing trailing slash
		/// is added, so "skins" becomes "skins/". A null or empty link URL hides the link text
		/// block, which keeps its layout space; any other value must parse as an absolute Uri.
		/// </summary>
		public LanguageDialog( string appId, string skinpathUri, string otherLanguagesLinkUrl )
			: base()
		{
			InitializeComponent();
			this.appId = appId;

			this.skinpathUri = skinpathUri;
			if ( !this.skinpathUri.EndsWith( "/" ) )
				this.skinpathUri += '/';

			if ( otherLanguagesLinkUrl == null || otherLanguagesLinkUrl == "" )
				this.LinkOtherLanguagesTextBlock.Visibility = System.Windows.Visibility.Hidden;
			else
			{
				this.navigationUri = new Uri( otherLanguagesLinkUrl );
				updateHyperlinkTranslation();
			}
			this.CurrentLanguage = AshLangManager.CurrentLanguage;
			this.DataContext = this;

			// The list must be filled before InitCurrentLanguage, which searches
			// LanguageListView.Items for the active language.
			InitLanguageList();
			InitCurrentLanguage();
		}
		#endregion
		#region Methods
		/// <summary>
		/// Builds a new Hyperlink each time and clears the old inlines first, so after a language
		/// switch exactly one link with the current text remains.
		/// </summary>
		private void updateHyperlinkTranslation()
		{
			Hyperlink link = new Hyperlink( new Run( Lang._( "Common.LanguageDialog.LanguageNotAvailiableQuestion", "Is your language not available? Click here!" ) ) );
			link.RequestNavigate += onHyperlinkNavigate;
			link.NavigateUri = navigationUri;
			LinkOtherLanguagesTextBlock.Inlines.Clear();
			LinkOtherLanguagesTextBlock.Inlines.Add( link );
		}

		/// <summary>
		/// Matches on FullID; if the active language is not valid or not in the list, nothing is
		/// selected and the flag image stays empty. Setting SelectedIndex also raises
		/// SelectionChanged, which assigns the same language again and sets the flag.
		/// </summary>
		private void InitCurrentLanguage()
		{
			LanguageID currentLanguage = AshLangManager.CurrentLanguage;
			if ( !currentLanguage.IsOk )
				return;
			LanguageDialogListItem itemToSelect = null;
			for ( int i = 0; i < LanguageListView.Items.Count; i++ )
			{
				LanguageDialogListItem currentItem = (LanguageDialogListItem)LanguageListView.Items[i];
				if ( currentItem.LanguageID.FullID.Equals( currentLanguage.FullID ) )
				{
					LanguageListView.SelectedIndex = i;
					LanguageListView.ScrollIntoView( currentItem );
					itemToSelect = currentItem;
					break;
				}
			}
			if ( itemToSelect != null )
				setLanguageFlag( itemToSelect );
		}
		#endregion
		#region Event handling
		private void onHyperlinkNavigate( object sender, RoutedEventArgs e )
		{
			// UseShellExecute lets the system open the URL with its default handler instead of
			// treating it as an executable.
			Process.Start( new ProcessStartInfo( navigationUri.ToString() ) { UseShellExecute = true } );
			e.Handled = true;
		}

		/// <summary>
		/// Sorts by the "English language - English country" string with a culture-sensitive string
		/// comparison.
		/// </summary>
		private static int CompareLanguageListItem( LanguageDialogListItem a, LanguageDialogListItem b )
		{
			return a.Language.CompareTo( b.Language );
		}

		private void InitLanguageList()
		{
			List<LanguageDialogListItem> items = new List<LanguageDialogListItem>();
			// GetLanguageCount is evaluated again on every pass of the loop.
			for ( int i = 0; i < AshLangManager.GetLanguageCount( this.appId ); i++ )
			{
				items.Add( new LanguageDialogListItem( AshLangManager.GetLanguageFile( appId, i ), this.skinpathUri ) );
			}
			items.Sort( CompareLanguageListItem );
			this.LanguageListView.ItemsSource = items;
		}

		private void OkButton_Click( object sender, RoutedEventArgs e )
		{
			this.DialogResult = true;
		}

		private void AbortButton_Click( object sender, RoutedEventArgs e )
		{
			this.DialogResult = false;
		}

		private void LanguageListView_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// Only the first newly selected item counts; when the selection is cleared, AddedItems
			// is empty and the current language is left unchanged.
			if ( e.AddedItems.Count > 0 )
			{
				LanguageDialogListItem li = (LanguageDialogListItem)e.AddedItems[0];
				AshLangManager.CurrentLanguage = li.LanguageID;
				setLanguageFlag( li );
			}
		}

		/// <summary>
		/// Setzt das Flaggenbild der ausgewählten Sprache
		/// </summary>
		private void setLanguageFlag( LanguageDialogListItem listItem )
		{
			// BeginInit and EndInit are needed because UriSource is set after the BitmapImage is
			// constructed.
			BitmapImage bmpImg = new BitmapImage();
			bmpImg.BeginInit();
			bmpImg.UriSource = listItem.LanguageFlagSource;
			bmpImg.EndInit();
			this.CurrentLanguageImage.Source = bmpImg;
		}
		#endregion
		#region Interface implementation
		/// <summary>
		/// Zeigt den Dialog für die Spracheinstellungen modal an
		/// Es wird true zurückgegeben, wenn der Benutzer die Änderungen mit Ok bestätigt hat,
		/// andernfalls wird false zurückgegeben
		/// </summary>
		public bool HandleShowModal()
		{
			// The handler is attached before ShowDialog because selections inside the dialog raise
			// LanguageChanged, and the link text has to follow them.
			languageChangedEventHandler = new EventHandler( AshLangManager_LanguageChanged );
			AshLangManager.LanguageChanged += languageChangedEventHandler;
			bool? result = ShowDialog();
			AshLangManager.LanguageChanged -= languageChangedEventHandler;
			// A null result, from closing the window, counts as a cancel the same way false from
			// Abort does: the live preview is reverted to the language stored at construction.
			if ( result != true )
				AshLangManager.CurrentLanguage = CurrentLanguage;
			return result == true;
		}
		#endregion

		private void AshLangManager_LanguageChanged( object sender, EventArgs e )
		{
			this.updateHyperlinkTranslation();
		}
	}

	/// <summary>
	/// Wraps one LanguageFile for display in the list, exposing its flag, id and display strings.
	/// </summary>
	internal class LanguageDialogListItem
	{
		LanguageFile langFile;
		string skinpathUri;

		public LanguageDialogListItem( LanguageFile langFile, string skinpathUri )
		{
			this.skinpathUri = skinpathUri;
			this.langFile = langFile;
		}

		public Uri LanguageFlagSource
		{
			get { return this.langFile.LanguageID.FlagResourceURI; }
		}

		public LanguageID LanguageID
		{
			get { return this.langFile.LanguageID; }
			set { }
		}

		public string Language
		{
			// For a file with English names German and Austria, this yields "German - Austria",
			// which is also the sort key.
			get { return this.langFile.LanguageID.EnglishLanguageName + " - " + this.langFile.LanguageID.EnglishCountryName; }
		}
		public string NativeName
		{
			// Joins the file's native name and sub-name with " - ".
			get { return this.langFile.NativeName + " - " + this.langFile.NativeSubName; }
		}

		public string Comment
		{
			get { return this.langFile.Comment; }
		}
	}
}
