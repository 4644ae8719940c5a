// Stand-in for the WpfAnimatedGif library, which NuGet does not serve here.
// The GIF animation renderer is not rebuilt: the image shows the source's first frame.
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
