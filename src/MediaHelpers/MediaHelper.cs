/*
 * Loads a local image file into a WPF Image or ImageBrush, starts looping playback of a local
 * media file, and applies size, margin and maximum-width settings to an element. Both loaders
 * resolve relative paths against b.ln and return silently when the file does not exist.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MediaHelpers
{
    class MediaHelper
    {
        public static void LoadImage(object target, string path, bool isFullPath = false)
        {
            string fullPath = isFullPath ? path : Path.Combine(b.ln, path);
            if (!File.Exists(fullPath))
                return;

            string extension = Path.GetExtension(fullPath).ToLower();
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(fullPath, UriKind.Absolute);
            // OnLoad reads the whole image during EndInit so the file is not kept open, and Freeze
            // makes the bitmap immutable so it can be shared across threads.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();

            Image image = target as Image;
            if (image != null)
            {
                // Only a lowercased extension equal to dd.dz.CH() goes through WpfAnimatedGif's
                // animated source; other files are assigned directly.
                if (extension == dd.dz.CH())
                    WpfAnimatedGif.ImageBehavior.SetAnimatedSource(image, bitmap);
                else
                    image.Source = bitmap;
            }
            else if (target is ImageBrush brush)
            {
                brush.ImageSource = bitmap;
            }
        }

        public static void PlayMedia(MediaElement player, string path, bool isFullPath = false)
        {
            string fullPath = isFullPath ? path : Path.Combine(b.ln, path);
            if (!File.Exists(fullPath))
                return;

            if (Path.GetExtension(fullPath).ToLower() == dd.dz.M())
            {
                player.Source = new Uri(fullPath, UriKind.Absolute);
                // Manual is required for the Play calls below to take effect.
                player.LoadedBehavior = MediaState.Manual;
                player.UnloadedBehavior = MediaState.Stop;
                // Rewinding to zero and replaying on each end makes playback loop.
                player.MediaEnded += (sender, e) =>
                {
                    player.Position = TimeSpan.Zero;
                    player.Play();
                };
                player.Visibility = Visibility.Visible;
                player.Play();
            }
        }

        /// <summary>
        /// A value of -1 leaves that setting unchanged; for example, left 10 and top -1 keeps the
        /// current top margin, sets left to 10 and resets the right and bottom margins to 0.
        /// </summary>
        public static void SetLayout(FrameworkElement element, int width, int height, int left, int top, int maxWidth = -1)
        {
            if (width != -1)
                element.Width = width;
            if (height != -1)
                element.Height = height;
            if (left != -1 || top != -1)
                element.Margin = new Thickness(left != -1 ? left : element.Margin.Left, top != -1 ? top : element.Margin.Top, 0, 0);
            if (maxWidth != -1)
                element.MaxWidth = maxWidth;
        }
    }
}
