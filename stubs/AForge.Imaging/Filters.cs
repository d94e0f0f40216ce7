// Stand-in for the AForge.Imaging filters the kiosk uses (AForge is not served here). Each filter
// does its pixel work on the bitmap in place, on 24- and 32-bit pixels.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging.Filters
{
    /// <summary>
    /// Applies a per-channel function to every pixel (alpha untouched).
    /// </summary>
    public abstract class PointFilter
    {
        protected abstract byte Map(byte value);

        public void ApplyInPlace(Bitmap image)
        {
            byte[] table = new byte[256];
            for (int i = 0; i < 256; i++)
                table[i] = Map((byte)i);
            PixelBuffer.Transform(image, (pixels, stride, bytesPerPixel) =>
            {
                for (int i = 0; i < pixels.Length; i++)
                {
                    if (bytesPerPixel == 4 && i % 4 == 3)
                        continue;
                    pixels[i] = table[pixels[i]];
                }
                return pixels;
            });
        }
    }

    /// <summary>
    /// Adds AdjustValue to each channel.
    /// </summary>
    public class BrightnessCorrection : PointFilter
    {
        public BrightnessCorrection(int adjustValue)
        {
            AdjustValue = adjustValue;
        }

        public int AdjustValue { get; set; }

        protected override byte Map(byte value) => PixelBuffer.Clamp(value + AdjustValue);
    }

    /// <summary>
    /// Stretches the channel range [Factor, 255 - Factor] to [0, 255] (a positive factor raises
    /// contrast; a negative one compresses the range).
    /// </summary>
    public class ContrastCorrection : PointFilter
    {
        public ContrastCorrection(int factor)
        {
            Factor = factor;
        }

        public int Factor { get; set; }

        protected override byte Map(byte value)
        {
            if (Factor >= 0)
                return PixelBuffer.Clamp((value - Factor) * 255.0 / Math.Max(1, 255 - 2 * Factor));
            return PixelBuffer.Clamp(-Factor + value * (255.0 + 2 * Factor) / 255.0);
        }
    }

    /// <summary>
    /// Sharpens by adding the difference between the image and its Gaussian blur (kernel of Size
    /// pixels with the given Sigma).
    /// </summary>
    public class GaussianSharpen
    {
        public double Sigma { get; set; } = 1.4;

        public int Size { get; set; } = 5;

        public void ApplyInPlace(Bitmap image)
        {
            int radius = Size / 2;
            double[] kernel = new double[2 * radius + 1];
            double sum = 0;
            for (int i = -radius; i <= radius; i++)
                sum += kernel[i + radius] = Math.Exp(-i * i / (2 * Sigma * Sigma));
            for (int i = 0; i < kernel.Length; i++)
                kernel[i] /= sum;

            int width = image.Width, height = image.Height;
            PixelBuffer.Transform(image, (pixels, stride, bytesPerPixel) =>
            {
                double[] horizontal = new double[pixels.Length];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        for (int c = 0; c < 3; c++)
                        {
                            double value = 0;
                            for (int k = -radius; k <= radius; k++)
                                value += kernel[k + radius] * pixels[y * stride + Math.Min(width - 1, Math.Max(0, x + k)) * bytesPerPixel + c];
                            horizontal[y * stride + x * bytesPerPixel + c] = value;
                        }
                byte[] result = (byte[])pixels.Clone();
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        for (int c = 0; c < 3; c++)
                        {
                            double blurred = 0;
                            for (int k = -radius; k <= radius; k++)
                                blurred += kernel[k + radius] * horizontal[Math.Min(height - 1, Math.Max(0, y + k)) * stride + x * bytesPerPixel + c];
                            int index = y * stride + x * bytesPerPixel + c;
                            result[index] = PixelBuffer.Clamp(2 * pixels[index] - blurred);
                        }
                return result;
            });
        }
    }

    internal static class PixelBuffer
    {
        public static byte Clamp(double value) => (byte)Math.Max(0, Math.Min(255, Math.Round(value)));

        /// <summary>
        /// Hands the bitmap's pixel bytes (BGR or BGRA rows of stride bytes) to transform and writes
        /// back what it returns. Other pixel formats are converted to 32 bits first.
        /// </summary>
        public static void Transform(Bitmap image, Func<byte[], int, int, byte[]> transform)
        {
            PixelFormat format = image.PixelFormat == PixelFormat.Format24bppRgb ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
            int bytesPerPixel = format == PixelFormat.Format24bppRgb ? 3 : 4;
            var rectangle = new Rectangle(0, 0, image.Width, image.Height);
            BitmapData data = image.LockBits(rectangle, ImageLockMode.ReadWrite, format);
            try
            {
                byte[] pixels = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                byte[] result = transform(pixels, data.Stride, bytesPerPixel);
                Marshal.Copy(result, 0, data.Scan0, result.Length);
            }
            finally
            {
                image.UnlockBits(data);
            }
        }
    }
}
