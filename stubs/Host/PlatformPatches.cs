// Part of the host stand-in for Android: what the platform does and MAUI's plain .NET target can't.
// Picked files are read from disk, and images are decoded, resized and encoded with SkiaSharp.
using System.Reflection;
using HarmonyLib;
using Microsoft.Maui.Graphics.Platform;
using SkiaSharp;
using IImage = Microsoft.Maui.Graphics.IImage;
using ImageFormat = Microsoft.Maui.Graphics.ImageFormat;

namespace Albelio.Solrimex.Host;

public static class PlatformPatches
{
    public static void Apply()
    {
        var harmony = new Harmony("albelio.solrimex.host");
        const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        harmony.Patch(typeof(FileBase).GetMethod("PlatformOpenReadAsync", any),
            prefix: new HarmonyMethod(typeof(PlatformPatches), nameof(openRead)));
        harmony.Patch(typeof(FileBase).GetMethod("PlatformGetContentType", any),
            prefix: new HarmonyMethod(typeof(PlatformPatches), nameof(contentType)));
        harmony.Patch(typeof(PlatformImage).GetMethod(nameof(PlatformImage.FromStream), any),
            prefix: new HarmonyMethod(typeof(PlatformPatches), nameof(fromStream)));
        harmony.Patch(typeof(Window).GetMethod("OnPageChanged", any, new[] { typeof(Page), typeof(Page) }),
            postfix: new HarmonyMethod(typeof(Alerts), nameof(Alerts.Resubscribe)));
    }

    private static bool openRead(FileBase __instance, ref Task<Stream> __result)
    {
        __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
        return false;
    }

    private static bool contentType(string extension, ref string __result)
    {
        __result = extension?.ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            _ => "application/octet-stream"
        };
        return false;
    }

    private static bool fromStream(Stream stream, ref IImage __result)
    {
        __result = new SkiaImage(SKBitmap.Decode(stream));
        return false;
    }
}

/// <summary>
/// An image decoded with SkiaSharp, with the members the app uses of MAUI's platform image.
/// </summary>
public sealed class SkiaImage : IImage
{
    private readonly SKBitmap bitmap;

    public SkiaImage(SKBitmap bitmap) => this.bitmap = bitmap ?? throw new ArgumentException("not an image");

    public float Width => bitmap.Width;
    public float Height => bitmap.Height;

    public IImage Downsize(float maxWidthOrHeight, bool disposeOriginal = false) =>
        Downsize(maxWidthOrHeight, maxWidthOrHeight, disposeOriginal);

    public IImage Downsize(float maxWidth, float maxHeight, bool disposeOriginal = false)
    {
        var scale = Math.Min(1, Math.Min(maxWidth / Width, maxHeight / Height));
        return Resize(Width * scale, Height * scale, Microsoft.Maui.Graphics.ResizeMode.Fit, disposeOriginal);
    }

    public IImage Resize(float width, float height, Microsoft.Maui.Graphics.ResizeMode resizeMode = Microsoft.Maui.Graphics.ResizeMode.Fit, bool disposeOriginal = false)
    {
        var resized = bitmap.Resize(new SKImageInfo(Math.Max(1, (int)width), Math.Max(1, (int)height)), SKSamplingOptions.Default);
        if (disposeOriginal)
            Dispose();
        return new SkiaImage(resized);
    }

    public void Save(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
    {
        var encoded = format == ImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png;
        using var data = bitmap.Encode(encoded, (int)(quality * 100));
        data.SaveTo(stream);
    }

    public Task SaveAsync(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
    {
        Save(stream, format, quality);
        return Task.CompletedTask;
    }

    public IImage ToPlatformImage() => this;

    public void Draw(Microsoft.Maui.Graphics.ICanvas canvas, Microsoft.Maui.Graphics.RectF dirtyRect) =>
        throw new NotSupportedException("the host has no screen to draw on");

    public void Dispose() => bitmap.Dispose();
}
