/*
 * A wizard page that lets the user pick one playlist format from the extensions supplied by the
 * factory. The constructor gives each extension a toggle button, reusing a button named in XAML or
 * creating a styled one, and links the button to its extension through DataContext. It checks the
 * first button and shows that button's application info. Clicks keep exactly one button checked
 * and write its extension into the project when the project implements ISelectedPlaylistExtension.
 * OnEnter copies the remembered button's extension back into the project after the constructor has
 * cleared it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Common.Logging.Classes;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for PlaylistFormatPage.xaml
    /// </summary>
    public partial class PlaylistFormatPage : Classes.WizardPage
    {
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The currently checked button. Clicks keep it in step with the project's
        /// PlaylistExtension, and OnEnter reads it; it stays null if the factory lists no
        /// extensions.
        /// </summary>
        private System.Windows.Controls.Primitives.ToggleButton selectedButton;

        public PlaylistFormatPage()
            : base()
        {
            this.InitializeComponent();

            this.PageTitle = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.PlaylistFormatPage.Title", "Select playlist format");
            this.HelpTopic = Constants.HelpTopic_PlaylistFormatPage;
            // The label font is set here in code, and the label's text is only assigned when a
            // registered application name exists.
            this.ApplicationLabel.FontSize = 20;

            // Collapsing only hides the XAML button; a CUE extension from the factory would still
            // be bound to it by the loop below.
            if( !AppInfo.Features.EnableCueSheetPlaylists)
            {
                this.PlaylistButton_CUE.Visibility = Visibility.Collapsed;
            }

            // Clearing the selection here means the project holds no extension until OnEnter or a
            // click assigns one.
            if( AppInfo.Project is Interfaces.ISelectedPlaylistExtension)
            {
                (AppInfo.Project as Interfaces.ISelectedPlaylistExtension).PlaylistExtension = null;
            }

            // Generate items for every playlist extension in the table:
            for(int i = 0;i < Classes.PlaylistExtensionFactory.Extensions.Count;i++)
            {
                Interfaces.IExtension ext = Classes.PlaylistExtensionFactory.Extensions[i];
                // Every extension offered on this page is switched to relative paths, whichever
                // one ends up selected.
                ext.IsRelativePath = true;

                // A button named in XAML is reused in place; only unknown names get a new button
                // appended to the panel.
                Controls.PlaylistToggleButton button = GetAvailableExtensionButton(ext.Name);
                if(button == null)
                {
                    button = CreateNewExtensionButton(ext.Name);
                    this.CodecStackPanel.Children.Add(button);
                }

                button.ApplicationName = ext.ApplicationName;
                button.DisplayName = ext.DisplayName;
                button.ApplicationIcon = ext.ApplicationIcon;
                // DataContext is the only link from a button back to its extension; button_Click
                // and OnEnter both read it.
                button.DataContext = ext;
                if (ext.ID == "m3u")
                {
                    button.Tag = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.PlaylistFormatPage.RecommendedFormat", "We recommend this format as it is compatible with most software players.");
                }

                // Index 0 is the default selection, so the factory's order decides which format
                // starts checked.
                if(i == 0)
                {
                    button.IsChecked = true;
                    this.selectedButton = button;

                    this.ApplicationIcon.Source = button.ApplicationIcon;
                    this.ApplicationIcon.ToolTip = button.ApplicationName;

                    // With no registered application, the fallback text is stored on the button
                    // rather than in the label, so the label keeps its XAML text until a click.
                    if(String.IsNullOrEmpty(button.ApplicationName))
                    {
						if (ext.ID == "m3u")
						{
                            button.ApplicationName = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.PlaylistFormatPage.NoAppForCommonExtension", "No Application is registered. But this common format is known to be supported by many applications.");
						}
						else
						{
                            button.ApplicationName = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.PlaylistFormatPage.NoAppForExtension", "Currently there is no application registered that supports this format. However, it is possible that installed programs support the format.");
                        }
                    }
                    else
                    {
                        this.ApplicationLabel.Text = button.ApplicationName;
                    }
                }
                else
                {
                    // Every other button is set to unchecked, so only one toggle starts selected.
                    button.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Leaving requires both the base page and the project, which receives this page as
        /// context, to agree.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage))
            {
                return false;
            }

            return AppInfo.Project.CanLeavePage(nextPage, this);
        }

		public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            if (this.selectedButton != null)
            {
                Interfaces.ISelectedPlaylistExtension proj = AppInfo.GetProjectAs<Interfaces.ISelectedPlaylistExtension>();
                if(proj != null)
                {
                    proj.PlaylistExtension = this.selectedButton.DataContext as Interfaces.IExtension;
                }
            }
        }

		/// <summary>
		/// Only a forward move is logged, and the project must implement the selection interface
		/// for this to happen.
		/// </summary>
		public override void OnLeave(bool nextPage)
		{
			base.OnLeave(nextPage);

			if (nextPage && AppInfo.Project is Interfaces.ISelectedPlaylistExtension)
			{
				Interfaces.ISelectedPlaylistExtension proj = AppInfo.GetProjectAs<Interfaces.ISelectedPlaylistExtension>();
				log.Info("Selected playlist extension: " + proj.PlaylistExtension.Name);
			}
		}

		/// <summary>
		/// The panel is disabled while the selection changes and is enabled again at the end.
		/// </summary>
		private void button_Click(object sender, RoutedEventArgs e)
        {
            this.CodecStackPanel.IsEnabled = false;
            Interfaces.ISelectedPlaylistExtension proj = AppInfo.GetProjectAs<Interfaces.ISelectedPlaylistExtension>();
            if (proj != null)
            {
                Controls.PlaylistToggleButton clickedButton = sender as Controls.PlaylistToggleButton;
                // A ToggleButton flips IsChecked on each click, so clicking the selected button
                // would uncheck it; forcing true makes the group act like radio buttons.
                if (!clickedButton.IsChecked.HasValue || !clickedButton.IsChecked.Value)
                {
                    clickedButton.IsChecked = true;
                }

                Interfaces.IExtension plsExt = clickedButton.DataContext as Interfaces.IExtension;
                // Clicking the already selected format leaves the project, the label and the icon
                // untouched.
                if (plsExt != proj.PlaylistExtension)
                {
                    proj.PlaylistExtension = plsExt;

                    if (this.selectedButton != null && this.selectedButton != clickedButton)
                    {
                        this.selectedButton.IsChecked = false;
                    }
                    this.selectedButton = clickedButton;

                    this.ApplicationIcon.Source = clickedButton.ApplicationIcon;
                    // The tooltip is shown only when there is an icon to hover over.
                    this.ApplicationIcon.ToolTip = clickedButton.ApplicationIcon != null ? clickedButton.ApplicationName : null;

                    if (String.IsNullOrEmpty(clickedButton.ApplicationName))
                    {
                        if (plsExt.ID == "m3u")
                        {
                            this.ApplicationLabel.Text = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.PlaylistFormatPage.NoAppForCommonExtension", "No Application is registered. But this common format is known to be supported by many applications.");
                        }
                        else
                        {
                            this.ApplicationLabel.Text = Ash_Lang2.Interop.Lang._("MusicStudio.Pages.PlaylistFormatPage.NoAppForExtension", "Currently there is no application registered that supports this format. However, it is possible that installed programs support the format.");
                        }
                    }
                    else
                    {
                        this.ApplicationLabel.Text = clickedButton.ApplicationName;
                    }
                }
            }
            else
            {
                throw new Exception("PlaylistProject not found");
            }
            this.CodecStackPanel.IsEnabled = true;
        }

        /// <summary>
        /// The style key is built from the name, e.g. "PLS" gives
        /// "MusicStudio.Style.PageButtons.PLS"; Content is null, so the button's appearance depends
        /// on that style, and a missing key leaves Style null.
        /// </summary>
        private Controls.PlaylistToggleButton CreateNewExtensionButton(string extensionName)
        {
            Controls.PlaylistToggleButton newButton = new Controls.PlaylistToggleButton() { Content = null };
            string styleKey = String.Format("MusicStudio.Style.PageButtons.{0}", extensionName);
            newButton.Style = Application.Current.Resources[styleKey] as Style;
            newButton.Click += new RoutedEventHandler(button_Click);

            return newButton;
        }

        /// <summary>
        /// Names are normalised to the XAML suffixes: "M3U8 (UTF-8)" contains "M3U" and "8", so it
        /// becomes "M3U8"; a plain "M3U" has no "8" and stays unchanged. The CUE test runs second,
        /// so it wins when both match.
        /// </summary>
        private Controls.PlaylistToggleButton GetAvailableExtensionButton(string extName)
        {
            if(extName.Contains("M3U") && extName.Contains("8"))
            {
                extName = "M3U8";
            }
            if(extName.Contains("CUE"))
            {
                extName = "CUE";
            }

            // FindName searches the page's XAML names and returns null when none match, which
            // tells the caller to create a button.
            return this.CodecStackPanel.FindName("PlaylistButton_" + extName) as Controls.PlaylistToggleButton;
        }
    }
}
