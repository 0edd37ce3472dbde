/*
 * Holds internal helpers for loading, saving and validating ImageBuffer instances. It decides
 * whether a GDI+ bitmap is grayscale from its palette, maps file extensions to an ImageFormat and
 * buffer formats to a pixel format, and tests power-of-two sizes. Its pair checks throw
 * SharpVisionException when a source and destination do not match. Given a null destination, the
 * two check-and-return methods hand back src.CreateFrom(), which is how Flip's copying methods get
 * their output buffer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SharpVision
{
    internal static class Helper
    {
        #region — Image loadiing and saving helper methods —

        internal static bool IsGrayscale(Bitmap bitmap)
        {
            // Non-indexed bitmaps are never treated as grayscale. Indexed ones pass only when
            // every palette entry has equal R, G and B, so a palette with no entries returns true.
            if (bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed &&
                bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format4bppIndexed &&
                bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format1bppIndexed &&
                bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Indexed)
            {
                return false;
            }

            for (int i = 0; i < bitmap.Palette.Entries.Length; i++)
            {
                Color color = bitmap.Palette.Entries[i];

                if (color.R != color.G || color.R != color.B || color.B != color.G)
                {
                    return false;
                }
            }

            return true;
        }

        internal static ImageFormat AutoDetectFileFormat(string fileName)
        {
            ImageFormat format;

            // The extension is lowercased, so "photo.JPG" maps to Jpeg. Any other extension
            // throws, and the message names it.
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".bmp":
                    format = ImageFormat.Bmp;
                    break;
                case ".jpg":
                case ".jpeg":
                    format = ImageFormat.Jpeg;
                    break;
                case ".png":
                    format = ImageFormat.Png;
                    break;
                case ".tif":
                case ".tiff":
                    format = ImageFormat.Tiff;
                    break;
                case ".gif":
                    format = ImageFormat.Gif;
                    break;
                default:
                    throw new SharpVisionException("Unsupported '" +
                                                   Path.GetExtension(fileName).ToLower() +
                                                   "' file extension.");
            }

            return format;
        }

        internal static PixelFormat GetPixelFormat(ImageBuffer buffer)
        {
            PixelFormat format;

            // Grayscale buffers map to 8bpp indexed and color buffers to 24bpp RGB. Any other
            // BufferFormat throws instead of picking a default.
            switch (buffer.Format)
            {
                case BufferFormat.FormatGrayScale:
                    format = PixelFormat.Format8bppIndexed;
                    break;
                case BufferFormat.FormatColor:
                    format = PixelFormat.Format24bppRgb;
                    break;
                default:
                    throw new SharpVisionException("ImageBufferFormat not supported");
            }

            return format;
        }

        #endregion

        internal static int GetCeillingPowerOfTwo(int number)
        {
            // Rounds up through the base-2 logarithm. For 5, log2 is about 2.32, its ceiling is 3,
            // and the result is 8. For 8, log2 is exactly 3, so 8 is returned unchanged.
            return (int)Math.Pow(2, Math.Ceiling(Math.Log((double)number, 2)));
        }

        internal static void CheckPowerOfTwoSize(ImageBuffer src)
        {
            double powW = Math.Log((double)src.Width, 2);
            double powH = Math.Log((double)src.Height, 2);

            // A dimension passes only when its log2 has no fractional part. A width of 64 gives 6
            // and passes; 48 gives about 5.58 and throws.
            if (powW - Math.Floor(powW) != 0 || powH - Math.Floor(powH) != 0)
            {
                throw new SharpVisionException("Source image dimensions must be powers of two !");
            }
        }

        internal static ImageBuffer CheckSizeIntegerMultipleAndFormat(ImageBuffer src, ImageBuffer dst)
        {
            if (src == null)
            {
                throw new SharpVisionException("Source ImageBuffers cannot be null");
            }

            if (dst != null)
            {
                // This is not an equality test: the remainder of src over dst must not exceed the
                // integer quotient. For src 100 and dst 30, the remainder 10 exceeds the quotient
                // 3, so it throws. For dst 50, the remainder 0 does not exceed 2, so it passes.
                // Formats must match exactly.
                if (src.Width % dst.Width > src.Width / dst.Width ||
                    src.Height % dst.Height > src.Height / dst.Height ||
                    src.Format != dst.Format)
                {
                    throw new SharpVisionException("Source and destination ImageBuffers must have the same size and format");
                }

                return dst;
            }
            else
            {
                return src.CreateFrom();
            }
        }

        /// <summary>
        /// Width, height and format must all match exactly. Flip skips this call when src and dst
        /// are the same instance.
        /// </summary>
        internal static ImageBuffer CheckSizeAndFormat(ImageBuffer src, ImageBuffer dst)
        {
            if (src == null)
            {
                throw new SharpVisionException("Source ImageBuffers cannot be null");
            }

            if (dst != null)
            {
                if (src.Width != dst.Width || src.Height != dst.Height || src.Format != dst.Format)
                {
                    throw new SharpVisionException("Source and destination ImageBuffers must have the same size and format");
                }

                return dst;
            }
            else
            {
                return src.CreateFrom();
            }
        }

        internal static void CheckSize(ImageBuffer im1, ImageBuffer im2)
        {
            if (im1 == null)
            {
                throw new SharpVisionException("Source ImageBuffers cannot be null");
            }

            if (im2 == null)
            {
                throw new SharpVisionException("Destination ImageBuffers cannot be null");
            }

            // Only width and height are compared here; format is left to CheckFormat.
            if (im1.Width != im2.Width || im1.Height != im2.Height)
            {
                throw new SharpVisionException("Source and destination ImageBuffers must have the same size");
            }
        }

        internal static void CheckFormat(ImageBuffer im1, ImageBuffer im2)
        {
            if (im1 == null)
            {
                throw new SharpVisionException("Source ImageBuffers cannot be null");
            }

            if (im2 == null)
            {
                throw new SharpVisionException("Destination ImageBuffers cannot be null");
            }

            // Only format is compared, so buffers of different sizes pass this check.
            if (im1.Format != im2.Format)
            {
                throw new SharpVisionException("Source and destination ImageBuffers must have the same format");
            }
        }
    }
}
