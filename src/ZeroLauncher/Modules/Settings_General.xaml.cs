/*
 * Builds and runs a themed settings window for the launcher, reading game options from the user
 * registry, from Settings.ini in the base directory, or from a settings store, depending on the
 * server's data.serverfiles_type value. On load, theme values set the position, size, fonts and
 * images of the menu buttons and named controls, localized texts fill the labels, and the stored
 * options fill the inputs. Three menu buttons switch which option grid is visible through
 * ActiveBtn. Pressing OK writes the inputs back to the same places. The window fades in on load
 * and fades out before it really closes, using the isClosingAnimated flag.
 */
using Common;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZeroLauncher.Modules
{
    public partial class Settings_General : Window
    {
        /// <summary>
        /// Starts the window fully transparent, so that the fade-in started at the end of
        /// Window_Loaded can raise Opacity from 0 to 1.
        /// </summary>
        public Settings_General()
        {
            InitializeComponent();
            // Without this the window would first appear at full opacity and then jump to 0 when
            // the animation begins.
            Opacity = 0;
        }

        /// <summary>
        /// Set on the first close request so that Window_Closing cancels that request only once.
        /// The second Close, fired when the fade-out ends, is let through.
        /// </summary>
        private bool isClosingAnimated = false;
        /// <summary>
        /// Menu button most recently activated by ActiveBtn. It is only assigned here, so the last
        /// selection is kept for the life of the window.
        /// </summary>
        private Button current_menu_btn;
        /// <summary>
        /// Option grid most recently shown by ActiveBtn, at the theme's box_options position.
        /// </summary>
        private Grid current_menu_box;

        /// <summary>
        /// Plays the click sound and asks the window to close. Window_Closing turns that request
        /// into a fade-out first.
        /// </summary>
        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            Close();
        }

        /// <summary>
        /// Leaves without saving: only Btn_ok_Click calls the Save_config methods, so any edits
        /// made in the form are dropped.
        /// </summary>
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            Close();
        }

        /// <summary>
        /// Applies the per-control overrides in the theme's frm_settings.controls object. Each
        /// property name is the x:Name of an element in this window, and its value is a JObject of
        /// optional settings. Only keys that are present change anything, so a theme can override
        /// just one property of one control.
        /// </summary>
        private void Update_ThisControls()
        {
            // controles (btn) //////////////////////////////////////////////////
            var controls = Bootstrapper.GetThemeValue("frm_settings.controls", new JObject());
            // Iterates the JObject's property name/value pairs. An empty object, which is also the
            // default when the theme has no entry, makes the loop do nothing.
            foreach (var control in controls)
            {
                var controlName = control.Key;
                // The cast assumes every entry's value is itself an object. A plain value such as
                // a number would make the cast throw.
                var controlSettings = (JObject)control.Value;

                // Theme names that match no element in this window give null here, and the whole
                // entry is skipped.
                var thisControl = FindName(controlName) as FrameworkElement;
                if (thisControl != null)
                {
                    // mostar/ocultar
                    if (controlSettings.ContainsKey("show") && !(bool)controlSettings["show"])
                    {
                        // Hidden, not Collapsed, so the control keeps its layout space. The else
                        // branch is skipped, so no other setting of a hidden control is applied.
                        thisControl.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        // ancho
                        if (controlSettings.ContainsKey("width")) { thisControl.Width = (int)controlSettings["width"]; }
                        // alto
                        if (controlSettings.ContainsKey("height")) { thisControl.Height = (int)controlSettings["height"]; }
                        // ubicación
                        if (controlSettings.ContainsKey("x")) { thisControl.Margin = new Thickness((int)controlSettings["x"], (int)controlSettings["y"], 0, 0); }

                        // Image overrides need a control with a template. The images are the parts
                        // named Close1 to Close3 inside that template, looked up against this
                        // control.
                        if (thisControl is Control myControl && myControl.Template != null)
                        {
                            // imágenes
                            if (controlSettings.ContainsKey("img_1")) { EffectHelper.ShowImage((Image)myControl.Template.FindName("Close1", myControl), (string)controlSettings["img_1"], false, false); }
                            // The img_2 image goes into the Close2 part. For the menu buttons,
                            // ActiveBtn shows or hides this same part.
                            if (controlSettings.ContainsKey("img_2")) { EffectHelper.ShowImage((Image)myControl.Template.FindName("Close2", myControl), (string)controlSettings["img_2"], false, false); }
                            // The third image slot. It is only found if the control's template
                            // defines a part named Close3.
                            if (controlSettings.ContainsKey("img_3")) { EffectHelper.ShowImage((Image)myControl.Template.FindName("Close3", myControl), (string)controlSettings["img_3"], false, false); }
                        }

                        // Font settings apply only to Control subclasses. A plain Border or other
                        // element that is not a Control ignores font_size, font_color and
                        // font_style.
                        if (thisControl is Control control1)
                        {
                            // fuente
                            if (controlSettings.ContainsKey("font_size")) { control1.FontSize = (double)controlSettings["font_size"]; }
                            // color fuente
                            if (controlSettings.ContainsKey("font_color")) { control1.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)controlSettings["font_color"])); }
                            // estilo fuente
                            if (controlSettings.ContainsKey("font_style")) { control1.FontFamily = Bootstrapper.GetFontFamily((string)controlSettings["font_style"]); }
                        }

                        // background
                        if (thisControl is Control control2 && controlSettings.ContainsKey("bg_color")) { control2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)controlSettings["bg_color"])); }

                        // borde
                        if (thisControl is TextBox textBox)
                        {
                            // TextBox border color, parsed the same way as the font color.
                            if (controlSettings.ContainsKey("border_color")) { textBox.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)controlSettings["border_color"])); }
                            // One border_size value is used for all four sides. For example
                            // border_size 2 gives Thickness(2, 2, 2, 2).
                            if (controlSettings.ContainsKey("border_size")) { textBox.BorderThickness = new Thickness((int)controlSettings["border_size"], (int)controlSettings["border_size"], (int)controlSettings["border_size"], (int)controlSettings["border_size"]); }
                        }

                        // borde
                        if (thisControl is Border border)
                        {
                            // The same border handling for Border elements, which are not Controls
                            // and so miss the sections above.
                            if (controlSettings.ContainsKey("border_color")) { border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)controlSettings["border_color"])); }
                            // One border_size value is again used for all four sides.
                            if (controlSettings.ContainsKey("border_size")) { border.BorderThickness = new Thickness((int)controlSettings["border_size"], (int)controlSettings["border_size"], (int)controlSettings["border_size"], (int)controlSettings["border_size"]); }
                        }

                        // Default CHECKBOX
                        if (thisControl is CheckBox checkBox)
                        {
                            // Runs after the img_1 and img_2 overrides, so a checkbox always ends
                            // up with these two images whatever the theme set for Close1 and
                            // Close2.
                            EffectHelper.ShowImage((Image)checkBox.Template.FindName("Close1", checkBox), "checkbox0.png", false, false);
                            EffectHelper.ShowImage((Image)checkBox.Template.FindName("Close2", checkBox), "checkbox1.png", false, false);
                        }

                        // Default RADIO
                        if (thisControl is RadioButton radioButton)
                        {
                            // Radio buttons get their fixed pair the same way, replacing any img_1
                            // or img_2 given for them.
                            EffectHelper.ShowImage((Image)radioButton.Template.FindName("Close1", radioButton), "radio0.png", false, false);
                            EffectHelper.ShowImage((Image)radioButton.Template.FindName("Close2", radioButton), "radio1.png", false, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks one menu button as active and shows one option grid. First every button's Close2
        /// image and every grid is cleared, then only the arguments are shown. A null argument
        /// leaves that half with nothing visible. Menu clicks pass their own sender here, and
        /// Window_Loaded passes the general button and grid.
        /// </summary>
        private void ActiveBtn(object senderbtn, object boxopt = null)
        {
            ((Image)btn_menu_general.Template.FindName("Close2", btn_menu_general)).Visibility = Visibility.Collapsed;
            ((Image)btn_menu_extras.Template.FindName("Close2", btn_menu_extras)).Visibility = Visibility.Collapsed;
            ((Image)btn_menu_acerca.Template.FindName("Close2", btn_menu_acerca)).Visibility = Visibility.Collapsed;

            // Callers pass event senders as object. The cast assumes the sender is a Button.
            if (senderbtn != null)
            {
                // The active button's Close2 image is the one Window_Loaded loads with
                // settings_menu_bg2.png, so showing it marks the selection.
                current_menu_btn = (Button)senderbtn;
                (current_menu_btn.Template.FindName("Close2", current_menu_btn) as Image).Visibility = Visibility.Visible;
            }

            // All three grids share one spot, so each must be collapsed before one is shown.
            // Otherwise two panels would overlap.
            options_general.Visibility = Visibility.Collapsed;
            options_extra_louis.Visibility = Visibility.Collapsed;
            options_acercade.Visibility = Visibility.Collapsed;

            if (boxopt != null)
            {
                // The cast assumes the passed box is a Grid. The three option panels passed by
                // callers are used that way.
                current_menu_box = (Grid)boxopt;
                // Every panel is placed at the same theme offset. When frm_settings.box_options
                // has no x or y, both fall back to 1.
                current_menu_box.Margin = new Thickness(Bootstrapper.GetThemeValue("frm_settings.box_options.x", 1), Bootstrapper.GetThemeValue("frm_settings.box_options.y", 1), 0, 0);
                current_menu_box.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs once when the window has loaded, when template parts can be found. The order is:
        /// theme layout, localized texts, stored options, then the fade-in. ActiveBtn must run
        /// before the Load_config methods so the general panel is shown while they fill the inputs.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DISEÑO
            int offy = 36;
            // The three menu buttons stack down from the theme's box_menu point, offy pixels
            // apart. For example with y = 100 the tops are 100, 136 and 172, and all share the
            // same x.
            btn_menu_general.Margin = new Thickness(Bootstrapper.GetThemeValue("frm_settings.box_menu.x", 1), Bootstrapper.GetThemeValue("frm_settings.box_menu.y", 1), 0, 0);
            btn_menu_extras.Margin = new Thickness(Bootstrapper.GetThemeValue("frm_settings.box_menu.x", 1), Bootstrapper.GetThemeValue("frm_settings.box_menu.y", 1) + offy, 0, 0);
            btn_menu_acerca.Margin = new Thickness(Bootstrapper.GetThemeValue("frm_settings.box_menu.x", 1), Bootstrapper.GetThemeValue("frm_settings.box_menu.y", 1) + (offy * 2), 0, 0);

            // Each menu button's template has a TextBlock named texto for its caption. The same
            // theme font settings are applied to all three buttons.
            var _btn_menu_general_Text = (btn_menu_general.Template.FindName("texto", btn_menu_general) as TextBlock);
            _btn_menu_general_Text.FontSize = Bootstrapper.GetThemeValue("frm_settings.font_btn_menu.font_size", 10);
            // The default color "#000000" gives black text when the theme has no font_color.
            _btn_menu_general_Text.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Bootstrapper.GetThemeValue("frm_settings.font_btn_menu.font_color", "#000000")));
            _btn_menu_general_Text.FontFamily = Bootstrapper.GetFontFamily(Bootstrapper.GetThemeValue("frm_settings.font_btn_menu.font_style", "1"));
            // The captions use localized keys settings_menu_1, settings_menu_2 and
            // settings_menu_4.
            _btn_menu_general_Text.Text = Bootstrapper.GetLocalizedText("settings_menu_1");
            // Close1 holds the normal background, and Close2 holds the highlighted one that
            // ActiveBtn shows or hides.
            var _btn_menu_general_image1 = (btn_menu_general.Template.FindName("Close1", btn_menu_general) as Image);
            var _btn_menu_general_image2 = (btn_menu_general.Template.FindName("Close2", btn_menu_general) as Image);
            EffectHelper.ShowImage(_btn_menu_general_image1, "settings_menu_bg0.png", false, false);
            EffectHelper.ShowImage(_btn_menu_general_image2, "settings_menu_bg2.png", false, false);

            // The extras button gets the same font setup as the general button.
            var _btn_menu_extras_Text = (btn_menu_extras.Template.FindName("texto", btn_menu_extras) as TextBlock);
            _btn_menu_extras_Text.FontSize = Bootstrapper.GetThemeValue("frm_settings.font_btn_menu.font_size", 10);
            _btn_menu_extras_Text.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Bootstrapper.GetThemeValue("frm_settings.font_btn_menu.font_color", "#000000")));
            _btn_menu_extras_Text.FontFamily = Bootstrapper.GetFontFamily(Bootstrapper.GetThemeValue("frm_settings.font_btn_menu.font_style", "1"));
            _btn_menu_extras_Text.Text = Bootstrapper.GetLocalizedText("settings_menu_2");
            var _btn_menu_extras_image1 = (btn_menu_extras.Template.FindName("Close1", btn_menu_extras) as Image);
            var _btn_menu_extras_image2 = (btn_menu_extras.Template.FindName("Close2", btn_menu_extras) as Image);
            EffectHelper.ShowImage(_btn_menu_extras_image1, "settings_menu_bg0.png", false, false);
            EffectHelper.ShowImage(_btn_menu_extras_image2, "settings_menu_bg2.png", false, false);

            // The about button gets the same font setup as the other two.
            var _btn_menu_acerca_Text = (btn_menu_acerca.Template.FindName("texto", btn_menu_acerca) as TextBlock);
            _btn_menu_acerca_Text.FontSize = Bootstrapper.GetThemeValue("frm_settings.font_btn_menu.font_size", 10);
            _btn_menu_acerca_Text.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Bootstrapper.GetThemeValue("frm_settings.font_btn_menu.font_color", "#000000")));
            _btn_menu_acerca_Text.FontFamily = Bootstrapper.GetFontFamily(Bootstrapper.GetThemeValue("frm_settings.font_btn_menu.font_style", "1"));
            _btn_menu_acerca_Text.Text = Bootstrapper.GetLocalizedText("settings_menu_4");
            var _btn_menu_acerca_image1 = (btn_menu_acerca.Template.FindName("Close1", btn_menu_acerca) as Image);
            var _btn_menu_acerca_image2 = (btn_menu_acerca.Template.FindName("Close2", btn_menu_acerca) as Image);
            EffectHelper.ShowImage(_btn_menu_acerca_image1, "settings_menu_bg0.png", false, false);
            EffectHelper.ShowImage(_btn_menu_acerca_image2, "settings_menu_bg2.png", false, false);

            // controles (btn) //////////////////////////////////////////////////
            Update_ThisControls();

            // fondo
            Background = null;
            // ancho
            Width = Bootstrapper.GetThemeValue("frm_settings.width", 400);
            // alto
            Height = Bootstrapper.GetThemeValue("frm_settings.height", 400);
            // The window's own Background is cleared first, so this image control is the only
            // backdrop. Width and height come from the theme, with 400 as the fallback for each.
            EffectHelper.ShowImage(backgroud, Bootstrapper.GetThemeValue("frm_settings.img", ""), false, false);


            // TEXTOS
            lbl_user.Content = Bootstrapper.GetLocalizedText("settings_defid");
            // Resolution choices come from the profile's resolutions array, where each entry is an
            // object with a text and a value. The combo box shows Key and binds Value, so setting
            // SelectedValue to a stored number selects the matching row.
            var readLS = (JArray)Bootstrapper.ProfileConfig["resolutions"];
            List<KeyValuePair<string, int>> kvpList = new List<KeyValuePair<string, int>>();
            // Each element is cast to JObject, so the array must hold only objects. A missing
            // resolutions array would make the loop throw.
            foreach (JObject item in readLS)
            {
                string key = (string)item["text"];
                int value = (int)item["value"];
                // Entry order in the profile array is the order shown in the list. Duplicate
                // values would make SelectedValue pick the first one found.
                kvpList.Add(new KeyValuePair<string, int>(key, value));
            }
            // Load_config_s17 may replace this list later with its own fixed one.
            txt_resolution.ItemsSource = kvpList;
            txt_resolution.DisplayMemberPath = "Key";
            txt_resolution.SelectedValuePath = "Value";
            lbl_resolution.Content = Bootstrapper.GetLocalizedText("settings_resolution");
            lbl_resolution_desc.Content = Bootstrapper.GetLocalizedText("settings_resolution_desc");

            lbl_colordepth.Content = Bootstrapper.GetLocalizedText("settings_colordepth");
            lbl_colordepth_desc.Content = Bootstrapper.GetLocalizedText("settings_colordepth_desc");

            // The OpenGL option is a checkbox whose caption is set through Content.
            // Load_config_general decides its checked state from files on disk.
            txt_opengl.Content = Bootstrapper.GetLocalizedText("settings_opengl");

            lbl_sound.Content = Bootstrapper.GetLocalizedText("settings_sound");
            lbl_sound_desc.Content = Bootstrapper.GetLocalizedText("settings_sound_desc");
            txt_sound_effects.Content = Bootstrapper.GetLocalizedText("settings_sound_effects");
            txt_sound_music.Content = Bootstrapper.GetLocalizedText("settings_sound_music");

            // AUTOPARCHE LAUNCHERDEP
            lbl_autodeep.Content = Bootstrapper.GetLocalizedText("settings_autodeep");
            // The description label for the compatibility-flag option.
            lbl_autodeep_desc.Content = Bootstrapper.GetLocalizedText("settings_autodeep_desc");
            // Caption of the checkbox whose state comes from HasCompatibilityFlag.
            txt_autodepp.Content = Bootstrapper.GetLocalizedText("settings_autodeep_option");

            // IDIOMAS
            lbl_lang.Content = Bootstrapper.GetLocalizedText("settings_lang");
            // The fixed order English, Español, Portugues is what the index mappings in the load
            // and save methods rely on: 0, 1 and 2.
            txt_lang.Items.Add("English");
            txt_lang.Items.Add("Español");
            txt_lang.Items.Add("Portugues");

            // A second, separate language list that sets the launcher's own interface language
            // rather than the game's.
            lbl_lang_launcher.Content = Bootstrapper.GetLocalizedText("settings_lang_launcher");
            // These codes are written back as text to ZeroLauncher_Lang on save.
            txt_lang_launcher.Items.Add("es");
            txt_lang_launcher.Items.Add("en");
            txt_lang_launcher.Items.Add("por");
            // Reads ZeroLauncher_Lang from the user registry. If it is missing, the server's
            // lang_default is used, and if that is missing too, "en".
            txt_lang_launcher.Text = Bootstrapper.ReadUserRegistryValue("ZeroLauncher_Lang", Bootstrapper.GetServerValue("lang_default", "en"));

            // ACERCA DE
            acercade_version.Content = "Product: ZeroLauncher v." + Assembly.GetEntryAssembly().GetName().Version;

            // EJECUCIÓN INICIAL /////////////////////////
            ActiveBtn(btn_menu_general, options_general);
            // Loads the shared options first. The type-specific loader can then override what it
            // also stores, such as the resolution, ID and language in the "2" case.
            Load_config_general();
            // Type "1" loads the Settings.ini options, type "2" loads the settings-store options,
            // and any other value loads only the general ones.
            if (Bootstrapper.GetServerValue("data.serverfiles_type", "1") == "1")
            {
                Load_config_louis();
            }
            else if (Bootstrapper.GetServerValue("data.serverfiles_type", "1") == "2")
            {
                // This replaces the profile-based resolution list with a fixed one.
                Load_config_s17();
            }
            // The extras panel only holds type "1" options, so its button is hidden for every
            // other type. Btn_menu_extras_Click checks the same value as well.
            if (Bootstrapper.GetServerValue("data.serverfiles_type", "1") != "1")
            {
                btn_menu_extras.Visibility = Visibility.Hidden;
            }

            // Fades from 0 to 1 over effects.form_fade_in milliseconds, 200 by default. Opacity
            // was set to 0 in the constructor.
            DoubleAnimation doAnim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(Bootstrapper.GetThemeValue("effects.form_fade_in", 200)));
            BeginAnimation(OpacityProperty, doAnim);
        }

        // LOAD CONFIGS
        private void Load_config_general()
        {
            // The general options live in the current user's registry. ReadUserRegistryValue
            // returns the given default when a value is absent.
            txt_user.Text = Bootstrapper.ReadUserRegistryValue("ID", "");
            // Convert.ToInt32 turns the stored text into the number that is matched against the
            // resolution values. For example "3" selects the entry whose value is 3. A value that
            // matches no entry leaves nothing selected.
            txt_resolution.SelectedValue = Convert.ToInt32(Bootstrapper.ReadUserRegistryValue("Resolution", "0"));
            // ColorDepth "0" maps to 16-bit and "1" to 32-bit. Any other value leaves both radio
            // buttons as they were.
            string _colorDepth = Bootstrapper.ReadUserRegistryValue("ColorDepth", "0");
            if (_colorDepth == "0")
            {
                Color_16.IsChecked = true;
                Color_32.IsChecked = false;
            }
            else if (_colorDepth == "1")
            {
                Color_16.IsChecked = false;
                Color_32.IsChecked = true;
            }
            // OpenGL counts as on if either of the two files exists in the base directory.
            // Save_config_general copies both files in or deletes both.
            if (File.Exists(Path.Combine(Bootstrapper.BaseDirectory, "opengl32.dll")) || File.Exists(Path.Combine(Bootstrapper.BaseDirectory, "QeffectsGL.ini")))
            {
                txt_opengl.IsChecked = true;
            }
            else
            {
                txt_opengl.IsChecked = false;
            }
            // The stored number is turned into a bool: "0" gives false, and any other integer,
            // such as "1", gives true. Text that is not a number makes Convert.ToInt32 throw
            // FormatException.
            txt_sound_effects.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadUserRegistryValue("SoundOnOff", "0")));
            txt_sound_music.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadUserRegistryValue("MusicOnOff", "0")));
            // The stored codes Eng, Spn and Por match indices 0, 1 and 2 of txt_lang. Any other
            // code leaves the selection unchanged.
            string _lang_select = Bootstrapper.ReadUserRegistryValue("LangSelection", "Eng");
            if (_lang_select == "Eng")
            {
                txt_lang.SelectedIndex = 0;
            }
            else if (_lang_select == "Spn")
            {
                txt_lang.SelectedIndex = 1;
            }
            else if (_lang_select == "Por")
            {
                txt_lang.SelectedIndex = 2;
            }
            // The checkbox shows whether the configured executable, by default Main2.exe in the
            // base directory, currently has the compatibility flag that Bootstrapper manages.
            if (Bootstrapper.HasCompatibilityFlag(Path.Combine(Bootstrapper.BaseDirectory, Bootstrapper.GetServerValue("data.main_name_dep", "Main2.exe"))))
            {
                txt_autodepp.IsChecked = true;
            }
            else
            {
                txt_autodepp.IsChecked = false;
            }
        }
        /// <summary>
        /// Fills the type "1" extras panel from Settings.ini in the base directory. Combo items are
        /// added here rather than in XAML, so this must run only once or the lists would double.
        /// </summary>
        private void Load_config_louis()
        {
            // Item positions are the values stored in the file: 0 for disabled, 1 for original and
            // 2 for custom.
            louis_MiniMap.Items.Add("Minimap - Disabled");
            louis_MiniMap.Items.Add("Minimap - Original");
            louis_MiniMap.Items.Add("Minimap - Custom");

            // CustomInterface indices 0 to 6 follow this add order, and Save_config_louis writes
            // the index back.
            louis_CustomInterface.Items.Add("Interface - Default");
            louis_CustomInterface.Items.Add("Interface - Season 1");
            louis_CustomInterface.Items.Add("Interface - Season 2");
            louis_CustomInterface.Items.Add("Interface - Season 3");
            louis_CustomInterface.Items.Add("Interface - Season 8");
            louis_CustomInterface.Items.Add("Interface - Navi Blue");
            louis_CustomInterface.Items.Add("Interface - Mu Legend");

            // Each flag follows the pattern section, key, default "0": the text is parsed to an
            // int and then to a bool, so "0" is unchecked and "1" is checked. The last
            // ReadIniValue argument is true only for CustomInterface and WideScreenMode.
            louis_DisableStaticEffect.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("AntiLag", "DisableStaticEffect", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_DisableDynamicEffect.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("AntiLag", "DisableDynamicEffect", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_DisableSkillEffect.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("AntiLag", "DisableSkillEffect", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_DisableGlowEffect.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("AntiLag", "DisableGlowEffect", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_DisableWings.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("AntiLag", "DisableWings", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_ReduceMemory.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("AntiLag", "ReduceMemory", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_HealthBarPlayer.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Options", "HealthBarPlayer", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_HealthBarMonster.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Options", "HealthBarMonster", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_Anisotropy.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Graphics", "Anisotropy", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_Linear.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Graphics", "Linear", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_Fog.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Graphics", "Fog", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_TronEffects.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Graphics", "TronEffects", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_DisableNewFPS.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Graphics", "DisableNewFPS", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            // When the key is missing, the default "2" selects "Minimap - Custom". A number
            // outside 0 to 2 would make the SelectedIndex assignment throw.
            louis_MiniMap.SelectedIndex = Convert.ToInt32(Bootstrapper.ReadIniValue("Graphics", "MiniMap", "2", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false));
            louis_CustomInterface.SelectedIndex = Convert.ToInt32(Bootstrapper.ReadIniValue("Other", "CustomInterface", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), true));
            // ServerTime is kept as free text, defaulting to "5", and written back unchanged.
            louis_ServerTime.Text = Bootstrapper.ReadIniValue("Other", "ServerTime", "5", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false);
            louis_DisablePing.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Other", "DisablePing", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_CloseMessageBox.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Other", "CloseMessageBox", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_DisableAutoCtrl.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Other", "DisableAutoCtrl", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_WideScreenMode.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Other", "WideScreenMode", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), true)));
            louis_DiscordShowPresence.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("Discord", "DiscordShowPresence", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            louis_SaveData.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadIniValue("AutoLogin", "SaveData", "0", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false)));
            // The stored user name and password are shown as plain text in text boxes and saved
            // the same way.
            louis_User.Text = Bootstrapper.ReadIniValue("AutoLogin", "User", "", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false);
            louis_Password.Text = Bootstrapper.ReadIniValue("AutoLogin", "Password", "", Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"), false);
        }
        /// <summary>
        /// Loads the type "2" options through ReadSettingsEntry. It replaces the resolution list
        /// with a fixed one whose values are the positions 0 to 6.
        /// </summary>
        private void Load_config_s17()
        {
            // Clearing ItemsSource before assigning the new list drops the profile-based rows and
            // any selection made from them.
            txt_resolution.ItemsSource = null;
            List<KeyValuePair<string, int>> kvpList = new List<KeyValuePair<string, int>>
            {
                new KeyValuePair<string, int>("800x600", 0),
                new KeyValuePair<string, int>("1024x768", 1),
                new KeyValuePair<string, int>("1152x900", 2),
                new KeyValuePair<string, int>("1280x720", 3),
                new KeyValuePair<string, int>("1280x800", 4),
                new KeyValuePair<string, int>("1280x920", 5),
                new KeyValuePair<string, int>("1440x900", 6)
            };
            txt_resolution.ItemsSource = kvpList;
            txt_resolution.DisplayMemberPath = "Key";
            txt_resolution.SelectedValuePath = "Value";
            // DevModeIndex is the stored position. For example "4" selects 1280x800, and the
            // default "0" selects 800x600.
            txt_resolution.SelectedValue = Convert.ToInt32(Bootstrapper.ReadSettingsEntry("DevModeIndex", "0"));

            // For this type the ID comes from the settings store, replacing the registry value
            // loaded just before.
            txt_user.Text = Bootstrapper.ReadSettingsEntry("ID", "");
            // Language is stored as a digit, so "0", "1" and "2" are the txt_lang indices
            // directly. Any other value keeps the index set by Load_config_general.
            string _lang_select = Bootstrapper.ReadSettingsEntry("Language", "0");
            if (_lang_select == "0")
            {
                txt_lang.SelectedIndex = 0;
            }
            else if (_lang_select == "1")
            {
                txt_lang.SelectedIndex = 1;
            }
            else if (_lang_select == "2")
            {
                txt_lang.SelectedIndex = 2;
            }
        }

        // SAVE CONFIGS
        private void Save_config_general()
        {
            using RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Webzen\\Mu\\Config");
            // The ID is stored as an expandable string, the same kind used for LangSelection and
            // ZeroLauncher_Lang below.
            rk.SetValue("ID", txt_user.Text, RegistryValueKind.ExpandString);
            // The resolution's bound Value is stored as a DWord, the number Load_config_general
            // parses back.
            rk.SetValue("Resolution", txt_resolution.SelectedValue, RegistryValueKind.DWord);
            // The cast reads the radio button's nullable state. The stored value is 1 for 32-bit,
            // and 0 otherwise.
            if ((bool)Color_32.IsChecked)
            {
                rk.SetValue("ColorDepth", 1, RegistryValueKind.DWord);
            }
            else
            {
                rk.SetValue("ColorDepth", 0, RegistryValueKind.DWord);
            }
            // Checked copies the two OpenGL files from the install directory's opengl folder over
            // any existing ones. Unchecked deletes them. Any file error is swallowed so that the
            // remaining settings are still written.
            if ((bool)txt_opengl.IsChecked)
            {
                try
                {
                    // The last argument true lets the copy replace existing files, so saving twice
                    // does not fail.
                    File.Copy(Path.Combine(Bootstrapper.InstallDirectory, "opengl", "opengl32.dll"), Path.Combine(Bootstrapper.BaseDirectory, "opengl32.dll"), true);
                    File.Copy(Path.Combine(Bootstrapper.InstallDirectory, "opengl", "QeffectsGL.ini"), Path.Combine(Bootstrapper.BaseDirectory, "QeffectsGL.ini"), true);
                }
                catch { }
            }
            else
            {
                try
                {
                    // File.Delete does nothing when the file is already absent, so turning the
                    // option off twice is harmless.
                    File.Delete(Path.Combine(Bootstrapper.BaseDirectory, "opengl32.dll"));
                    File.Delete(Path.Combine(Bootstrapper.BaseDirectory, "QeffectsGL.ini"));
                }
                catch { }
            }
            // Convert.ToInt32 on the boxed nullable gives 1 for checked, 0 for unchecked and 0 for
            // null. These are the values Load_config_general turns back into booleans.
            rk.SetValue("SoundOnOff", Convert.ToInt32(txt_sound_effects.IsChecked), RegistryValueKind.DWord);
            rk.SetValue("MusicOnOff", Convert.ToInt32(txt_sound_music.IsChecked), RegistryValueKind.DWord);
            // Indices 0, 1 and 2 write Eng, Spn and Por, mirroring the load. With no selection
            // (-1), LangSelection is left as it was.
            if (txt_lang.SelectedIndex == 0)
            {
                rk.SetValue("LangSelection", "Eng", RegistryValueKind.ExpandString);
            }
            else if (txt_lang.SelectedIndex == 1)
            {
                rk.SetValue("LangSelection", "Spn", RegistryValueKind.ExpandString);
            }
            else if (txt_lang.SelectedIndex == 2)
            {
                rk.SetValue("LangSelection", "Por", RegistryValueKind.ExpandString);
            }
            // Stores the launcher language as the chosen code's text, which is what the load reads
            // back.
            rk.SetValue("ZeroLauncher_Lang", txt_lang_launcher.Text, RegistryValueKind.ExpandString);
            // The executable path must be built the same way as in Load_config_general, or the
            // flag would be checked on one file and changed on another.
            string dep = Path.Combine(Bootstrapper.BaseDirectory, Bootstrapper.GetServerValue("data.main_name_dep", "Main2.exe"));
            bool exist = Bootstrapper.HasCompatibilityFlag(dep);
            // The flag is only changed when the checkbox and the current state disagree. For
            // example, checked while the flag already exists leads to no call.
            if ((bool)txt_autodepp.IsChecked)
            {
                if (!exist)
                {
                    Bootstrapper.SetCompatibilityFlag(dep);
                }
            }
            else if (txt_autodepp.IsChecked == false)
            {
                if (exist)
                {
                    Bootstrapper.ClearCompatibilityFlag(dep);
                }
            }
        }
        /// <summary>
        /// Writes every type "1" option back to the same sections and keys that Load_config_louis
        /// reads. Booleans become 1 or 0, combo boxes store their SelectedIndex, and text fields
        /// store their text.
        /// </summary>
        private void Save_config_louis()
        {
            Bootstrapper.WriteIniValue("AntiLag", "DisableStaticEffect", Convert.ToInt32(louis_DisableStaticEffect.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("AntiLag", "DisableDynamicEffect", Convert.ToInt32(louis_DisableDynamicEffect.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("AntiLag", "DisableSkillEffect", Convert.ToInt32(louis_DisableSkillEffect.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("AntiLag", "DisableGlowEffect", Convert.ToInt32(louis_DisableGlowEffect.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("AntiLag", "DisableWings", Convert.ToInt32(louis_DisableWings.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("AntiLag", "ReduceMemory", Convert.ToInt32(louis_ReduceMemory.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Options", "HealthBarPlayer", Convert.ToInt32(louis_HealthBarPlayer.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Options", "HealthBarMonster", Convert.ToInt32(louis_HealthBarMonster.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Graphics", "Anisotropy", Convert.ToInt32(louis_Anisotropy.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Graphics", "Linear", Convert.ToInt32(louis_Linear.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Graphics", "Fog", Convert.ToInt32(louis_Fog.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Graphics", "TronEffects", Convert.ToInt32(louis_TronEffects.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Graphics", "DisableNewFPS", Convert.ToInt32(louis_DisableNewFPS.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            // Stores the position in the minimap list, 0 to 2, or -1 when nothing is selected.
            Bootstrapper.WriteIniValue("Graphics", "MiniMap", Convert.ToInt32(louis_MiniMap.SelectedIndex), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Other", "CustomInterface", Convert.ToInt32(louis_CustomInterface.SelectedIndex), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            // ServerTime is written as whatever text was typed, with no check that it is a number.
            Bootstrapper.WriteIniValue("Other", "ServerTime", louis_ServerTime.Text, Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Other", "DisablePing", Convert.ToInt32(louis_DisablePing.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Other", "CloseMessageBox", Convert.ToInt32(louis_CloseMessageBox.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Other", "DisableAutoCtrl", Convert.ToInt32(louis_DisableAutoCtrl.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Other", "WideScreenMode", Convert.ToInt32(louis_WideScreenMode.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("Discord", "DiscordShowPresence", Convert.ToInt32(louis_DiscordShowPresence.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("AutoLogin", "SaveData", Convert.ToInt32(louis_SaveData.IsChecked), Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("AutoLogin", "User", louis_User.Text, Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
            Bootstrapper.WriteIniValue("AutoLogin", "Password", louis_Password.Text, Path.Combine(Bootstrapper.BaseDirectory, "Settings.ini"));
        }
        /// <summary>
        /// Writes the three type "2" options. The resolution's bound value is the fixed index 0 to
        /// 6, and the language is the txt_lang index as text.
        /// </summary>
        private void Save_config_s17()
        {
            Bootstrapper.WriteSettingsEntry("DevModeIndex", txt_resolution.SelectedValue.ToString());
            Bootstrapper.WriteSettingsEntry("ID", txt_user.Text);
            Bootstrapper.WriteSettingsEntry("Language", txt_lang.SelectedIndex.ToString());
        }

        /// <summary>
        /// Lets the borderless window be dragged from the grid. DragMove is only called while the
        /// left button is down, because WPF's DragMove throws otherwise.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Saves the general options first and then those for the server type. Any exception stops
        /// the remaining writes and is shown in a message box. The window closes either way, and
        /// that close goes through the fade-out in Window_Closing.
        /// </summary>
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);

            try
            {
                Save_config_general();

                // The type is read again here, so this matches the loader chosen in Window_Loaded
                // only while the server value stays the same.
                if (Bootstrapper.GetServerValue("data.serverfiles_type", "1") == "1")
                {
                    Save_config_louis();
                }
                else if (Bootstrapper.GetServerValue("data.serverfiles_type", "1") == "2")
                {
                    Save_config_s17();
                }
            }
            catch (Exception ex)
            {
                Bootstrapper.ShowMessageBox("error", ex.Message);
            }

            Close();
        }

        /// <summary>
        /// Switches to the general panel and marks this button as active.
        /// </summary>
        private void Btn_menu_general_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            ActiveBtn(sender, options_general);
        }
        /// <summary>
        /// The extras panel only exists for type "1". For any other type the click plays the sound
        /// but changes nothing, and the button is already hidden by Window_Loaded.
        /// </summary>
        private void Btn_menu_extras_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            if (Bootstrapper.GetServerValue("data.serverfiles_type", "1") == "1")
            {
                ActiveBtn(sender, options_extra_louis);
            }
        }
        /// <summary>
        /// Switches to the about panel, which shows the version line set in Window_Loaded.
        /// </summary>
        private void Btn_menu_acerca_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            ActiveBtn(sender, options_acercade);
        }
        /// <summary>
        /// Opens the fixed site address with Process.Start when the about text is clicked with the
        /// left button.
        /// </summary>
        private void Acercade_txt_3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://www.devstudio.example");
        }

        /// <summary>
        /// Each menu and dialog button plays the theme's hover sound when the pointer enters it.
        /// With no theme entry the sound name is empty.
        /// </summary>
        private void Btn_menu_general_MouseEnter(object sender, MouseEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);
        }
        private void Btn_menu_extras_MouseEnter(object sender, MouseEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);
        }
        private void Btn_menu_acerca_MouseEnter(object sender, MouseEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);
        }
        private void Btn_close_MouseEnter(object sender, MouseEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);
        }
        private void Btn_ok_MouseEnter(object sender, MouseEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);
        }
        private void Btn_cancel_MouseEnter(object sender, MouseEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);
        }

        /// <summary>
        /// Turns every close into a fade-out. The first request is cancelled and starts a 1 to 0
        /// opacity animation. When the animation completes it calls Close again, and because
        /// isClosingAnimated is now true that call is allowed through.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!isClosingAnimated)
            {
                // Cancelling keeps the window open while the animation runs. Without it the window
                // would disappear before the fade.
                e.Cancel = true;
                isClosingAnimated = true;

                // The length comes from effects.form_fade_out, 200 milliseconds by default.
                DoubleAnimation doAnim = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(Bootstrapper.GetThemeValue("effects.form_fade_out", 200)));
                doAnim.Completed += (s, _) => Close();
                BeginAnimation(OpacityProperty, doAnim);
            }
        }
    }
}
