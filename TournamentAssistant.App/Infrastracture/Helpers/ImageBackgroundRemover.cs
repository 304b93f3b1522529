/*
 * Makes a signature image's background transparent with a hard on/off alpha. The pixels are
 * converted to Bgra32 and copied into one array. A background colour is averaged from the image's
 * outer border, and a tolerance is derived from how far a coarse grid of pixels lies from that
 * colour. A pixel stays fully opaque only if SignatureColorProfile accepts its colour and it is
 * not within tolerance of the background. Kept pixels may be shifted toward pure blue or black.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace TournamentAssistant.App.Infrastracture.Helpers
{
    public class ImageBackgroundRemover
    {
        public static BitmapSource RemoveBackgroundForSignature(string imagePath)
        {
            return RemoveBackgroundForSignature(new BitmapImage(new Uri(imagePath)));
        }

        /// <summary>
        /// Null input returns null. Otherwise the result is a new bitmap built from a modified copy
        /// of the pixels.
        /// </summary>
        public static BitmapSource RemoveBackgroundForSignature(BitmapSource original)
        {
            if (original == null) return null;

            // Convert to Bgra32 format for pixel manipulation
            var formatConvertor = new FormatConvertedBitmap(
                original,
                PixelFormats.Bgra32,
                null,
                0
            );

            int width = formatConvertor.PixelWidth;
            int height = formatConvertor.PixelHeight;
            int stride = width * 4; // 4 bytes per pixel (Bgra32)
            byte[] pixels = new byte[height * stride];

            formatConvertor.CopyPixels(pixels, stride, 0);

            // Enhanced processing specifically for signatures
            RemoveBackgroundKeepingSignatureColors(pixels, width, height);

            // Create output bitmap with alpha transparency
            return BitmapSource.Create(
                width, height,
                formatConvertor.DpiX, formatConvertor.DpiY,
                PixelFormats.Bgra32,
                null,
                pixels,
                stride
            );
        }

        /// <summary>
        /// The background colour and tolerance are computed once from the unmodified pixels before
        /// the loop starts changing alpha.
        /// </summary>
        private static void RemoveBackgroundKeepingSignatureColors(byte[] pixels, int width, int height)
        {
            var signatureProfile = new SignatureColorProfile();
            Color backgroundColor = GetDominantBackgroundColor(pixels, width, height);
            int backgroundTolerance = CalculateBackgroundTolerance(pixels, width, height, backgroundColor);

            for (int i = 0; i < pixels.Length; i += 4)
            {
                byte b = pixels[i + 0]; // Blue
                byte g = pixels[i + 1]; // Green
                byte r = pixels[i + 2]; // Red

                Color pixelColor = Color.FromRgb(r, g, b);

                // Check if this is likely a signature color
                bool isSignatureColor = signatureProfile.IsSignatureColor(pixelColor);

                // Check if this is likely background
                bool isBackground = IsBackgroundColor(pixelColor, backgroundColor, backgroundTolerance);

                // A pixel needs both tests: an ink-coloured pixel close to the background colour
                // is still made transparent.
                if (isSignatureColor && !isBackground)
                {
                    // Keep signature pixels with full opacity
                    EnhanceSignatureColor(ref r, ref g, ref b);
                    pixels[i + 3] = 255; // Alpha = 255 (fully opaque)
                }
                else
                {
                    // Remove background pixels completely
                    pixels[i + 3] = 0; // Alpha = 0 (fully transparent)
                }

                // Update pixel with potentially enhanced colors
                pixels[i + 0] = b;
                pixels[i + 1] = g;
                pixels[i + 2] = r;
            }
        }

        /// <summary>
        /// Averages pixels on the four outermost rows and columns, stepping about 1/50 of the size.
        /// A 500-pixel-wide image is sampled every 10 pixels, giving 50 x positions and 100 samples
        /// from the top and bottom rows.
        /// </summary>
        private static Color GetDominantBackgroundColor(byte[] pixels, int width, int height)
        {
            // Sample corners and edges to determine background
            int sampleCount = 0;
            long totalR = 0, totalG = 0, totalB = 0;

            // Sample from edges
            for (int x = 0; x < width; x += Math.Max(1, width / 50))
            {
                AddColorSample(pixels, width, x, 0, ref totalR, ref totalG, ref totalB, ref sampleCount);
                AddColorSample(pixels, width, x, height - 1, ref totalR, ref totalG, ref totalB, ref sampleCount);
            }

            for (int y = 0; y < height; y += Math.Max(1, height / 50))
            {
                AddColorSample(pixels, width, 0, y, ref totalR, ref totalG, ref totalB, ref sampleCount);
                AddColorSample(pixels, width, width - 1, y, ref totalR, ref totalG, ref totalB, ref sampleCount);
            }

            if (sampleCount == 0) return Colors.White; // Default to white background

            return Color.FromRgb(
                (byte)(totalR / sampleCount),
                (byte)(totalG / sampleCount),
                (byte)(totalB / sampleCount)
            );
        }

        private static void AddColorSample(byte[] pixels, int width, int x, int y,
            ref long totalR, ref long totalG, ref long totalB, ref int sampleCount)
        {
            int index = (y * width + x) * 4;
            // Samples whose index runs past the last full pixel are skipped.
            if (index < pixels.Length - 3)
            {
                totalB += pixels[index + 0];
                totalG += pixels[index + 1];
                totalR += pixels[index + 2];
                sampleCount++;
            }
        }

        /// <summary>
        /// Takes the root mean square of the Euclidean RGB distance to the background over a grid
        /// of about 20x20 points across the whole image, multiplied by 1.5 and clamped to 20..100.
        /// For example, an RMS of 30 gives 45, while an RMS of 10 gives 15 and is raised to 20.
        /// </summary>
        private static int CalculateBackgroundTolerance(byte[] pixels, int width, int height,
            Color backgroundColor)
        {
            // Calculate color variation in background areas to determine tolerance
            double variance = 0;
            int sampleCount = 0;

            // Sample a few points around the image to estimate background variance
            for (int x = 0; x < width; x += Math.Max(1, width / 20))
            {
                for (int y = 0; y < height; y += Math.Max(1, height / 20))
                {
                    int index = (y * width + x) * 4;
                    if (index < pixels.Length - 3)
                    {
                        Color pixelColor = Color.FromRgb(pixels[index + 2], pixels[index + 1], pixels[index + 0]);
                        double distance = ColorDistance(pixelColor, backgroundColor);
                        variance += distance * distance;
                        sampleCount++;
                    }
                }
            }

            if (sampleCount == 0) return 50; // Default tolerance

            double avgVariance = Math.Sqrt(variance / sampleCount);
            return (int)Math.Min(100, Math.Max(20, avgVariance * 1.5)); // Toleranz limited
        }

        /// <summary>
        /// Compares each channel separately against the tolerance, so one channel that differs by
        /// more than the tolerance is enough to mark the pixel as not background.
        /// </summary>
        private static bool IsBackgroundColor(Color color, Color backgroundColor, int tolerance)
        {
            int rDiff = Math.Abs(color.R - backgroundColor.R);
            int gDiff = Math.Abs(color.G - backgroundColor.G);
            int bDiff = Math.Abs(color.B - backgroundColor.B);

            return rDiff <= tolerance && gDiff <= tolerance && bDiff <= tolerance;
        }

        private static double ColorDistance(Color color1, Color color2)
        {
            double rDiff = color1.R - color2.R;
            double gDiff = color1.G - color2.G;
            double bDiff = color1.B - color2.B;

            return Math.Sqrt(rDiff * rDiff + gDiff * gDiff + bDiff * bDiff);
        }

        /// <summary>
        /// Bluish pixels are pushed further toward blue, so (50, 60, 150) becomes (20, 30, 170).
        /// Pixels with all channels under 100 turn pure black when their truncated average is under
        /// 80. Otherwise they are scaled by 0.7, so (90, 90, 90) becomes (63, 63, 63). All other
        /// pixels are left unchanged.
        /// </summary>
        private static void EnhanceSignatureColor(ref byte r, ref byte g, ref byte b)
        {
            // Enhance blue signatures
            if (b > r + 20 && b > g + 20) // Blueish
            {
                r = (byte)Math.Max(0, r - 30);
                g = (byte)Math.Max(0, g - 30);
                b = (byte)Math.Min(255, b + 20);
            }
            // Enhance dark signatures (black pen)
            else if (r < 100 && g < 100 && b < 100)
            {
                if ((byte)((r + g + b) / 3.0) < 80) // Very dark
                {
                    r = g = b = 0; // Pure black for maximum contrast
                }
                else
                {
                    // Slightly darken medium dark colors
                    r = (byte)(r * 0.7);
                    g = (byte)(g * 0.7);
                    b = (byte)(b * 0.7);
                }
            }
        }

        /// <summary>
        /// Tests the colour against the ink ranges in order and returns true at the first match. If
        /// none match, it falls back to contrast against white, which ignores the detected
        /// background colour.
        /// </summary>
        public class SignatureColorProfile
        {
            /// <summary>
            /// The constructor arguments are min/max red, then min/max green, then min/max blue.
            /// For example, (20, 40, 200) lies in the first range.
            /// </summary>
            private readonly ColorRange[] blueInkRanges =
            {
                new ColorRange(0, 100, 100, 255, 150, 255), // Light blue
                new ColorRange(0, 80, 80, 200, 120, 255),   // Royal blue
                new ColorRange(30, 120, 80, 180, 150, 255)  // Navy blue
            };

            private readonly ColorRange[] blackInkRanges =
            {
                new ColorRange(0, 80, 0, 80, 0, 80),   // Dark gray/black
                new ColorRange(0, 60, 0, 60, 0, 60),   // Very dark
                new ColorRange(0, 100, 0, 100, 0, 100) // Medium dark ink
            };

            private readonly ColorRange[] otherInkRanges =
            {
                new ColorRange(0, 100, 0, 100, 0, 150), // Purple/dark colors
                new ColorRange(0, 120, 0, 120, 0, 120)  // Gray inks
            };

            public bool IsSignatureColor(Color color)
            {
                // Check against known signature color ranges
                foreach (var range in blueInkRanges)
                {
                    if (range.Contains(color)) return true;
                }

                foreach (var range in blackInkRanges)
                {
                    if (range.Contains(color)) return true;
                }

                foreach (var range in otherInkRanges)
                {
                    if (range.Contains(color)) return true;
                }

                // Check for high contrast against white background
                return HasHighContrastWithWhite(color);
            }

            /// <summary>
            /// Mid grey (128, 128, 128) has relative luminance ≈ 0.216, giving a ratio of 1.05 /
            /// 0.266 ≈ 3.95, so it counts as ink.
            /// </summary>
            private bool HasHighContrastWithWhite(Color color)
            {
                // Calculate contrast ratio
                double contrast = CalculateContrast(color, Colors.White);
                return contrast > 3.0; // High contrast ratio
            }

            private double CalculateContrast(Color color1, Color color2)
            {
                double lum1 = CalculateRelativeLuminance(color1);
                double lum2 = CalculateRelativeLuminance(color2);

                return (Math.Max(lum1, lum2) + 0.05) / (Math.Min(lum1, lum2) + 0.05);
            }

            private double CalculateRelativeLuminance(Color color)
            {
                double rSrgb = color.R / 255.0;
                double gSrgb = color.G / 255.0;
                double bSrgb = color.B / 255.0;

                rSrgb = rSrgb <= 0.03928 ? rSrgb / 12.92 : Math.Pow((rSrgb + 0.055) / 1.055, 2.4);
                gSrgb = gSrgb <= 0.03928 ? gSrgb / 12.92 : Math.Pow((gSrgb + 0.055) / 1.055, 2.4);
                bSrgb = bSrgb <= 0.03928 ? bSrgb / 12.92 : Math.Pow((bSrgb + 0.055) / 1.055, 2.4);

                return 0.2126 * rSrgb + 0.7152 * gSrgb + 0.0722 * bSrgb;
            }
        }

        /// <summary>
        /// Inclusive per-channel bounds. A colour matches only when all three channels lie within
        /// their bounds.
        /// </summary>
        public struct ColorRange
        {
            public byte MinR, MaxR;
            public byte MinG, MaxG;
            public byte MinB, MaxB;

            public ColorRange(byte minR, byte maxR, byte minG, byte maxG, byte minB, byte maxB)
            {
                MinR = minR; MaxR = maxR;
                MinG = minG; MaxG = maxG;
                MinB = minB; MaxB = maxB;
            }

            public bool Contains(Color color)
            {
                return color.R >= MinR && color.R <= MaxR &&
                       color.G >= MinG && color.G <= MaxG &&
                       color.B >= MinB && color.B <= MaxB;
            }
        }
    }
}
