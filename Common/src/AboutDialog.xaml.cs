using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using Ash_Lang2.Interop;

namespace Common
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : AshWindowBase
    {
        /// <summary>Hyperlink types shown on main AboutDialog, that can be handled by OnLinkClicked event</summary>
        public enum LinkType
        {
            /// <summary>EULA linkt clicked</summary>
            EULA,
            /// <summary>Privacy Policy link clicked</summary>
            PrivacyPolicy,
            /// <summary>Uninstall Instructions link clicked</summary>
            UninstallInstructions
        }
        /// <summary>Function definition for OnLinkClicked event</summary>
        /// <param name="type">type of link that was clicked</param>
        public delegate void OnLinkClickedHandler(LinkType type);
        /// <summary>Event that will be fired whenever a link was clicked by the used</summary>
        public event OnLinkClickedHandler OnLinkClicked;

        /// <summary>
        /// Create new AboutDialog
        /// </summary>
        /// <param name="bBetaLogo">should the dialog show the beta logo symbol on the top right</param>
        public AboutDialog(bool bBetaLogo)
        {
            // DataContext is the dialog itself so the XAML bindings to Header, ProductText,
            // ProductCopyright, BackgroundBrush and ButtonGridStyle resolve against these
            // dependency properties.
            this.InitializeComponent();
            this.DataContext = this;
            this.ResizeMode = ResizeMode.NoResize;

            if (!bBetaLogo)
            {
                // Hidden rather than Collapsed, so the beta badge keeps its layout slot in row 0
                // either way.
                BetaLogoImage.Visibility = Visibility.Hidden;
            }

            // The link panel starts hidden and is only revealed in OnContentRendered once a
            // listener has subscribed to OnLinkClicked; without a handler the EULA and policy
            // links would do nothing.
            linkPanel.Visibility = Visibility.Hidden;
            // The left margin of 83 leaves room beside the content, where the product logo is
            // expected to sit.
            this.contentGrid.Margin = new Thickness(83, 8, 8, 8);

        }
        /// <summary>
        /// overrides OnContentRendered from Window base class.  Calls base OnContentRendered first, then additionally
        /// shows the linkpanel if a handler for the link clicked event is registered
        /// </summary>
        /// <param name="e">the Eventargs</param>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Checked at render time rather than in the constructor, because callers subscribe
            // after constructing the dialog and before showing it.
            if (OnLinkClicked != null)
            {
                linkPanel.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// the grid onto which users can add arbitrary content
        /// </summary>
        public Grid ContentGrid
        {
            get { return this.contentGrid; }
        }
        /// <summary>
        /// the header user control
        /// </summary>
        public UserControl Header
        {
            get { return (UserControl)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        /// <summary>
        /// dependency property for <see cref="Header"/>.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(UserControl), typeof(AboutDialog));
        /// <summary>
        /// dependency property for <see cref="ProductText"/>.
        /// </summary>
        public static readonly DependencyProperty ProductTextProperty = DependencyProperty.Register("ProductText", typeof(string), typeof(AboutDialog));
        /// <summary>
        /// dependency property for <see cref="ProductCopyright"/>.
        /// </summary>
        public static readonly DependencyProperty ProductCopyrightProperty = DependencyProperty.Register("ProductCopyright", typeof(string), typeof(AboutDialog)
            , new PropertyMetadata("Copyright (C) 2008-2012 Pelmerel Technology GmbH Co. KG"));
        /// <summary>
        /// dependency property for <see cref="BackgroundBrush"/>.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(AboutDialog));

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog; both Enter and Escape
            // reach this handler because the button is IsDefault and IsCancel.
            this.DialogResult = true;
        }
        /// <summary>
        /// add a wrapping text block as child content
        /// </summary>
        /// <param name="text">text to show</param>
        public void addStaticTextBlock(string text)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = text;
            textBlock.TextWrapping = TextWrapping.Wrap;
            CopyrightStackPanel.Children.Add(textBlock);
        }
        /// <summary>
        /// add an image as child content
        /// </summary>
        /// <param name="imageSource">bitmap image source</param>
        /// <param name="alignment">horizontal alignment of image</param>
        public void addImage(System.Windows.Media.ImageSource imageSource, HorizontalAlignment alignment)
        {
            Image image = new Image();
            image.HorizontalAlignment = alignment;
            image.Stretch = System.Windows.Media.Stretch.None;
            image.Source = imageSource;
            System.Windows.Media.RenderOptions.SetBitmapScalingMode(image, System.Windows.Media.BitmapScalingMode.HighQuality);
            CopyrightStackPanel.Children.Add(image);
        }
        /// <summary>
        /// add an arbitrary child element
        /// </summary>
        /// <param name="element">any class or derived type of System.Windows.UIElement</param>
        public void addElement(System.Windows.UIElement element)
        {
            CopyrightStackPanel.Children.Add(element);
        }
        /// <summary>
        /// add text as child content to indicate the usage of freeimage sources
        /// </summary>
        public void addFreeImageText()
        {
            addStaticTextBlock(Lang._("Common.AboutDialog.FreeImage", "This software uses the FreeImage open source image library. See http://freeimage.sourceforge.net for details."));
        }
        /// <summary>
        /// add text as child content to indicate the usage of the ffmpeg library
        /// </summary>
        public void addFfmpegText()
        {
            addStaticTextBlock(Lang._("Common.AboutDialog.FFmpeg", "This software uses parts of the ffmpeg library, which is copyright (c)2001 Fabrice Bellard. The library is covered by the GNU Lesser General Public Licence version 2.1 which can be found in the installation directory"));
        }

        /// <summary>
        /// add text as child content to indicate the usage of freesfx sounds
        /// </summary>
        public void addFreeSfxText()
        {
            addStaticTextBlock(Lang._("Common.AboutDialog.sfxtext", "This software uses sounds from the http://www.freesfx.co.uk/ website."));
        }
        /// <summary>
        /// Gets/Sets the Brush used for the DialogBackground
        /// </summary>
        public Brush BackgroundBrush
        {
            get { return (Brush)this.GetValue(BackgroundBrushProperty); }
            set { this.SetValue(BackgroundBrushProperty, value); }
        }
        /// <summary>
        /// Get/Sets the product copyright message shown beside the product logo
        /// </summary>
        public string ProductCopyright
        {
            get { return (string)this.GetValue(ProductCopyrightProperty); }
            set { this.SetValue(ProductCopyrightProperty, value); }
        }
        /// <summary>
        /// Gets/sets the product text shown at the top of the dialog (e.g. product name and version information)
        /// </summary>
        public string ProductText
        {
            get { return (string)this.GetValue(ProductTextProperty); }
            set { this.SetValue(ProductTextProperty, value); }
        }

        /// <summary> dependency property for <see cref="ButtonGridStyle"/>.</summary>
        public static readonly DependencyProperty ButtonGridStyleProperty = DependencyProperty.Register("ButtonGridStyle", typeof(Style), typeof(AboutDialog));

        /// <summary>Get/Sets the style used for the button panel at the bottom of the dialog</summary>
        public Style ButtonGridStyle
        {
            get { return (Style)this.GetValue(ButtonGridStyleProperty); }
            set { this.SetValue(ButtonGridStyleProperty, value); }
        }

        #region hyperlink clicked event handler for freestyle controls

        /// <summary>
        /// handle hyperlink navigation event by calling system default browser 
        /// </summary>
        /// <param name="sender">the hyperlink</param>
        /// <param name="e">not used</param>
        private void onHyperlinkNavigate(object sender, RoutedEventArgs e)
        {
            // Always opens linkPelmerel's address, whichever hyperlink raised the event, so this
            // handler only suits that one link.
            Process.Start(new ProcessStartInfo(linkPelmerel.NavigateUri.ToString()) { UseShellExecute = true });
            // Marks the navigation as handled so WPF does not try to navigate the hyperlink inside
            // the window as well.
            e.Handled = true;
        }
        #endregion
        #region hyperlink clicked event handler for XAML-defined controls
        /// <summary>
        /// handle onclick event of a predefined hyperlink. The TargetName of each hyperlink
        /// holds the name of its <see cref="LinkType"/>
        /// </summary>
        /// <param name="sender">the hyperlink</param>
        /// <param name="e">not used</param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hl = sender as Hyperlink;
            if (hl != null)
            {
                // TargetName must match a LinkType member name exactly; Enum.Parse throws
                // ArgumentException for any other value, so renaming an enum member or a
                // TargetName breaks the link.
                LinkType type = (LinkType)Enum.Parse(typeof(LinkType), hl.TargetName);
                // Uses the null-conditional call so a click with no subscribers is ignored.
                OnLinkClicked?.Invoke(type);
            }
        }
        #endregion

    }
}
