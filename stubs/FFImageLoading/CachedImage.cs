// Stand-in for FFImageLoading.Forms (a caching image control), whose renderers are not rebuilt: a plain
// Xamarin.Forms Image.
namespace FFImageLoading.Forms
{
    public class CachedImage : Xamarin.Forms.Image
    {
    }
}
