/*
 * Declares two image service contracts and their result types. One reports an image's size from
 * its path, and the other rotates the image at a path and reports success and orientation.
 */
namespace Albelio.Solrimex.Mobile.Interfaces
{
    public class RotationResult
    {
        public bool Success { get; set; }
        public bool IsLandscape { get; set; }
    }
    
    public class ImageSizeResult
    {
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Scale defaults to 1 when an implementation does not set it.
        /// </summary>
        public int Scale { get; set; } = 1;
    }
}

namespace Albelio.Solrimex.Mobile.Interfaces
{
    public interface IImageSizeCalculator
    {
        ImageSizeResult GetRealImageSize(string path);
    }

    public interface IImageRotationService
    {
        RotationResult Rotate(string path);
    }
}
