// Stand-in for the WpfAnimatedGif package, which no registry here serves. It holds the one member
// EffectHelper calls; the image shows the source it is given, without animating it.
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.Source = value;
        }
    }
}
