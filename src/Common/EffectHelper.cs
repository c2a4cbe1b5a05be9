/*
 * Loads images, optionally AES-decrypting them, plays looping video, and applies JSON-configured
 * text effects, entrance animations, hover effects and layout to WPF elements. Image calls resolve
 * a path and hand it to LoadBitmap, which decrypts only when the server flag is on and the path
 * carries the encrypted suffix. The effect methods read a nested settings object through GetValue,
 * pick a kind string and dispatch on it. They build their motion from CreateEaseOut animations on
 * opacity or on scale and translate transforms. Those transforms are shared through one
 * TransformGroup per element, so hover scaling and entrance motion act on the same objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;
using Support;
using WpfAnimatedGif;

namespace Common
{
    /// <summary>
    /// Holds no state of its own; every call reads the server flag and directories from
    /// Bootstrapper again.
    /// </summary>
    internal class EffectHelper
    {
        /// <summary>
        /// Returns 32 bytes, which is why DecryptAes ends up with a 256-bit key.
        /// </summary>
        private static byte[] ComputeSha256(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }

        /// <summary>
        /// Returns 16 bytes, exactly one AES block, so it fits as the IV.
        /// </summary>
        private static byte[] ComputeMd5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }

        /// <summary>
        /// Key and IV both come from the password alone, so one password always gives the same key
        /// and IV. Input must be CBC with PKCS7 padding. A length that is not a multiple of 16
        /// bytes, or padding that does not check out after decryption, makes TransformFinalBlock
        /// throw to the caller.
        /// </summary>
        public static byte[] DecryptAes(byte[] data, string password)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = ComputeSha256(password);
                aes.IV = ComputeMd5(password);
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }

        /// <summary>
        /// Callers append the encrypted suffix themselves when the flag is on, so the suffix check
        /// here tells an encrypted file from a plain one. Only a path that meets both conditions is
        /// decrypted, and any other file is read as raw bytes.
        /// </summary>
        private static BitmapImage LoadBitmap(string path)
        {
            byte[] bytes;
            if (Bootstrapper.GetServerValue<bool>(StringTable.Text004(), false) && path.EndsWith(StringTable.Text005()))
            {
                bytes = DecryptAes(File.ReadAllBytes(path), (string)Bootstrapper.AuthConfig[StringTable.Text006()]);
            }
            else
            {
                bytes = File.ReadAllBytes(path);
            }
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad makes EndInit decode the whole stream at once. This lets the MemoryStream
                // be disposed when the using block ends, after the bitmap has already read it.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                // Freezing makes the bitmap immutable and usable from other threads; every call
                // decodes a fresh bitmap, with no caching.
                bitmap.Freeze();
                return bitmap;
            }
        }

        /// <summary>
        /// Only Image targets are handled; anything else is ignored. delayMs is the length of each
        /// fade, so the default 500 gives 500 ms down to opacity 0 and 500 ms back up, one second
        /// in all. A missing file leaves the current picture untouched.
        /// </summary>
        public static void FadeInImage(object target, string path, int delayMs = 500, bool skipEncryption = false)
        {
            System.Windows.Controls.Image targetImage = target as System.Windows.Controls.Image;
            if (targetImage != null)
            {
                bool encrypted = Bootstrapper.GetServerValue<bool>(StringTable.Text004(), false);
                string resolvedPath = encrypted && !skipEncryption ? path + StringTable.Text005() : path;
                if (!File.Exists(resolvedPath))
                {
                    return;
                }
                DoubleAnimation fadeOut = new DoubleAnimation(1.0, 0.0, TimeSpan.FromMilliseconds(delayMs));
                // The bitmap is read only once the fade-out completes, so the file-existence check
                // happens before the fade and the read after it.
                fadeOut.Completed += (sender, args) =>
                {
                    BitmapImage bitmap = LoadBitmap(resolvedPath);
                    targetImage.Source = bitmap;
                    DoubleAnimation fadeIn = new DoubleAnimation(0.0, 1.0, TimeSpan.FromMilliseconds(delayMs));
                    // Starting a new Opacity animation replaces the fade-out, which would
                    // otherwise keep holding the value at 0.
                    targetImage.BeginAnimation(UIElement.OpacityProperty, fadeIn);
                };
                targetImage.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            }
        }

        /// <summary>
        /// With the flag on and skipEncryption false, "bg.png" resolves to
        /// EncryptedImagesDirectory/bg.png plus the suffix; otherwise it resolves to
        /// ImagesDirectory/bg.png. With isFullPath the name is used as given, but the suffix is
        /// still appended under the same condition.
        /// </summary>
        public static void ShowImage(object target, string fileName, bool isFullPath = false, bool skipEncryption = false)
        {
            bool encrypted = Bootstrapper.GetServerValue<bool>(StringTable.Text004(), false);
            string combinedPath = encrypted && !skipEncryption ? Path.Combine(Bootstrapper.EncryptedImagesDirectory, fileName) : Path.Combine(Bootstrapper.ImagesDirectory, fileName);
            string path = isFullPath ? fileName : combinedPath;
            if (encrypted && !skipEncryption)
            {
                path += StringTable.Text005();
            }
            if (!File.Exists(path))
            {
                return;
            }
            // The bitmap is loaded before the target type is checked, so a target that is neither
            // Image nor ImageBrush loads it and drops it.
            BitmapImage bitmap = LoadBitmap(path);
            // The extension comes from fileName, not from path, so the encrypted suffix never
            // hides the real extension.
            string extension = Path.GetExtension(fileName).ToLower();
            System.Windows.Controls.Image image = target as System.Windows.Controls.Image;
            if (image != null)
            {
                // These two extensions go through WpfAnimatedGif so their frames animate; a plain
                // Source assignment would show a single frame.
                if (extension == StringTable.Text007() || extension == StringTable.Text008())
                {
                    ImageBehavior.SetAnimatedSource(image, bitmap);
                    return;
                }
                image.Source = bitmap;
                return;
            }
            // An ImageBrush always gets the static bitmap, whatever the extension.
            ImageBrush brush = target as ImageBrush;
            if (brush != null)
            {
                brush.ImageSource = bitmap;
            }
        }

        /// <summary>
        /// Only files whose extension equals StringTable.Text009() are played; any other existing
        /// file returns without touching the player.
        /// </summary>
        public static void PlayVideo(MediaElement player, string fileName, bool isFullPath = false)
        {
            string path = isFullPath ? fileName : Path.Combine(Bootstrapper.VideosDirectory, fileName);
            if (!File.Exists(path))
            {
                return;
            }
            if (Path.GetExtension(path).ToLower() == StringTable.Text009())
            {
                player.Source = new Uri(path, UriKind.Absolute);
                // Play() only takes effect on a MediaElement whose LoadedBehavior is Manual, so
                // this must be set before the Play call below.
                player.LoadedBehavior = MediaState.Manual;
                player.UnloadedBehavior = MediaState.Stop;
                // Rewinding to zero and playing again on MediaEnded makes the video loop without
                // end.
                player.MediaEnded += (sender, args) =>
                {
                    player.Position = TimeSpan.Zero;
                    player.Play();
                };
                player.Visibility = Visibility.Visible;
                player.Play();
                return;
            }
        }

        /// <summary>
        /// The settings object is looked up under two keys, and the first key wins when both exist.
        /// With no settings the effect and any running opacity animation are cleared. Disabled
        /// settings clear them too and force opacity back to 1. A kind whose text matches no branch
        /// gets the default shadow at the end.
        /// </summary>
        public static void ApplyTextEffect(Label label, JObject config)
        {
            if (label == null || config == null)
            {
                return;
            }
            JObject settings = config[StringTable.Text010()] as JObject ?? config[StringTable.Text011()] as JObject;
            if (settings == null)
            {
                label.Effect = null;
                label.BeginAnimation(UIElement.OpacityProperty, null);
                return;
            }
            // Reads the enabled flag from the first key, falls back to the second key, and finally
            // to false, so the first key wins whenever it is present.
            if (!GetValue<bool>(settings, StringTable.Text012(), GetValue<bool>(settings, StringTable.Text013(), false)))
            {
                label.Effect = null;
                label.BeginAnimation(UIElement.OpacityProperty, null);
                label.Opacity = 1.0;
                return;
            }
            string kind = GetValue<string>(settings, StringTable.Text014(), StringTable.Text015()).ToLowerInvariant();
            // The default colour depends on the kind, so a configured kind without a colour still
            // gets the colour GetDefaultColor groups it with.
            string color = GetValue<string>(settings, StringTable.Text016(), GetDefaultColor(kind));
            // Removing any opacity animation first stops a pulse left from an earlier call.
            // Without this, its animated value would override the Opacity of 1 set next.
            label.BeginAnimation(UIElement.OpacityProperty, null);
            label.Opacity = 1.0;
            if (kind != null)
            {
                // The length only narrows the candidates; each case still compares the whole
                // string, and a same-length mismatch breaks out to the default shadow.
                switch (kind.Length)
                {
                    case 4:
                        if (kind == StringTable.Text019())
                        {
                            // Zero depth puts the shadow directly under the text, so it spreads
                            // evenly on all sides and the direction value has no visible effect.
                            SetDropShadow(label, color, 0.0, 0.0, 15.0, 0.85);
                            return;
                        }
                        if (kind == StringTable.Text020())
                        {
                            SetDropShadow(label, color, 0.0, 0.0, 22.0, 1.0);
                            return;
                        }
                        break;
                    case 5:
                        if (kind == StringTable.Text023())
                        {
                            SetDropShadow(label, color, 0.0, 0.0, 12.0, 0.75);
                            // The shadow stays fixed while ApplyPulse animates the label's opacity
                            // between 0.7 and 1.
                            ApplyPulse(label);
                            return;
                        }
                        if (kind == StringTable.Text024())
                        {
                            // An offset shadow is combined with a gradient foreground that sweeps
                            // across the text.
                            SetDropShadow(label, color, 315.0, 2.0, 8.0, 0.55);
                            ApplyShimmer(label, color);
                            return;
                        }
                        break;
                    case 8:
                        if (kind == StringTable.Text018())
                        {
                            SetDropShadow(label, color, 0.0, 0.0, 10.0, 0.65);
                            return;
                        }
                        break;
                    case 13:
                        if (kind == StringTable.Text017())
                        {
                            SetDropShadow(label, color, 315.0, 3.0, 12.0, 0.8);
                            return;
                        }
                        break;
                    case 7:
                        if (kind == StringTable.Text022())
                        {
                            // Thickness defaults to 2 and opacity to 1; ApplyOutline clamps both,
                            // so out-of-range config values are pulled back into range rather than
                            // rejected.
                            ApplyOutline(label, color, GetValue<int>(settings, StringTable.Text025(), 2), GetValue<double>(settings, StringTable.Text026(), 1.0));
                            return;
                        }
                        break;
                    case 10:
                        if (kind == StringTable.Text021())
                        {
                            SetDropShadow(label, color, 315.0, 1.0, 7.0, 0.55);
                            return;
                        }
                        break;
                }
            }
            // Fallback for any unmatched kind: a shadow at 315 degrees, depth 2, blur 8, opacity
            // 0.75.
            SetDropShadow(label, color, 315.0, 2.0, 8.0, 0.75);
        }

        /// <summary>
        /// Unlike ApplyTextEffect, missing or disabled settings return without touching the
        /// element. Duration defaults per kind via GetSlideDuration, and delay defaults to 0 ms. In
        /// WPF positive Y is down, so an offset of (0, 16) starts the element 16 units low and
        /// moves it up. Offsets of (18, 0) start it to the right, and (-14, 0) or (-18, 0) start it
        /// to the left.
        /// </summary>
        public static void ApplySlideAnimation(FrameworkElement element, JObject config)
        {
            if (element == null || config == null)
            {
                return;
            }
            JObject settings = config[StringTable.Text027()] as JObject ?? config[StringTable.Text028()] as JObject;
            if (settings == null)
            {
                return;
            }
            if (!GetValue<bool>(settings, StringTable.Text012(), GetValue<bool>(settings, StringTable.Text013(), false)))
            {
                return;
            }
            string kind = GetValue<string>(settings, StringTable.Text014(), StringTable.Text029()).ToLowerInvariant();
            // A configured duration overrides the per-kind default; for example, the kind equal to
            // StringTable.Text033() with no duration gets 420 ms.
            int duration = GetValue<int>(settings, StringTable.Text030(), GetSlideDuration(kind));
            int delay = GetValue<int>(settings, StringTable.Text031(), 0);
            if (kind != null)
            {
                switch (kind.Length)
                {
                    case 7:
                        if (kind == StringTable.Text032())
                        {
                            SlideIn(element, 0.0, 16.0, duration, delay);
                            return;
                        }
                        if (kind == StringTable.Text033())
                        {
                            ZoomIn(element, duration, delay);
                            return;
                        }
                        break;
                    case 9:
                        if (kind == StringTable.Text035())
                        {
                            SlideIn(element, 18.0, 0.0, duration, delay);
                            return;
                        }
                        if (kind == StringTable.Text036())
                        {
                            SlideIn(element, -14.0, 0.0, duration, delay);
                            return;
                        }
                        if (kind == StringTable.Text037())
                        {
                            ZoomIn(element, duration, delay);
                            return;
                        }
                        break;
                    case 10:
                        if (kind == StringTable.Text034())
                        {
                            SlideIn(element, -18.0, 0.0, duration, delay);
                            return;
                        }
                        break;
                }
            }
            // Every kind not matched above only fades in.
            FadeIn(element, duration, delay);
        }

        /// <summary>
        /// Scaling, shadow and press handling are switched on separately by testing the kind for
        /// the substrings StringTable.Text253(), Text019() and Text254(). A kind equal to Text042()
        /// turns all three on. The handlers capture one ScaleTransform, taken from the shared
        /// transform group. Setting the origin to (0.5, 0.5) makes scaling grow from the centre
        /// rather than the top-left corner.
        /// </summary>
        public static void ApplyHoverEffects(Control control, JObject config)
        {
            if (control == null || config == null)
            {
                return;
            }
            JObject settings = config[StringTable.Text039()] as JObject ?? config[StringTable.Text040()] as JObject;
            if (settings == null)
            {
                return;
            }
            if (!GetValue<bool>(settings, StringTable.Text012(), GetValue<bool>(settings, StringTable.Text013(), false)))
            {
                return;
            }
            string kind = GetValue<string>(settings, StringTable.Text014(), StringTable.Text041()).ToLowerInvariant();
            string shadowColor = GetValue<string>(settings, StringTable.Text016(), GetDefaultColor(kind));
            control.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            ScaleTransform scale = GetScaleTransform(control);
            control.MouseEnter += (sender, args) =>
            {
                if (kind.Contains(StringTable.Text253()) || kind == StringTable.Text042())
                {
                    // Grows to the kind's hover scale over 120 ms, easing out from the current
                    // scale.
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, CreateEaseOut(GetHoverScale(kind), 120, 0));
                    scale.BeginAnimation(ScaleTransform.ScaleYProperty, CreateEaseOut(GetHoverScale(kind), 120, 0));
                }
                if (kind.Contains(StringTable.Text019()) || kind == StringTable.Text042())
                {
                    control.Effect = CreateDropShadow(shadowColor, 0.0, 0.0, 12.0, 0.7);
                }
            };
            control.MouseLeave += (sender, args) =>
            {
                // Scale always returns to 1 over 160 ms, even for kinds that never scaled, and
                // then it simply stays at 1. The effect is cleared only when the shadow part is
                // active, so an effect set elsewhere survives otherwise.
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, CreateEaseOut(1.0, 160, 0));
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, CreateEaseOut(1.0, 160, 0));
                if (kind.Contains(StringTable.Text019()) || kind == StringTable.Text042())
                {
                    control.Effect = null;
                }
            };
            // Preview events tunnel before the control handles the click. This matters because a
            // Button marks the bubbling mouse-down as handled.
            control.PreviewMouseLeftButtonDown += (sender, args) =>
            {
                if (kind.Contains(StringTable.Text254()) || kind == StringTable.Text042())
                {
                    // A press shrinks the control to 97% in 70 ms.
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, CreateEaseOut(0.97, 70, 0));
                    scale.BeginAnimation(ScaleTransform.ScaleYProperty, CreateEaseOut(0.97, 70, 0));
                }
            };
            control.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                if (kind.Contains(StringTable.Text254()) || kind == StringTable.Text042())
                {
                    // On release the pointer is still over the control, so the scale returns to
                    // the hover scale rather than to 1.
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, CreateEaseOut(GetHoverScale(kind), 90, 0));
                    scale.BeginAnimation(ScaleTransform.ScaleYProperty, CreateEaseOut(GetHoverScale(kind), 90, 0));
                }
            };
        }

        /// <summary>
        /// A missing key or a JSON null returns the fallback. A conversion that fails also returns
        /// it; for example, "abc" read as int gives the fallback instead of throwing.
        /// </summary>
        private static T GetValue<T>(JObject settings, string key, T fallback)
        {
            JToken token = settings[key];
            if (token == null || token.Type == JTokenType.Null)
            {
                return fallback;
            }
            try
            {
                return token.ToObject<T>();
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// The listed kinds take StringTable.Text044(); every other kind, including unknown ones,
        /// takes Text045().
        /// </summary>
        private static string GetDefaultColor(string kind)
        {
            if (kind == StringTable.Text019() || kind == StringTable.Text020() || kind == StringTable.Text023() || kind == StringTable.Text024() || kind == StringTable.Text018() || kind == StringTable.Text042() || kind == StringTable.Text043())
            {
                return StringTable.Text044();
            }
            return StringTable.Text045();
        }

        /// <summary>
        /// ColorConverter throws on a colour string it cannot parse, so a bad colour in config
        /// reaches the caller as an exception.
        /// </summary>
        private static void SetDropShadow(Label label, string color, double direction, double depth, double blur, double opacity)
        {
            label.Effect = new DropShadowEffect
            {
                Color = (Color)ColorConverter.ConvertFromString(color),
                Direction = direction,
                ShadowDepth = depth,
                BlurRadius = blur,
                Opacity = opacity
            };
        }

        /// <summary>
        /// Builds the same shadow as SetDropShadow but returns it, so hover can attach a new effect
        /// object to any Control on each mouse enter.
        /// </summary>
        private static DropShadowEffect CreateDropShadow(string color, double direction, double depth, double blur, double opacity)
        {
            return new DropShadowEffect
            {
                Color = (Color)ColorConverter.ConvertFromString(color),
                Direction = direction,
                ShadowDepth = depth,
                BlurRadius = blur,
                Opacity = opacity
            };
        }

        /// <summary>
        /// Opacity runs from 0.7 to 1 in 900 ms and reverses, a 1.8 s cycle that repeats until
        /// ApplyTextEffect removes it.
        /// </summary>
        private static void ApplyPulse(Label label)
        {
            DoubleAnimation pulse = new DoubleAnimation
            {
                From = 0.7,
                To = 1.0,
                Duration = TimeSpan.FromMilliseconds(900.0),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };
            label.BeginAnimation(UIElement.OpacityProperty, pulse);
        }

        /// <summary>
        /// Replaces the label's template with a Grid of stacked TextBlocks. One shifted copy in the
        /// outline colour is drawn per offset, and an unshifted copy in the label's own foreground
        /// goes on top. Any earlier template is discarded, and the effect is cleared first so a
        /// shadow does not combine with the outline.
        /// </summary>
        private static void ApplyOutline(Label label, string color, int thickness, double opacity)
        {
            label.Effect = null;
            // Thickness is limited to 1 through 4 and opacity to 0 through 1; for example, a
            // thickness of 9 becomes 4.
            thickness = Math.Max(1, Math.Min(thickness, 4));
            opacity = Math.Max(0.0, Math.Min(opacity, 1.0));
            ControlTemplate template = new ControlTemplate(typeof(Label));
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            SolidColorBrush outlineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color))
            {
                Opacity = opacity
            };
            List<System.Windows.Point> offsets = new List<System.Windows.Point>();
            for (int x = -thickness; x <= thickness; x++)
            {
                for (int y = -thickness; y <= thickness; y++)
                {
                    if (x != 0 || y != 0)
                    {
                        // A point is kept if it lies on the outer square ring or within diamond
                        // distance thickness+1. For thickness 2 all 24 neighbours pass. For
                        // thickness 4 only the four (±3, ±3) points fail, leaving 76 copies.
                        bool include = Math.Max(Math.Abs(x), Math.Abs(y)) == thickness || Math.Abs(x) + Math.Abs(y) <= thickness + 1;
                        if (include)
                        {
                            offsets.Add(new System.Windows.Point(x, y));
                        }
                    }
                }
            }
            // Later Grid children draw over earlier ones, so the outline copies are added before
            // the main text.
            foreach (System.Windows.Point offset in offsets)
            {
                grid.AppendChild(CreateTextLayer(outlineBrush, offset.X, offset.Y));
            }
            grid.AppendChild(CreateTextLayer(null, 0.0, 0.0));
            template.VisualTree = grid;
            label.Template = template;
        }

        /// <summary>
        /// Text, font, margin and alignment are bound to the templated Label through the property
        /// paths in the string table, so every copy follows the label's own settings. A
        /// RenderTransform shifts the drawing without changing layout, so all layers share one grid
        /// cell and overlap with only their offsets differing.
        /// </summary>
        private static FrameworkElementFactory CreateTextLayer(Brush foreground, double offsetX, double offsetY)
        {
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            RelativeSource parent = new RelativeSource(RelativeSourceMode.TemplatedParent);
            text.SetBinding(TextBlock.TextProperty, new Binding(StringTable.Text046()) { RelativeSource = parent });
            text.SetBinding(TextBlock.FontFamilyProperty, new Binding(StringTable.Text047()) { RelativeSource = parent });
            text.SetBinding(TextBlock.FontSizeProperty, new Binding(StringTable.Text048()) { RelativeSource = parent });
            text.SetBinding(TextBlock.FontStyleProperty, new Binding(StringTable.Text049()) { RelativeSource = parent });
            text.SetBinding(TextBlock.FontWeightProperty, new Binding(StringTable.Text050()) { RelativeSource = parent });
            text.SetBinding(TextBlock.FontStretchProperty, new Binding(StringTable.Text051()) { RelativeSource = parent });
            text.SetBinding(FrameworkElement.MarginProperty, new Binding(StringTable.Text052()) { RelativeSource = parent });
            text.SetBinding(FrameworkElement.HorizontalAlignmentProperty, new Binding(StringTable.Text053()) { RelativeSource = parent });
            text.SetBinding(FrameworkElement.VerticalAlignmentProperty, new Binding(StringTable.Text054()) { RelativeSource = parent });
            // Outline layers get the fixed brush; the null case is the main layer, which binds to
            // the label's own foreground.
            if (foreground != null)
            {
                text.SetValue(TextBlock.ForegroundProperty, foreground);
            }
            else
            {
                text.SetBinding(TextBlock.ForegroundProperty, new Binding(StringTable.Text055()) { RelativeSource = parent });
            }
            if (offsetX != 0.0 || offsetY != 0.0)
            {
                text.SetValue(UIElement.RenderTransformProperty, new TranslateTransform(offsetX, offsetY));
            }
            return text;
        }

        /// <summary>
        /// The base colour is taken from a SolidColorBrush foreground, and White is used for any
        /// other brush or none. The band runs left to right across the text.
        /// </summary>
        private static void ApplyShimmer(Label label, string color)
        {
            System.Windows.Media.Color baseColor = Colors.White;
            SolidColorBrush currentBrush = label.Foreground as SolidColorBrush;
            if (currentBrush != null)
            {
                baseColor = currentBrush.Color;
            }
            System.Windows.Media.Color shineColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString(color);
            LinearGradientBrush gradient = new LinearGradientBrush
            {
                StartPoint = new System.Windows.Point(0.0, 0.5),
                EndPoint = new System.Windows.Point(1.0, 0.5)
            };
            // All three stops start left of the visible 0 to 1 range, so the band first appears at
            // the left edge.
            GradientStop leadingStop = new GradientStop(baseColor, -0.35);
            GradientStop shineStop = new GradientStop(shineColor, -0.15);
            GradientStop trailingStop = new GradientStop(baseColor, 0.05);
            gradient.GradientStops.Add(leadingStop);
            gradient.GradientStops.Add(shineStop);
            gradient.GradientStops.Add(trailingStop);
            label.Foreground = gradient;
            // Each stop moves 1.4 over 2.2 s after a 0.5 s delay, keeping the 0.2 spacing while
            // the band sweeps past the right edge. With no From set, each repeat restarts from the
            // stop's original offset.
            AnimateGradientStop(leadingStop, 1.05, 2200, 500);
            AnimateGradientStop(shineStop, 1.25, 2200, 500);
            AnimateGradientStop(trailingStop, 1.45, 2200, 500);
        }

        private static void AnimateGradientStop(GradientStop stop, double target, int durationMs, int delayMs)
        {
            DoubleAnimation animation = new DoubleAnimation
            {
                To = target,
                Duration = TimeSpan.FromMilliseconds(durationMs),
                BeginTime = TimeSpan.FromMilliseconds(delayMs),
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new CubicEase
                {
                    EasingMode = EasingMode.EaseInOut
                }
            };
            stop.BeginAnimation(GradientStop.OffsetProperty, animation);
        }

        /// <summary>
        /// The two zoom kinds get 420 ms, the four slide kinds 480 ms, and everything else,
        /// including the fade fallback, 360 ms.
        /// </summary>
        private static int GetSlideDuration(string kind)
        {
            if (!(kind == StringTable.Text033()) && !(kind == StringTable.Text037()))
            {
                if (kind == StringTable.Text036() || kind == StringTable.Text032() || kind == StringTable.Text035() || kind == StringTable.Text034())
                {
                    return 480;
                }
                return 360;
            }
            return 420;
        }

        /// <summary>
        /// The kind equal to StringTable.Text056() scales to 1.025 and the kind equal to Text057()
        /// stays at 1.0. Any other kind scales to 1.018, so a 100-unit control grows to 101.8.
        /// </summary>
        private static double GetHoverScale(string kind)
        {
            if (!(kind == StringTable.Text056()))
            {
                if (kind == StringTable.Text057())
                {
                    return 1.0;
                }
                return 1.018;
            }
            return 1.025;
        }

        private static void FadeIn(FrameworkElement element, int durationMs, int delayMs)
        {
            // An element that is currently at zero opacity fades up to 1 rather than to 0;
            // otherwise it returns to its current opacity.
            double targetOpacity = ((element.Opacity <= 0.0) ? 1.0 : element.Opacity);
            // Setting opacity to 0 first keeps the element invisible during the delay, because a
            // To-only animation starts from this base value.
            element.Opacity = 0.0;
            element.BeginAnimation(UIElement.OpacityProperty, CreateEaseOut(targetOpacity, durationMs, delayMs));
        }

        private static void SlideIn(FrameworkElement element, double fromX, double fromY, int durationMs, int delayMs)
        {
            // The translate starts at the given offset and eases back to 0 while opacity rises,
            // both over the same duration and delay.
            double targetOpacity = ((element.Opacity <= 0.0) ? 1.0 : element.Opacity);
            TranslateTransform translate = GetTranslateTransform(element);
            element.Opacity = 0.0;
            translate.X = fromX;
            translate.Y = fromY;
            element.BeginAnimation(UIElement.OpacityProperty, CreateEaseOut(targetOpacity, durationMs, delayMs));
            translate.BeginAnimation(TranslateTransform.XProperty, CreateEaseOut(0.0, durationMs, delayMs));
            translate.BeginAnimation(TranslateTransform.YProperty, CreateEaseOut(0.0, durationMs, delayMs));
        }

        private static void ZoomIn(FrameworkElement element, int durationMs, int delayMs)
        {
            double targetOpacity = ((element.Opacity <= 0.0) ? 1.0 : element.Opacity);
            element.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            ScaleTransform scale = GetScaleTransform(element);
            // The element starts at 96% size around its centre and eases up to full size as it
            // fades in.
            scale.ScaleX = 0.96;
            scale.ScaleY = 0.96;
            element.Opacity = 0.0;
            element.BeginAnimation(UIElement.OpacityProperty, CreateEaseOut(targetOpacity, durationMs, delayMs));
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, CreateEaseOut(1.0, durationMs, delayMs));
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, CreateEaseOut(1.0, durationMs, delayMs));
        }

        /// <summary>
        /// Only To is set, so the animation starts from the property's current value. This is why
        /// callers set their starting values before calling it. Cubic ease-out moves fast at first
        /// and slows at the end, and the final value is held afterwards.
        /// </summary>
        private static DoubleAnimation CreateEaseOut(double target, int durationMs, int delayMs)
        {
            return new DoubleAnimation
            {
                To = target,
                Duration = TimeSpan.FromMilliseconds(durationMs),
                BeginTime = TimeSpan.FromMilliseconds(delayMs),
                EasingFunction = new CubicEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };
        }

        /// <summary>
        /// Reusing the first ScaleTransform in the group means hover and zoom drive the same scale
        /// instead of stacking two.
        /// </summary>
        private static ScaleTransform GetScaleTransform(FrameworkElement element)
        {
            TransformGroup group = GetTransformGroup(element);
            ScaleTransform scale = group.Children.OfType<ScaleTransform>().FirstOrDefault();
            if (scale == null)
            {
                scale = new ScaleTransform(1.0, 1.0);
                group.Children.Add(scale);
            }
            return scale;
        }

        /// <summary>
        /// Reuses the first TranslateTransform in the group, or appends a new zero translate when
        /// none exists.
        /// </summary>
        private static TranslateTransform GetTranslateTransform(FrameworkElement element)
        {
            TransformGroup group = GetTransformGroup(element);
            TranslateTransform translate = group.Children.OfType<TranslateTransform>().FirstOrDefault();
            if (translate == null)
            {
                translate = new TranslateTransform(0.0, 0.0);
                group.Children.Add(translate);
            }
            return translate;
        }

        /// <summary>
        /// A group that is already set is reused as is. Otherwise any existing non-identity
        /// transform is moved into a new group, so its effect is kept and the appended transforms
        /// apply after it.
        /// </summary>
        private static TransformGroup GetTransformGroup(FrameworkElement element)
        {
            TransformGroup existing = element.RenderTransform as TransformGroup;
            if (existing != null)
            {
                return existing;
            }
            TransformGroup group = new TransformGroup();
            if (element.RenderTransform != null && element.RenderTransform != Transform.Identity)
            {
                group.Children.Add(element.RenderTransform);
            }
            element.RenderTransform = group;
            return group;
        }

        /// <summary>
        /// -1 leaves a value unchanged. Setting left or top rebuilds the margin and always zeroes
        /// its right and bottom. For example, a margin of (5, 5, 10, 10) with left 20 and top -1
        /// becomes (20, 5, 0, 0).
        /// </summary>
        public static void ApplyLayout(FrameworkElement element, int width, int height, int left, int top, int maxWidth = -1)
        {
            if (width != -1)
            {
                element.Width = width;
            }
            if (height != -1)
            {
                element.Height = height;
            }
            if (left != -1 || top != -1)
            {
                element.Margin = new System.Windows.Thickness(left != -1 ? left : element.Margin.Left, top != -1 ? top : element.Margin.Top, 0.0, 0.0);
            }
            if (maxWidth != -1)
            {
                element.MaxWidth = maxWidth;
            }
        }
    }
}
