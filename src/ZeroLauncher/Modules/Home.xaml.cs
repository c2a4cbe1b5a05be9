/*
 * Drives the launcher's main window. It sizes and skins itself from theme JSON and server JSON
 * read through Bootstrapper, then runs a fixed start-up chain. Window_Loaded builds the layout.
 * Window_ContentRendered starts the clock, banners and port checks and then, outside maintenance,
 * calls Check_updates. That applies numbered zip patches, then FinalizeUpdateProcess either hands
 * off to Check_crc, which re-fetches files whose hash differs, or goes to Allok, which enables the
 * start button. Every download goes through the FTP session or the shared HttpClient and reports
 * into static counters that UpdateProgressBars turns into two bars and percentage labels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Common;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZeroLauncher.Modules
{
    public partial class Home : Window
    {
        /// <summary>
        /// 1-based index of the next banner to show; StartBannerSlides resets it to 1 and wraps it
        /// back to 1 after the last banner.
        /// </summary>
        static int banner_current = 0;
        /// <summary>
        /// Number of patches the current update run needs (server version minus local version); it
        /// is the denominator of the overall bar when UpdateProgressBars runs for patches.
        /// </summary>
        static int descargas_upd_total = 0;
        /// <summary>
        /// Patches fully downloaded, unzipped and recorded in this run; incremented only after
        /// DownloadAndInstallPatchAsync returns without throwing.
        /// </summary>
        static int descargas_upd_completas = 0;
        /// <summary>
        /// Patch number currently being processed; DownloadAndInstallPatchAsync writes it to
        /// version.zr only after a successful unzip, so the file names the last patch actually
        /// installed.
        /// </summary>
        static int descargas_upd_actual = 0;
        /// <summary>
        /// Count of CRC-listed files that failed verification, fixed before any CRC download starts
        /// and used as the overall-bar denominator for the CRC stage.
        /// </summary>
        static int descargas_crc_total = 0;
        /// <summary>
        /// CRC files re-downloaded so far; Check_crc compares it with descargas_crc_total before
        /// calling Allok.
        /// </summary>
        static int descargas_crc_completas = 0;
        /// <summary>
        /// Loop flag for StartBannerSlides; Btn_start_Click clears it when the launcher closes
        /// itself, ending the loop after its current delay.
        /// </summary>
        private bool banners_running;
        /// <summary>
        /// Named mutex created in Allok from data.mutex_name; held in a static field so it stays
        /// referenced for the rest of the process.
        /// </summary>
        private static Mutex Mutex_main;
        /// <summary>
        /// Size in bytes (80 KiB) of both the HTTP read buffer and the destination FileStream
        /// buffer.
        /// </summary>
        private const int DownloadBufferSize = 81920;
        /// <summary>
        /// One HttpClient shared by every Home instance; the constructor adds a User-Agent header
        /// to it and each HTTP download replaces its Authorization header.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();
        /// <summary>
        /// FTP session reused across all files of an update or CRC run;
        /// GetOrCreateFtpUpdateClientAsync creates it on first use and CloseFtpUpdateClientAsync
        /// drops it.
        /// </summary>
        private FtpSession ftpUpdateClient;
        /// <summary>
        /// WinForms timer that refreshes the server clock label; its Tick handler is attached and
        /// the timer started only when data.time_enable is true.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer_ServerTime = new System.Windows.Forms.Timer();

        /// <summary>
        /// Sizes the window from the theme before it is shown. It starts WebView2 only when
        /// Bootstrapper reports it installed and adds the launcher User-Agent to the shared
        /// HttpClient.
        /// </summary>
        public Home()
        {
            this.InitializeComponent();

            var width = Bootstrapper.GetThemeValue("frm_home.width", 1280);
            var height = Bootstrapper.GetThemeValue("frm_home.height", 720);
            var autoScale = Bootstrapper.GetThemeValue("autoscale", false);

            // With autoscale, the window is fitted to 90% of the smaller work-area ratio and never
            // enlarged past the theme size. Example: a 1280x720 theme on a 1366x728 work area
            // gives ratios 1.067 and 1.011, so scale = 1.011 × 0.9 ≈ 0.91 and the window becomes
            // about 1165x655. On a 1920x1040 area the scaled ratio exceeds 1 and is capped at 1.
            if (autoScale)
            {
                var screenWidth = SystemParameters.WorkArea.Width;
                var screenHeight = SystemParameters.WorkArea.Height;
                var scaleW = screenWidth / width;
                var scaleH = screenHeight / height;
                var scale = Math.Min(scaleW, scaleH);
                scale = scale * 0.9;
                scale = Math.Min(1.0, scale);

                this.Width = width * scale;
                this.Height = height * scale;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                // Without autoscale, the viewbox stops stretching, so content keeps its theme
                // pixel size and the window takes the exact theme dimensions.
                viewbox.Stretch = System.Windows.Media.Stretch.None;
                this.Width = width;
                this.Height = height;
            }

            if (Bootstrapper.IsWebView2Installed())
                InitializeWebView2();

            HttpClient.DefaultRequestHeaders.Add("User-Agent", Bootstrapper.UserAgent);
        }

        /// <summary>
        /// Creates a WebView2 environment whose user-data folder lies under the temp directory and
        /// waits for the core to initialise with it. Only then does it set the news URL as Source.
        /// Any failure appears in a message box and leaves the browser empty. Being async void, the
        /// constructor does not wait for it.
        /// </summary>
        private async void InitializeWebView2()
        {
            try
            {
                string userDataFolder = Path.Combine(Path.GetTempPath(), "ZeroLauncherWebView");
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                await zero_navegador.EnsureCoreWebView2Async(env);
                zero_navegador.Source = new Uri(Bootstrapper.NewsUrl);
            }
            catch (Exception ex)
            {
                Bootstrapper.ShowMessageBox("error", "Error inicializando WebView2: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies per-control overrides from frm_home.controls, looking up each key as an element
        /// name and skipping keys that match no FrameworkElement. Each property is set only when
        /// its key is present, so absent keys leave the element as the XAML defined it.
        /// </summary>
        private void Update_ThisControls()
        {
            foreach (var item in Bootstrapper.GetThemeValue("frm_home.controls", new JObject()))
            {
                var name = item.Key;
                var control = (JObject)item.Value;
                if (this.FindName(name) is FrameworkElement obj)
                {
                    // show:false hides the element and skips every other setting for it; show:true
                    // or no show key carries on with the rest of the entry.
                    if (control.ContainsKey("show"))
                    {
                        if ((bool)control["show"])
                            obj.Visibility = Visibility.Visible;
                        else if (!(bool)control["show"])
                        {
                            obj.Visibility = Visibility.Hidden;
                            continue;
                        }
                    }

                    if (control.ContainsKey("width"))
                        obj.Width = (int)control["width"];
                    if (control.ContainsKey("height"))
                        obj.Height = (int)control["height"];
                    // Position is written as the left and top margin, so an entry with an x key
                    // must also carry a y key.
                    if (control.ContainsKey("x"))
                        obj.Margin = new Thickness((int)control["x"], (int)control["y"], 0.0, 0.0);
                    // img_1 to img_3 are shown in the template parts named Close1 to Close3 of a
                    // templated Control.
                    if (obj is Control control1 && control1.Template != null)
                    {
                        if (control.ContainsKey("img_1"))
                            EffectHelper.ShowImage((Image)control1.Template.FindName("Close1", control1),
                                (string)control["img_1"], false, false);
                        if (control.ContainsKey("img_2"))
                            EffectHelper.ShowImage((Image)control1.Template.FindName("Close2", control1),
                                (string)control["img_2"], false, false);
                        if (control.ContainsKey("img_3"))
                            EffectHelper.ShowImage((Image)control1.Template.FindName("Close3", control1),
                                (string)control["img_3"], false, false);
                    }

                    if (obj is Control control2)
                    {
                        if (control.ContainsKey("font_size"))
                            control2.FontSize = (double)control["font_size"];
                        // Colors are parsed by ColorConverter, so they accept the same strings WPF
                        // does, such as "#RRGGBB" or "#AARRGGBB".
                        if (control.ContainsKey("font_color"))
                            control2.Foreground =
                                new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)control["font_color"]));
                        if (control.ContainsKey("font_style"))
                            control2.FontFamily = Bootstrapper.GetFontFamily((string)control["font_style"]);
                    }

                    // Text effects for labels, the slide animation and the hover effects run after
                    // the basic properties, each reading its own keys from the same entry.
                    if (obj is Label label)
                        EffectHelper.ApplyTextEffect(label, control);
                    EffectHelper.ApplySlideAnimation(obj, control);
                    if (obj is Control control3)
                        EffectHelper.ApplyHoverEffects(control3, control);
                    if (obj is Control control4 && control.ContainsKey("bg_color"))
                        control4.Background =
                            new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)control["bg_color"]));
                    // border_size sets the same thickness on all four sides, for both TextBox and
                    // Border elements.
                    if (obj is TextBox textBox)
                    {
                        if (control.ContainsKey("border_color"))
                            textBox.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)control["border_color"]));
                        if (control.ContainsKey("border_size"))
                            textBox.BorderThickness = new Thickness((int)control["border_size"], (int)control["border_size"],
                                (int)control["border_size"], (int)control["border_size"]);
                    }

                    if (obj is Border border)
                    {
                        if (control.ContainsKey("border_color"))
                            border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)control["border_color"]));
                        if (control.ContainsKey("border_size"))
                            border.BorderThickness = new Thickness((int)control["border_size"], (int)control["border_size"],
                                (int)control["border_size"], (int)control["border_size"]);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the static layout once when the window loads: the background and foreground
        /// layers, link and feature buttons, option toggles, both progress bars, the title, the
        /// themed control overrides, the rotating glow border and the intro music.
        /// </summary>
        private void BuildHome()
        {
            Background = null;
            // A .mp4 extension, compared in lower case, sends the layer to the video element and
            // plays it. Any other value is shown in the image element, with the same layout keys
            // either way.
            if (Path.GetExtension(Bootstrapper.GetThemeValue("frm_home.img_back", "")).ToLower() == ".mp4")
            {
                EffectHelper.ApplyLayout(home_back_video, Bootstrapper.GetThemeValue("frm_home.back_width", 400),
                    Bootstrapper.GetThemeValue("frm_home.back_height", 400), Bootstrapper.GetThemeValue("frm_home.back_x", 1),
                    Bootstrapper.GetThemeValue("frm_home.back_y", 1), -1);
                EffectHelper.PlayVideo(home_back_video, Bootstrapper.GetThemeValue("frm_home.img_back", ""), false);
            }
            else
            {
                EffectHelper.ApplyLayout(home_back, Bootstrapper.GetThemeValue("frm_home.back_width", 400),
                    Bootstrapper.GetThemeValue("frm_home.back_height", 400), Bootstrapper.GetThemeValue("frm_home.back_x", 1),
                    Bootstrapper.GetThemeValue("frm_home.back_y", 1), -1);
                EffectHelper.ShowImage(home_back, Bootstrapper.GetThemeValue("frm_home.img_back", ""), false, false);
            }

            if (Path.GetExtension(Bootstrapper.GetThemeValue("frm_home.img_front", "")).ToLower() == ".mp4")
            {
                EffectHelper.ApplyLayout(home_front_video, Bootstrapper.GetThemeValue("frm_home.front_width", 400),
                    Bootstrapper.GetThemeValue("frm_home.front_height", 400),
                    Bootstrapper.GetThemeValue("frm_home.front_x", 1), Bootstrapper.GetThemeValue("frm_home.front_y", 1), -1);
                EffectHelper.PlayVideo(home_front_video, Bootstrapper.GetThemeValue("frm_home.img_front", ""), false);
            }
            else
            {
                EffectHelper.ApplyLayout(home_front, Bootstrapper.GetThemeValue("frm_home.front_width", 400),
                    Bootstrapper.GetThemeValue("frm_home.front_height", 400), Bootstrapper.GetThemeValue("frm_home.front_x", 1),
                    Bootstrapper.GetThemeValue("frm_home.front_y", 1), -1);
                EffectHelper.ShowImage(home_front, Bootstrapper.GetThemeValue("frm_home.img_front", ""), false, false);
            }

            // A link whose server URL is empty or "#" has its entry removed from the theme's
            // control list before Update_ThisControls runs, so no theme settings are applied to
            // that button.
            if (Bootstrapper.GetServerValue("data.url_link1", "#") == "" || Bootstrapper.GetServerValue("data.url_link1", "#") == "#")
                ((JObject)Bootstrapper.ThemeConfig["frm_home"]["controls"])?.Remove("btn_link1");
            if (Bootstrapper.GetServerValue("data.url_link2", "#") == "" || Bootstrapper.GetServerValue("data.url_link2", "#") == "#")
                ((JObject)Bootstrapper.ThemeConfig["frm_home"]["controls"])?.Remove("btn_link2");
            if (Bootstrapper.GetServerValue("data.url_link3", "#") == "" || Bootstrapper.GetServerValue("data.url_link3", "#") == "#")
                ((JObject)Bootstrapper.ThemeConfig["frm_home"]["controls"])?.Remove("btn_link3");
            if (Bootstrapper.GetServerValue("data.url_link4", "#") == "" || Bootstrapper.GetServerValue("data.url_link4", "#") == "#")
                ((JObject)Bootstrapper.ThemeConfig["frm_home"]["controls"])?.Remove("btn_link4");
            if (!Bootstrapper.GetServerValue("data.chat_enable", false))
                btn_chat.Visibility = Visibility.Hidden;
            lbl_winmode.Content = Bootstrapper.GetLocalizedText("home_winmode");
            // Server files of type "2" keep window mode in the settings file, any other type in
            // the user registry. Btn_winmode_Click writes back to the same store, and a stored "1"
            // checks the box.
            if (Bootstrapper.GetServerValue("data.serverfiles_type", "1") == "2")
                btn_winmode.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadSettingsEntry("WindowMode", "0")));
            else
                btn_winmode.IsChecked = Convert.ToBoolean(Convert.ToInt32(Bootstrapper.ReadUserRegistryValue("WindowMode", "0")));
            if (!Bootstrapper.GetServerValue("data.multimain_enable", false))
            {
                btn_multimain.Visibility = Visibility.Hidden;
                lbl_multimain.Visibility = Visibility.Hidden;
            }
            else
            {
                lbl_multimain.Content = Bootstrapper.GetLocalizedText("home_multimain");
                // MultiMain defaults to "1", so the box starts checked when no registry value
                // exists yet.
                if (Convert.ToInt32(Bootstrapper.ReadUserRegistryValue("MultiMain", "1")) == 1)
                    btn_multimain.IsChecked = true;
            }

            // Both bars are laid out and styled here; SetProgressBarsVisibility later decides
            // which style is visible when a download starts.
            ConfigureProgressBar(1);
            ConfigureProgressBar(2);

            lbl_title.Content = Bootstrapper.GetServerValue("data.title", "ZeroLauncher");
            Title = Bootstrapper.GetServerValue("data.title", "ZeroLauncher");
            Update_ThisControls();
            if (Bootstrapper.GetServerValue("data.url_web", "#") == "" || Bootstrapper.GetServerValue("data.url_web", "#") == "#")
                ((JObject)Bootstrapper.ThemeConfig["frm_home"]["controls"])?.Remove("btn_web");
            if (!Bootstrapper.GetServerValue("data.register_enable", false))
                btn_register.Visibility = Visibility.Hidden;
            if (!Bootstrapper.GetServerValue("data.banners_enabled", false))
                box_banners.Visibility = Visibility.Hidden;

            var borderGlow = Bootstrapper.GetThemeValue("frm_home.border_glow", (JObject)null);
            // The glow border appears only when border_glow.enable is true; a thickness of zero or
            // less, including a missing one, becomes 2.
            if (borderGlow != null && borderGlow.Value<bool>("enable"))
            {
                double thickness = borderGlow.Value<double>("thickness");
                if (thickness <= 0) thickness = 2;
                glow_border.BorderThickness = new Thickness(thickness);

                var colorsArray = borderGlow.Value<JArray>("colors");
                if (colorsArray != null && colorsArray.Count > 0)
                {
                    glow_brush.GradientStops.Clear();

                    // One color is placed at both ends to give a flat brush. Several colors are
                    // spread evenly from 0 to 1, so three colors get offsets 0, 0.5 and 1.
                    if (colorsArray.Count == 1)
                    {
                        var color = (Color)ColorConverter.ConvertFromString(colorsArray[0].ToString());
                        glow_brush.GradientStops.Add(new GradientStop(color, 0.0));
                        glow_brush.GradientStops.Add(new GradientStop(color, 1.0));
                    }
                    else
                    {
                        for (int i = 0; i < colorsArray.Count; i++)
                        {
                            var color = (Color)ColorConverter.ConvertFromString(colorsArray[i].ToString());
                            double offset = ((double)i / (colorsArray.Count - 1));
                            glow_brush.GradientStops.Add(new GradientStop(color, offset));
                        }
                    }
                }
                else
                {
                    // Without a colors list, or with an empty one, a fixed three-stop gradient is
                    // used instead.
                    glow_brush.GradientStops.Clear();
                    glow_brush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF0055"), 0.0));
                    glow_brush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#00FFCC"), 0.5));
                    glow_brush.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#9900FF"), 1.0));
                }

                // speed is the number of milliseconds per full 360-degree turn, defaulting to 4000
                // when zero, negative or missing; the rotation repeats forever.
                double speed = borderGlow.Value<double>("speed");
                if (speed <= 0) speed = 4000;

                DoubleAnimation spinAnim = new DoubleAnimation
                {
                    From = 0,
                    To = 360,
                    Duration = TimeSpan.FromMilliseconds(speed),
                    RepeatBehavior = RepeatBehavior.Forever
                };

                glow_rotation.BeginAnimation(RotateTransform.AngleProperty, spinAnim);
                glow_border.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                glow_border.Visibility = System.Windows.Visibility.Collapsed;
            }

            Bootstrapper.PlayMusic(Bootstrapper.GetThemeValue("sounds.intro", ""), Bootstrapper.GetThemeValue("sounds.intro_vol", 10), Bootstrapper.GetThemeValue("sounds.intro_loop", false));
        }

        /// <summary>
        /// Compares the server version with the number stored in version.zr and installs every
        /// missing patch in order. Example: local 3 and server 6 give descargas_upd_total 3 and
        /// download patch_4, patch_5 and patch_6 from patchs/. Equal versions go straight to
        /// FinalizeUpdateProcess. A local number above the server's is overwritten with
        /// data.version_rollback and the check reruns. Any exception closes the FTP session, shows
        /// its message, disposes the browser and ends the process.
        /// </summary>
        private async void Check_updates()
        {
            try
            {
                descargas_upd_total = 0;
                descargas_upd_completas = 0;
                int version_api = Bootstrapper.GetServerValue("data.version", 0);
                int version_local = Convert.ToInt32(Bootstrapper.ReadTextFile(Path.Combine(Bootstrapper.InstallDirectory, "version.zr"), "0"));
                if (version_api > version_local)
                {
                    // Patching stops with an error while the executable named by data.main_name is
                    // open, because patches extract into that same base directory.
                    if (Bootstrapper.IsFileOpen(Path.Combine(Bootstrapper.BaseDirectory, Bootstrapper.GetServerValue("data.main_name", "Main.exe"))))
                        throw new Exception(string.Format(Bootstrapper.GetLocalizedText("error_main_open_update"),
                            Bootstrapper.GetServerValue("data.main_name", "Main.exe")));
                    Setstatus(Bootstrapper.GetLocalizedText("update_start"));
                    SetProgressBarsVisibility(Visibility.Visible);
                    descargas_upd_total = version_api - version_local;
                    for (int patch = version_local + 1; patch <= version_api; patch++)
                    {
                        descargas_upd_actual = patch;
                        string patchName = $"patch_{descargas_upd_actual}";
                        string zipFileName = patchName + ".zip";
                        string relativeDownloadPath = "patchs/" + zipFileName;
                        string destinationPath = Path.Combine(Bootstrapper.TempWorkDirectory, zipFileName);
                        Setstatus(string.Format(Bootstrapper.GetLocalizedText("downloading"), patchName));
                        // Patches are applied strictly one after another: each await finishes
                        // download, unzip and the version.zr write before the next patch number
                        // starts.
                        await DownloadAndInstallPatchAsync(relativeDownloadPath, destinationPath, patchName);
                        descargas_upd_completas++;
                    }

                    // Completion runs only when every counted patch finished; a failing patch
                    // throws earlier and never reaches this point.
                    if (descargas_upd_completas == descargas_upd_total)
                    {
                        UpdateProgressBarsToComplete();
                        Setstatus(Bootstrapper.GetLocalizedText("update_completed"));
                        FinalizeUpdateProcess();
                    }
                }
                else if (version_api == version_local)
                {
                    FinalizeUpdateProcess();
                }
                else
                {
                    File.WriteAllText(Path.Combine(Bootstrapper.InstallDirectory, "version.zr"),
                        Bootstrapper.GetServerValue("data.version_rollback", "1"));
                    Check_updates();
                }
            }
            catch (Exception ex)
            {
                await CloseFtpUpdateClientAsync();
                Bootstrapper.ShowMessageBox("error", ex.Message);
                zero_navegador.Dispose();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Downloads one zip to the temp work directory, extracts it, deletes the zip and records
        /// descargas_upd_actual in version.zr, so an interrupted run resumes at the next patch.
        /// HttpRequestException and WebException become update_down_failed messages. Every other
        /// exception, including a rejected entry path or a failed extraction or delete, becomes
        /// unzip_failed.
        /// </summary>
        private async Task DownloadAndInstallPatchAsync(string relativeDownloadPath, string destinationPath,
            string patchName)
        {
            try
            {
                await DownloadTransportFileAsync(relativeDownloadPath, destinationPath, patchName, false);
                UnzipPatch(destinationPath, patchName);
                File.Delete(destinationPath);
                File.WriteAllText(Path.Combine(Bootstrapper.InstallDirectory, "version.zr"), descargas_upd_actual.ToString());
            }
            catch (HttpRequestException ex)
            {
                throw new Exception(string.Format(Bootstrapper.GetLocalizedText("update_down_failed"), ex.Message), ex);
            }
            catch (WebException ex)
            {
                throw new Exception(string.Format(Bootstrapper.GetLocalizedText("update_down_failed"), ex.Message), ex);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(Bootstrapper.GetLocalizedText("unzip_failed"), ex.Message), ex);
            }
        }

        /// <summary>
        /// Extracts every entry of the zip into the base directory, overwriting existing files,
        /// creating folders as needed and showing each file name in the status line.
        /// </summary>
        private void UnzipPatch(string zipFilePath, string patchName)
        {
            Setstatus(Bootstrapper.GetLocalizedText("downloaded"));
            // The base path is made absolute and given a trailing separator, so the prefix test
            // below cannot match a sibling folder whose name only begins with the same text.
            string baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(Bootstrapper.BaseDirectory) ? "." : Bootstrapper.BaseDirectory);
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDirectory += Path.DirectorySeparatorChar;
            using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string destinationPath = Path.GetFullPath(Path.Combine(baseDirectory, entry.FullName));
                    // Each entry must resolve inside the base directory or to the directory
                    // itself; otherwise the whole patch aborts. Example: with base C:\Game\,
                    // "Data/a.dat" resolves to C:\Game\Data\a.dat and passes, while "../a.dat"
                    // resolves to C:\a.dat and throws InvalidDataException.
                    if (!destinationPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase) &&
                        !string.Equals(destinationPath, baseDirectory.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("Invalid entry path in patch: " + entry.FullName);
                    try
                    {
                        // Names ending in a slash or backslash are folder entries; for file
                        // entries the parent folder is created before extraction.
                        if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                        {
                            Directory.CreateDirectory(destinationPath);
                        }
                        else
                        {
                            string directoryPath = Path.GetDirectoryName(destinationPath);
                            if (!Directory.Exists(directoryPath))
                            {
                                Directory.CreateDirectory(directoryPath);
                            }

                            entry.ExtractToFile(destinationPath, true);
                            Setstatus(string.Format(Bootstrapper.GetLocalizedText("unzip_file_desc"), entry.FullName));
                        }
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // Access and I/O errors are written to the console and rethrown, so
                        // DownloadAndInstallPatchAsync still turns them into unzip_failed and the
                        // update ends.
                        Console.WriteLine("Acceso denegado al archivo: " + ex.Message);
                        throw;
                    }
                    catch (IOException ex)
                    {
                        Console.WriteLine("Error de E/S al acceder al archivo: " + ex.Message);
                        throw;
                    }
                }
            }

            Setstatus(string.Format(Bootstrapper.GetLocalizedText("unzip_ok"), patchName));
        }

        /// <summary>
        /// Checks every file listed in the server's crc section and re-downloads the ones whose
        /// hash does not match. A missing crc section, or no mismatches, goes straight to Allok.
        /// Failures are handled like update failures: the FTP session is closed, the message shown,
        /// the browser disposed and the process ended.
        /// </summary>
        private async void Check_crc()
        {
            try
            {
                JObject missingFiles = new JObject();
                descargas_crc_total = 0;
                descargas_crc_completas = 0;
                var crcSection = Bootstrapper.ServerConfig["crc"] as JObject;
                if (crcSection == null)
                {
                    Allok();
                    return;
                }

                foreach (var item in crcSection)
                {
                    string fileName = item.Key;
                    // The expected hash and, through GetFileSize, an optional size are both read
                    // from the entry's value. Mismatched entries are deep-copied into
                    // missingFiles, which the download loop then walks.
                    string expectedCrc = Bootstrapper.GetFileHash(item.Value);
                    if (!Bootstrapper.VerifyFileHash(fileName, expectedCrc))
                    {
                        descargas_crc_total++;
                        missingFiles[fileName] = item.Value.DeepClone();
                    }
                }

                if (missingFiles.Count == 0)
                {
                    Setstatus(Bootstrapper.GetLocalizedText(""));
                    Allok();
                    return;
                }

                SetProgressBarsVisibility(Visibility.Visible);
                Setstatus(Bootstrapper.GetLocalizedText("crc_download_start"));
                string mainExeName = Bootstrapper.GetServerValue("data.main_name", "Main.exe");
                // The open-executable check runs only once mismatches exist, so an intact install
                // is verified even while the game is running.
                if (Bootstrapper.IsFileOpen(Path.Combine(Bootstrapper.BaseDirectory, mainExeName)))
                    throw new Exception(string.Format(Bootstrapper.GetLocalizedText("error_main_open_update"), mainExeName));
                foreach (var fileEntry in missingFiles)
                {
                    string originalRelativePath = fileEntry.Key;
                    // The entry key is a local relative path. It is joined to BaseDirectory for
                    // the destination and rewritten with forward slashes under crc/protect/ for
                    // the download. Example: Data\file.dat is saved to BaseDirectory\Data\file.dat
                    // and fetched as crc/protect/Data/file.dat.
                    string webRelativePath = originalRelativePath.Replace("\\", "/");
                    string destPath = Path.Combine(Bootstrapper.BaseDirectory, originalRelativePath);
                    string relativeDownloadPath = "crc/protect/" + webRelativePath;
                    long? expectedSize = Bootstrapper.GetFileSize(fileEntry.Value);
                    Setstatus(string.Format(Bootstrapper.GetLocalizedText("downloading"), originalRelativePath));
                    string destDir = Path.GetDirectoryName(destPath);
                    if (!Directory.Exists(destDir))
                        Directory.CreateDirectory(destDir);
                    await DownloadCrcFileAsync(relativeDownloadPath, destPath, originalRelativePath, expectedSize);
                    descargas_crc_completas++;
                }

                if (descargas_crc_completas == descargas_crc_total)
                {
                    UpdateProgressBarsToComplete();
                    Setstatus(Bootstrapper.GetLocalizedText("crc_completed"));
                    Allok();
                }
            }
            catch (Exception excrc)
            {
                await CloseFtpUpdateClientAsync();
                Bootstrapper.ShowMessageBox("error", excrc.Message);
                zero_navegador.Dispose();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Fetches one CRC file over the chosen transport and passes the entry's size as a fallback
        /// total for progress. HttpRequestException and WebException become crc_down_failed
        /// messages; anything else propagates unchanged.
        /// </summary>
        private async Task DownloadCrcFileAsync(string relativeDownloadPath, string destinationPath, string fileName, long? expectedSize = null)
        {
            try
            {
                await DownloadTransportFileAsync(relativeDownloadPath, destinationPath, fileName, true, expectedSize);
                Setstatus(Bootstrapper.GetLocalizedText("downloaded"));
            }
            catch (HttpRequestException ex)
            {
                throw new Exception(string.Format(Bootstrapper.GetLocalizedText("crc_down_failed"), ex.Message), ex);
            }
            catch (WebException ex)
            {
                throw new Exception(string.Format(Bootstrapper.GetLocalizedText("crc_down_failed"), ex.Message), ex);
            }
        }

        /// <summary>
        /// Ends the update stage. With crc_enable, the CRC check is queued on the dispatcher at
        /// Background priority, so it starts after pending UI work; otherwise the launcher goes
        /// straight to Allok.
        /// </summary>
        private void FinalizeUpdateProcess()
        {
            if (Bootstrapper.GetServerValue("data.crc_enable", false))
            {
                Setstatus(Bootstrapper.GetLocalizedText("crc_start"));
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Check_crc));
            }
            else
            {
                Allok();
            }
        }

        /// <summary>
        /// Bar num uses the drawn design style when its theme type is 2; any other or missing type
        /// uses the image style.
        /// </summary>
        private bool IsProgressBarDesignMode(int num) => Bootstrapper.GetThemeValue($"frm_home.progressbar{num}.type", 1) == 2;

        /// <summary>
        /// Bar 1 shows overall progress as finished files plus the current file's share; bar 2
        /// shows the current file alone. Example: 2 of 5 files done, current file at 50%, bar width
        /// 300: fileProgress 0.4 plus currentProgress 0.1 gives totalProgress 50, so the mask is
        /// 150 px wide and the label reads 50%. The bars stay at full MaxWidth and are revealed by
        /// sizing a clip rectangle.
        /// </summary>
        private void UpdateProgressBars(long bytesReceived, long totalBytes, int currentPercent, string currentFile, bool isCrc)
        {
            int currentDownloaded = isCrc ? descargas_crc_completas : descargas_upd_completas;
            int totalToDownload = isCrc ? descargas_crc_total : descargas_upd_total;
            double barrawidth1 = IsProgressBarDesignMode(1) ? progressbar1_design.MaxWidth : progressbar1.MaxWidth;
            double fileProgress = (double)currentDownloaded / totalToDownload;
            double currentProgress = (currentPercent / 100.0) / totalToDownload;
            double totalProgress = (fileProgress + currentProgress) * 100;
            int totalWidth = (int)(totalProgress * barrawidth1 / 100.0);
            if (IsProgressBarDesignMode(1))
            {
                progressbar1_design.Width = progressbar1_design.MaxWidth;
                progressbar1_design_mask.Rect = new Rect(0, 0, totalWidth, progressbar1_design.Height);
            }
            else
            {
                progressbar1.Width = progressbar1.MaxWidth;
                progressbar1_mask.Rect = new Rect(0, 0, totalWidth, progressbar1.Height);
            }

            // The overall label rounds up and is capped at 100, so 49.2 shows as 50%.
            lbl_upd_total.Content = Math.Min(100, Math.Ceiling(totalProgress)).ToString() + "%";
            double barrawidth2 = IsProgressBarDesignMode(2) ? progressbar2_design.MaxWidth : progressbar2.MaxWidth;
            int currentWidth = (int)((currentPercent * barrawidth2) / 100.0);
            if (IsProgressBarDesignMode(2))
            {
                progressbar2_design.Width = progressbar2_design.MaxWidth;
                progressbar2_design_mask.Rect = new Rect(0, 0, currentWidth, progressbar2_design.Height);
            }
            else
            {
                progressbar2.Width = progressbar2.MaxWidth;
                progressbar2_mask.Rect = new Rect(0, 0, currentWidth, progressbar2.Height);
            }

            lbl_upd_current.Content = currentPercent.ToString() + "%";
            string formattedBytesReceived = Bootstrapper.FormatFileSize(bytesReceived);
            string formattedTotalBytes = Bootstrapper.FormatFileSize(totalBytes);
            Setstatus(string.Format(Bootstrapper.GetLocalizedText("downloading_showbytes"), currentFile));
            SetstatusSize(string.Format(Bootstrapper.GetLocalizedText("downloading_show_size"), formattedBytesReceived,
                formattedTotalBytes));
        }

        /// <summary>
        /// Each bar enabled by progressbarN.show gets the passed visibility on its chosen style,
        /// and its other style is hidden. A disabled bar has its name label and both styles hidden
        /// whatever value is passed. Name labels of enabled bars are made visible even when the
        /// passed value is Hidden.
        /// </summary>
        private void SetProgressBarsVisibility(Visibility visibility)
        {
            bool pb1enable = Bootstrapper.GetThemeValue("frm_home.progressbar1.show", false);
            bool pb2enable = Bootstrapper.GetThemeValue("frm_home.progressbar2.show", false);

            if (pb1enable)
            {
                lbl_upd_total_name.Content = Bootstrapper.GetLocalizedText("downloading_total");
                lbl_upd_total_name.Visibility = Visibility.Visible;
                if (IsProgressBarDesignMode(1))
                {
                    progressbar1_design_bg.Visibility = visibility;
                    progressbar1_design.Visibility = visibility;
                    progressbar1_bg.Visibility = Visibility.Hidden;
                    progressbar1.Visibility = Visibility.Hidden;
                }
                else
                {
                    progressbar1_bg.Visibility = visibility;
                    progressbar1.Visibility = visibility;
                    progressbar1_design_bg.Visibility = Visibility.Collapsed;
                    progressbar1_design.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                lbl_upd_total_name.Visibility = Visibility.Hidden;
                progressbar1_bg.Visibility = Visibility.Hidden;
                progressbar1.Visibility = Visibility.Hidden;
                progressbar1_design_bg.Visibility = Visibility.Collapsed;
                progressbar1_design.Visibility = Visibility.Collapsed;
            }

            if (pb2enable)
            {
                lbl_upd_current_name.Content = Bootstrapper.GetLocalizedText("downloading_current");
                lbl_upd_current_name.Visibility = Visibility.Visible;
                if (IsProgressBarDesignMode(2))
                {
                    progressbar2_design_bg.Visibility = visibility;
                    progressbar2_design.Visibility = visibility;
                    progressbar2_bg.Visibility = Visibility.Hidden;
                    progressbar2.Visibility = Visibility.Hidden;
                }
                else
                {
                    progressbar2_bg.Visibility = visibility;
                    progressbar2.Visibility = visibility;
                    progressbar2_design_bg.Visibility = Visibility.Collapsed;
                    progressbar2_design.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                lbl_upd_current_name.Visibility = Visibility.Hidden;
                progressbar2_bg.Visibility = Visibility.Hidden;
                progressbar2.Visibility = Visibility.Hidden;
                progressbar2_design_bg.Visibility = Visibility.Collapsed;
                progressbar2_design.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Forces both masks to full width and both labels to 100% after the last file of an update
        /// or CRC run, whatever the last progress report showed.
        /// </summary>
        private void UpdateProgressBarsToComplete()
        {
            if (IsProgressBarDesignMode(1))
            {
                progressbar1_design.Width = progressbar1_design.MaxWidth;
                progressbar1_design_mask.Rect = new Rect(0, 0, progressbar1_design.MaxWidth, progressbar1_design.Height);
            }
            else
            {
                progressbar1.Width = progressbar1.MaxWidth;
                progressbar1_mask.Rect = new Rect(0, 0, progressbar1.MaxWidth, progressbar1.Height);
            }

            if (IsProgressBarDesignMode(2))
            {
                progressbar2_design.Width = progressbar2_design.MaxWidth;
                progressbar2_design_mask.Rect = new Rect(0, 0, progressbar2_design.MaxWidth, progressbar2_design.Height);
            }
            else
            {
                progressbar2.Width = progressbar2.MaxWidth;
                progressbar2_mask.Rect = new Rect(0, 0, progressbar2.MaxWidth, progressbar2.Height);
            }

            lbl_upd_total.Content = "100%";
            lbl_upd_current.Content = "100%";
        }

        /// <summary>
        /// Uses FTP when Bootstrapper reports it enabled and HTTP otherwise. Both paths take the
        /// same transport-neutral relative path and report into UpdateProgressBars.
        /// </summary>
        private async Task DownloadTransportFileAsync(string relativeDownloadPath, string destinationPath, string displayName, bool isCrc, long? knownSize = null)
        {
            if (Bootstrapper.IsFtpEnabled())
            {
                await DownloadFileViaFtpAsync(relativeDownloadPath, destinationPath, displayName, isCrc, knownSize);
            }
            else
            {
                await DownloadFileViaHttpAsync(relativeDownloadPath, destinationPath, displayName, isCrc, knownSize);
            }
        }

        /// <summary>
        /// Maps the relative path to a URL, sends license_key from the auth config as a Bearer
        /// token, and streams the body to the destination, replacing any existing file. Headers are
        /// read first, so the body is copied in 80 KiB chunks rather than buffered whole.
        /// </summary>
        private async Task DownloadFileViaHttpAsync(string relativeDownloadPath, string destinationPath,
            string displayName, bool isCrc, long? knownSize = null)
        {
            string url = BuildHttpUpdateUrl(relativeDownloadPath);
            HttpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", (string)Bootstrapper.AuthConfig["license_key"]);
            using (HttpResponseMessage response =
                   await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                // The server's Content-Length wins over the known size. With neither, the file
                // still downloads but no progress is reported for it.
                long? totalBytes = response.Content.Headers.ContentLength ?? knownSize;

                using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                using (FileStream fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write,
                           FileShare.None, DownloadBufferSize, true))
                {
                    long totalBytesRead = 0;
                    byte[] buffer = new byte[DownloadBufferSize];
                    int bytesRead;

                    while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        totalBytesRead += bytesRead;
                        if (totalBytes != null)
                        {
                            // Percent is computed in longs before dividing: 40,960 of 163,840
                            // bytes gives 4,096,000 / 163,840 = 25. The UI update runs
                            // synchronously on the dispatcher after each chunk.
                            int percent = (int)((totalBytesRead * 100) / totalBytes.Value);
                            this.Dispatcher.Invoke(() =>
                            {
                                UpdateProgressBars(totalBytesRead, totalBytes.Value, percent, displayName, isCrc);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Downloads through the shared FTP session. Unlike the HTTP path, the caller's size is
        /// preferred and the server is asked for one only when none is given. A WebException is
        /// rethrown as a plain exception whose message comes from DescribeFtpError.
        /// </summary>
        private async Task DownloadFileViaFtpAsync(string relativeDownloadPath, string destinationPath,
            string displayName, bool isCrc, long? knownSize = null)
        {
            try
            {
                FtpSession ftpClient = await GetOrCreateFtpUpdateClientAsync();
                long? totalSize = knownSize ?? await ftpClient.GetFileSizeAsync(relativeDownloadPath);
                await ftpClient.DownloadFileAsync(relativeDownloadPath, destinationPath, totalSize,
                    async (bytesReceived, totalBytesExpected) =>
                    {
                        // Progress is posted to the dispatcher asynchronously and awaited, using
                        // the same integer percent formula as the HTTP path.
                        int percent = (int)((bytesReceived * 100) / totalBytesExpected);
                        await this.Dispatcher.InvokeAsync(() =>
                        {
                            UpdateProgressBars(bytesReceived, totalBytesExpected, percent, displayName, isCrc);
                        });
                    });
            }
            catch (WebException ex)
            {
                throw new Exception(Bootstrapper.DescribeFtpError(ex), ex);
            }
        }

        /// <summary>
        /// Returns the cached session, or creates one from the server's ftp_server, port, ftp_user,
        /// ftp_pass and ftp_path values and logs it in before returning it.
        /// </summary>
        private async Task<FtpSession> GetOrCreateFtpUpdateClientAsync()
        {
            if (ftpUpdateClient != null)
                return ftpUpdateClient;
            ftpUpdateClient = new FtpSession(
                Bootstrapper.GetServerValue("data.ftp_server", string.Empty),
                Bootstrapper.GetFtpPort(),
                Bootstrapper.GetServerValue("data.ftp_user", string.Empty),
                Bootstrapper.GetServerValue("data.ftp_pass", string.Empty),
                Bootstrapper.GetServerValue("data.ftp_path", string.Empty));
            await ftpUpdateClient.LoginAsync();
            return ftpUpdateClient;
        }

        /// <summary>
        /// Clears the field before quitting, so a later download opens a fresh session even if QUIT
        /// fails; it does nothing when no session exists.
        /// </summary>
        private async Task CloseFtpUpdateClientAsync()
        {
            if (ftpUpdateClient == null)
                return;
            FtpSession client = ftpUpdateClient;
            ftpUpdateClient = null;
            await client.QuitAsync();
        }

        /// <summary>
        /// Maps the two transport-neutral prefixes to their HTTP base URLs after turning
        /// backslashes into slashes and dropping leading slashes. Example: "patchs/patch_4.zip"
        /// becomes PatchesUrl + "patch_4.zip", and "crc/protect/Data/file.dat" becomes CrcUrl +
        /// "Data/file.dat". Any other prefix throws.
        /// </summary>
        private string BuildHttpUpdateUrl(string relativeDownloadPath)
        {
            string webRelativePath = relativeDownloadPath.Replace("\\", "/").TrimStart('/');
            if (webRelativePath.StartsWith("patchs/", StringComparison.OrdinalIgnoreCase))
            {
                return Bootstrapper.PatchesUrl + webRelativePath.Substring("patchs/".Length);
            }

            if (webRelativePath.StartsWith("crc/protect/", StringComparison.OrdinalIgnoreCase))
            {
                return Bootstrapper.CrcUrl + webRelativePath.Substring("crc/protect/".Length);
            }

            throw new InvalidOperationException("Unsupported HTTP update path: " + relativeDownloadPath);
        }

        /// <summary>
        /// Last step of the start-up chain. It releases the FTP session without awaiting the quit,
        /// creates a named mutex from data.mutex_name without taking ownership, shows the all_ok
        /// status and enables the start button.
        /// </summary>
        private void Allok()
        {
            CloseFtpUpdateClientAsync();
            Mutex_main = new Mutex(false, Bootstrapper.GetServerValue("data.mutex_name", "ZeroLauncher Premium"));
            GC.KeepAlive(Mutex_main);
            Setstatus(Bootstrapper.GetLocalizedText("all_ok"));
            btn_start.IsEnabled = true;
        }

        /// <summary>
        /// Tests TCP reachability on a thread-pool task, then paints the label with the online or
        /// offline color and text. The connect attempt races a delay of timeoutMs. The host counts
        /// as online only if the connect finished first and the client reports connected; an
        /// unparsable address or a refused connection counts as offline.
        /// </summary>
        public async Task PingPort(string ip, int port, Label label, string colorOn, string colorOff, int timeoutMs = 8000)
        {
            bool isOnline = await Task.Run(async () =>
            {
                try
                {
                    IPAddress address = IPAddress.Parse(ip);
                    using (var tempClient = new TcpClient(AddressFamily.InterNetwork))
                    {
                        Task connectTask = tempClient.ConnectAsync(address, port);
                        Task timeout = Task.Delay(timeoutMs);
                        return await Task.WhenAny(connectTask, timeout) == connectTask && tempClient.Connected;
                    }
                }
                catch
                {
                    return false;
                }
            });

            try
            {
                // The label is updated on the application dispatcher. An invalid color string
                // hides the label, and errors from the dispatcher call itself are ignored.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    try
                    {
                        label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isOnline ? colorOn : colorOff));
                        label.Content = isOnline ? Bootstrapper.GetLocalizedText("status_online") : Bootstrapper.GetLocalizedText("status_offline");
                        label.Visibility = Visibility.Visible;
                    }
                    catch
                    {
                        label.Visibility = Visibility.Hidden;
                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows UTC shifted by data.time_zone hours as HH:mm:ss; for example, 22:30:00 UTC with
        /// time_zone 3 shows 01:30:00. The first error stops the timer, so its message box appears
        /// only once.
        /// </summary>
        private void Timer_ServerTime_Tick(object sender, EventArgs e)
        {
            try
            {
                DateTime utcNow = DateTime.UtcNow;
                utcNow = utcNow.AddHours(Bootstrapper.GetServerValue("data.time_zone", 0));
                lbl_servertime.Content = utcNow.ToString("HH:mm:ss");
            }
            catch (Exception ex)
            {
                timer_ServerTime.Stop();
                Bootstrapper.ShowMessageBox("error", "ST: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows banner ctr, counted from 1, with a 500 ms fade; any exception, such as an index
        /// outside the banner list, clears the image instead.
        /// </summary>
        private void PlaySlideShow(int ctr)
        {
            try
            {
                string item = (string)Bootstrapper.Banners[ctr - 1]["url_img"];
                EffectHelper.FadeInImage(box_banners, item, 500, true);
            }
            catch
            {
                box_banners.Source = null;
            }
        }

        /// <summary>
        /// Cycles through the banners every data.banners_time seconds until banners_running is
        /// cleared. With 3 banners it shows 1, 2, 3, 1 and so on, waiting without blocking the UI
        /// thread between slides.
        /// </summary>
        private async void StartBannerSlides()
        {
            if (!Bootstrapper.GetServerValue("data.banners_enabled", false))
                return;

            banner_current = 1;
            int intervalSeconds = Bootstrapper.GetServerValue("data.banners_time", 5);
            int banner_total = Bootstrapper.Banners.Count();

            banners_running = true;

            while (banners_running)
            {
                PlaySlideShow(banner_current);
                banner_current++;
                if (banner_current > banner_total)
                    banner_current = 1;
                await Task.Delay(TimeSpan.FromSeconds(intervalSeconds));
            }
        }

        /// <summary>
        /// Runs after the first render, once Window_Loaded has built the layout. It sets up the
        /// clock, banners and server status, then either shows the maintenance warning or queues
        /// Check_updates. Port checks are awaited one after another, so each unreachable server
        /// delays the update check by about 8 seconds.
        /// </summary>
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            try
            {
                Setstatus(Bootstrapper.GetLocalizedText("preparing"));
                if (Bootstrapper.GetServerValue("data.time_enable", false))
                {
                    lbl_servertimetitle.Visibility = Visibility.Visible;
                    lbl_servertime.Visibility = Visibility.Visible;
                    lbl_servertimetitle.Content = Bootstrapper.GetLocalizedText("home_servertime");
                    timer_ServerTime.Tick += Timer_ServerTime_Tick;
                    timer_ServerTime.Interval = 100;
                    timer_ServerTime.Start();
                }
                else
                {
                    lbl_servertimetitle.Visibility = Visibility.Hidden;
                    lbl_servertime.Visibility = Visibility.Hidden;
                }

                if (Bootstrapper.GetServerValue("data.banners_enabled", false))
                {
                    box_banners.Visibility = Visibility.Visible;
                    StartBannerSlides();
                }
                else
                {
                    box_banners.Visibility = Visibility.Hidden;
                }

                if (Bootstrapper.GetServerValue("data.ping_enable", false))
                {
                    lbl_cs_title.Visibility = Visibility.Visible;
                    lbl_cs_status.Visibility = Visibility.Visible;
                    lbl_gs_title.Visibility = Visibility.Visible;
                    lbl_gs_status.Visibility = Visibility.Visible;

                    lbl_cs_title.Content = Bootstrapper.GetLocalizedText("home_ping_cs");
                    lbl_gs_title.Content = Bootstrapper.GetLocalizedText("home_ping_gs");

                    // Each port check runs only when the theme shows its status label; the
                    // address, port and both colors come from server and theme values.
                    if (Bootstrapper.GetThemeValue("frm_home.controls.lbl_cs_status.show", false))
                        await PingPort(
                            Bootstrapper.GetServerValue("data.ping_cs_ip", "8.8.8.8"),
                            Bootstrapper.GetServerValue("data.ping_cs_port", 53),
                            lbl_cs_status,
                            Bootstrapper.GetThemeValue("frm_home.controls.lbl_cs_status.font_color_on", "#000000"),
                            Bootstrapper.GetThemeValue("frm_home.controls.lbl_cs_status.font_color_off", "#000000"),
                            8000);

                    if (Bootstrapper.GetThemeValue("frm_home.controls.lbl_gs_status.show", false))
                        await PingPort(
                            Bootstrapper.GetServerValue("data.ping_gs_ip", "8.8.8.8"),
                            Bootstrapper.GetServerValue("data.ping_gs_port", 53),
                            lbl_gs_status,
                            Bootstrapper.GetThemeValue("frm_home.controls.lbl_gs_status.font_color_on", "#000000"),
                            Bootstrapper.GetThemeValue("frm_home.controls.lbl_gs_status.font_color_off", "#000000"),
                            8000);

                    if (Bootstrapper.GetThemeValue("frm_home.controls.lbl_latency_status.show", false) &&
                        Bootstrapper.GetServerValue("data.ping_latency_enable", false))
                    {
                        lbl_latency_title.Content = Bootstrapper.GetLocalizedText("home_ping_latency");
                        int latency = await Bootstrapper.MeasurePingAsync(
                            Bootstrapper.GetServerValue("data.ping_gs_ip", "8.8.8.8"),
                            Bootstrapper.GetServerValue("data.ping_gs_port", 53), 5000);
                        // Latency up to 100 ms uses font_color, 101 to 160 ms font_color2 and
                        // anything higher font_color3, so 130 ms gets font_color2. A negative
                        // result means the measurement failed and shows --- in font_color_off.
                        if (latency >= 0)
                        {
                            lbl_latency_status.Foreground = new SolidColorBrush(
                                (Color)ColorConverter.ConvertFromString(latency <= 100
                                    ? Bootstrapper.GetThemeValue("frm_home.controls.lbl_latency_status.font_color", "#ffffff")
                                    : (latency <= 160
                                        ? Bootstrapper.GetThemeValue("frm_home.controls.lbl_latency_status.font_color2", "#ffffff")
                                        : Bootstrapper.GetThemeValue("frm_home.controls.lbl_latency_status.font_color3", "#ffffff"))));
                            lbl_latency_status.Content =
                                string.Format(Bootstrapper.GetLocalizedText("home_ping_latency_status"), latency);
                        }
                        else
                        {
                            lbl_latency_status.Foreground = new SolidColorBrush(
                                (Color)ColorConverter.ConvertFromString(
                                    Bootstrapper.GetThemeValue("frm_home.controls.lbl_latency_status.font_color_off", "#FF7B7B")));
                            lbl_latency_status.Content = "---";
                        }
                    }
                    else
                    {
                        lbl_latency_title.Visibility = Visibility.Hidden;
                        lbl_latency_status.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    lbl_cs_title.Visibility = Visibility.Hidden;
                    lbl_cs_status.Visibility = Visibility.Hidden;
                    lbl_gs_title.Visibility = Visibility.Hidden;
                    lbl_gs_status.Visibility = Visibility.Hidden;
                    lbl_latency_title.Visibility = Visibility.Hidden;
                    lbl_latency_status.Visibility = Visibility.Hidden;
                }

                // In maintenance no update or CRC check runs, so Allok is never reached from this
                // window.
                if (Bootstrapper.GetServerValue("data.maintenance", false))
                {
                    Setstatus(Bootstrapper.GetLocalizedText("maintenance_active"));
                    Bootstrapper.ShowMessageBox("warning",
                        Bootstrapper.GetServerValue("data.maintenance_msg", "Maintenance in progress, please check back later"));
                }
                else
                {
                    // Check_updates is queued on the dispatcher behind a 100 ms delay instead of
                    // being called directly, letting this handler finish first.
                    this.Dispatcher.InvokeAsync(async () =>
                    {
                        await Task.Delay(100);
                        Check_updates();
                    });
                }
            }
            catch (Exception ex)
            {
                Bootstrapper.ShowMessageBox("error", ex.Message);
            }
        }

        /// <summary>
        /// An exception while building shows a message but leaves the window open with whatever was
        /// already built.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BuildHome();
            }
            catch (Exception ex)
            {
                Bootstrapper.ShowMessageBox("error", ex.Message);
            }
        }

        private void Setstatus(string texto) => lbl_status.Content = texto;

        private void SetstatusSize(string texto) => lbl_status_size.Content = texto;

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts a drag, since DragMove requires the left button to
            // be down.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Hides the browser and fades the window over effects.form_fade_out milliseconds. When the
        /// fade completes it shuts the application down and disposes the browser from a background
        /// task, ignoring errors from that disposal.
        /// </summary>
        private void Btn_close_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            zero_navegador.Visibility = Visibility.Hidden;
            WebView2 navegadorRef = zero_navegador;
            var fadeAnim = new DoubleAnimation(1.0, 0.0, TimeSpan.FromMilliseconds(Bootstrapper.GetThemeValue("effects.form_fade_out", 200)))
            {
                FillBehavior = FillBehavior.Stop
            };
            fadeAnim.Completed += (s, _) =>
            {
                Application.Current.Shutdown();
                Task.Run(() =>
                {
                    try { navegadorRef?.Dispose(); }
                    catch { }
                });
            };
            BeginAnimation(OpacityProperty, fadeAnim);
        }

        private void Btn_min_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            WindowState = WindowState.Minimized;
        }

        private void Btn_web_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            // The literal URL is only the default passed to GetServerValue; the address is opened
            // through Process.Start.
            Process.Start(Bootstrapper.GetServerValue("data.url_web", "https://www.launcher-site.example"));
        }

        private void Btn_link1_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            Process.Start(Bootstrapper.GetServerValue("data.url_link1", "https://www.launcher-site.example"));
        }

        private void Btn_link2_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            Process.Start(Bootstrapper.GetServerValue("data.url_link2", "https://www.launcher-site.example"));
        }

        private void Btn_link3_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            Process.Start(Bootstrapper.GetServerValue("data.url_link3", "https://www.launcher-site.example"));
        }

        private void Btn_link4_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            Process.Start(Bootstrapper.GetServerValue("data.url_link4", "https://www.launcher-site.example"));
        }

        private void Btn_chat_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            // The chat client gets the chat address, TCP port and server title, each with a
            // literal default.
            Bootstrapper.LaunchChatClient(Bootstrapper.GetServerValue("data.chat_ip", "127.0.0.1"), Bootstrapper.GetServerValue("data.chat_port_tcp", 4040),
                Bootstrapper.GetServerValue("data.title", "Mu Online"));
        }

        private void Btn_winmode_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            // Stores the checkbox as 0 or 1 in the same place BuildHome reads it from: the
            // settings file for server files of type "2", otherwise the WindowMode value under a
            // fixed HKEY_CURRENT_USER key.
            if (Bootstrapper.GetServerValue("data.serverfiles_type", "1") == "2")
                Bootstrapper.WriteSettingsEntry("WindowMode", Convert.ToInt32(btn_winmode.IsChecked).ToString());
            else
                Registry.SetValue("HKEY_CURRENT_USER\\Software\\Webzen\\Mu\\Config",
                    "WindowMode", Convert.ToInt32(btn_winmode.IsChecked));
        }

        private void Btn_multimain_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            // Writes the checkbox as 0 or 1 to the same registry value BuildHome and
            // Btn_start_Click read with a default of 1.
            Registry.SetValue("HKEY_CURRENT_USER\\Software\\Webzen\\Mu\\Config",
                "MultiMain", Convert.ToInt32(btn_multimain.IsChecked));
        }

        private void Btn_register_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            // Register and settings dialogs open modally, so this window waits until they close.
            Register register = new Register();
            register.ShowDialog();
        }

        private void Btn_settings_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_click", ""), 10);
            Settings_General settingsGeneral = new Settings_General();
            settingsGeneral.ShowDialog();
        }

        /// <summary>
        /// Starts the game through MultiMain.exe in the install directory when the server enables
        /// it and the user's MultiMain value is 1, and otherwise runs the executable directly from
        /// BaseDirectory. A missing executable throws and ends in a message box that shows the
        /// exception type and message.
        /// </summary>
        private async void Btn_start_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int multimain_enable = Convert.ToInt32(Bootstrapper.ReadUserRegistryValue("MultiMain", "1"));
                if (Bootstrapper.GetServerValue("data.multimain_enable", false) && multimain_enable == 1)
                {
                    string multiMainPath = Path.Combine(Bootstrapper.InstallDirectory, "MultiMain.exe");
                    if (!File.Exists(multiMainPath))
                        throw new Exception(string.Format(Bootstrapper.GetLocalizedText("main_noexist"), multiMainPath));
                    Bootstrapper.LaunchMultiMain(Bootstrapper.GetServerValue("data.multimain_max", 1), Bootstrapper.GetServerValue("data.main_name", "Main2.exe"),
                        Bootstrapper.GetServerValue("data.chat_ip", "127.0.0.1"), Bootstrapper.GetServerValue("data.chat_port_tcp", 4040),
                        Bootstrapper.GetServerValue("data.title", "Mu Online"), Bootstrapper.Language, Bootstrapper.GetServerValue("data.mutex_name", "ZeroLauncher Premium"));
                }
                else
                {
                    string mainPath = Path.Combine(Bootstrapper.BaseDirectory, Bootstrapper.GetServerValue("data.main_name", "Main.exe"));
                    if (!File.Exists(mainPath))
                        throw new Exception(string.Format(Bootstrapper.GetLocalizedText("main_noexist"),
                            Bootstrapper.GetServerValue("data.main_name", "Main.exe")));

                    // The executable runs through the shell with its own folder as working
                    // directory, so its relative paths resolve beside it.
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = mainPath,
                        WorkingDirectory = Path.GetDirectoryName(mainPath),
                        UseShellExecute = true,
                        CreateNoWindow = false
                    };

                    try
                    {
                        Process.Start(startInfo);
                    }
                    catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
                    {
                        return;
                    }
                }

                // With close_launcher set, the banner loop stops and the window fades over 1 s.
                // After data.close_launcher_time seconds (default 20, with zero or less meaning no
                // wait) the browser is disposed and the application shuts down.
                if (Bootstrapper.GetServerValue("data.close_launcher", false))
                {
                    banners_running = false;
                    zero_navegador.Visibility = Visibility.Hidden;
                    DoubleAnimation fadeAnim = new DoubleAnimation(1.0, 0.0, TimeSpan.FromMilliseconds(1000));
                    // Opacity is restored after minimizing, so the window is fully visible if it
                    // is brought back from the taskbar during the wait.
                    fadeAnim.Completed += (s, _) =>
                    {
                        WindowState = WindowState.Minimized;
                        Opacity = 1.0;
                    };
                    BeginAnimation(OpacityProperty, fadeAnim);

                    int delaySec = Bootstrapper.GetServerValue("data.close_launcher_time", 20);

                    if (delaySec > 0)
                    {
                        try
                        {
                            await Task.Delay(delaySec * 1000);
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    }

                    try
                    {
                        zero_navegador?.Dispose();
                        zero_navegador = null;
                    }
                    catch
                    {
                    }

                    Application.Current?.Shutdown();
                }
            }
            catch (Win32Exception w)
            {
                Bootstrapper.ShowMessageBox("error",
                    $"NativeErrorCode: {w.NativeErrorCode}\nErrorCode: {w.ErrorCode}\nMsg: {w.Message}");
            }
            catch (Exception ex)
            {
                Bootstrapper.ShowMessageBox("error", $"Type: {ex.GetType().Name}\nMsg: {ex.Message}");
            }
        }

        /// <summary>
        /// Each hover handler plays the theme's btn_hover sound at volume 10.
        /// </summary>
        private void Btn_settings_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_min_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_close_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_link1_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_link2_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_link3_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_link4_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_chat_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_winmode_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_multimain_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_web_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        private void Btn_register_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        /// <summary>
        /// Lays out and styles bar num from frm_home.progressbarN and does nothing when that
        /// section is missing. Type 2 builds the drawn design bar and any other type builds the
        /// two-image bar. In both styles the background takes the configured width, while the fill
        /// gets -1 for width and the configured width as the last ApplyLayout argument.
        /// </summary>
        private void ConfigureProgressBar(int num)
        {
            Image barImage      = num == 1 ? progressbar1         : progressbar2;
            Image barBgImage    = num == 1 ? progressbar1_bg      : progressbar2_bg;
            Border barDesign    = num == 1 ? progressbar1_design  : progressbar2_design;
            Border barDesignBg  = num == 1 ? progressbar1_design_bg : progressbar2_design_bg;
            LinearGradientBrush barBrush = num == 1 ? progressbar1_design_brush : progressbar2_design_brush;
            TranslateTransform   barTranslate = num == 1 ? progressbar1_design_translate : progressbar2_design_translate;

            var pb = Bootstrapper.GetThemeValue($"frm_home.progressbar{num}", (JObject)null);
            if (pb == null) return;

            int width  = pb.Value<int>("width");
            int height = pb.Value<int>("height");
            int x      = pb.Value<int>("x");
            int y      = pb.Value<int>("y");

            // All four elements start collapsed; SetProgressBarsVisibility shows the right pair
            // when a download begins.
            if (pb.Value<int>("type") == 2)
            {
                barImage.Visibility     = System.Windows.Visibility.Collapsed;
                barBgImage.Visibility   = System.Windows.Visibility.Collapsed;
                barDesign.Visibility    = System.Windows.Visibility.Collapsed;
                barDesignBg.Visibility  = System.Windows.Visibility.Collapsed;

                EffectHelper.ApplyLayout(barDesignBg, width,  height, x, y, -1);
                EffectHelper.ApplyLayout(barDesign, -1, height, x, y, width);

                var design = pb["design"] as JObject;
                if (design == null) return;

                double cornerRadius = design.Value<double>("corner_radius");
                barDesignBg.CornerRadius = new CornerRadius(cornerRadius);
                barDesign.CornerRadius   = new CornerRadius(cornerRadius);

                // A missing bg_color falls back to a fixed dark color. A border is drawn only when
                // bg_border_color is given, using bg_border_thickness, which reads as 0 when
                // absent.
                string barBgColor = design.Value<string>("bg_color") ?? "#12141c";
                barDesignBg.Background = new SolidColorBrush(
                    (Color)ColorConverter.ConvertFromString(barBgColor));

                string barBorderColor = design.Value<string>("bg_border_color");
                if (!string.IsNullOrEmpty(barBorderColor))
                {
                    barDesignBg.BorderBrush = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString(barBorderColor));
                    barDesignBg.BorderThickness = new Thickness(
                        design.Value<double>("bg_border_thickness"));
                }

                var barColors = ParseProgressBarColors(design["colors"] as JArray);
                double speed  = design.Value<double>("speed");
                // Mode 2 bounces the gradient and mode 3 draws moving stripes; 1, a missing mode
                // or any other value uses the flowing gradient.
                int mode      = design.Value<int?>("mode") ?? 1;

                switch (mode)
                {
                    case 2: ApplyProgressBarMode_Bounce (barBrush, barTranslate, barColors, speed); break;
                    case 3: ApplyProgressBarMode_Stripes(barDesign, barTranslate, barColors, speed, design); break;
                    default:ApplyProgressBarMode_Flow   (barBrush, barTranslate, barColors, speed); break;
                }
            }
            else
            {
                barDesign.Visibility   = System.Windows.Visibility.Collapsed;
                barDesignBg.Visibility = System.Windows.Visibility.Collapsed;
                EffectHelper.ApplyLayout(barBgImage, width,  height, x, y, -1);
                EffectHelper.ShowImage  (barBgImage, pb.Value<string>("img_1"), false, false);
                EffectHelper.ApplyLayout(barImage, -1, height, x, y, width);
                EffectHelper.ShowImage  (barImage,   pb.Value<string>("img_2"), false, false);
                // img_2 is also shown in the separate progressbarN_img element.
                EffectHelper.ShowImage  (num == 1 ? progressbar1_img : progressbar2_img,
                                         pb.Value<string>("img_2"), false, false);
            }
        }

        private void Btn_start_MouseEnter(object sender, MouseEventArgs e) =>
            Bootstrapper.PlaySound(Bootstrapper.GetThemeValue("sounds.btn_hover", ""), 10);

        /// <summary>
        /// Converts each entry with ColorConverter and skips any that fail, so ["#ff0000", "bad"]
        /// yields one color; a null array gives an empty list.
        /// </summary>
        private List<Color> ParseProgressBarColors(JArray colorsArray)
        {
            var colors = new List<Color>();
            if (colorsArray == null) return colors;
            foreach (var c in colorsArray)
                try { colors.Add((Color)ColorConverter.ConvertFromString(c.ToString())); } catch { }
            return colors;
        }

        /// <summary>
        /// Builds a repeating gradient with the first color added again at the end, so the pattern
        /// joins seamlessly, then animates the transform's X from 0 to -1 forever over speedMs.
        /// Example: colors A, B, C become A, B, C, A at offsets 0, 1/3, 2/3 and 1; one color gives
        /// a single stop at 0. A speedMs of zero or less removes the animation.
        /// </summary>
        private void ApplyProgressBarMode_Flow(LinearGradientBrush brush, TranslateTransform translate, List<Color> colors, double speedMs)
        {
            brush.GradientStops.Clear();
            brush.SpreadMethod = GradientSpreadMethod.Repeat;
            var looped = new List<Color>(colors);
            if (looped.Count > 1) looped.Add(looped[0]);
            for (int i = 0; i < looped.Count; i++)
            {
                double offset = (double)i / Math.Max(looped.Count - 1, 1);
                brush.GradientStops.Add(new GradientStop(looped[i], offset));
            }
            if (speedMs > 0)
                translate.BeginAnimation(TranslateTransform.XProperty,
                    new DoubleAnimation { From = 0, To = -1, Duration = TimeSpan.FromMilliseconds(speedMs), RepeatBehavior = RepeatBehavior.Forever });
            else
                translate.BeginAnimation(TranslateTransform.XProperty, null);
        }

        /// <summary>
        /// Uses the same looped gradient as the flow mode, but X swings from 0 to -1 and back with
        /// sine easing, taking 2000 ms per leg when speedMs is zero or less.
        /// </summary>
        private void ApplyProgressBarMode_Bounce(LinearGradientBrush brush, TranslateTransform translate, List<Color> colors, double speedMs)
        {
            brush.GradientStops.Clear();
            brush.SpreadMethod = GradientSpreadMethod.Repeat;
            var looped = new List<Color>(colors);
            if (looped.Count > 1) looped.Add(looped[0]);
            for (int i = 0; i < looped.Count; i++)
            {
                double offset = (double)i / Math.Max(looped.Count - 1, 1);
                brush.GradientStops.Add(new GradientStop(looped[i], offset));
            }
            double duration = speedMs > 0 ? speedMs : 2000;
            translate.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation
            {
                From = 0,
                To = -1,
                Duration = TimeSpan.FromMilliseconds(duration),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            });
        }

        /// <summary>
        /// Fills the bar with a tiled drawing of slanted stripes and slides the tile one tile width
        /// per cycle, so each cycle ends where the next begins. Any animation on the shared
        /// gradient translate is stopped first, because this mode moves the tile brush's own
        /// transform instead.
        /// </summary>
        private void ApplyProgressBarMode_Stripes(Border bar, TranslateTransform translate, List<Color> colors, double speedMs, JObject config)
        {
            translate.BeginAnimation(TranslateTransform.XProperty, null);

            // The first color is the stripe and the second the background; with one color the
            // background is that color at alpha 90, and with none a fixed stripe color is used.
            Color stripeColor = colors.Count > 0 ? colors[0] : (Color)ColorConverter.ConvertFromString("#18bfdc");
            Color bgColor = colors.Count > 1 ? colors[1] : Color.FromArgb(90, stripeColor.R, stripeColor.G, stripeColor.B);

            // Defaults apply when unset: bar height 8, stripe width 14, gap 10 and angle 45
            // degrees.
            double barH = !double.IsNaN(bar.Height) && bar.Height > 0 ? bar.Height : 8;
            double sW   = config.Value<double?>("stripe_width").GetValueOrDefault(14);
            double gap  = config.Value<double?>("stripe_gap").GetValueOrDefault(10);
            double angle = config.Value<double?>("stripe_angle").GetValueOrDefault(45);

            // Each tile is stripe plus gap wide, and the stripe's top edge is shifted by
            // tan(angle) × height. Example: 14 + 10 gives a 24 px tile; at 45 degrees and height 8
            // the shift is 8 px, so the stripe spans x 0–14 at the bottom and 8–22 at the top.
            double tileW  = sW + gap;
            double skewPx = Math.Tan(angle * Math.PI / 180.0) * barH;

            var drawing = new DrawingGroup();
            drawing.ClipGeometry = new RectangleGeometry(new Rect(0, 0, tileW, barH));
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(bgColor),  null, new RectangleGeometry(new Rect(0, 0, tileW, barH))));
            // A second copy one tile to the left fills in what the tile clip cuts off on the
            // right. At 60 degrees the shift is about 13.9 px: the first stripe reaches x 27.9,
            // and the copy covers x 0–3.9 at the top.
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(stripeColor), null, new PathGeometry(new[] { BuildStripeFigure(0,       sW, skewPx, barH) })));
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(stripeColor), null, new PathGeometry(new[] { BuildStripeFigure(-tileW,  sW, skewPx, barH) })));

            // An absolute viewport and viewbox of one tile make the brush repeat every tileW
            // pixels instead of stretching across the bar.
            var tileBrush = new DrawingBrush(drawing)
            {
                TileMode      = TileMode.Tile,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewport      = new Rect(0, 0, tileW, barH),
                ViewboxUnits  = BrushMappingMode.Absolute,
                Viewbox       = new Rect(0, 0, tileW, barH),
                Stretch       = Stretch.Fill
            };

            var tileTranslate = new TranslateTransform(0, 0);
            tileBrush.Transform = tileTranslate;
            bar.Background      = tileBrush;
            bar.Effect          = null;

            // One cycle lasts speedMs, or 1400 ms when speedMs is zero or less.
            double duration = speedMs > 0 ? speedMs : 1400;
            tileTranslate.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation
            {
                From           = 0,
                To             = tileW,
                Duration       = TimeSpan.FromMilliseconds(duration),
                RepeatBehavior = RepeatBehavior.Forever
            });
        }

        /// <summary>
        /// Returns a closed parallelogram whose bottom edge spans bx to bx + stripeW at y = barH
        /// and whose top edge is the same span shifted right by skew at y = 0.
        /// </summary>
        private static PathFigure BuildStripeFigure(double bx, double stripeW, double skew, double barH)
            => new PathFigure
            {
                IsClosed   = true,
                StartPoint = new Point(bx, barH),
                Segments   =
                {
                    new LineSegment(new Point(bx + stripeW,        barH), true),
                    new LineSegment(new Point(bx + stripeW + skew, 0),   true),
                    new LineSegment(new Point(bx + skew,           0),   true)
                }
            };
    }
}
