/*
 * Settings window that styles itself from theme data in AppHelper.Captions, loads the current
 * values into its controls and writes them back when Save is pressed. Window_Loaded does all the
 * styling first and then calls LoadGeneralSettings, which reads the per-user registry, files in
 * AppHelper.BaseDirectory and one machine-wide registry key. Depending on ServerFilesType it then
 * calls either LoadAdvancedSettings, which reads an INI file, or LoadAlternateSettings, which
 * reads AppHelper's config values. SaveButton_Click mirrors this: SaveGeneralSettings always runs,
 * and then at most one of SaveAdvancedSettings or SaveAlternateSettings runs, chosen by the same
 * ServerFilesType comparison. The tab buttons switch panels through SelectTab, and the buttons
 * play theme sounds on click or hover.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MediaHelpers;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Resources;
using Path = System.IO.Path;

namespace ZeroLauncher.Modules
{
    /// <summary>
    /// Interaction logic for Settings_General.2.xaml
    /// </summary>
    public partial class Settings_General : Window
    {

        /// <summary>
        /// Tab most recently highlighted by SelectTab.
        /// </summary>
        private Button _selectedTab;

        /// <summary>
        /// Panel most recently shown by SelectTab.
        /// </summary>
        private Grid _selectedPanel;

        /// <summary>
        /// The constructor only builds the XAML tree. All theming and value loading waits for
        /// Window_Loaded.
        /// </summary>
        public Settings_General()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns one sub-section of the theme object stored under StringTable.Resource103 in
        /// AppHelper.Captions. Every style helper below reads through it, so any section name
        /// passed in must exist there.
        /// </summary>
        private static JToken ThemeSection(string section)
        {
            return AppHelper.Captions[StringTable.Resource103()][section];
        }

        /// <summary>
        /// Parses the string stored under key with WPF's ColorConverter, which accepts named
        /// colours and hex forms such as #FF202020, and wraps it in a brush. Each call creates a
        /// new brush, so controls styled from the same key do not share one instance.
        /// </summary>
        private static SolidColorBrush ThemeBrush(string section, string key)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)ThemeSection(section)[key]));
        }

        /// <summary>
        /// Read from ServerConfig on every access and never cached. Window_Loaded, SaveButton_Click
        /// and TabAdvancedButton_Click all compare it with the same two StringTable values.
        /// Resource155 selects the advanced mode and Resource46 the alternate mode. Any other value
        /// gets only the general settings.
        /// </summary>
        private static string ServerFilesType
        {
            get { return (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource45()]; }
        }

        /// <summary>
        /// Full path built from AppHelper.BaseDirectory and a file name from ServerConfig. It is
        /// used as the value name, not the data, in the machine-wide key Resource167, so the
        /// DepCheck state is tracked per executable path. Path.Combine returns the configured part
        /// alone when that part is already rooted.
        /// </summary>
        private static string ExecutablePath
        {
            get { return Path.Combine(AppHelper.BaseDirectory, (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource80()]); }
        }

        /// <summary>
        /// INI file in AppHelper.BaseDirectory. LoadAdvancedSettings reads it and
        /// SaveAdvancedSettings writes it.
        /// </summary>
        private static string IniPath
        {
            get { return Path.Combine(AppHelper.BaseDirectory, StringTable.Resource180()); }
        }

        /// <summary>
        /// Looks up the click sound name in the theme on each call and passes it to
        /// AppHelper.PlaySound.
        /// </summary>
        private static void PlayClickSound()
        {
            AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
        }

        /// <summary>
        /// Same lookup as PlayClickSound, under a different key. Every MouseEnter handler below
        /// uses it.
        /// </summary>
        private static void PlayHoverSound()
        {
            AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
        }

        /// <summary>
        /// Copies font size, foreground colour and font family from one theme section onto any
        /// Control. Window_Loaded uses it for Labels, which ApplyControlTheme never touches.
        /// </summary>
        private static void ApplyFontStyle(Control control, string section)
        {
            control.FontSize = (int)ThemeSection(section)[StringTable.Resource17()];
            control.Foreground = ThemeBrush(section, StringTable.Resource18());
            control.FontFamily = AppHelper.GetFontFamily((string)ThemeSection(section)[StringTable.Resource19()]);
        }

        /// <summary>
        /// TextBlock is not a Control, so this variant sets only foreground and font family. Font
        /// size stays as the XAML sets it.
        /// </summary>
        private static void ApplyTextStyle(TextBlock textBlock, string section)
        {
            textBlock.Foreground = ThemeBrush(section, StringTable.Resource18());
            textBlock.FontFamily = AppHelper.GetFontFamily((string)ThemeSection(section)[StringTable.Resource19()]);
        }

        /// <summary>
        /// Reads an INI value as text through AppHelper.ReadIniValue, parses it as an integer and
        /// treats any non-zero number as true: "0" gives false, while "1" or "2" gives true. Text
        /// that is not a whole number makes Convert.ToInt32 throw FormatException. The flag
        /// argument is passed to ReadIniValue unchanged.
        /// </summary>
        private static bool ReadIniFlag(string section, string key, bool flag)
        {
            return Convert.ToBoolean(Convert.ToInt32(AppHelper.ReadIniValue(section, key, StringTable.Resource48(), IniPath, flag)));
        }

        // Theme fonts, colours and images for every control in the visual tree
        private void ApplyControlTheme(DependencyObject dpo)
        {
            // Depth-first walk over the visual tree. Each child is styled by its type and then
            // recursed into, even when it matched, so controls nested inside a styled control's
            // template get styled as well.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(dpo); i++)
            {
                var child = VisualTreeHelper.GetChild(dpo, i);
                switch (child)
                {
                    // Check boxes and radio buttons take their font and colour from theme section
                    // Resource104, the same section Window_Loaded uses for several labels.
                    case CheckBox checkBox:
                        ApplyFontStyle(checkBox, StringTable.Resource104());

                        // Both template parts are found by name, but the image paths are fixed
                        // StringTable values. All check boxes therefore share one pair of images
                        // instead of taking paths from the theme.
                        MediaHelper.LoadImage((Image)checkBox.Template.FindName(StringTable.Resource12(), checkBox), StringTable.Resource105(), false);
                        MediaHelper.LoadImage((Image)checkBox.Template.FindName(StringTable.Resource14(), checkBox), StringTable.Resource106(), false);

                        break;
                    case RadioButton radioButton:
                        ApplyFontStyle(radioButton, StringTable.Resource104());

                        // Same two template part names as the CheckBox case, with a separate pair
                        // of image resources.
                        MediaHelper.LoadImage((Image)radioButton.Template.FindName(StringTable.Resource12(), radioButton), StringTable.Resource107(), false);
                        MediaHelper.LoadImage((Image)radioButton.Template.FindName(StringTable.Resource14(), radioButton), StringTable.Resource108(), false);

                        break;
                    case TextBox textBox:
                        // TextBox and ComboBox share theme section Resource109. Only TextBox also
                        // gets a foreground, a border and a font family.
                        textBox.FontSize = (int)ThemeSection(StringTable.Resource109())[StringTable.Resource17()];
                        textBox.Foreground = ThemeBrush(StringTable.Resource109(), StringTable.Resource18());
                        textBox.Background = ThemeBrush(StringTable.Resource109(), StringTable.Resource110());

                        // One theme number sets the border thickness on all four sides.
                        textBox.BorderThickness = new Thickness((int)ThemeSection(StringTable.Resource109())[StringTable.Resource22()]);
                        textBox.BorderBrush = ThemeBrush(StringTable.Resource109(), StringTable.Resource21());

                        textBox.FontFamily = AppHelper.GetFontFamily((string)ThemeSection(StringTable.Resource109())[StringTable.Resource19()]);

                        break;
                    // ComboBox gets only font size and background. Its text colour and font stay
                    // as the XAML sets them.
                    case ComboBox comboBox:
                        comboBox.FontSize = (int)ThemeSection(StringTable.Resource109())[StringTable.Resource17()];
                        comboBox.Background = ThemeBrush(StringTable.Resource109(), StringTable.Resource110());

                        break;
                }

                ApplyControlTheme(child);
            }
        }

        //* Shared handling of the tab buttons
        private void SelectTab(object btn, object grd = null)
        {
            ((Image)TabGeneralButton.Template.FindName(StringTable.Resource14(), TabGeneralButton)).Visibility = Visibility.Collapsed;
            ((Image)TabAdvancedButton.Template.FindName(StringTable.Resource14(), TabAdvancedButton)).Visibility = Visibility.Collapsed;
            ((Image)TabReservedButton.Template.FindName(StringTable.Resource14(), TabReservedButton)).Visibility = Visibility.Collapsed;
            ((Image)TabAboutButton.Template.FindName(StringTable.Resource14(), TabAboutButton)).Visibility = Visibility.Collapsed;

            // At this point the Resource14 image of all four tab buttons, the reserved one
            // included, is collapsed. Only the passed tab shows it again, so at most one tab
            // appears highlighted, and none when btn is null.
            if (btn != null)
            {
                // The tab Click handlers pass their sender here, so the cast throws if such a
                // handler is attached to an element that is not a Button.
                _selectedTab = (Button)btn;
                (_selectedTab.Template.FindName(StringTable.Resource14(), _selectedTab) as Image).Visibility = Visibility.Visible;
            }

            //* Hide every options panel
            GeneralPanel.Visibility = Visibility.Collapsed;
            AdvancedPanel.Visibility = Visibility.Collapsed;
            AboutPanel.Visibility = Visibility.Collapsed;

            // With grd null, all three panels stay collapsed and no panel is shown.
            if (grd != null)
            {
                _selectedPanel = (Grid)grd;
                // Every panel is placed at the same left/top offset from theme section
                // Resource111. The offset is reapplied on each switch, so the shown panel always
                // sits at that spot regardless of its XAML margin.
                _selectedPanel.Margin = new Thickness((int)ThemeSection(StringTable.Resource111())[StringTable.Resource9()],
                    (int)ThemeSection(StringTable.Resource111())[StringTable.Resource10()], 0, 0);
                _selectedPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sizes, places and skins a plain button entirely from one theme section: width, height, a
        /// left/top margin with right and bottom always 0, and the paths of its two template images
        /// Resource12 and Resource14. Unlike TabButtonDesign, the image paths here come from the
        /// theme.
        /// </summary>
        private void ButtonDesign(Button button, string section)
        {
            button.Width = (int)ThemeSection(section)[StringTable.Resource5()];
            button.Height = (int)ThemeSection(section)[StringTable.Resource6()];
            button.Margin = new Thickness((int)ThemeSection(section)[StringTable.Resource9()], (int)ThemeSection(section)[StringTable.Resource10()], 0, 0);

            MediaHelper.LoadImage((Image)button.Template.FindName(StringTable.Resource12(), button), (string)ThemeSection(section)[StringTable.Resource11()], false);
            MediaHelper.LoadImage((Image)button.Template.FindName(StringTable.Resource14(), button), (string)ThemeSection(section)[StringTable.Resource13()], false);
        }

        /// <summary>
        /// Styles the text part of a tab button's template from theme section Resource114 and sets
        /// its translated caption. All tabs share the same two fixed images, and SelectTab toggles
        /// the Resource14 image to mark the current tab.
        /// </summary>
        private void TabButtonDesign(Button button, string textKey)
        {
            var text = (TextBlock)button.Template.FindName(StringTable.Resource113(), button);
            text.FontSize = (int)ThemeSection(StringTable.Resource114())[StringTable.Resource17()];
            text.Foreground = ThemeBrush(StringTable.Resource114(), StringTable.Resource18());
            text.FontFamily = AppHelper.GetFontFamily((string)ThemeSection(StringTable.Resource114())[StringTable.Resource19()]);
            text.Text = AppHelper.Translate(textKey);

            MediaHelper.LoadImage((Image)button.Template.FindName(StringTable.Resource12(), button), StringTable.Resource116(), false);
            MediaHelper.LoadImage((Image)button.Template.FindName(StringTable.Resource14(), button), StringTable.Resource117(), false);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //* Option TopBar
            var btnBarHeight = 36;

            // The three visible tabs form a column that starts at the theme's left/top offset,
            // each tab 36 units below the previous one. With a top of 100, the General, Advanced
            // and About tabs get 100, 136 and 172. TabReservedButton gets no margin here and keeps
            // its XAML position.
            var tabLeft = (int)ThemeSection(StringTable.Resource112())[StringTable.Resource9()];
            var tabTop = (int)ThemeSection(StringTable.Resource112())[StringTable.Resource10()];

            TabGeneralButton.Margin = new Thickness(tabLeft, tabTop, 0, 0);
            TabAdvancedButton.Margin = new Thickness(tabLeft, tabTop + btnBarHeight, 0, 0);
            TabAboutButton.Margin = new Thickness(tabLeft, tabTop + btnBarHeight * 2, 0, 0);

            // These calls look up template parts with Template.FindName, which needs each button's
            // template to be applied already. That is why the styling runs in the Loaded handler
            // instead of the constructor.
            TabButtonDesign(TabGeneralButton, StringTable.Resource115());
            TabButtonDesign(TabAdvancedButton, StringTable.Resource118());
            TabButtonDesign(TabReservedButton, StringTable.Resource119());
            TabButtonDesign(TabAboutButton, StringTable.Resource120());

            // Runs before the explicit calls below. The ApplyFontStyle calls that follow therefore
            // override the type-based theme for the controls they name.
            ApplyControlTheme(this);

            //* Window frame
            Background = null;
            // Width and height use the same keys as ButtonDesign, but they are read from the
            // theme's root object rather than from a sub-section.
            Width = (int)AppHelper.Captions[StringTable.Resource103()][StringTable.Resource5()];
            Height = (int)AppHelper.Captions[StringTable.Resource103()][StringTable.Resource6()];

            //* Background
            MediaHelper.LoadImage(BackgroundBrush, (string)AppHelper.Captions[StringTable.Resource103()][StringTable.Resource87()], false);

            // Each button reads its own theme section. ButtonDesign lists the keys it uses.
            ButtonDesign(CancelButton, StringTable.Resource121());
            ButtonDesign(SaveButton, StringTable.Resource122());
            ButtonDesign(HelpButton, StringTable.Resource123());

            ApplyFontStyle(UserIdLabel, StringTable.Resource124());
            UserIdLabel.Content = AppHelper.Translate(StringTable.Resource125());

            ApplyFontStyle(ResolutionLabel, StringTable.Resource124());
            ApplyFontStyle(ResolutionHintLabel, StringTable.Resource126());

            // The resolution choices come from ProfileConfig, where each array entry supplies the
            // displayed text and the integer code stored in the registry. Every entry needs both
            // keys: casting a missing or non-integer value with (int) throws, which aborts the
            // rest of Window_Loaded.
            List<KeyValuePair<string, int>> keyValuePairs = new List<KeyValuePair<string, int>>();

            foreach (JObject jo in (JArray)AppHelper.ProfileConfig[StringTable.Resource127()])
            {
                string cnt = (string)jo[StringTable.Resource128()];

                int val = (int)jo[StringTable.Resource129()];

                keyValuePairs.Add(new KeyValuePair<string, int>(cnt, val));
            }

            // The items are KeyValuePair instances. DisplayMemberPath and SelectedValuePath below
            // choose which member is shown and which member becomes SelectedValue.
            ResolutionCombo.ItemsSource = keyValuePairs;
            ResolutionCombo.DisplayMemberPath = StringTable.Resource130();
            ResolutionCombo.SelectedValuePath = StringTable.Resource131();      // the matching code value

            ResolutionLabel.Content = AppHelper.Translate(StringTable.Resource132());
            ResolutionHintLabel.Content = AppHelper.Translate(StringTable.Resource133());

            ApplyFontStyle(ColorDepthLabel, StringTable.Resource124());
            ApplyFontStyle(Color16Radio, StringTable.Resource104());
            ApplyFontStyle(Color32Radio, StringTable.Resource104());
            ApplyFontStyle(ColorDepthHintLabel, StringTable.Resource126());

            ColorDepthLabel.Content = AppHelper.Translate(StringTable.Resource134());
            ColorDepthHintLabel.Content = AppHelper.Translate(StringTable.Resource135());
            OpenGLCheck.Content = AppHelper.Translate(StringTable.Resource136());

            ApplyFontStyle(SoundLabel, StringTable.Resource104());
            ApplyFontStyle(SoundHintLabel, StringTable.Resource126());

            SoundLabel.Content = AppHelper.Translate(StringTable.Resource137());
            SoundHintLabel.Content = AppHelper.Translate(StringTable.Resource138());
            SoundEffectsCheck.Content = AppHelper.Translate(StringTable.Resource139());
            MusicCheck.Content = AppHelper.Translate(StringTable.Resource140());

            ApplyFontStyle(DepLabel, StringTable.Resource104());
            DepLabel.Content = AppHelper.Translate(StringTable.Resource141());

            ApplyFontStyle(DepHintLabel, StringTable.Resource126());
            DepHintLabel.Content = AppHelper.Translate(StringTable.Resource142());

            DepCheck.Content = AppHelper.Translate(StringTable.Resource143());

            // The displayed items are fixed StringTable texts, separate from the codes
            // LoadGeneralSettings compares against. Items and codes are linked only by position,
            // so reordering these Add calls changes which code each item saves.
            GameLanguageLabel.Content = AppHelper.Translate(StringTable.Resource144());
            ApplyFontStyle(GameLanguageLabel, StringTable.Resource124());

            GameLanguageCombo.Items.Add(StringTable.Resource145());
            GameLanguageCombo.Items.Add(StringTable.Resource146());
            GameLanguageCombo.Items.Add(StringTable.Resource147());

            LauncherLanguageLabel.Content = AppHelper.Translate(StringTable.Resource148());
            ApplyFontStyle(LauncherLanguageLabel, StringTable.Resource124());

            LauncherLanguageCombo.Items.Add(StringTable.Resource149());
            LauncherLanguageCombo.Items.Add(StringTable.Resource150());
            LauncherLanguageCombo.Items.Add(StringTable.Resource151());
            // LauncherLanguageCombo is editable, so a stored text shows even when it matches none of the
            // three items. SaveGeneralSettings writes back whatever text is there.
            LauncherLanguageCombo.Text = AppHelper.ReadRegistryValue(AppHelper.UserConfigKeyPath, StringTable.Resource152(),
                (string)AppHelper.ServerConfig[StringTable.Resource153()]);

            // These labels are styled in every mode. LabelSix to LabelEight are styled only in
            // LoadAdvancedSettings.
            ApplyFontStyle(WindowModeLabel, StringTable.Resource124());
            ApplyFontStyle(CustomLabel, StringTable.Resource104());
            ApplyFontStyle(LabelNine, StringTable.Resource124());
            ApplyFontStyle(LabelTen, StringTable.Resource124());
            ApplyFontStyle(LabelEleven, StringTable.Resource104());
            ApplyFontStyle(LabelTwelve, StringTable.Resource104());

            // The null-conditional operator leaves only the StringTable prefix when the entry
            // assembly's name carries no version.
            VersionText.Text = StringTable.Resource154() + Assembly.GetEntryAssembly().GetName().Version?.ToString();
            ApplyTextStyle(VersionText, StringTable.Resource124());
            ApplyTextStyle(CopyrightText, StringTable.Resource126());
            ApplyTextStyle(WebsiteLink, StringTable.Resource104());

            // Starts on the General tab. SelectTab also sets the panel margin, so the first panel
            // is positioned the same way as panels shown by later switches.
            SelectTab(TabGeneralButton, GeneralPanel);

            // Must run after ResolutionCombo gets its ItemsSource, because SelectedValue can only
            // match an item once the list exists. In the alternate mode LoadAlternateSettings
            // later replaces the list, the selection and the user ID, so those values read
            // here do not survive.
            LoadGeneralSettings();

            // Advanced mode loads the INI-backed controls and keeps the Advanced tab usable.
            if (ServerFilesType == StringTable.Resource155())
            {
                LoadAdvancedSettings();
                return;
            }

            // Alternate mode replaces the resolution list and user ID with config values and hides
            // the Advanced tab. TabAdvancedButton_Click would ignore clicks in this mode anyway.
            if (ServerFilesType == StringTable.Resource46())
            {
                LoadAlternateSettings();
                TabAdvancedButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Values that match no known choice leave the control as the XAML set it.
        /// SaveGeneralSettings later writes back whatever state the control holds.
        /// </summary>
        private void LoadGeneralSettings()
        {
            UserIdTextBox.Text = AppHelper.ReadUserRegistryValue(StringTable.Resource156(), StringTable.Resource36());

            // The registry text is parsed with Convert.ToInt32 and matched against the
            // SelectedValuePath member of the list items. A code that is not in the ProfileConfig
            // list leaves no item selected.
            ResolutionCombo.SelectedValue = Convert.ToInt32(AppHelper.ReadUserRegistryValue(StringTable.Resource157(), StringTable.Resource48()));

            // Only two stored values are recognised; anything else leaves both radio buttons as
            // the XAML set them. SaveGeneralSettings writes 1 when Color32Radio is checked and 0
            // otherwise.
            string colorDepth = AppHelper.ReadUserRegistryValue(StringTable.Resource158(), StringTable.Resource48());
            if (colorDepth == StringTable.Resource48())
            {
                Color16Radio.IsChecked = true;
                Color32Radio.IsChecked = false;
            }
            else if (colorDepth == StringTable.Resource155())
            {
                Color16Radio.IsChecked = false;
                Color32Radio.IsChecked = true;
            }

            // The OpenGLCheck state is not stored anywhere. It is inferred from whether either of
            // two files exists in BaseDirectory, and SaveGeneralSettings copies those files in or
            // deletes them.
            if (File.Exists(Path.Combine(AppHelper.BaseDirectory, StringTable.Resource159())) ||
                File.Exists(Path.Combine(AppHelper.BaseDirectory, StringTable.Resource160())))
            {
                OpenGLCheck.IsChecked = true;
            }
            else
            {
                OpenGLCheck.IsChecked = false;
            }

            // Any non-zero stored number checks the box. A non-numeric value makes Convert.ToInt32
            // throw.
            SoundEffectsCheck.IsChecked = Convert.ToBoolean(Convert.ToInt32(AppHelper.ReadUserRegistryValue(StringTable.Resource161(), StringTable.Resource48())));
            MusicCheck.IsChecked = Convert.ToBoolean(Convert.ToInt32(AppHelper.ReadUserRegistryValue(StringTable.Resource162(), StringTable.Resource48())));

            // Maps the stored code to a combo index by position: Resource164 is index 0,
            // Resource165 index 1 and Resource166 index 2. SaveGeneralSettings uses the same
            // mapping in reverse.
            string gameLanguage = AppHelper.ReadUserRegistryValue(StringTable.Resource163(), StringTable.Resource164());
            if (gameLanguage == StringTable.Resource164())
            {
                GameLanguageCombo.SelectedIndex = 0;
            }
            else if (gameLanguage == StringTable.Resource165())
            {
                GameLanguageCombo.SelectedIndex = 1;
            }
            else if (gameLanguage == StringTable.Resource166())
            {
                GameLanguageCombo.SelectedIndex = 2;
            }

            using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(StringTable.Resource167());

            // The key under HKEY_LOCAL_MACHINE is opened read-only and may be missing. The box is
            // checked only when a value named after ExecutablePath exists, whatever its data. The
            // using declaration disposes the key when the method returns.
            if (registryKey != null && registryKey.GetValue(ExecutablePath) != null)
            {
                DepCheck.IsChecked = true;
            }
            else
            {
                DepCheck.IsChecked = false;
            }
        }

        /// <summary>
        /// Combo items are appended here rather than replaced, so this must run once per window; a
        /// second call would duplicate them. The stored MiniMap and Interface values are item
        /// indices, so the order of the Add calls defines what each stored number means.
        /// </summary>
        private void LoadAdvancedSettings()
        {
            MiniMapCombo.Items.Add(StringTable.Resource168());
            MiniMapCombo.Items.Add(StringTable.Resource169());
            MiniMapCombo.Items.Add(StringTable.Resource170());

            InterfaceCombo.Items.Add(StringTable.Resource171());
            InterfaceCombo.Items.Add(StringTable.Resource172());
            InterfaceCombo.Items.Add(StringTable.Resource173());
            InterfaceCombo.Items.Add(StringTable.Resource174());
            InterfaceCombo.Items.Add(StringTable.Resource175());
            InterfaceCombo.Items.Add(StringTable.Resource176());
            InterfaceCombo.Items.Add(StringTable.Resource177());

            // These labels are styled only in the advanced mode.
            ApplyFontStyle(LabelSix, StringTable.Resource124());
            ApplyFontStyle(LabelSeven, StringTable.Resource124());
            ApplyFontStyle(LabelEight, StringTable.Resource124());

            // Each check box maps to one section/key pair, and SaveAdvancedSettings writes the
            // same pairs. Adding a setting means updating both methods.
            DisableStaticEffectCheck.IsChecked = ReadIniFlag(StringTable.Resource178(), StringTable.Resource179(), false);
            DisableDynamicEffectCheck.IsChecked = ReadIniFlag(StringTable.Resource178(), StringTable.Resource181(), false);
            DisableSkillEffectCheck.IsChecked = ReadIniFlag(StringTable.Resource178(), StringTable.Resource182(), false);
            DisableGlowEffectCheck.IsChecked = ReadIniFlag(StringTable.Resource178(), StringTable.Resource183(), false);
            DisableWingsCheck.IsChecked = ReadIniFlag(StringTable.Resource178(), StringTable.Resource184(), false);
            ReduceMemoryCheck.IsChecked = ReadIniFlag(StringTable.Resource178(), StringTable.Resource185(), false);
            HealthBarPlayerCheck.IsChecked = ReadIniFlag(StringTable.Resource186(), StringTable.Resource187(), false);
            HealthBarMonsterCheck.IsChecked = ReadIniFlag(StringTable.Resource186(), StringTable.Resource188(), false);
            FeatureCheckNine.IsChecked = ReadIniFlag(StringTable.Resource189(), StringTable.Resource190(), false);
            FeatureCheckTen.IsChecked = ReadIniFlag(StringTable.Resource189(), StringTable.Resource191(), false);
            FeatureCheckEleven.IsChecked = ReadIniFlag(StringTable.Resource189(), StringTable.Resource192(), false);
            FeatureCheckTwelve.IsChecked = ReadIniFlag(StringTable.Resource189(), StringTable.Resource193(), false);

            // Both values are read as raw indices, so a stored 2 selects the third item. Text that
            // is not a whole number throws FormatException.
            MiniMapCombo.SelectedIndex = Convert.ToInt32(AppHelper.ReadIniValue(StringTable.Resource189(), StringTable.Resource194(), StringTable.Resource46(), IniPath, false));
            InterfaceCombo.SelectedIndex = Convert.ToInt32(AppHelper.ReadIniValue(StringTable.Resource195(), StringTable.Resource196(), StringTable.Resource48(), IniPath, true));
            // Kept as text. SaveAdvancedSettings writes it back unchanged.
            ServerTimeTextBox.Text = AppHelper.ReadIniValue(StringTable.Resource195(), StringTable.Resource197(), StringTable.Resource198(), IniPath, false);

            DisablePingCheck.IsChecked = ReadIniFlag(StringTable.Resource195(), StringTable.Resource199(), false);
            CloseMessageBoxCheck.IsChecked = ReadIniFlag(StringTable.Resource195(), StringTable.Resource200(), false);
            DisableAutoCtrlCheck.IsChecked = ReadIniFlag(StringTable.Resource195(), StringTable.Resource219(), false);
            // Unlike the other flags, this read passes true as ReadIniValue's last argument, as
            // does the InterfaceCombo read above.
            WideScreenModeCheck.IsChecked = ReadIniFlag(StringTable.Resource195(), StringTable.Resource201(), true);
            DiscordShowPresenceCheck.IsChecked = ReadIniFlag(StringTable.Resource202(), StringTable.Resource203(), false);
            SaveDataCheck.IsChecked = ReadIniFlag(StringTable.Resource204(), StringTable.Resource205(), false);

            AutoLoginUserTextBox.Text = AppHelper.ReadIniValue(StringTable.Resource204(), StringTable.Resource206(), StringTable.Resource36(), IniPath, false);
            AutoLoginPasswordTextBox.Text = AppHelper.ReadIniValue(StringTable.Resource204(), StringTable.Resource207(), StringTable.Resource36(), IniPath, false);
        }

        /// <summary>
        /// Replaces the resolution list built in Window_Loaded with a fixed list of seven codes, 0
        /// to 6. The resolution and user ID are read from AppHelper's config values instead of the
        /// registry.
        /// </summary>
        private void LoadAlternateSettings()
        {
            ResolutionCombo.ItemsSource = null;

            // The int is the stored resolution code that SaveAlternateSettings writes as text. List
            // order only affects display.
            List<KeyValuePair<string, int>> keyValuePairs0 = new List<KeyValuePair<string, int>>
            {
                new KeyValuePair<string, int>(StringTable.Resource208(), 0),
                new KeyValuePair<string, int>(StringTable.Resource209(), 1),
                new KeyValuePair<string, int>(StringTable.Resource210(), 2),
                new KeyValuePair<string, int>(StringTable.Resource211(), 3),
                new KeyValuePair<string, int>(StringTable.Resource212(), 4),
                new KeyValuePair<string, int>(StringTable.Resource213(), 5),
                new KeyValuePair<string, int>(StringTable.Resource214(), 6),
            };

            ResolutionCombo.ItemsSource = keyValuePairs0;
            ResolutionCombo.DisplayMemberPath = StringTable.Resource130();
            ResolutionCombo.SelectedValuePath = StringTable.Resource131();

            // A stored "3" becomes 3 and selects the Resource211 entry. SaveAlternateSettings
            // later writes SelectedValue.ToString(), which gives "3" again.
            ResolutionCombo.SelectedValue = Convert.ToInt32(AppHelper.GetConfigValue(StringTable.Resource215(), StringTable.Resource48()));

            // Uses the same name, StringTable.Resource156, as the registry value that
            // LoadGeneralSettings read, but reads it from the config store.
            UserIdTextBox.Text = AppHelper.GetConfigValue(StringTable.Resource156(), StringTable.Resource36());
        }

        /// <summary>
        /// Writes every general value under Resource216 in HKEY_CURRENT_USER, creating the key if
        /// needed, and then adjusts files in BaseDirectory and the machine-wide key Resource167.
        /// Calls outside the try blocks propagate to SaveButton_Click, and the values after a
        /// failing call are not written.
        /// </summary>
        private void SaveGeneralSettings()
        {
            using RegistryKey userKey = Registry.CurrentUser.CreateSubKey(StringTable.Resource216());

            // ExpandString stores the value as REG_EXPAND_SZ, so readers that use
            // RegistryKey.GetValue with default options see any %NAME% references in the text
            // expanded.
            userKey.SetValue(StringTable.Resource156(), UserIdTextBox.Text, RegistryValueKind.ExpandString);
            // SelectedValue is the boxed int code from the list, stored as a DWORD.
            userKey.SetValue(StringTable.Resource157(), ResolutionCombo.SelectedValue, RegistryValueKind.DWord);

            // GetValueOrDefault treats a null check state as unchecked, so 0 is written in that
            // case.
            if (Color32Radio.IsChecked.GetValueOrDefault())
            {
                userKey.SetValue(StringTable.Resource158(), 1, RegistryValueKind.DWord);
            }
            else
            {
                userKey.SetValue(StringTable.Resource158(), 0, RegistryValueKind.DWord);
            }

            // Checking copies both files from the Resource217 folder under DataDirectory into
            // BaseDirectory, and unchecking deletes them. LoadGeneralSettings reads the state back
            // from whether either file exists, so a copy that stopped after the first file still
            // shows as checked.
            if (OpenGLCheck.IsChecked.GetValueOrDefault())
            {
                try
                {
                    // An existing target is overwritten. The second copy is skipped only when the
                    // first one fails for another reason.
                    File.Copy(Path.Combine(AppHelper.DataDirectory, StringTable.Resource217(), StringTable.Resource159()),
                        Path.Combine(AppHelper.BaseDirectory, StringTable.Resource159()), true);
                    File.Copy(Path.Combine(AppHelper.DataDirectory, StringTable.Resource217(), StringTable.Resource160()),
                        Path.Combine(AppHelper.BaseDirectory, StringTable.Resource160()), true);
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    // File.Delete does nothing for a file that is already gone. An exception on
                    // the first delete skips the second.
                    File.Delete(Path.Combine(AppHelper.BaseDirectory, StringTable.Resource159()));
                    File.Delete(Path.Combine(AppHelper.BaseDirectory, StringTable.Resource160()));
                }
                catch
                {
                }
            }

            // Convert.ToInt32 on the nullable bool gives 1 for true and 0 for false or null.
            userKey.SetValue(StringTable.Resource161(), Convert.ToInt32(SoundEffectsCheck.IsChecked), RegistryValueKind.DWord);
            userKey.SetValue(StringTable.Resource162(), Convert.ToInt32(MusicCheck.IsChecked), RegistryValueKind.DWord);

            // An index of -1 matches no branch and leaves the stored language as it was. That happens
            // when nothing is selected, for example after an unrecognised value at load.
            if (GameLanguageCombo.SelectedIndex == 0)
            {
                userKey.SetValue(StringTable.Resource163(), StringTable.Resource164(), RegistryValueKind.ExpandString);
            }
            else if (GameLanguageCombo.SelectedIndex == 1)
            {
                userKey.SetValue(StringTable.Resource163(), StringTable.Resource165(), RegistryValueKind.ExpandString);
            }
            else if (GameLanguageCombo.SelectedIndex == 2)
            {
                userKey.SetValue(StringTable.Resource163(), StringTable.Resource166(), RegistryValueKind.ExpandString);
            }

            userKey.SetValue(StringTable.Resource152(), LauncherLanguageCombo.Text, RegistryValueKind.ExpandString);

            // When the box is checked, the value named after ExecutablePath is added with data
            // Resource218 only if it is absent, and the key is created if it does not exist;
            // existing data is left alone. Opening the key for writing happens outside the try
            // blocks, so a failure there reaches SaveButton_Click's catch.
            if (DepCheck.IsChecked.GetValueOrDefault())
            {
                using RegistryKey machineKey = Registry.LocalMachine.OpenSubKey(StringTable.Resource167(), true);
                if (machineKey != null)
                {
                    if (machineKey.GetValue(ExecutablePath) == null)
                    {
                        try
                        {
                            machineKey.SetValue(ExecutablePath, StringTable.Resource218(), RegistryValueKind.String);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    try
                    {
                        using (RegistryKey createdKey = Registry.LocalMachine.CreateSubKey(StringTable.Resource167()))
                            createdKey.SetValue(ExecutablePath, StringTable.Resource218(), RegistryValueKind.String);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                using RegistryKey machineKey = Registry.LocalMachine.OpenSubKey(StringTable.Resource167(), true);
                // When the box is unchecked, only the value is deleted; the key itself stays.
                if (machineKey != null && machineKey.GetValue(ExecutablePath) != null)
                {
                    try
                    {
                        machineKey.DeleteValue(ExecutablePath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Writes back every section/key pair that LoadAdvancedSettings read. Check boxes are
        /// written as 1 or 0 through Convert.ToInt32 on the nullable state, with null counting as
        /// 0. Combos are written as their SelectedIndex, which is -1 when nothing is selected.
        /// </summary>
        private void SaveAdvancedSettings()
        {
            AppHelper.WriteIniValue(StringTable.Resource178(), StringTable.Resource179(), Convert.ToInt32(DisableStaticEffectCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource178(), StringTable.Resource181(), Convert.ToInt32(DisableDynamicEffectCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource178(), StringTable.Resource182(), Convert.ToInt32(DisableSkillEffectCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource178(), StringTable.Resource183(), Convert.ToInt32(DisableGlowEffectCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource178(), StringTable.Resource184(), Convert.ToInt32(DisableWingsCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource178(), StringTable.Resource185(), Convert.ToInt32(ReduceMemoryCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource186(), StringTable.Resource187(), Convert.ToInt32(HealthBarPlayerCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource186(), StringTable.Resource188(), Convert.ToInt32(HealthBarMonsterCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource189(), StringTable.Resource190(), Convert.ToInt32(FeatureCheckNine.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource189(), StringTable.Resource191(), Convert.ToInt32(FeatureCheckTen.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource189(), StringTable.Resource192(), Convert.ToInt32(FeatureCheckEleven.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource189(), StringTable.Resource193(), Convert.ToInt32(FeatureCheckTwelve.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource189(), StringTable.Resource194(), MiniMapCombo.SelectedIndex, IniPath);
            AppHelper.WriteIniValue(StringTable.Resource195(), StringTable.Resource196(), InterfaceCombo.SelectedIndex, IniPath);
            AppHelper.WriteIniValue(StringTable.Resource195(), StringTable.Resource197(), ServerTimeTextBox.Text, IniPath);
            AppHelper.WriteIniValue(StringTable.Resource195(), StringTable.Resource199(), Convert.ToInt32(DisablePingCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource195(), StringTable.Resource200(), Convert.ToInt32(CloseMessageBoxCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource195(), StringTable.Resource219(), Convert.ToInt32(DisableAutoCtrlCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource195(), StringTable.Resource201(), Convert.ToInt32(WideScreenModeCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource202(), StringTable.Resource203(), Convert.ToInt32(DiscordShowPresenceCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource204(), StringTable.Resource205(), Convert.ToInt32(SaveDataCheck.IsChecked), IniPath);
            AppHelper.WriteIniValue(StringTable.Resource204(), StringTable.Resource206(), AutoLoginUserTextBox.Text, IniPath);
            AppHelper.WriteIniValue(StringTable.Resource204(), StringTable.Resource207(), AutoLoginPasswordTextBox.Text, IniPath);
        }

        /// <summary>
        /// Only the resolution code and user ID go to the config store. SaveGeneralSettings has
        /// already written the other general values to the registry.
        /// </summary>
        private void SaveAlternateSettings()
        {
            AppHelper.SetConfigValue(StringTable.Resource215(), ResolutionCombo.SelectedValue.ToString());
            AppHelper.SetConfigValue(StringTable.Resource156(), UserIdTextBox.Text);
        }

        /// <summary>
        /// DragMove is valid only while the left button is down, so both checks guard it before the
        /// window is moved by this area.
        /// </summary>
        private void DragArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Closes without saving. Edits live only in the controls and are dropped with the window.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            PlayClickSound();
            Close();
        }

        /// <summary>
        /// Behaves the same as CancelButton_Click: nothing is saved.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            PlayClickSound();
            Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            PlayClickSound();
            try
            {
                // Runs in every mode, so in the alternate mode the resolution and user ID
                // loaded from the app config are also written to the registry. An exception here
                // skips the mode-specific save below; the message is shown and the window still
                // closes.
                SaveGeneralSettings();

                // Uses the same ServerFilesType comparison as Window_Loaded, so the save path
                // matches the controls that were loaded.
                if (ServerFilesType == StringTable.Resource155())
                {
                    SaveAdvancedSettings();
                }
                else if (ServerFilesType == StringTable.Resource46())
                {
                    SaveAlternateSettings();
                }
            }
            catch (Exception ex)
            {
                AppHelper.ShowMessage(StringTable.Resource61(), ex.Message);
            }

            Close();
        }

        private void TabGeneralButton_Click(object sender, RoutedEventArgs e)
        {
            PlayClickSound();
            SelectTab(sender, GeneralPanel);
        }

        /// <summary>
        /// The click sound plays even when the tab does not switch. Outside the advanced mode the
        /// click is ignored, and the Advanced panel's combos are never filled in that case.
        /// </summary>
        private void TabAdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            PlayClickSound();
            if (ServerFilesType == StringTable.Resource155())
            {
                SelectTab(sender, AdvancedPanel);
            }
        }

        private void TabReservedButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the About panel, which gets the same theme margin as the other panels in
        /// SelectTab.
        /// </summary>
        private void TabAboutButton_Click(object sender, RoutedEventArgs e)
        {
            PlayClickSound();
            SelectTab(sender, AboutPanel);
        }

        /// <summary>
        /// Fires on mouse press rather than release. The target is the fixed
        /// StringTable.Resource220 string.
        /// </summary>
        private void WebsiteLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(StringTable.Resource220());
        }

        /// <summary>
        /// The tab and bottom-button hover handlers all share PlayHoverSound, which reads the sound
        /// name from the theme on each hover.
        /// </summary>
        private void TabGeneralButton_MouseEnter(object sender, MouseEventArgs e)
        {
            PlayHoverSound();
        }

        private void TabAdvancedButton_MouseEnter(object sender, MouseEventArgs e)
        {
            PlayHoverSound();
        }

        private void TabAboutButton_MouseEnter(object sender, MouseEventArgs e)
        {
            PlayHoverSound();
        }

        private void CancelButton_MouseEnter(object sender, MouseEventArgs e)
        {
            PlayHoverSound();
        }

        private void SaveButton_MouseEnter(object sender, MouseEventArgs e)
        {
            PlayHoverSound();
        }

        private void HelpButton_MouseEnter(object sender, MouseEventArgs e)
        {
            PlayHoverSound();
        }
    }
}
