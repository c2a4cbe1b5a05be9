/*
 * Runs a themed account-registration window. On load it styles named controls from the theme,
 * sizes the window, fills labels with localized text, shows a random captcha and fades in.
 * Per-field input filters limit what can be typed. The OK button checks every field, posts a
 * register request, stores the parsed reply in Bootstrapper.RegisterReply and reports its message.
 * Closing is held back once so a fade-out can play, and isClosingAnimated carries that state from
 * Window_Closing to the animation's completion handler.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;  
using Newtonsoft.Json.Linq;
using Common;
namespace ZeroLauncher.Modules {      public partial class Register : Window {private bool isClosingAnimated;
          /// <summary>
          /// The window starts fully transparent so the fade-in in Window_Loaded begins from
          /// invisible rather than flashing at full opacity.
          /// </summary>
          public Register() {                       InitializeComponent();               this.Opacity = 0;
          }
/// <summary>
/// Each key under frm_register.controls is resolved as an element name with FindName, and names
/// with no matching element are skipped.
/// </summary>
private void Update_ThisControls() {
     var controls = Bootstrapper.GetThemeValue("frm_register.controls", new JObject());
          foreach (var control in controls) {                   string controlName = control.Key;
               JObject controlObj = (JObject)control.Value;  FrameworkElement element = FindName(controlName) as FrameworkElement;if (element == null) continue;
                      // A show value of false hides the element and skips every other setting for
                      // it; Hidden keeps its layout space.
                      if (controlObj.ContainsKey("show") && !(bool)controlObj["show"]) {        element.Visibility = Visibility.Hidden;continue;
                    }   if (controlObj.ContainsKey("width")) element.Width = (int)controlObj["width"];
            // Position is given only through x, and when x is present y is read with it; both
            // become the left and top margin, so x 40 and y 120 give Thickness(40,120,0,0).
            if (controlObj.ContainsKey("height")) element.Height = (int)controlObj["height"];  if (controlObj.ContainsKey("x"))     element.Margin = new Thickness((int)controlObj["x"], (int)controlObj["y"], 0, 0);
   // The img_1 to img_3 keys target the template parts Close1 to Close3, which can only be found
   // once the control has a template.
   if (element is Control cc && cc.Template != null) {  if (controlObj.ContainsKey("img_1")) EffectHelper.ShowImage((Image)cc.Template.FindName("Close1", cc), (string)controlObj["img_1"], false, false); if (controlObj.ContainsKey("img_2")) EffectHelper.ShowImage((Image)cc.Template.FindName("Close2", cc), (string)controlObj["img_2"], false, false); if (controlObj.ContainsKey("img_3")) EffectHelper.ShowImage((Image)cc.Template.FindName("Close3", cc), (string)controlObj["img_3"], false, false); }
    if (element is Control controlElement) {              if (controlObj.ContainsKey("font_size"))   controlElement.FontSize = (double)controlObj["font_size"];
          if (controlObj.ContainsKey("font_color"))  controlElement.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)controlObj["font_color"]));
               if (controlObj.ContainsKey("font_style"))  controlElement.FontFamily = Bootstrapper.GetFontFamily((string)controlObj["font_style"]);
          }  if (element is Control c2 && controlObj.ContainsKey("bg_color")) c2.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)controlObj["bg_color"]));
// Border is not a Control, so it needs its own branch next to TextBox; border_size is applied to
// all four sides, so 2 gives Thickness(2,2,2,2).
if (element is TextBox tb) {if (controlObj.ContainsKey("border_color")) tb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)controlObj["border_color"]));
          if (controlObj.ContainsKey("border_size")) { int bs = (int)controlObj["border_size"]; tb.BorderThickness = new Thickness(bs, bs, bs, bs);  }
     }   if (element is Border b) {   if (controlObj.ContainsKey("border_color")) b.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)controlObj["border_color"]));
          if (controlObj.ContainsKey("border_size")) {   int bs = (int)controlObj["border_size"];b.BorderThickness = new Thickness(bs, bs, bs, bs); }
          }          }
    }
/// <summary>
/// Controls are styled first, then the window is sized, with 1 as the fallback width and height.
/// Background is cleared so the themed image is the visible backdrop.
/// </summary>
private void Window_Loaded(object sender, RoutedEventArgs e)
        {      Update_ThisControls(); Background = null;
      Width = Bootstrapper.GetThemeValue<int>("frm_register.width", 1);Height = Bootstrapper.GetThemeValue<int>("frm_register.height", 1);
 EffectHelper.ShowImage(register_backgroud, Bootstrapper.GetThemeValue<string>("frm_register.img", ""), false, false);
lbl_title.Content = Bootstrapper.GetLocalizedText("register_title");
       lbl_user.Content = Bootstrapper.GetLocalizedText("register_user"); lbl_user_desc.Content = Bootstrapper.GetLocalizedText("register_user_desc");
    lbl_pass.Content = Bootstrapper.GetLocalizedText("register_pass"); lbl_pass_desc.Content = Bootstrapper.GetLocalizedText("register_pass_desc"); lbl_pid.Content = Bootstrapper.GetLocalizedText("register_pid"); lbl_pid_desc.Content = Bootstrapper.GetLocalizedText("register_pid_desc"); lbl_email.Content = Bootstrapper.GetLocalizedText("register_email"); lbl_email_desc.Content = Bootstrapper.GetLocalizedText("register_email_desc");lbl_captcha.Content = Bootstrapper.GetLocalizedText("register_captcha");
   // The six-character captcha lives only in the label's Content, which Btn_ok_Click later
   // compares against. The fade-in lasts effects.form_fade_in, or 200 ms if that value is absent.
   lbl_captcha_desc.Content = Bootstrapper.GetLocalizedText("register_captcha_desc");code_captcha.Content = Bootstrapper.GenerateRandomString(6); DoubleAnimation animation = new DoubleAnimation {From = 0, To = 1, Duration = TimeSpan.FromMilliseconds(Bootstrapper.GetThemeValue<int>("effects.form_fade_in", 200))}; this.BeginAnimation (OpacityProperty, animation);
}
/// <summary>
/// Dragging only starts on a left-button press, so other buttons do not move the window.
/// </summary>
private void Grid_MouseDown(object sender, MouseButtonEventArgs e) {if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed) DragMove(); }
/// <summary>
/// Setting Handled to true drops the typed text; the pattern matches any disallowed character, so
/// input such as 12a is rejected as a whole.
/// </summary>
private void Txt_pid_PreviewTextInput(object sender, TextCompositionEventArgs e) {Regex regex = new Regex("[^0-9]+"); e.Handled = regex.IsMatch(e.Text); }
private void Txt_user_PreviewTextInput(object sender, TextCompositionEventArgs e) {Regex regex = new Regex("[^a-zA-Z0-9]+"); e.Handled = regex.IsMatch(e.Text); }
private void Txt_pass_PreviewTextInput(object sender, TextCompositionEventArgs e) {Regex regex = new Regex("[^a-zA-Z0-9]+"); e.Handled = regex.IsMatch(e.Text); }
private void Txt_captcha_PreviewTextInput(object sender, TextCompositionEventArgs e) {Regex regex = new Regex("[^0-9]+"); e.Handled = regex.IsMatch(e.Text); }
private void Txt_email_PreviewTextInput(object sender, TextCompositionEventArgs e) {Regex regex = new Regex(@"^[_a-z0-9-]+(.[a-z0-9-]+)@[a-z0-9-]+(.[a-z0-9-]+)*(.[a-z]{2,4})$"); e.Handled = regex.IsMatch(e.Text); }
/// <summary>
/// Every failure, whether a validation error or an error reply, is thrown as an Exception so the
/// single catch re-enables the button and shows the message.
/// </summary>
private async void Btn_ok_Click(object sender, RoutedEventArgs e) {
  try { Bootstrapper.PlaySound(Bootstrapper.GetThemeValue<string>("sounds.btn_click", ""), 10);
// The button stays disabled until this handler finishes, so the form cannot be submitted again
// mid-request. Allowed lengths are user 4 to 10, pass 6 to 10 and pid 7 to 18 characters.
btn_ok.IsEnabled = false;  if (txt_user.Text.Length < 4 || txt_user.Text.Length > 10) throw new Exception(Bootstrapper.GetLocalizedText("register_msg_invalid_user"));
 if (txt_pass.Text.Length < 6 || txt_pass.Text.Length > 10) throw new Exception(Bootstrapper.GetLocalizedText("register_msg_invalid_pass"));
 if (txt_pid.Text.Length < 7 || txt_pid.Text.Length > 18) throw new Exception(Bootstrapper.GetLocalizedText("register_msg_invalid_pid"));
 if (!Bootstrapper.IsValidEmail(txt_email.Text)) throw new Exception(Bootstrapper.GetLocalizedText("register_msg_invalid_email"));
 // The captcha must be at least six characters and exactly equal to the label text, compared
 // case-sensitively.
 if (txt_captcha.Text.Length < 6 || txt_captcha.Text != (string)code_captcha.Content) throw new Exception(Bootstrapper.GetLocalizedText("register_msg_invalid_captcha"));
// The body is built by concatenating the user, pass, pid and email keys, with values inserted as
// typed, so user abcd gives {"user":"abcd",...}.
StringBuilder sb = new StringBuilder();
sb.Append("{");
sb.Append("\"user\":\"" + txt_user.Text + "\",");
sb.Append("\"pass\":\"" + txt_pass.Text + "\",");
sb.Append("\"pid\":\"" + txt_pid.Text + "\",");
sb.Append("\"email\":\"" + txt_email.Text + "\"");       sb.Append("}");
   // The parsed reply replaces the shared RegisterReply. A reply that isn't JSON throws here and
   // ends in the error box.
   Bootstrapper.RegisterReply = JObject.Parse(await Bootstrapper.SendApiRequestAsync("register", sb.ToString(), 1, 1000));  JObject jresult = Bootstrapper.RegisterReply;
// A true status shows msg in an ok box; any other status is rethrown with msg, or UNKNOWN MSG if
// msg is missing, and ends in the error box.
if (Bootstrapper.GetTokenValue<bool>(jresult, "status", false))
{ Bootstrapper.ShowMessageBox("ok", Bootstrapper.GetTokenValue<string>(jresult, "msg", "")); }else
if (!Bootstrapper.GetTokenValue<bool>(jresult, "status", false)) throw new Exception(Bootstrapper.GetTokenValue<string>(jresult, "msg", "UNKNOWN MSG"));
btn_ok.IsEnabled = true; } catch (Exception ex) { btn_ok.IsEnabled = true; Bootstrapper.ShowMessageBox("error", ex.Message); } }

/// <summary>
/// Close does not end the window at once, because it goes through Window_Closing and its fade-out.
/// </summary>
private void Btn_close_Click(object sender, RoutedEventArgs e) {Bootstrapper.PlaySound(Bootstrapper.GetThemeValue<string>("sounds.btn_click", ""), 10);Close();
}
private void Btn_close_MouseEnter(object sender, MouseEventArgs e) {Bootstrapper.PlaySound(Bootstrapper.GetThemeValue<string>("sounds.btn_hover", ""), 10);
}
 private void Btn_ok_MouseEnter(object sender, MouseEventArgs e) {Bootstrapper.PlaySound(Bootstrapper.GetThemeValue<string>("sounds.btn_hover", ""), 10);}
            /// <summary>
            /// The first close request is cancelled and a fade-out starts. When it completes, Close
            /// runs again and, since the flag is now set, the window really closes. The flag is
            /// never reset.
            /// </summary>
            private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {if (!isClosingAnimated) { e.Cancel = true;isClosingAnimated = true; DoubleAnimation animation = new DoubleAnimation {From = 1, To = 0,Duration = TimeSpan.FromMilliseconds(Bootstrapper.GetThemeValue<int>("effects.form_fade_out", 200))}; animation.Completed += (s, _) => Close();this.BeginAnimation(OpacityProperty, animation); } } }
        }
