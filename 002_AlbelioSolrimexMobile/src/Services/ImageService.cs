/*
 * Works on image files in place with MAUI's PlatformImage: IsLandscape compares an image's width
 * with its height, and Compress downsizes the image and writes it back over the same path as JPEG
 * at quality 0.85.
 */
using Microsoft.Maui.Graphics.Platform;
using System.IO;


namespace Albelio.Solrimex.Mobile.Services
{
    public class ImageService
    {
        public static bool IsLandscape(string imagePath)
        {
            var fStream = File.OpenRead(imagePath);
            var image = PlatformImage.FromStream(fStream);
            // A square image counts as not landscape, because equal sides fail the > test.
            var returnValue = image.Width > image.Height;
            fStream.Close();
            fStream.Dispose();
            image.Dispose();
            return returnValue;
        }

        public static void Compress(string imagePath)
        {
            var fStream = File.OpenRead(imagePath);
            var image = PlatformImage.FromStream(fStream);
            // The larger side is limited to 1000 and the proportions are kept; for example,
            // 4000x3000 becomes 1000x750.
            var imageResized = image.Downsize(1000, true);
            fStream.Close();
            fStream.Dispose();
            image.Dispose();
            // The input stream is closed before FileMode.Create truncates the same file, so the
            // source is fully read before it is overwritten.
            using var fileOutput = new FileStream(imagePath, FileMode.Create);
            imageResized.Save(fileOutput, Microsoft.Maui.Graphics.ImageFormat.Jpeg, 0.85f);
            fileOutput.Close();
            fileOutput.Dispose();
            imageResized.Dispose();
        }
    }
}
