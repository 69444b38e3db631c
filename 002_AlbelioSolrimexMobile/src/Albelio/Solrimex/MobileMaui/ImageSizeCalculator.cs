using Albelio.Solrimex.Mobile.Interfaces;
using SkiaSharp;

namespace Albelio.Solrimex.MobileMaui;

/// <summary>
/// Reads the pixel size of an image file from its header, without decoding the pixels.
/// </summary>
public class ImageSizeCalculator : IImageSizeCalculator
{
    public ImageSizeResult GetRealImageSize(string path)
    {
        using var codec = SKCodec.Create(path);
        if (codec == null)
            return new ImageSizeResult();

        return new ImageSizeResult { Width = codec.Info.Width, Height = codec.Info.Height };
    }
}
