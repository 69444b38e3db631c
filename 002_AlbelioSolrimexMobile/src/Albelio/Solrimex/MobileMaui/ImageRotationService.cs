using Albelio.Solrimex.Mobile.Interfaces;
using SkiaSharp;

namespace Albelio.Solrimex.MobileMaui;

/// <summary>
/// Turns a photo upright by the orientation the camera wrote into it, and tells whether the
/// upright photo is landscape. The file is read and written natively, so it works while the
/// caller still holds its own stream on the file; a file that is not complete yet is only
/// measured, and rotated by a later call.
/// </summary>
public class ImageRotationService : IImageRotationService
{
    public RotationResult Rotate(string path)
    {
        using var codec = SKCodec.Create(path);
        if (codec == null)
            return new RotationResult { Success = false };

        var origin = codec.EncodedOrigin;
        bool turned = origin == SKEncodedOrigin.LeftTop || origin == SKEncodedOrigin.RightTop
            || origin == SKEncodedOrigin.RightBottom || origin == SKEncodedOrigin.LeftBottom;
        int width = turned ? codec.Info.Height : codec.Info.Width;
        int height = turned ? codec.Info.Width : codec.Info.Height;
        var result = new RotationResult { Success = true, IsLandscape = width > height };

        if (origin == SKEncodedOrigin.TopLeft)
            return result;

        var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var source = new SKBitmap(info);
        if (codec.GetPixels(info, source.GetPixels()) != SKCodecResult.Success)
        {
            result.Success = false;
            return result;
        }

        using var upright = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
        using (var canvas = new SKCanvas(upright))
        {
            canvas.SetMatrix(originMatrix(origin, codec.Info.Width, codec.Info.Height));
            canvas.DrawBitmap(source, 0, 0);
        }

        using var data = upright.Encode(SKEncodedImageFormat.Jpeg, 90);
        using (var file = new SKFileWStream(path))
            file.Write(data.ToArray(), (int)data.Size);

        return result;
    }

    /// <summary>
    /// The transform that draws the stored pixels upright, for each EXIF orientation.
    /// </summary>
    private static SKMatrix originMatrix(SKEncodedOrigin origin, int width, int height)
    {
        switch (origin)
        {
            case SKEncodedOrigin.TopRight: return new SKMatrix(-1, 0, width, 0, 1, 0, 0, 0, 1);
            case SKEncodedOrigin.BottomRight: return new SKMatrix(-1, 0, width, 0, -1, height, 0, 0, 1);
            case SKEncodedOrigin.BottomLeft: return new SKMatrix(1, 0, 0, 0, -1, height, 0, 0, 1);
            case SKEncodedOrigin.LeftTop: return new SKMatrix(0, 1, 0, 1, 0, 0, 0, 0, 1);
            case SKEncodedOrigin.RightTop: return new SKMatrix(0, -1, height, 1, 0, 0, 0, 0, 1);
            case SKEncodedOrigin.RightBottom: return new SKMatrix(0, -1, height, -1, 0, width, 0, 0, 1);
            case SKEncodedOrigin.LeftBottom: return new SKMatrix(0, 1, 0, -1, 0, width, 0, 0, 1);
            default: return SKMatrix.Identity;
        }
    }
}
