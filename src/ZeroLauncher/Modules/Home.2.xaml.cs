/*
 * Drives the launcher's main window. On load it sizes and styles controls from the caption layout
 * JSON and the server config. After the first render it starts the clock, probes two server ports,
 * runs the banner slideshow and begins the update pipeline. That pipeline compares a numeric game
 * version with a local version file, downloads numbered patch archives one at a time and extracts
 * each in its completion handler, then may verify file hashes and re-download any that differ.
 * Both passes share static counters that the progress handlers read to size clipped progress bars,
 * and only FinishedUpdate enables the launch button.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MediaHelpers;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Resources;

namespace ZeroLauncher.Modules
{
    public partial class Home : Window
    {
        public static bool status_crc_finish = true;
		/// <summary>
		/// These count the current CRC pass: the number of files whose hash check failed and how
		/// many of those have downloaded. StartCrcCheck resets both, webClient_CRCCompleted
		/// advances the second, and the progress handler divides by the first.
		/// </summary>
		public static int descargas_crc_total = 0;
		public static int descargas_crc_completas = 0;
		
		/// <summary>
		/// These are the patch counters. The total is the server version minus the local version,
		/// completas advances once per applied archive, and actual is the patch number being
		/// downloaded, which the completion handler uses to find the staged archive.
		/// </summary>
		public static int descargas_upd_total = 0;
		public static int descargas_upd_completas = 0;
		public static int descargas_upd_actual = 0;
		
		/// <summary>
		/// This is the 1-based banner index for the slideshow; news_img_change subtracts one before
		/// it indexes AppHelper.Banners.
		/// </summary>
		private static int newsImg = 0;
		/// <summary>
		/// A Windows Forms timer raises Tick through the message loop of the thread that started
		/// it, so Timer_Tick can set ClockLabel without dispatching.
		/// </summary>
		private System.Windows.Forms.Timer clockTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// This keeps the slideshow loop running; LaunchButton_Click clears it, and the loop stops
		/// once its current delay ends.
		/// </summary>
		private bool newsImgLoop = false;
		/// <summary>
		/// This holds the named mutex created in FinishedUpdate, which keeps the handle alive while
		/// the window exists. _firstInstance records whether this process created that mutex.
		/// </summary>
		private System.Threading.Mutex _mutex = null;
		private bool _firstInstance;
			
        /// <summary>
        /// The window size from the caption layout is applied before load. The news view is set up
        /// only when the WebView2 runtime is present; without the runtime the WebView control is
        /// never given an environment.
        /// </summary>
        public Home()
        {
            InitializeComponent();
            Width = (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource5()];
            Height = (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource6()];
			
			if (AppHelper.IsWebView2Installed()) InitializeWebView2();
        }
		
		/// <summary>
		/// This is async void so the constructor can start it without waiting. The environment uses
		/// a user data folder under the temp directory, and EnsureCoreWebView2Async must finish
		/// before Source is set. Any failure is shown in a message box and the window carries on
		/// without news.
		/// </summary>
		private async void InitializeWebView2() {

			try
			{
				string tempFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), StringTable.Resource295());
				var env = await CoreWebView2Environment.CreateAsync(null, tempFolder, null);
				await this.WebView.EnsureCoreWebView2Async(env);
				this.WebView.Source = new System.Uri(AppHelper.NewsUrl);
			}
			catch (Exception ex)
			{
				AppHelper.ShowMessage(StringTable.Resource61(), StringTable.Resource296() + ex.Message);
			}
		}
		
        /// <summary>
        /// Applies per-element styling from the caption layout, where each key names an element of
        /// this window and its object holds optional settings. Names that FindName cannot resolve
        /// are skipped. An element whose visibility setting is false is hidden and none of its
        /// other settings are applied. Keys that Element_style removed beforehand are never
        /// visited, so those elements keep their XAML defaults.
        /// </summary>
        private void dynamic_interfaces(DependencyObject dpn)
        {
            foreach (var key in (JObject)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource7()])
            {
                string key_name = key.Key;
                JObject key_var = (JObject)key.Value;

                FrameworkElement element = this.FindName(key_name) as FrameworkElement;
                if (element != null)
                {
                    // Visibility
                    if (key_var.ContainsKey(StringTable.Resource8()))
                    {
                        // Only an explicit visibility value changes visibility; when the key is
                        // missing, the element's current visibility is left as it is.
                        if ((bool)key_var[StringTable.Resource8()])
                            element.Visibility = Visibility.Visible;
                        else if (!(bool)key_var[StringTable.Resource8()])
                        {
                            element.Visibility = Visibility.Hidden;
                            continue;
                        }
                    }

                    // Width
                    if (key_var.ContainsKey(StringTable.Resource5()))
                    {
                        element.Width = (int)key_var[StringTable.Resource5()];
                    }

                    // Height
                    if (key_var.ContainsKey(StringTable.Resource6()))
                    {
                        element.Height = (int)key_var[StringTable.Resource6()];
                    }

                    // Margin
                    if (key_var.ContainsKey(StringTable.Resource9()))
                    {
                        // Only the left and top margins come from the layout. Right and bottom are
                        // always zero, so each element is placed by its left and top offsets
                        // alone.
                        element.Margin = new Thickness((int)key_var[StringTable.Resource9()], (int)key_var[StringTable.Resource10()], 0, 0);
                    }

                    // Images Control
                    Control LoadimageControl = element as Control;
                    // The three state images live inside the control template, so they are looked
                    // up by name through Template.FindName. Controls without a template skip this
                    // block.
                    if (LoadimageControl != null && LoadimageControl.Template != null)
                    {
                        if (key_var.ContainsKey(StringTable.Resource11()))
                        {
                            MediaHelper.LoadImage((Image)LoadimageControl.Template.FindName(StringTable.Resource12(), LoadimageControl), (string)key_var[StringTable.Resource11()], false);
                        }
                        if (key_var.ContainsKey(StringTable.Resource13()))
                        {
                            MediaHelper.LoadImage((Image)LoadimageControl.Template.FindName(StringTable.Resource14(), LoadimageControl), (string)key_var[StringTable.Resource13()], false);
                        }
                        if (key_var.ContainsKey(StringTable.Resource15()))
                        {
                            MediaHelper.LoadImage((Image)LoadimageControl.Template.FindName(StringTable.Resource16(), LoadimageControl), (string)key_var[StringTable.Resource15()], false);
                        }
                    }

                    // Fonts Control
                    Control FonttextControl = element as Control;
                    if (FonttextControl != null)
                    {
                        if (key_var.ContainsKey(StringTable.Resource17()))
                        {
                            // Font size is read as a double. Colour strings are parsed by WPF's
                            // ColorConverter, which accepts named colours and hex forms such as
                            // #FF0000. An unparseable value throws up to Window_Loaded, which
                            // shows the message and styles no further elements.
                            FonttextControl.FontSize = (double)key_var[StringTable.Resource17()];
                        }
                        if (key_var.ContainsKey(StringTable.Resource18()))
                        {
                            FonttextControl.Foreground = new SolidColorBrush(
                                (Color)ColorConverter.ConvertFromString((string)key_var[StringTable.Resource18()])
                            );
                        }
                        if (key_var.ContainsKey(StringTable.Resource19()))
                        {
                            FonttextControl.FontFamily = AppHelper.GetFontFamily((string)key_var[StringTable.Resource19()]);
                        }
                    }

                    // Background Control
                    Control BackgroundtextControl = element as Control;
                    if (BackgroundtextControl != null)
                    {
                        if (key_var.ContainsKey(StringTable.Resource20()))
                        {
                            BackgroundtextControl.Background = new SolidColorBrush(
                                (Color)ColorConverter.ConvertFromString((string)key_var[StringTable.Resource20()])
                            );
                        }
                    }

                    // BorderStyles TextBox
                    TextBox BorderstyletextboxControl = element as TextBox;
                    if (BorderstyletextboxControl != null)
                    {
                        if (key_var.ContainsKey(StringTable.Resource21()))
                        {
                            BorderstyletextboxControl.BorderBrush = new SolidColorBrush(
                                (Color)ColorConverter.ConvertFromString((string)key_var[StringTable.Resource21()])
                            );
                        }
                        if (key_var.ContainsKey(StringTable.Resource22()))
                        {
                            BorderstyletextboxControl.BorderThickness = new Thickness(
                                (int)key_var[StringTable.Resource22()],
                                (int)key_var[StringTable.Resource22()],
                                (int)key_var[StringTable.Resource22()],
                                (int)key_var[StringTable.Resource22()]
                            );
                        }
                    }

                    // BorderStyles Border
                    Border BorderstyleborderControl = element as Border;
                    if (BorderstyleborderControl != null)
                    {
                        if (key_var.ContainsKey(StringTable.Resource21()))
                        {
                            BorderstyleborderControl.BorderBrush = new SolidColorBrush(
                                (Color)ColorConverter.ConvertFromString((string)key_var[StringTable.Resource21()])
                            );
                        }
                        if (key_var.ContainsKey(StringTable.Resource22()))
                        {
                            BorderstyleborderControl.BorderThickness = new Thickness(
                                (int)key_var[StringTable.Resource22()],
                                (int)key_var[StringTable.Resource22()],
                                (int)key_var[StringTable.Resource22()],
                                (int)key_var[StringTable.Resource22()]
                            );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the window from the caption layout and server config, then calls
        /// dynamic_interfaces last. That order matters, because entries removed from the layout
        /// here are then skipped by dynamic_interfaces.
        /// </summary>
        private void Element_style()
        {
			// Window Transparent
			Background = null;

			//Width - Height
			Width = (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource5()];
			Height = (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource6()];

			// News Size
			if (System.IO.Path.GetExtension((string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource23()]).ToLower() == StringTable.Resource24()) {

				MediaHelper.SetLayout(
							SlotOneVideo,
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource25()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource26()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource27()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource28()],
							-1
				);
				MediaHelper.PlayMedia(SlotOneVideo, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource23()], false);
			} else {

				MediaHelper.SetLayout(
							SlotOneImage,
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource25()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource26()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource27()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource28()],
							-1
					);
				MediaHelper.LoadImage(SlotOneImage, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource23()], false);
			}

			if (System.IO.Path.GetExtension((string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource29()]).ToLower() == StringTable.Resource24()) {

				MediaHelper.SetLayout(
							SlotTwoVideo,
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource30()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource31()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource32()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource33()],
							-1
				);
				MediaHelper.PlayMedia(SlotTwoVideo, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource29()], false);
			} else {
				MediaHelper.SetLayout(
							SlotTwoImage,
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource30()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource31()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource32()],
							(int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource33()],
							-1
				);
				MediaHelper.LoadImage(SlotTwoImage, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource29()], false);
			}

			// VisibleMode
			if ((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource35()] == StringTable.Resource36() || (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource35()] == StringTable.Resource37())
				((JObject)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource7()]).Remove(StringTable.Resource38());
				
			// As with the check just above, when a button's link value in server config equals
			// either of two marker values, that button's entry is removed from the caption JSON,
			// so dynamic_interfaces never styles or shows it. These same config values are the
			// targets that the button click handlers open.
			if ((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource39()] == StringTable.Resource36() || (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource39()] == StringTable.Resource37())
				((JObject)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource7()]).Remove(StringTable.Resource40());
			
			if ((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource41()] == StringTable.Resource36() || (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource41()] == StringTable.Resource37())
				((JObject)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource7()]).Remove(StringTable.Resource42());
				
			if ((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource43()] == StringTable.Resource36() || (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource43()] == StringTable.Resource37())
				((JObject)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource7()]).Remove(StringTable.Resource44());
			
			// A server setting decides whether the run-at-startup flag is read from AppHelper's
			// config store or from the registry. The stored text is parsed as an integer and any
			// non-zero value means checked, so "1" ticks the box and "0" clears it.
			// RunAtStartupCheckBox_Click writes the value back using the same choice.
			if ((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource45()] == StringTable.Resource46())
			{
				RunAtStartupCheckBox.IsChecked = Convert.ToBoolean(Convert.ToInt32(AppHelper.GetConfigValue(StringTable.Resource47(), StringTable.Resource48())));
			}
			else
			{
				RunAtStartupCheckBox.IsChecked = Convert.ToBoolean(Convert.ToInt32(AppHelper.ReadRegistryValue(StringTable.Resource49(), StringTable.Resource47(), StringTable.Resource48())));
			}

			if ((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource50()] == StringTable.Resource36() || (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource50()] == StringTable.Resource37())
				((JObject)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource7()]).Remove(StringTable.Resource51());
			
			// This flag is cast straight to bool, whereas the other flags here are strings passed
			// through Convert.ToBoolean.
			if (!(bool)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource52()])
			   ClosePanelButton.Visibility = Visibility.Hidden;
			   
			//Progressbar Region 1
			MediaHelper.SetLayout(CrcProgressImage, (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource5()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource6()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource9()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource10()], -1);
			MediaHelper.LoadImage(CrcProgressImage, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource11()], false);
			// The fill image gets -1 as its first size argument and the configured width as its
			// last. The download handlers then reveal it gradually through UpdateProgressClip, and
			// UpdateProgressBrush loads the same fill image.
			MediaHelper.SetLayout(UpdateProgressBarImage, -1, (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource6()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource9()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource10()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource5()]);
			MediaHelper.LoadImage(UpdateProgressBarImage, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource13()], false);
			MediaHelper.LoadImage(UpdateProgressBrush, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource53()][StringTable.Resource13()], false);

			//Progressbar Region 2
			MediaHelper.SetLayout(CrcProgressBarImage, (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource5()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource6()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource9()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource10()], -1);
			MediaHelper.LoadImage(CrcProgressBarImage, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource11()], false);
			// Region 2 is built the same way; its fill tracks the current file's percentage
			// through CrcProgressClip.
			MediaHelper.SetLayout(CrcProgressFillImage, -1, (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource6()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource9()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource10()], (int)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource5()]);
			MediaHelper.LoadImage(CrcProgressFillImage, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource13()], false);
			MediaHelper.LoadImage(CrcProgressBrush, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource54()][StringTable.Resource13()], false);
			
			// The same server value serves as both the version label and the window title.
			VersionLabel.Content = (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource55()];
			Title = (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource55()];
			
			// When the banner flag is off, the preview image is hidden and StartBannerSlides does
			// nothing.
			if (!Convert.ToBoolean((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource56()]))
			{
				PreviewImage.Visibility = Visibility.Hidden;
			}
			
			dynamic_interfaces(this);
		}
		
        /// <summary>
        /// Cycles through the banner images at the configured interval until newsImgLoop is
        /// cleared. The index wraps from the banner count back to 1; with three banners it shows 1,
        /// 2, 3, 1 and so on. With no banners, news_img_change fails on every pass and keeps the
        /// preview cleared. The interval is read only once, when the loop starts.
        /// </summary>
        private async void StartBannerSlides()
        {
            if (Convert.ToBoolean((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource56()]))
            {
                newsImg = 1;
                var intervalSeconds = Convert.ToInt32((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource297()]);
                var totalImages = AppHelper.Banners.Count();
                newsImgLoop = true;

                while (newsImgLoop)
                {
                    news_img_change(newsImg);
                    newsImg++;
                    if (newsImg > totalImages)
                    {
                        newsImg = 1;
                    }
                    // Task.Delay resumes on the UI thread, so the next news_img_change runs there;
                    // a cleared newsImgLoop is noticed only after this delay ends.
                    await Task.Delay(TimeSpan.FromSeconds(intervalSeconds));
                }
            }
        }
		
		/// <summary>
		/// Tests TCP reachability by starting a connect and waiting at most timeoutMs for it. The
		/// wait runs on a thread-pool thread, so it does not block the UI, and any socket error
		/// counts as unreachable. The label is then coloured with colorOn or colorOff and given one
		/// of two translated texts on the dispatcher; a bad colour string hides the label instead.
		/// </summary>
		public async Task PingPort(string ip, int port, Label label, string colorOn, string colorOff, int timeoutMs = 1000)
        {
            bool isReachable = await Task.Run(() =>
            {
                try
                {
                    using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    {
                        var result = socket.BeginConnect(ip, port, null, null);
                        // WaitOne returns false when the timeout passes first. socket.Connected is
                        // also checked because a refused connect still completes the operation and
                        // signals the handle without connecting.
                        bool success = result.AsyncWaitHandle.WaitOne(timeoutMs, true);

                        if (success && socket.Connected)
                        {
                            socket.EndConnect(result);
                            return true; // Puerto accesible
                        }
                        else
                        {
                            socket.Close();
                            return false; // Tiempo de espera agotado
                        }
                    }
                }
                catch
                {
                    return false; // Error de conexión
                }
            });

            try
            {
                // The label update is marshalled to the UI thread. The outer catch swallows any
                // dispatcher failure, so a probe never faults the caller that awaits it.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        label.Foreground = new SolidColorBrush(
                            (Color)ColorConverter.ConvertFromString(isReachable ? colorOn : colorOff)
                        );
                        label.Content = isReachable ? AppHelper.Translate(StringTable.Resource294()) : AppHelper.Translate(StringTable.Resource293());
                        label.Visibility = Visibility.Visible;
                    }
                    catch { label.Visibility = Visibility.Hidden; }
                });
            }
            catch
            {
            }
        }
		
		/// <summary>
		/// Shows the current UTC time shifted by a whole-hour offset from server config and
		/// formatted with a string table pattern; an offset of -3 turns 15:00 UTC into 12:00. On
		/// any failure the timer is stopped first, so the error message appears once rather than
		/// every 100 ms.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e)
		{
			try
			{
				DateTime currentDateUTC = DateTime.UtcNow;
				int offsetHours = (int)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource74()];
				currentDateUTC = currentDateUTC.AddHours(offsetHours);
				string formattedDate = currentDateUTC.ToString(StringTable.Resource75());
				ClockLabel.Content = formattedDate;
			}
			catch (Exception ex)
			{
				clockTimer.Stop();
				AppHelper.ShowMessage(StringTable.Resource61(), (StringTable.Resource76() + ex.Message));
			}
		}
		
		/// <summary>
		/// newsImg_value is 1-based. Any failure, including an index past the end of Banners or a
		/// missing path, clears the preview instead of throwing.
		/// </summary>
		private void news_img_change(int newsImg_value)
        {
            try
            {
                string imagePath = (string)AppHelper.Banners[newsImg_value - 1][StringTable.Resource77()];
                MediaHelper.LoadImage(PreviewImage, imagePath, true);
            }
            catch
            {
                PreviewImage.Source = null;
            }
        }
		
		/// <summary>
		/// Verifies listed files against expected hashes and re-downloads those that differ. The
		/// server config maps relative paths to hash values, and entries whose combined path
		/// resolves outside BaseDirectory are skipped. Downloads run one after another on a single
		/// WebClient, whose event handlers advance the shared counters and progress bars. Any
		/// exception, including the game still running, shows a message and ends the process.
		/// </summary>
		private async void StartCrcCheck()
		{
			try
			{
				// registro acts as an ordered set of the paths that failed verification; its keys
				// come from another JObject, so they cannot repeat.
				JObject registro = new JObject();
				descargas_crc_total = 0;
				descargas_crc_completas = 0;
				
				JObject crc_files = AppHelper.ServerConfig[StringTable.Resource312()] as JObject;
				// With no hash list in the config, the pass completes at once.
				if (crc_files == null) {
					FinishedUpdate();
					return;
				}

				foreach (var key in crc_files)
				{
					var nombre_key = key.Key;
					var valor_key = (key.Value).ToString();

					if (!IsInsideBaseDirectory(System.IO.Path.Combine(AppHelper.BaseDirectory, nombre_key)))
						continue;

					// The progress images are shown only once a mismatch is found, so a pass where
					// every file matches never shows them.
					if (!AppHelper.VerifyFileHash(nombre_key, valor_key)) {
						CrcProgressImage.Visibility = Visibility.Visible;
						CrcProgressBarImage.Visibility = Visibility.Visible;
						descargas_crc_total++;
						registro[nombre_key] = nombre_key;
					}
				}

				if (registro.Count == 0)
				{
					FinishedUpdate();
					return;
				}
				// If the game executable is running, the check stops before any download by
				// throwing a translated message that names it; the catch below shows that message
				// and exits.
				var game_file = AppHelper.ServerConfig[StringTable.Resource34()]?[StringTable.Resource80()];

				if (game_file != null && AppHelper.IsProcessRunning(Path.Combine(AppHelper.BaseDirectory, game_file.ToString()))) {
					throw new Exception(string.Format(AppHelper.Translate(StringTable.Resource313()), AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource80()]));
				}

				using (WebClient webClient = new WebClient())
				{
					// Both handlers are attached once and fire for every file this client
					// downloads. The second header is built from a value in AppHelper.Credentials.
					webClient.Headers.Add(StringTable.Resource258(), AppHelper.UserAgent);
					webClient.Headers.Add(StringTable.Resource314(), string.Format(StringTable.Resource315(), AppHelper.Credentials[StringTable.Resource273()]));
					webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_CRCChanged);
					webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_CRCCompleted);
					
					foreach (var resultado in registro)
					{
						SetStatus(string.Format(AppHelper.Translate(StringTable.Resource316()), resultado.Key));
						
						// The remote name is the key with one string table substring replaced by
						// another. The local target is the key itself under BaseDirectory, so the
						// download overwrites the mismatched file.
						var newfilegz = resultado.Key.Replace(StringTable.Resource230(), StringTable.Resource65());
						var cacheFile = System.IO.Path.Combine(AppHelper.BaseDirectory, resultado.Key);
						string directory = System.IO.Path.GetDirectoryName(cacheFile);
						// Parent folders are created first because the download does not create
						// missing directories.
						if (!System.IO.Directory.Exists(directory))
							System.IO.Directory.CreateDirectory(directory);
						
						Uri uri = new Uri(string.Concat(AppHelper.CrcUrl, newfilegz));

						// Each download is awaited before the next starts, so only one transfer is
						// ever active and the progress handler's per-file percentage always refers
						// to the current file.
						await webClient.DownloadFileTaskAsync(uri, cacheFile);
					}
				}
			   
				// If every download completed, both bars are forced to full and FinishedUpdate
				// enables launching. A failed download has already shut the application down in
				// the completion handler.
				if (descargas_crc_completas == descargas_crc_total)
				{
					SetStatus(AppHelper.Translate(StringTable.Resource317()));
					UpdateProgressBarImage.Width = UpdateProgressBarImage.MaxWidth;
					CrcProgressFillImage.Width = CrcProgressFillImage.MaxWidth;

					UpdateProgressClip.Rect = new Rect(0, 0, UpdateProgressBarImage.MaxWidth, UpdateProgressBarImage.Height);
					CrcProgressClip.Rect = new Rect(0, 0, CrcProgressFillImage.MaxWidth, CrcProgressFillImage.Height);

					UpdatePercentLabel.Content = StringTable.Resource318();
					CrcPercentLabel.Content = StringTable.Resource318();
					FinishedUpdate();
				}
			}
			catch (Exception ex)
			{
				// WebView is disposed before Environment.Exit so its browser process is released
				// along with the launcher.
				AppHelper.ShowMessage(StringTable.Resource61(), ex.Message);
				WebView.Dispose();
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Overall progress is the share of finished files plus the current file's share of its
		/// slot, measured in pixels of UpdateProgressBarImage.MaxWidth with integer arithmetic.
		/// With 1 of 4 files done, MaxWidth 400 and the current file at 50%: 1*100/4 = 25,
		/// 25*400/100 = 100, 400/4 = 100 and 50*100/100 = 50, giving 150 pixels. The label is
		/// 150*100/400 = 37.5, rounded up to 38. descargas_crc_total is at least 1 here, because
		/// StartCrcCheck returns before downloading when no file mismatches.
		/// </summary>
		private void webClient_CRCChanged(object sender, DownloadProgressChangedEventArgs e)
		{
            int progressBar2AncTanque = ((descargas_crc_completas * 100 / descargas_crc_total) * (int)UpdateProgressBarImage.MaxWidth / 100) + (e.ProgressPercentage * ((int)UpdateProgressBarImage.MaxWidth / descargas_crc_total) / 100);
            
            UpdateProgressBarImage.Width = UpdateProgressBarImage.MaxWidth;
            // The image keeps its full width and the clip rectangle reveals only its left part, so
            // the fill graphic is cropped rather than squashed.
            UpdateProgressClip.Rect = new Rect(0, 0, progressBar2AncTanque, UpdateProgressBarImage.Height);
            UpdatePercentLabel.Content = Math.Ceiling((progressBar2AncTanque*100/(UpdateProgressBarImage.MaxWidth))).ToString() + StringTable.Resource60();
            
            // The per-file bar maps the current file's percentage directly; for example, 50% of a
            // 300-pixel MaxWidth gives 150.
            int progressBarAncTanque = Convert.ToInt32(e.ProgressPercentage * CrcProgressFillImage.MaxWidth / 100.0);
            
            CrcProgressFillImage.Width = CrcProgressFillImage.MaxWidth;
            CrcProgressClip.Rect = new Rect(0, 0, progressBarAncTanque, CrcProgressFillImage.Height);           
            CrcPercentLabel.Content = e.ProgressPercentage.ToString() + StringTable.Resource60();
		}

		/// <summary>
		/// A failed download shows a translated error and shuts the application down. On success it
		/// counts one more finished file, which both the progress maths and StartCrcCheck's final
		/// comparison depend on.
		/// </summary>
		private void webClient_CRCCompleted(object sender, AsyncCompletedEventArgs e)
		{
            if (e.Error != null)
            {
				AppHelper.ShowMessage(StringTable.Resource61(), string.Format(AppHelper.Translate(StringTable.Resource73()), e.Error.Message));
                System.Windows.Application.Current.Shutdown();
                return;
            }
            descargas_crc_completas++;
            SetStatus(AppHelper.Translate(StringTable.Resource63()));
		}
		
		//Starts Download Updates	
		
		private async void StartUpdateFiles()
		{
			// Brings the game up to the server's version number by downloading and applying each
			// numbered patch in turn. The local version file holds the last applied patch, and a
			// missing file means 0; local 3 and server 6 fetches patches 4, 5 and 6 and sets
			// descargas_upd_total to 3. Afterwards a server flag decides whether a hash pass
			// follows or launching is enabled at once. Any exception shows a message and ends the
			// process.
			try
			{
				descargas_upd_total = 0;
				descargas_upd_completas = 0;
				
				//CHECK Version
				var servidor_gameversion = Convert.ToInt32((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource319()]);
				string local_version_file = System.IO.Path.Combine(AppHelper.DataDirectory, StringTable.Resource71());
				// A non-numeric version file makes Convert.ToInt32 throw, which reaches the catch
				// and exits.
				var local_version_game = System.IO.File.Exists(local_version_file) ? Convert.ToInt32(AppHelper.ReadAllText(local_version_file)) : 0;

				if (servidor_gameversion > local_version_game)
				{
					// Patching is refused while the game executable is running; this check happens
					// only when there is something to apply.
					if (AppHelper.IsProcessRunning(System.IO.Path.Combine(AppHelper.BaseDirectory, (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource80()]))) {
						throw new Exception(string.Format(AppHelper.Translate(StringTable.Resource313()), (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource80()]));
					}
					SetStatus(AppHelper.Translate(StringTable.Resource320()));

					CrcProgressImage.Visibility = Visibility.Visible;
					CrcProgressBarImage.Visibility = Visibility.Visible;

					// This is always at least 1 here, so the progress handler's divisions by it
					// are defined.
					descargas_upd_total = servidor_gameversion-local_version_game;

					//Download Updates
					using (WebClient webClient = new WebClient())
					{
						webClient.Headers.Add(StringTable.Resource258(), AppHelper.UserAgent);
						webClient.Headers.Add(StringTable.Resource314(), string.Concat(StringTable.Resource321(), (string)AppHelper.Credentials[StringTable.Resource273()]));
						webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_UpdateChanged);
						webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_UpdateCompleted);
						
						// descargas_upd_actual is set before each download because
						// webClient_UpdateCompleted reads it to find the staged archive. Awaiting
						// each download keeps that value in step with the archive being completed.
						for (int js = (local_version_game+1); js <= servidor_gameversion; js++)
						{
							descargas_upd_actual = js;
							
							SetStatus(string.Format(AppHelper.Translate(StringTable.Resource316()), string.Concat(StringTable.Resource70(), descargas_upd_actual.ToString())));
							
							// The URL and the staged file name are both formatted from the patch
							// number, and the staged name must match the one
							// webClient_UpdateCompleted rebuilds with the same format.
							var host_link = string.Format(StringTable.Resource322(), AppHelper.PatchesUrl, descargas_upd_actual);
							var newfilegz = System.IO.Path.Combine(AppHelper.UpdateStagingDirectory, string.Format(StringTable.Resource64(), descargas_upd_actual));
							
							Uri uri = new Uri(host_link);
							await webClient.DownloadFileTaskAsync(uri, newfilegz);
						}
					}

					if (descargas_upd_completas == descargas_upd_total)
					{
						SetStatus(AppHelper.Translate(StringTable.Resource317()));

						UpdateProgressBarImage.Width = UpdateProgressBarImage.MaxWidth;
						CrcProgressFillImage.Width = CrcProgressFillImage.MaxWidth;

						UpdateProgressClip.Rect = new Rect(0, 0, UpdateProgressBarImage.MaxWidth, UpdateProgressBarImage.Height);
						CrcProgressClip.Rect = new Rect(0, 0, CrcProgressFillImage.MaxWidth, CrcProgressFillImage.Height);

						UpdatePercentLabel.Content = StringTable.Resource318();
						CrcPercentLabel.Content = StringTable.Resource318();
						
						// The hash pass is queued through the dispatcher behind a short delay, so
						// this method returns first and the status text can render before
						// StartCrcCheck starts.
						if (Convert.ToBoolean((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource323()]))
						{
							SetStatus(AppHelper.Translate(StringTable.Resource324()));
							Dispatcher.InvokeAsync(new Func<Task>(CrcRetryDelay));
						}
						else
						{
							FinishedUpdate();
						}	
					}
				}
				else
				{
					// When the versions match, no download is needed, and the same flag chooses
					// between a hash pass and finishing.
					if (servidor_gameversion == local_version_game) {
						if (Convert.ToBoolean((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource323()]))
						{
							SetStatus(AppHelper.Translate(StringTable.Resource324()));
							Dispatcher.InvokeAsync(new Func<Task>(CrcStartDelay));
						} else {
							FinishedUpdate();
						}
					} else {
						// When the local number is ahead of the server's, the version file is
						// overwritten with another server config value and the method runs again
						// from the top, so the next pass compares against that value.
						System.IO.File.WriteAllText(System.IO.Path.Combine(AppHelper.DataDirectory, StringTable.Resource71()), (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource325()]);
						StartUpdateFiles();
					}
				}
			}
			catch (Exception ex)
			{
				AppHelper.ShowMessage(StringTable.Resource61(), ex.Message);
				WebView.Dispose();
				Environment.Exit(0);
			}
		}
		
		private void webClient_UpdateChanged(object sender, DownloadProgressChangedEventArgs e)
		{
            // This uses the same integer formula as the CRC handler, but over patches. With 2 of 3
            // patches applied, MaxWidth 300 and the current download at 40%: 2*100/3 = 66,
            // 66*300/100 = 198, 300/3 = 100 and 40*100/100 = 40, giving 238 pixels. The label is
            // ceil(238*100/300) = 80.
            int progressBar2AncTanque = ((descargas_upd_completas * 100 / descargas_upd_total) * (int)UpdateProgressBarImage.MaxWidth / 100) + (e.ProgressPercentage * ((int)UpdateProgressBarImage.MaxWidth / descargas_upd_total) / 100);
           
            UpdateProgressBarImage.Width = UpdateProgressBarImage.MaxWidth;
            UpdateProgressClip.Rect = new Rect(0, 0, progressBar2AncTanque, UpdateProgressBarImage.Height);
            UpdatePercentLabel.Content = Math.Ceiling((progressBar2AncTanque*100/(UpdateProgressBarImage.MaxWidth))).ToString() + StringTable.Resource60();

            int progressBarAncTanque = Convert.ToInt32(e.ProgressPercentage * CrcProgressFillImage.MaxWidth / 100.0);

            CrcProgressFillImage.Width = CrcProgressFillImage.MaxWidth;
            CrcProgressClip.Rect = new Rect(0, 0, progressBarAncTanque, CrcProgressFillImage.Height);           
            CrcPercentLabel.Content = e.ProgressPercentage.ToString() + StringTable.Resource60();
		}
		
		/// <summary>
		/// Applies the patch that just downloaded. Every archive entry is extracted over
		/// BaseDirectory, then the archive is deleted and the version file is set to this patch
		/// number. Because the version is written only after a full extraction, an interrupted run
		/// starts again from this patch next time. Any failure shows a message and shuts down
		/// without counting the patch.
		/// </summary>
		private void webClient_UpdateCompleted(object sender, AsyncCompletedEventArgs e)
		{
            if (e.Error != null)
            {
				AppHelper.ShowMessage(StringTable.Resource61(), string.Format(AppHelper.Translate(StringTable.Resource62()), e.Error.Message));
                System.Windows.Application.Current.Shutdown();
                return;
            }
            try
            {
                SetStatus(AppHelper.Translate(StringTable.Resource63()));
                using (ZipArchive archive = ZipFile.OpenRead(System.IO.Path.Combine(AppHelper.UpdateStagingDirectory, string.Format(StringTable.Resource64(), descargas_upd_actual))))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string destination = System.IO.Path.Combine(AppHelper.BaseDirectory, entry.FullName);
                        // Entries whose path resolves outside BaseDirectory, such as ones holding
                        // ..\ segments, are skipped without notice.
                        if (!IsInsideBaseDirectory(destination))
                            continue;
                        try
                        {
                            // Entries ending in this string table marker are treated as directory
                            // entries and only created; all other entries are files, extracted
                            // with overwrite.
                            if (entry.FullName.EndsWith(StringTable.Resource65()))
                            {
                                System.IO.Directory.CreateDirectory(destination);
                            }
                            else
                            {
                                string directory = System.IO.Path.GetDirectoryName(destination);
                                if (!System.IO.Directory.Exists(directory))
                                    System.IO.Directory.CreateDirectory(directory);
                                // Parent folders are created first because ExtractToFile does not
                                // create them, and overwrite is true so existing game files are
                                // replaced.
                                entry.ExtractToFile(destination, true);
                                SetStatus(string.Format(AppHelper.Translate(StringTable.Resource66()), entry.FullName));
                            }
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            // Access and I/O errors are written to the console and rethrown to the
                            // outer catch, which reports them and shuts down.
                            Console.WriteLine(StringTable.Resource67() + ex.Message);
                            throw;
                        }
                        catch (IOException ex)
                        {
                            Console.WriteLine(StringTable.Resource68() + ex.Message);
                            throw;
                        }
                    }
                }
                SetStatus(string.Format(AppHelper.Translate(StringTable.Resource69()), StringTable.Resource70() + descargas_upd_actual.ToString()));
                System.IO.File.Delete(System.IO.Path.Combine(AppHelper.UpdateStagingDirectory, string.Format(StringTable.Resource64(), descargas_upd_actual)));
                System.IO.File.WriteAllText(System.IO.Path.Combine(AppHelper.DataDirectory, StringTable.Resource71()), descargas_upd_actual.ToString());
                // This is incremented only after the archive is applied and recorded, so
                // StartUpdateFiles's final comparison succeeds only when every patch went through.
                descargas_upd_completas++;
            }
            catch (Exception ex)
            {
                AppHelper.ShowMessage(StringTable.Resource61(), string.Format(AppHelper.Translate(StringTable.Resource72()), ex.Message));
                System.Windows.Application.Current.Shutdown();
            }
		}

		/// <summary>
		/// Disposes the WebView and ends the process. The finally block calls Environment.Exit
		/// whether or not Dispose throws, so this method never returns.
		/// </summary>
		private void CloseLauncher()
		{
			try
			{
				WebView.Dispose();
				return;
			}
			catch
			{
				Environment.Exit(0);
				return;
			}
			finally {
				Environment.Exit(0);
			}
		}
		
		/// <summary>
		/// Ends the update work by taking a named mutex, whose name comes from server config and
		/// which is initially owned by this thread. It then enables LaunchButton; within this
		/// window's code, this is the only place the button is enabled.
		/// </summary>
		private void FinishedUpdate()
        {
            _mutex = new System.Threading.Mutex(true, (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource57()], out _firstInstance);
            SetStatus(AppHelper.Translate(StringTable.Resource58()));
            LaunchButton.IsEnabled = true;
        }

		private void SetStatus(string text)
		{
			StatusLabel.Content = text;
		}

		/// <summary>
		/// Rejects paths that leave the game folder once normalised. The root gets a trailing
		/// separator so that a sibling folder sharing its prefix fails: with base C:\Game,
		/// C:\Game\data\a.pak passes but C:\GameOld\a.pak does not. The comparison ignores case,
		/// and an empty BaseDirectory falls back to the current directory.
		/// </summary>
		private static bool IsInsideBaseDirectory(string path)
		{
			string baseDir = AppHelper.BaseDirectory;
			string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
			if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				root += System.IO.Path.DirectorySeparatorChar;
			string full = System.IO.Path.GetFullPath(path);
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// These helpers wait 100 ms and then start the next pass. They are queued with
		/// Dispatcher.InvokeAsync, so the pass begins on the UI thread after the caller has
		/// returned.
		/// </summary>
		private async Task CrcRetryDelay()
		{
			await Task.Delay(100);
			StartCrcCheck();
		}

		private async Task CrcStartDelay()
		{
			await Task.Delay(100);
			StartCrcCheck();
		}

		private async Task UpdateStartDelay()
		{
			await Task.Delay(100);
			StartUpdateFiles();
		}

		/// <summary>
		/// This runs from Task.Run after the game is launched. After waiting the configured number
		/// of seconds, it must use Dispatcher.Invoke to run CloseLauncher on the UI thread.
		/// </summary>
		private async Task ForceExitDelay()
		{
			await Task.Delay(Convert.ToInt32((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource292()]) * 1000);
			Application.Current.Dispatcher.Invoke(CloseLauncher);
		}

		/// <summary>
		/// Styling errors, such as a missing layout key or a bad colour, are shown but do not close
		/// the window.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Element_style();
			}
			catch (Exception ex)
			{
				AppHelper.ShowMessage(StringTable.Resource61(), ex.Message);
			}
		}

		/// <summary>
		/// Runs once the window has first rendered, and the order matters. It sets the status text,
		/// optionally starts the clock, then awaits both port probes in turn, each of which can
		/// hold up the rest for about a second. The slideshow starts without being awaited.
		/// Finally, either a server-configured message is shown and no update starts, or the update
		/// pipeline is queued.
		/// </summary>
		private async void Window_ContentRendered(object sender, EventArgs e)
		{
			try
			{
				SetStatus(AppHelper.Translate(StringTable.Resource298()));
				if (Convert.ToBoolean((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource299()]))
				{
					clockTimer.Tick += Timer_Tick;
					// Ticks every 100 ms keep the shown time at most a tenth of a second behind.
					clockTimer.Interval = 100;
					clockTimer.Start();
				}
				if (Convert.ToBoolean((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource300()]))
				{
					await PingPort((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource301()], (int)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource302()], PingLabelOne, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource7()][StringTable.Resource303()][StringTable.Resource304()], (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource7()][StringTable.Resource303()][StringTable.Resource305()], 1000);
					await PingPort((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource306()], (int)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource307()], PingLabelTwo, (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource7()][StringTable.Resource308()][StringTable.Resource304()], (string)AppHelper.Captions[StringTable.Resource4()][StringTable.Resource7()][StringTable.Resource308()][StringTable.Resource305()], 1000);
				}
				if (Convert.ToBoolean((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource56()]))
				{
					// This is not awaited: StartBannerSlides is async void, and its loop only ends
					// after newsImgLoop is cleared.
					StartBannerSlides();
				}
				if (Convert.ToBoolean((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource309()]))
				{
					SetStatus(AppHelper.Translate(StringTable.Resource310()));
					AppHelper.ShowMessage(StringTable.Resource226(), (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource311()]);
				}
				else
				{
					Dispatcher.InvokeAsync(new Func<Task>(UpdateStartDelay));
				}
			}
			catch (Exception ex)
			{
				AppHelper.ShowMessage(StringTable.Resource61(), ex.Message);
			}
		}

		/// <summary>
		/// DragMove throws unless the left button is down, hence the check; a press on the grid
		/// lets the user move the window.
		/// </summary>
		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
			{
				DragMove();
			}
		}

		/// <summary>
		/// Plays the click sound, disposes the WebView and ends the process at once.
		/// </summary>
		private void SlideLeftButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
			WebView.Dispose();
			Environment.Exit(0);
		}

		/// <summary>
		/// Minimises the window rather than closing it.
		/// </summary>
		private void SlideRightButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
			WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Opens the configured link with the shell's default handler. The link buttons below do
		/// the same with the config values that Element_style compares when deciding which buttons
		/// to hide.
		/// </summary>
		private void RegisterButton_Click(object sender, RoutedEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
			Process.Start((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource50()]);
		}

		private void WebsiteButton_Click(object sender, RoutedEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
			Process.Start((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource35()]);
		}

		private void ForumButton_Click(object sender, RoutedEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
			Process.Start((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource39()]);
		}

		private void WikiButton_Click(object sender, RoutedEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
			Process.Start((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource41()]);
		}

		private void YoutubeButton_Click(object sender, RoutedEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
			Process.Start((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource43()]);
		}

		/// <summary>
		/// Stores 1 or 0 for the checkbox state in the place Element_style reads it from, chosen by
		/// the same server setting; the return skips the registry write in config-store mode.
		/// </summary>
		private void RunAtStartupCheckBox_Click(object sender, RoutedEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
			if ((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource45()] == StringTable.Resource46())
			{
				AppHelper.SetConfigValue(StringTable.Resource47(), Convert.ToInt32(RunAtStartupCheckBox.IsChecked).ToString());
				return;
			}
			Registry.SetValue(StringTable.Resource49(), StringTable.Resource47(), Convert.ToInt32(RunAtStartupCheckBox.IsChecked));
		}

		private void ClosePanelButton_Click(object sender, RoutedEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
			// Opens the Register window modally, so this handler waits until that window closes.
			Register register = new Register();
			register.ShowDialog();
		}

		private void DiscordButton_Click(object sender, RoutedEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource79()]);
			// Opens the Settings_General window modally.
			Settings_General settings = new Settings_General();
			settings.ShowDialog();
		}

		/// <summary>
		/// Starts the game executable under BaseDirectory, using its own folder as the working
		/// directory. When a server setting is true or equals one of two marker values, the
		/// slideshow stops, the window is minimised and ForceExitDelay is scheduled. A failed start
		/// is shown and the launcher stays open.
		/// </summary>
		private void LaunchButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string gamePath = System.IO.Path.Combine(AppHelper.BaseDirectory, (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource80()]);
				Process.Start(new ProcessStartInfo
				{
					FileName = gamePath,
					WorkingDirectory = System.IO.Path.GetDirectoryName(gamePath),
					UseShellExecute = true,
					CreateNoWindow = false
				});
				if (Convert.ToBoolean((string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource81()]) || (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource81()] == StringTable.Resource82() || (string)AppHelper.ServerConfig[StringTable.Resource34()][StringTable.Resource81()] == StringTable.Resource83())
				{
					newsImgLoop = false;
					WindowState = WindowState.Minimized;
					Task.Run(() => ForceExitDelay());
				}
			}
			catch (Exception ex)
			{
				AppHelper.ShowMessage(StringTable.Resource61(), ex.Message);
			}
		}

		/// <summary>
		/// All the hover handlers play the same hover sound from the caption config.
		/// </summary>
		private void DiscordButton_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}

		private void SlideRightButton_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}

		private void SlideLeftButton_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}

		private void WebsiteButton_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}

		private void ForumButton_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}

		private void WikiButton_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}

		private void YoutubeButton_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}

		private void RunAtStartupCheckBox_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}

		private void RegisterButton_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}

		private void ClosePanelButton_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}

		private void LaunchButton_MouseEnter(object sender, MouseEventArgs e)
		{
			AppHelper.PlaySound((string)AppHelper.Captions[StringTable.Resource78()][StringTable.Resource84()]);
		}
    }
}
