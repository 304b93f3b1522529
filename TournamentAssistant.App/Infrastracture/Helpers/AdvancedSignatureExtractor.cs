/*
 * Turns an image of a handwritten signature into a Bgra32 bitmap whose background pixels are made
 * transparent. The caller passes a path or a bitmap, and the pixels are copied into one byte array
 * in B, G, R, A order. AnalyzeImage reads the untouched pixels and fills an ImageAnalysis with a
 * background colour and thresholds. RemoveBackgroundIntelligently then rewrites the alpha and
 * colour bytes of that same array in place, and a smoothing pass follows. The array is finally
 * wrapped in a new bitmap with the source DPI.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TournamentAssistant.App.Infrastracture.Helpers
{
    public static class AdvancedSignatureExtractor
    {
        public static BitmapSource ExtractSignature(string imagePath)
        {
            return ExtractSignature(new BitmapImage(new Uri(imagePath)));
        }

        /// <summary>
        /// Returns null for null input. Otherwise the result is a new bitmap, and only the local
        /// pixel copy is edited, not the source bitmap.
        /// </summary>
        public static BitmapSource ExtractSignature(BitmapSource original)
        {
            if (original == null) return null;

            var formatConvertor = new FormatConvertedBitmap(
                original,
                PixelFormats.Bgra32,
                null,
                0
            );

            int width = formatConvertor.PixelWidth;
            int height = formatConvertor.PixelHeight;
            // Bgra32 packs 4 bytes per pixel with no row padding here, so pixel (x, y) starts at
            // (y * width + x) * 4, and every loop in this class steps by 4.
            int stride = width * 4;
            byte[] pixels = new byte[height * stride];

            formatConvertor.CopyPixels(pixels, stride, 0);

            // Advanced analysis and processing
            var analysis = AnalyzeImage(pixels, width, height);
            // Analysis has to run before removal because removal changes the alpha and colour
            // bytes of the same array that the analysis reads.
            RemoveBackgroundIntelligently(pixels, width, height, analysis);

            return BitmapSource.Create(
                width, height,
                formatConvertor.DpiX, formatConvertor.DpiY,
                PixelFormats.Bgra32,
                null,
                pixels,
                stride
            );
        }

        private static ImageAnalysis AnalyzeImage(byte[] pixels, int width, int height)
        {
            var analysis = new ImageAnalysis();

            // Estimate background color (usually corners/edges)
            analysis.BackgroundColor = EstimateBackgroundColor(pixels, width, height);

            // Analyze color distribution
            AnalyzeHistogram(pixels, width, height, analysis);

            // Estimate blue signature characteristics
            analysis.BlueSignatureThreshold = EstimateBlueThreshold(pixels, width, height);

            return analysis;
        }

        /// <summary>
        /// Averages pixels on a rectangle inset by sampleSize from each edge, stepping about 1/20
        /// of the size. For 400x300, sampleSize is min(50, 75) = 50: x runs 50, 70 … 330 on rows 50
        /// and 249 (30 samples), and y runs 50, 65 … 245 on columns 50 and 349 (28 samples).
        /// </summary>
        private static Color EstimateBackgroundColor(byte[] pixels, int width, int height)
        {
            // Sample edges and corners to find background
            int sampleSize = Math.Min(50, Math.Min(width, height) / 4);

            long totalR = 0, totalG = 0, totalB = 0;
            int sampleCount = 0;

            // Sample corners and edges
            for (int x = sampleSize; x < width - sampleSize; x += Math.Max(1, width / 20))
            {
                AddColorSample(pixels, width, x, sampleSize, ref totalR, ref totalG, ref totalB, ref sampleCount);
                AddColorSample(pixels, width, x, height - sampleSize - 1, ref totalR, ref totalG, ref totalB, ref sampleCount);
            }

            for (int y = sampleSize; y < height - sampleSize; y += Math.Max(1, height / 20))
            {
                AddColorSample(pixels, width, sampleSize, y, ref totalR, ref totalG, ref totalB, ref sampleCount);
                AddColorSample(pixels, width, width - sampleSize - 1, y, ref totalR, ref totalG, ref totalB, ref sampleCount);
            }

            // White is used when neither loop took a sample.
            if (sampleCount == 0)
                return Colors.White;

            return Color.FromRgb(
                (byte)(totalR / sampleCount),
                (byte)(totalG / sampleCount),
                (byte)(totalB / sampleCount)
            );
        }

        private static void AnalyzeHistogram(byte[] pixels, int width, int height, ImageAnalysis analysis)
        {
            // One bin per 0–255 value. The luminance weights sum to 1, so the truncated value
            // lands in a valid bin. Alpha is ignored.
            int[] luminanceHistogram = new int[256];
            int[] blueHistogram = new int[256];

            for (int i = 0; i < pixels.Length; i += 4)
            {
                byte b = pixels[i + 0];
                byte g = pixels[i + 1];
                byte r = pixels[i + 2];

                // Luminance
                int luminance = (int)(0.299 * r + 0.587 * g + 0.114 * b);
                luminanceHistogram[luminance]++;

                // Blue component analysis
                blueHistogram[b]++;
            }

            // Find optimal luminance threshold
            analysis.LuminanceThreshold = FindOptimalThreshold(luminanceHistogram);

            // Find blue dominance threshold
            analysis.BlueDominanceThreshold = FindBlueDominanceThreshold(blueHistogram);
        }

        /// <summary>
        /// Otsu's method: it picks the bin that maximises the between-class variance of the "dark"
        /// and "bright" groups, then lowers it by 20 and floors the result at 80.
        /// </summary>
        private static int FindOptimalThreshold(int[] histogram)
        {
            // Otsu's method for finding optimal threshold
            int total = 0;
            for (int i = 0; i < histogram.Length; i++)
                total += histogram[i];

            double sum = 0;
            for (int i = 0; i < histogram.Length; i++)
                sum += (double)i * histogram[i];

            double sumB = 0;
            int wB = 0;
            int wF = 0;
            double varMax = 0;
            int threshold = 0;

            for (int i = 0; i < histogram.Length; i++)
            {
                wB += histogram[i];
                // Leading empty bins are skipped so that mB never divides by zero.
                if (wB == 0) continue;

                wF = total - wB;
                // Once every pixel falls into the lower class there is no upper class left, so
                // later bins cannot win.
                if (wF == 0) break;

                sumB += (double)i * histogram[i];
                double mB = sumB / wB;
                double mF = (sum - sumB) / wF;

                // wB * wF is computed in double, since the int product overflows from about
                // 100,000 pixels on (e.g. a 1000x1000 scan).
                double varBetween = (double)wB * wF * (mB - mF) * (mB - mF);

                if (varBetween > varMax)
                {
                    varMax = varBetween;
                    threshold = i;
                }
            }

            // For example, an Otsu split at 200 yields 180, while a split at 90 yields max(70, 80)
            // = 80.
            return Math.Max(threshold - 20, 80); // Conservative threshold
        }

        /// <summary>
        /// Mean blue value of clearly blue pixels, or 120 if there are none. For example, (r=40,
        /// g=60, b=150) counts because 150 &gt; 70, 150 &gt; 80 and 50 &lt; 150 &lt; 200.
        /// </summary>
        private static int EstimateBlueThreshold(byte[] pixels, int width, int height)
        {
            // Analyze blue components to estimate signature threshold
            int blueSum = 0;
            int pixelCount = 0;

            for (int i = 0; i < pixels.Length; i += 4)
            {
                byte b = pixels[i + 0];
                byte g = pixels[i + 1];
                byte r = pixels[i + 2];

                // Consider pixels that are clearly blue dominant
                if (b > r + 30 && b > g + 20 && b > 50 && b < 200)
                {
                    blueSum += b;
                    pixelCount++;
                }
            }

            return pixelCount > 0 ? blueSum / pixelCount : 120;
        }

        /// <summary>
        /// Returns the first blue value at which the cumulative count exceeds 10% of all pixels,
        /// plus 20. For 1000 pixels that pass 100 at bin 35, the result is 55. It returns 100 only
        /// when that never happens, such as for an empty histogram.
        /// </summary>
        private static int FindBlueDominanceThreshold(int[] blueHistogram)
        {
            // Find threshold for blue-dominant pixels
            int total = 0;
            for (int i = 0; i < blueHistogram.Length; i++)
                total += blueHistogram[i];

            int cumulative = 0;
            for (int i = 0; i < blueHistogram.Length; i++)
            {
                cumulative += blueHistogram[i];
                if (cumulative > total * 0.1) // 10% threshold
                    return i + 20; // Add margin
            }

            return 100;
        }

        /// <summary>
        /// Each pixel falls into the first matching case: grey bright background becomes
        /// transparent, bright low-contrast pixels become transparent, blue or contrasting pixels
        /// become enhanced and opaque, and anything else gets a partial alpha.
        /// </summary>
        private static void RemoveBackgroundIntelligently(byte[] pixels, int width, int height, ImageAnalysis analysis)
        {
            var backgroundColor = analysis.BackgroundColor;
            int luminanceThreshold = analysis.LuminanceThreshold;
            int blueThreshold = analysis.BlueSignatureThreshold;

            for (int i = 0; i < pixels.Length; i += 4)
            {
                byte b = pixels[i + 0];
                byte g = pixels[i + 1];
                byte r = pixels[i + 2];

                // Calculate luminance
                double luminance = 0.299 * r + 0.587 * g + 0.114 * b;

                // Check if pixel is background (high luminance)
                bool isBackground = luminance > luminanceThreshold;

                // Check if pixel is part of blue signature
                bool isBlueSignature = (b > r + 25 && b > g + 15) ||
                                      (b > blueThreshold && b > r && b > g);

                // Check color difference from background
                double contrast = CalculateContrast(r, g, b, backgroundColor);
                // The WCAG-style ratio runs from 1 (identical luminance) to 21 (black on white).
                // So 2.0 means the pixel is at least twice as far from the sampled background in
                // relative luminance.
                bool hasSignificantContrast = contrast > 2.0;

                // Check if pixel is grayish (no dominant channel)
                bool isGrayish = Math.Abs(r - g) < 20 && Math.Abs(r - b) < 20 && Math.Abs(g - b) < 20;

                // Enhanced background removal logic
                if (isBackground && !isBlueSignature && isGrayish)
                {
                    // Clear background
                    pixels[i + 3] = 0;
                }
                else if (isBackground && !hasSignificantContrast)
                {
                    // Clear bright pixels that are too close to background
                    pixels[i + 3] = 0;
                }
                else if (isBlueSignature || hasSignificantContrast)
                {
                    // Keep signature pixels and enhance them
                    EnhanceSignaturePixel(ref r, ref g, ref b, isBlueSignature);
                    // The enhanced channels are written back in the array's B, G, R order.
                    pixels[i + 2] = r;
                    pixels[i + 1] = g;
                    pixels[i + 0] = b;
                    pixels[i + 3] = 255; // Full opacity
                }
                else
                {
                    // Fade out pixels that are neither clear background nor clear signature
                    double newAlpha = CalculateOptimalOpacity(luminance, luminanceThreshold, contrast);
                    // The factor is clamped to 0..1, so the cast stays within 0..255.
                    pixels[i + 3] = (byte)(newAlpha * 255);
                }
            }

            // Post-processing: smooth edges
            ApplySmoothing(pixels, width, height);
        }

        /// <summary>
        /// Blue ink is pushed toward pure blue. For example, (60, 70, 180) becomes (30, 50, 190).
        /// The Math.Max and Math.Min work on ints, so the byte casts cannot wrap. Other pixels
        /// darken by 30% only when their channel average is below 128.
        /// </summary>
        private static void EnhanceSignaturePixel(ref byte r, ref byte g, ref byte b, bool isBlueSignature)
        {
            if (isBlueSignature)
            {
                // Enhance blue ink
                r = (byte)Math.Max(0, r - 30);
                g = (byte)Math.Max(0, g - 20);
                b = (byte)Math.Min(255, b + 10);
            }
            else
            {
                // Enhance dark pixels (black ink)
                double avgBrightness = (r + g + b) / 3.0;
                if (avgBrightness < 128)
                {
                    r = (byte)(r * 0.7);
                    g = (byte)(g * 0.7);
                    b = (byte)(b * 0.7);
                }
            }
        }

        /// <summary>
        /// WCAG contrast ratio between the pixel and a colour. The 0.05 offsets keep the
        /// denominator above zero for pure black.
        /// </summary>
        private static double CalculateContrast(byte r1, byte g1, byte b1, Color color2)
        {
            // Calculate relative luminance for WCAG contrast calculation
            double lum1 = CalculateRelativeLuminance(r1, g1, b1);
            double lum2 = CalculateRelativeLuminance(color2.R, color2.G, color2.B);

            return (Math.Max(lum1, lum2) + 0.05) / (Math.Min(lum1, lum2) + 0.05);
        }

        /// <summary>
        /// Converts sRGB bytes to linear light using the WCAG piecewise curve, then weights the
        /// channels by their Rec. 709 luminance coefficients.
        /// </summary>
        private static double CalculateRelativeLuminance(byte r, byte g, byte b)
        {
            double rSrgb = r / 255.0;
            double gSrgb = g / 255.0;
            double bSrgb = b / 255.0;

            rSrgb = rSrgb <= 0.03928 ? rSrgb / 12.92 : Math.Pow((rSrgb + 0.055) / 1.055, 2.4);
            gSrgb = gSrgb <= 0.03928 ? gSrgb / 12.92 : Math.Pow((gSrgb + 0.055) / 1.055, 2.4);
            bSrgb = bSrgb <= 0.03928 ? bSrgb / 12.92 : Math.Pow((bSrgb + 0.055) / 1.055, 2.4);

            return 0.2126 * rSrgb + 0.7152 * gSrgb + 0.0722 * bSrgb;
        }

        /// <summary>
        /// Opacity falls as luminance climbs above the threshold and rises with contrast up to 3.
        /// For example, luminance 200 with threshold 150 gives 1 − 50/105 ≈ 0.524; contrast 1.5
        /// gives 0.5, so the product is 0.262, which becomes alpha 66. Luminance below the
        /// threshold clamps its factor to 1.
        /// </summary>
        private static double CalculateOptimalOpacity(double luminance, int threshold, double contrast)
        {
            // Smooth transition based on multiple factors
            double luminanceFactor = Math.Min(1, Math.Max(0, 1 - (luminance - threshold) / (255 - threshold)));
            double contrastFactor = Math.Min(1, contrast / 3.0); // Normalize contrast factor

            return luminanceFactor * contrastFactor;
        }

        /// <summary>
        /// Reads from the snapshot `smoothed` so that alpha values set during this pass do not
        /// change later neighbour counts. Border rows and columns are skipped so that all eight
        /// neighbours exist. A transparent pixel with at least 5 neighbours above alpha 200 gets
        /// alpha 128.
        /// </summary>
        private static void ApplySmoothing(byte[] pixels, int width, int height)
        {
            byte[] smoothed = new byte[pixels.Length];
            Array.Copy(pixels, smoothed, pixels.Length);

            for (int y = 1; y < height - 1; y++)
            {
                for (int x = 1; x < width - 1; x++)
                {
                    int centerIndex = (y * width + x) * 4;

                    // Only smooth transparent pixels near opaque ones
                    if (smoothed[centerIndex + 3] == 0)
                    {
                        int opaqueNeighbors = CountOpaqueNeighbors(smoothed, width, x, y);
                        
                        if (opaqueNeighbors >= 5)
                        {
                            // Restore some transparency for edge smoothing
                            pixels[centerIndex + 3] = 128;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the eight surrounding pixels with alpha above 200, so the 128-alpha pixels that
        /// smoothing produces do not count as opaque.
        /// </summary>
        private static int CountOpaqueNeighbors(byte[] pixels, int width, int x, int y)
        {
            int count = 0;

            for (int dy = -1; dy <= 1; dy++)
            {
                for (int dx = -1; dx <= 1; dx++)
                {
                    if (dx == 0 && dy == 0) continue;

                    int neighborIndex = ((y + dy) * width + (x + dx)) * 4;
                    if (neighborIndex >= 0 && neighborIndex < pixels.Length)
                    {
                        if (pixels[neighborIndex + 3] > 200)
                            count++;
                    }
                }
            }

            return count;
        }

        private static void AddColorSample(byte[] pixels, int width, int x, int y,
            ref long totalR, ref long totalG, ref long totalB, ref int sampleCount)
        {
            // The index check drops any sample that would read past the end of the array.
            int index = (y * width + x) * 4;
            if (index < pixels.Length - 3)
            {
                totalB += pixels[index + 0];
                totalG += pixels[index + 1];
                totalR += pixels[index + 2];
                sampleCount++;
            }
        }
    }

    /// <summary>
    /// Holds the thresholds that the analysis produces. AnalyzeImage overwrites each property, so
    /// the initializers only matter for an instance built elsewhere. Only BackgroundColor,
    /// LuminanceThreshold and BlueSignatureThreshold are read during removal.
    /// </summary>
    public class ImageAnalysis
    {
        public Color BackgroundColor { get; set; }
        public int LuminanceThreshold { get; set; } = 180;
        public int BlueSignatureThreshold { get; set; } = 100;
        public int BlueDominanceThreshold { get; set; } = 80;
    }
}
