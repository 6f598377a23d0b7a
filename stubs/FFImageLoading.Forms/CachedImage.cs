// Stand-in for the Xamarin.FFImageLoading.Forms plug-in, which NuGet does not serve here: the
// cached image control the pages name in XAML, shown as a plain Xamarin.Forms Image.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace FFImageLoading.Helpers
{
    // Piatti imports this namespace; a namespace exists for another assembly only with a type in it.
    internal static class Namespace
    {
    }
}
