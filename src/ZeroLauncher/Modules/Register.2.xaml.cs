/*
 * Drives a registration window whose look and text come from the shared AppHelper.Captions JSON
 * and from AppHelper.Translate. On load, OnLoaded first runs ApplyLayout to restyle named
 * elements, then sizes the window, loads its background image, fills the labels and shows a
 * six-character code for the user to copy. Keystroke filters on the input boxes drop characters
 * that match a pattern set for each box. SubmitButton_Click checks the fields in a fixed order,
 * posts a request built from them and stores the parsed reply in AppHelper.RegisterReply, and any
 * failure along the way ends in one error message.
 */
using MediaHelpers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZR = Resources.StringTable;

namespace ZeroLauncher.Modules
{
    public partial class Register : Window
    {
        public Register()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Restyles named elements from a JSON object keyed by element name, where each value holds
        /// optional settings. A setting is applied only when its key is present, so absent keys
        /// leave the XAML value in place. The root argument is not read, and lookups go through
        /// this window's FindName.
        /// </summary>
        private void ApplyLayout(DependencyObject root)
        {
            // When the layout section has no such entry, the cast yields null and the empty object
            // makes the loop run zero times. A value that is not a JSON object would throw on the
            // cast.
            foreach (KeyValuePair<string, JToken> entry in (JObject)AppHelper.Captions[ZR.Resource86()][ZR.Resource7()] ?? new JObject())
            {
                string name = entry.Key;
                JObject settings = (JObject)entry.Value;
                // Names that do not resolve to a FrameworkElement in this window are skipped
                // without error.
                if (FindName(name) is FrameworkElement element)
                {
                    if (settings.ContainsKey(ZR.Resource5()))
                        element.Width = (int)settings[ZR.Resource5()];
                    if (settings.ContainsKey(ZR.Resource6()))
                        element.Height = (int)settings[ZR.Resource6()];
                    // Only the left and top margins come from settings, and right and bottom are
                    // 0. The top value is read without its own presence check, so the two keys are
                    // expected together.
                    if (settings.ContainsKey(ZR.Resource9()))
                        element.Margin = new Thickness((int)settings[ZR.Resource9()], (int)settings[ZR.Resource10()], 0.0, 0.0);
                    // Each of the three image keys loads into a part found by name inside the
                    // control template, so these settings only take effect on controls that have a
                    // template.
                    if (element is Control templatedControl && templatedControl.Template != null)
                    {
                        if (settings.ContainsKey(ZR.Resource11()))
                            MediaHelper.LoadImage((Image)templatedControl.Template.FindName(ZR.Resource12(), templatedControl), (string)settings[ZR.Resource11()], false);
                        if (settings.ContainsKey(ZR.Resource13()))
                            MediaHelper.LoadImage((Image)templatedControl.Template.FindName(ZR.Resource14(), templatedControl), (string)settings[ZR.Resource13()], false);
                        if (settings.ContainsKey(ZR.Resource15()))
                            MediaHelper.LoadImage((Image)templatedControl.Template.FindName(ZR.Resource16(), templatedControl), (string)settings[ZR.Resource15()], false);
                    }
                    if (element is Control fontControl)
                    {
                        if (settings.ContainsKey(ZR.Resource17()))
                            fontControl.FontSize = (double)settings[ZR.Resource17()];
                        // Colour strings go through ColorConverter, which accepts named colours or
                        // hex forms such as #FF336699 and throws on text it cannot parse. Nothing
                        // here catches that, so the exception leaves the Loaded handler.
                        if (settings.ContainsKey(ZR.Resource18()))
                            fontControl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)settings[ZR.Resource18()]));
                        if (settings.ContainsKey(ZR.Resource19()))
                            fontControl.FontFamily = AppHelper.GetFontFamily((string)settings[ZR.Resource19()]);
                    }
                    if (element is Control backgroundControl && settings.ContainsKey(ZR.Resource20()))
                        backgroundControl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)settings[ZR.Resource20()]));
                    if (element is TextBox textBox)
                    {
                        if (settings.ContainsKey(ZR.Resource21()))
                            textBox.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)settings[ZR.Resource21()]));
                        // A single number sets all four sides, so a value of 2 gives Thickness(2,
                        // 2, 2, 2).
                        if (settings.ContainsKey(ZR.Resource22()))
                            textBox.BorderThickness = new Thickness((int)settings[ZR.Resource22()], (int)settings[ZR.Resource22()], (int)settings[ZR.Resource22()], (int)settings[ZR.Resource22()]);
                    }
                    // Border is not a Control, so it needs its own branch for the same border keys
                    // that TextBox uses.
                    if (element is Border border)
                    {
                        if (settings.ContainsKey(ZR.Resource21()))
                            border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)settings[ZR.Resource21()]));
                        if (settings.ContainsKey(ZR.Resource22()))
                            border.BorderThickness = new Thickness((int)settings[ZR.Resource22()], (int)settings[ZR.Resource22()], (int)settings[ZR.Resource22()], (int)settings[ZR.Resource22()]);
                    }
                }
            }
        }

        /// <summary>
        /// Per-element styling runs before the window itself is sized from the same caption
        /// section. The window Background is cleared before the image is loaded into
        /// BackgroundBrush.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.ApplyLayout(this);
            this.Background = null;
            this.Width = (int)AppHelper.Captions[ZR.Resource86()][ZR.Resource5()];
            this.Height = (int)AppHelper.Captions[ZR.Resource86()][ZR.Resource6()];
            MediaHelper.LoadImage(this.BackgroundBrush, (string)AppHelper.Captions[ZR.Resource86()][ZR.Resource87()], false);
            this.UsernameLabel.Content = AppHelper.Translate(ZR.Resource88());
            this.UsernameHintLabel.Content = AppHelper.Translate(ZR.Resource89());
            this.PasswordLabel.Content = AppHelper.Translate(ZR.Resource90());
            this.PasswordHintLabel.Content = AppHelper.Translate(ZR.Resource91());
            this.EmailLabel.Content = AppHelper.Translate(ZR.Resource92());
            this.EmailHintLabel.Content = AppHelper.Translate(ZR.Resource93());
            this.ConfirmLabel.Content = AppHelper.Translate(ZR.Resource94());
            this.ConfirmHintLabel.Content = AppHelper.Translate(ZR.Resource95());
            this.LicenseLabel.Content = AppHelper.Translate(ZR.Resource96());
            this.LicenseHintLabel.Content = AppHelper.Translate(ZR.Resource97());
            this.CaptchaLabel.Content = AppHelper.Translate(ZR.Resource98());
            // The code is generated once per load and is not renewed after a failed submit, so the
            // user retries against the same value.
            this.CaptchaCodeLabel.Content = AppHelper.GenerateRandomString(6);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the guard on both the changed
            // button and its state.
            if (e.ChangedButton != MouseButton.Left || e.ButtonState != MouseButtonState.Pressed)
                return;
            this.DragMove();
        }

        /// <summary>
        /// Setting Handled to true drops the typed text, so each box rejects input that matches its
        /// pattern. The email and captcha boxes share one pattern, the username and password boxes
        /// share another, and the license key box has its own.
        /// </summary>
        private void EmailBox_PreviewTextInput(object sender, TextCompositionEventArgs e) => e.Handled = new Regex(ZR.Resource99()).IsMatch(e.Text);

        private void UsernameBox_PreviewTextInput(object sender, TextCompositionEventArgs e) => e.Handled = new Regex(ZR.Resource100()).IsMatch(e.Text);

        private void PasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e) => e.Handled = new Regex(ZR.Resource100()).IsMatch(e.Text);

        private void CaptchaBox_PreviewTextInput(object sender, TextCompositionEventArgs e) => e.Handled = new Regex(ZR.Resource99()).IsMatch(e.Text);

        private void LicenseKeyBox_PreviewTextInput(object sender, TextCompositionEventArgs e) => e.Handled = new Regex(ZR.Resource101()).IsMatch(e.Text);

        /// <summary>
        /// Validation failures are raised as exceptions carrying translated messages, so the single
        /// catch both shows every error and re-enables the button. The button stays disabled across
        /// the await, so a second click cannot send a duplicate request.
        /// </summary>
        private async void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AppHelper.PlaySound((string)AppHelper.Captions[ZR.Resource78()][ZR.Resource79()]);
                this.SubmitButton.IsEnabled = false;
                // The username must be 4 to 10 characters and the password 6 to 10. For example, a
                // 3-character username stops here with the first message.
                if (this.UsernameBox.Text.Length < 4 || this.UsernameBox.Text.Length > 10)
                    throw new Exception(AppHelper.Translate(ZR.Resource326()));
                if (this.PasswordBox.Text.Length < 6 || this.PasswordBox.Text.Length > 10)
                    throw new Exception(AppHelper.Translate(ZR.Resource327()));
                // The nested checks run in order. An email text of 7 to 18 characters passes,
                // while one of 6 or 19 characters raises the same message from either branch.
                if (this.EmailBox.Text.Length >= 7)
                {
                    if (this.EmailBox.Text.Length <= 18)
                    {
                        if (AppHelper.IsValidEmail(this.LicenseKeyBox.Text))
                        {
                            // The captcha needs at least six characters and an exact,
                            // case-sensitive match with the displayed code, and both failures
                            // share one message.
                            if (this.CaptchaBox.Text.Length >= 6)
                            {
                                if (!(this.CaptchaBox.Text != (string)this.CaptchaCodeLabel.Content))
                                {
                                    // The request body is built from fixed fragments placed around
                                    // the username, password and license key text.
                                    StringBuilder stringBuilder = new StringBuilder();
                                    stringBuilder.Append(ZR.Resource331());
                                    stringBuilder.Append(ZR.Resource332() + this.UsernameBox.Text + ZR.Resource333());
                                    stringBuilder.Append(ZR.Resource334() + this.PasswordBox.Text + ZR.Resource333());
                                    stringBuilder.Append(ZR.Resource335() + this.LicenseKeyBox.Text + ZR.Resource336());
                                    stringBuilder.Append(ZR.Resource337());
                                    string content = stringBuilder.ToString();
                                    // Failures from the request, or from JObject.Parse on a reply
                                    // that is not valid JSON, reach the same catch as the
                                    // validation errors.
                                    string str = await AppHelper.SendRequestAsync(ZR.Resource338(), content);
                                    // The parsed reply replaces the shared AppHelper.RegisterReply. Its
                                    // flag chooses between showing the server's text as a notice
                                    // and throwing it into the catch as an error.
                                    AppHelper.RegisterReply = JObject.Parse(str);
                                    if (Convert.ToBoolean(AppHelper.RegisterReply[ZR.Resource233()]))
                                        AppHelper.ShowMessage(ZR.Resource224(), (string)AppHelper.RegisterReply[ZR.Resource235()]);
                                    else if (!Convert.ToBoolean(AppHelper.RegisterReply[ZR.Resource233()]))
                                        throw new Exception((string)AppHelper.RegisterReply[ZR.Resource235()]);
                                    // Only the success path re-enables the button here. The
                                    // rejected path throws into the catch, which does the same.
                                    this.SubmitButton.IsEnabled = true;
                                    return;
                                }
                                throw new Exception(AppHelper.Translate(ZR.Resource330()));
                            }
                            throw new Exception(AppHelper.Translate(ZR.Resource330()));
                        }
                        throw new Exception(AppHelper.Translate(ZR.Resource329()));
                    }
                    throw new Exception(AppHelper.Translate(ZR.Resource328()));
                }
                throw new Exception(AppHelper.Translate(ZR.Resource328()));
            }
            catch (Exception ex)
            {
                this.SubmitButton.IsEnabled = true;
                // The message title comes from a fixed resource, while the body is whatever text
                // the exception carried.
                AppHelper.ShowMessage(ZR.Resource61(), ex.Message);
            }
        }

        /// <summary>
        /// Plays the click sound from the shared sound section, then closes this window without
        /// submitting anything.
        /// </summary>
        private void OpenLinkButton_Click(object sender, RoutedEventArgs e)
        {
            AppHelper.PlaySound((string)AppHelper.Captions[ZR.Resource78()][ZR.Resource79()]);
            this.Close();
        }

        /// <summary>
        /// Hover sounds use a different key of the same sound section than the click sound that
        /// both buttons play.
        /// </summary>
        private void OpenLinkButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) => AppHelper.PlaySound((string)AppHelper.Captions[ZR.Resource78()][ZR.Resource84()]);

        private void SubmitButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) => AppHelper.PlaySound((string)AppHelper.Captions[ZR.Resource78()][ZR.Resource84()]);
    }
}
