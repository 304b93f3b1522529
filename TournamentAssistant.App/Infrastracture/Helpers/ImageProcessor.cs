using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TournamentAssistant.App.Infrastracture.Helpers
{
    /// <summary>
    /// Trims an extracted signature or stamp to its visible pixels and stores it as text.
    /// </summary>
    public static class ImageProcessor
    {
        /// <summary>
        /// Crops to the box around the pixels that are not fully transparent, widened by padding on
        /// each side within the image; an image with no such pixel is returned as it is.
        /// </summary>
        public static BitmapSource CropImageWithPadding(BitmapSource source, int padding)
        {
            var image = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            int width = image.PixelWidth;
            int height = image.PixelHeight;
            int stride = width * 4;
            var pixels = new byte[height * stride];
            image.CopyPixels(pixels, stride, 0);

            int left = width, top = height, right = -1, bottom = -1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (pixels[y * stride + x * 4 + 3] != 0)
                    {
                        left = Math.Min(left, x);
                        right = Math.Max(right, x);
                        top = Math.Min(top, y);
                        bottom = Math.Max(bottom, y);
                    }
                }
            }

            if (right < 0)
            {
                return source;
            }

            left = Math.Max(0, left - padding);
            top = Math.Max(0, top - padding);
            right = Math.Min(width - 1, right + padding);
            bottom = Math.Min(height - 1, bottom + padding);

            return new CroppedBitmap(image, new Int32Rect(left, top, right - left + 1, bottom - top + 1));
        }

        /// <summary>
        /// The image as a PNG data uri: "data:image/png;base64,...".
        /// </summary>
        public static string BitmapSourceToDataUri(BitmapSource source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
