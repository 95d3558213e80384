using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Ash_Lang2.Interop;
using MusicStudio.Controls;
using MusicStudio.Controls.Codec;
using MusicStudio.Classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MusicStudio.Interfaces;

namespace MusicStudio.Pages
{
    /// <summary>
    /// Interaction logic for CodecPage.xaml
    /// </summary>
    public partial class CodecPage : WizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        // Config
        public static readonly string FALLBACK_FILE_FORMAT = "mp3";


        // Members
        private ToggleButton selectedButton = null;
        private LoadCompletedEventHandler m_onSettingsPageLoadedCallback = null;
        private bool m_bForcedToSingleCodec = false;


        // +--------+
        // | Public |
        // +--------+

        public CodecPage(ICodec forcedPreSelectedCodec, bool provideDeviceFormats = true)
        {
            InitializeComponent();

            // Set Title
            PageTitle = Lang._("MusicStudio.Pages.CodecPage.Title", "Select output format and quality");
            HelpTopic = Constants.HelpTopic_CodecPage;

            checkFeatuesSupported();
            
            {
                // Check participating pages
                {
                    // The constructor clears any previously chosen codec, so a codec is only set
                    // once OnEnter or a button click assigns one.
                    if (AppInfo.Project is ISelectedCodec) {
                        // Reset the user selected codec, since this page is pre-navigated in initial constructor
                        (AppInfo.Project as ISelectedCodec).Codec = null;
                    }

                }
                
            }


            bool provideDeviceOptions = provideDeviceFormats && AppInfo.Features.EnableDeviceFormats;
            string settingsRegistryFormat = Constants.Registry_Codec_Settings.Replace("%PROJECTID%", AppInfo.Project.ID);

            // Any non-null forced codec switches the page to single-codec mode, which also keeps
            // the saved per-project choice unchanged on leaving.
            m_bForcedToSingleCodec = forcedPreSelectedCodec != null;

            string selectedCodecID = null;
            if (m_bForcedToSingleCodec) {
                selectedCodecID = forcedPreSelectedCodec.ID;
            } else {
                selectedCodecID = AppInfo.ValueStore.LoadString(Constants.Registry_Codec_Selected.Replace("%PROJECTID%", AppInfo.Project.ID), FALLBACK_FILE_FORMAT);
            }

            // A forced device format needs the device panel, so forcing one while device formats
            // are disallowed is rejected up front instead of showing an empty page.
            if (m_bForcedToSingleCodec && forcedPreSelectedCodec.IsDeviceFormat && !provideDeviceOptions) {
                throw new ArgumentException("Device formats not allowed, while page is forced to select one!");
            }


            // Show device formats panel if 
            // - Single, since it's the only available choice
            // - If allowed by user settings
            // - Allowed due to project configuration
            if (m_bForcedToSingleCodec && !forcedPreSelectedCodec.IsDeviceFormat) {
                DeviceSelectionPanel.Visibility = Visibility.Collapsed;

            } else if (!provideDeviceOptions) {
                // the case where saved settings contain a device format, however they are disallowed
                DeviceSelectionPanel.Visibility = Visibility.Collapsed;

                // A saved device format is replaced by the fallback when device formats are
                // disallowed, since no device button will exist to show it as selected.
                for (int i = 0; i < CodecFactory.DeviceFormats.Count; i++) {
                    if (CodecFactory.DeviceFormats[i].ID == selectedCodecID) {
                        selectedCodecID = FALLBACK_FILE_FORMAT;
                        break;
                    }
                }

            } else {

                // Load device formats
                for (int i = 0; i < CodecFactory.DeviceFormats.Count; i++) {
                    ICodec codec = CodecFactory.DeviceFormats[i];

                    codec.Load(settingsRegistryFormat.Replace("%CODECID%", codec.ID));

                    ToggleButton button = GetAvailableCodecButton(DeviceStackPanel, codec.Name);

                    // In single-codec mode every other codec still loads its settings, but its
                    // button is removed so only the forced format can be chosen.
                    if (m_bForcedToSingleCodec && forcedPreSelectedCodec != codec) {
                        // Remove all non-selected supported codecs
                        if (button != null) {
                            DeviceStackPanel.Children.Remove(button);
                        }

                        continue;
                    }

                    // Otherwise create the button if necessary, since the codec wasn't supported by default
                    if (button == null) {
                        button = CreateNewCodecButton(codec.Name);
                        DeviceStackPanel.Children.Add(button);
                    }


                    button.DataContext = codec;

                    // Toggle selected state and store button
                    if (selectedCodecID == codec.ID) {
                        button.IsChecked = true;
                        selectedButton = button;

                    } else {
                        button.IsChecked = false;
                    }
                }
            }

            // A forced device format leaves nothing to choose among the general formats, so their
            // panel is hidden and their settings are not loaded here.
            if ( m_bForcedToSingleCodec && forcedPreSelectedCodec.IsDeviceFormat ) {
                // Collapse the panel; no one wants to see an unused control.
                CodecSelectionPanel.Visibility = Visibility.Collapsed;

                return;
            }

            // Load media codecs
            for (int i = 0; i < CodecFactory.Codecs.Count; i++) {
                ICodec codec = CodecFactory.Codecs[i];

                codec.Load(settingsRegistryFormat.Replace("%CODECID%", codec.ID));

                ToggleButton button = GetAvailableCodecButton(CodecStackPanel, codec.Name);

                if (m_bForcedToSingleCodec && forcedPreSelectedCodec != codec) {
                    // Remove all non-selected supported codecs
                    if (button != null) {
                        CodecStackPanel.Children.Remove(button);
                    }

                    continue;
                }

                // Otherwise create the button if necessary, since the codec wasn't supported by default
                if (button == null) {
                    button = CreateNewCodecButton(codec.Name);
                    CodecStackPanel.Children.Add(button);
                }

                button.DataContext = codec;

                // Toggle selected state and store button
                if (selectedCodecID == codec.ID) {
                    button.IsChecked = true;
                    selectedButton = button;

                } else {
                    button.IsChecked = false;
                }
            }
        }

        public override bool CanLeavePage(bool nextPage)
        {
            if (!base.CanLeavePage(nextPage)) {
                return false;
            }

            return AppInfo.Project.CanLeavePage(nextPage, this);
        }


        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // Add event handler for settings page
            m_onSettingsPageLoadedCallback = new LoadCompletedEventHandler(NavigationService_LoadCompleted);
            // The handler is attached on every entry and detached in OnLeave, so it is never
            // registered twice while the page is shown.
            CodecSettings.NavigationService.LoadCompleted += m_onSettingsPageLoadedCallback;

            // When no saved or forced ID matched a button, nothing is selected and no settings
            // page is shown until the user clicks one.
            if (selectedButton != null) {
                ISelectedCodec selectedCodecProject = AppInfo.GetProjectAs<ISelectedCodec>();

                if (selectedCodecProject != null) {
                    // Set user selected codec
                    ICodec selectedCodec = selectedButton.DataContext as ICodec;
                    selectedCodecProject.Codec = selectedCodec;

                    // Show codec settings
                    NavigateToCodecSettingsPage(selectedCodec.SettingsPage);
                }
            }
        }


        public override void OnLeave(bool nextPage)
        {
            base.OnLeave(nextPage);

            // Navigating to null fades the settings out and empties the frame, so the settings
            // page is not left loaded while another wizard page is active.
            NavigateToCodecSettingsPage(null);

            // Remove event handler for settings page
            if (m_onSettingsPageLoadedCallback != null) {
                CodecSettings.NavigationService.LoadCompleted -= m_onSettingsPageLoadedCallback;
            }

            m_onSettingsPageLoadedCallback = null;



            // Store all codecs, regardless of whether the page is left "forward" or "backward"
            foreach (ICodec codec in CodecFactory.Codecs) {
                string settingsRegistry = Constants.Registry_Codec_Settings.Replace("%PROJECTID%", AppInfo.Project.ID).Replace("%CODECID%", codec.ID);
                codec.Store(settingsRegistry);
            }

            // Device formats are only loaded when their panel is shown, so only then are they stored
            if (DeviceSelectionPanel.Visibility == Visibility.Visible) {
                foreach (ICodec codec in CodecFactory.DeviceFormats) {
                    string settingsRegistry = Constants.Registry_Codec_Settings.Replace("%PROJECTID%", AppInfo.Project.ID).Replace("%CODECID%", codec.ID);
                    codec.Store(settingsRegistry);
                }
            }


            // Print the codec when leaving the page "forward"
            if (nextPage) {

                // Log chosen codec
                if (AppInfo.Project is ISelectedCodec) {
                    ISelectedCodec selectedCodec = AppInfo.GetProjectAs<ISelectedCodec>();

                    // This assumes a codec was chosen; with no selection Codec is null and reading
                    // its ID below would fail.
                    log.Info("Selected Codec: " + Utils.printCodec(selectedCodec.Codec));

                    // Store chosen codec
                    if (!m_bForcedToSingleCodec) {
                        AppInfo.ValueStore.StoreString(Constants.Registry_Codec_Selected.Replace("%PROJECTID%", AppInfo.Project.ID), selectedCodec.Codec.ID);
                    }
                }


                IProject projectAsIProject = AppInfo.GetProjectAs<IProject>();
                // The flag is cleared only on leaving forward, once an output format has been
                // committed.
                if (projectAsIProject != null && projectAsIProject.CloseAppWithoutMessage) {
                    projectAsIProject.CloseAppWithoutMessage = false;
                }
            }
   
        }

        private void checkFeatuesSupported()
        {
            if (!AppInfo.Features.EnableMp3Support) {
                CodecButton_MP3.Visibility = Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableWmaSupport) {
                CodecButton_WMA.Visibility = Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableOggSupport) {
                CodecButton_OGG.Visibility = Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableWavSupport) {
                CodecButton_WAV.Visibility = Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableFlacSupport) {
                CodecButton_FLAC.Visibility = Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableOpusSupport) {
                CodecButton_OPUS.Visibility = Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableAacSupport) {
                CodecButton_AAC.Visibility = Visibility.Collapsed;
            }
            if (!AppInfo.Features.EnableApeSupport) {
                CodecButton_APE.Visibility = Visibility.Collapsed;
            }
        }

        // +---------+
        // | Private |
        // +---------+

        void button_Click(object sender, RoutedEventArgs e)
        {
            // The codec panel is disabled for the duration of the click so a second click cannot
            // start another selection before this one finishes.
            CodecStackPanel.IsEnabled = false;
            
            ISelectedCodec selectedCodecProject = AppInfo.GetProjectAs<ISelectedCodec>();

            if (selectedCodecProject != null) {
                ToggleButton button = sender as ToggleButton;

                // Add a guard
                if (!button.IsChecked.GetValueOrDefault()) {
                    button.IsChecked = true;
                }

                ICodec selectedCodec = button.DataContext as ICodec;

                // Store selected codec and load settings page
                if (selectedCodec != selectedCodecProject.Codec) {
                    selectedCodecProject.Codec = selectedCodec;

                    // Set other button to unchecked if not already reset (by AC/Device functionality)
                    if (selectedButton != null && (selectedButton != button)) {
                        selectedButton.IsChecked = false;
                    }

                    selectedButton = button;

                    // Show codec settings
                    NavigateToCodecSettingsPage(selectedCodec.SettingsPage);
                }
            }  else {
                throw new Exception("ISelectedCodec not found");
            }

            CodecStackPanel.IsEnabled = true;
        }

        /// <summary>
        /// Returns a ToggleButton for the supplied codec, if it is available, via the parent panel which hosts it.
        /// Otherwise, it returns null.
        /// </summary>
        /// <param name="parentPanel"></param>
        /// <param name="codecName"></param>
        /// <returns></returns>
        private ToggleButton GetAvailableCodecButton(FrameworkElement parentPanel, String codecName) {
            // FindName resolves names within this page's XAML namescope, so only buttons declared
            // in the markup are found; buttons built in code have no name and are never returned.
            return parentPanel.FindName("CodecButton_" + codecName) as ToggleButton;
        }

        private ToggleButton CreateNewCodecButton(string codecName)
        {
            ToggleButton btn = new ToggleButton() {
                // Content is already provided by the style
                Content = null
            };

            string styleString = string.Format("MusicStudio.Style.PageButtons.{0}", codecName);

            // If no resource has that name the lookup gives null, and the button falls back to the
            // default ToggleButton style with no content.
            btn.Style = Application.Current.Resources[styleString] as Style;
            btn.Click += button_Click;

            return btn;
        }

        private void NavigateToCodecSettingsPage(string codecSettingsPage)
        {
            Storyboard sb = (Storyboard)Resources["SettingsFadeOut"];
            // The fade-out storyboard is cloned so each call gets its own Completed handler;
            // adding handlers to the shared resource would make every earlier navigation target
            // fire again on later fades.
            sb = sb.Clone();

            if (codecSettingsPage == null || codecSettingsPage.Length < 1) {
                // An empty or null page name clears the frame without fading back in, so the
                // settings area stays at zero opacity until the next real navigation.
                sb.Completed += (s2, e2) => {
                    CodecSettings.Navigate((Uri)null);
                };

            } else {
                sb.Completed += (s2, e2) => {
                    // The codecs name their pages from the application root; a path relative to
                    // the frame would be taken as relative to this page's own folder.
                    CodecSettings.Navigate(new Uri("/" + codecSettingsPage, UriKind.RelativeOrAbsolute));
                    BeginStoryboard((Storyboard)Resources["SettingsFadeIn"]);
                };
            }

            BeginStoryboard(sb);
        }

        void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Loads with no content or no URI, such as clearing the frame, carry no settings page
            // to hook up.
            if (e.Content == null || e.Uri == null) {
                return;
            }

            ICodec codec = null;

            // The codec comes from the selected button when there is one, and only otherwise from
            // the project.
            if (selectedButton != null) {
                codec = selectedButton.DataContext as ICodec;
            } else {
                codec = AppInfo.GetProjectAs<ISelectedCodec>().Codec;
            }

            if (codec == null) {
                throw new Exception("no codec");
            }
            Console.WriteLine("-> SettingsPageCodec: " + codec.ToString());

            // Every page named by a codec's SettingsPage must derive from CodecSettingsBase,
            // otherwise this cast throws.
            CodecSettingsBase settings = (CodecSettingsBase)e.Content;
            settings.Codec = codec;
        }

    }
}
