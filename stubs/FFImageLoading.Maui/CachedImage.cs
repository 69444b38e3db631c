// Stand-in for the FFImageLoading.Maui package, which is not served: CachedImage, the image view the app puts in
// XAML (Aspect, Source) and builds in code (Source from a file path string, Margin, size requests). There is no
// download cache to keep here: it is MAUI's Image, which shows its Source with its Aspect.
namespace FFImageLoading.Maui
{
    public class CachedImage : Microsoft.Maui.Controls.Image
    {
    }
}
