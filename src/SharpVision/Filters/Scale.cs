/*
 * Resamples an image buffer into another buffer of a given size, and halves images by two. Resize
 * and FastResize compute the source-to-destination ratio per axis and filter the source when
 * either ratio exceeds one. They then hand the filtered buffer and the ratios to one of three
 * private resamplers, which fill dst row by row through ForEachLine. FastResize differs in writing
 * the filter output into a smaller intermediate buffer and shrinking the ratios to match. Down2x
 * checks that dst is exactly half size and dispatches to nearest, box-average or Gaussian halving.
 * Each routine writes into the caller's dst and returns it.
 */
using System;

namespace SharpVision.Filters
{
    public static class Scale
    {
        /// <summary>
        /// Resizes the image to specified destination imagebuffer's size
        /// </summary>
        /// <param name="src">Source imagebuffer</param>
        /// <param name="dst">Destination imagebuffer</param>
        /// <param name="blurMethod">Anti-aliasing blur method used when downsampling</param>
        /// <param name="upsamplingMethod">Interpolation method</param>
        /// <returns>Resized image</returns>
        public static ImageBuffer Resize(
            ImageBuffer src, ImageBuffer dst,
            DownsamplingMethod blurMethod, UpsamplingMethod upsamplingMethod)
        {
            // cx and cy count source pixels per destination pixel, so a value above 1 means
            // shrinking along that axis. For a 640x480 source into 160x240, cx is 4.0 and cy is
            // 2.0, and the ceilings cx_ and cy_ give integer box sizes 4 and 2. A ratio of 1.5
            // rounds up to 2.
            var w = dst.Width;
            var h = dst.Height;
            var cx = (double)src.Width / w;
            var cy = (double)src.Height / h;
            var cx_ = (int)Math.Ceiling(cx);
            var cy_ = (int)Math.Ceiling(cy);


            // Blur for anti-aliasing
            var src_ = src;
            // Filtering runs when either axis shrinks, and then acts on both axes: with cx 2 and
            // cy 0.5 the box is 2 by 1. Otherwise src_ stays the caller's buffer and is read
            // directly.
            if (cx > 1 || cy > 1)
            {
                switch (blurMethod)
                {
                    case DownsamplingMethod.NearestNeighbor:
                        break;
                    case DownsamplingMethod.Box:
                        // The blur works on the buffer returned by CreateCopy rather than on src,
                        // and resampling then reads from that blurred buffer.
                        src_ = src.CreateCopy();
                        Blur.FastBox(src_, cx_, cy_);
                        break;
                    case DownsamplingMethod.Gaussian:
                        src_ = src.CreateCopy();
                        // Sigma is a quarter of the ratio per axis: cx 4 gives 1.0 and cx 1.5
                        // gives 0.375. No kernel normalization is requested, and edges replicate
                        // border pixels.
                        Blur.Gaussian(src_, 0.5 * cx / 2, 0.5 * cy / 2, KernelNormalization.None, BorderMode.Replicate);
                        break;
                    default:
                        throw new SharpVisionException("Unsupported scaling blur method");
                }
            }

            // Resize
            switch (upsamplingMethod)
            {
                // The interpolator is chosen by upsamplingMethod even when shrinking. Here the
                // filtered buffer keeps src's size, so the unchanged ratios cx and cy still map
                // destination pixels onto it.
                case UpsamplingMethod.NearestNeighbor:
                    ResizeNN(src_, dst, cx, cy);
                    break;
                case UpsamplingMethod.Bilinear:
                    ResizeBilinear(src_, dst, cx, cy);
                    break;
                case UpsamplingMethod.Bicubic:
                    // -0.5 is the alpha forwarded to GetPixelBicubic for every sample.
                    ResizeBicubic(src_, dst, cx, cy, -0.5);
                    break;
                default:
                    throw new SharpVisionException("Unsupported interpolation method");

            }
            return dst;
        }

        /// <summary>
        /// Resizes the image to specified destination imagebuffer's size
        /// </summary>
        /// <param name="src">Source imagebuffer</param>
        /// <param name="dst">Destination imagebuffer</param>
        /// <param name="blurMethod">Anti-aliasing blur method used when downsampling</param>
        /// <param name="upsamplingMethod">Interpolation method</param>
        /// <returns>Resized image</returns>
        public static ImageBuffer FastResize(
            ImageBuffer src, ImageBuffer dst,
            DownsamplingMethod blurMethod, UpsamplingMethod upsamplingMethod)
        {
            var w = dst.Width;
            var h = dst.Height;
            var cx = (double)src.Width / w;
            var cy = (double)src.Height / h;
            var cx_ = (int)Math.Ceiling(cx);
            var cy_ = (int)Math.Ceiling(cy);
            // wx_ and wy_ are the integer parts of the ratios, clamped to at least 1 so that
            // upsampling axes keep full size and later divisions never divide by zero. With a
            // 1000-pixel-wide source into 300, cx is 3.33, cx_ is 4 and wx_ is 3.
            var wx_ = (int)cx > 0 ? (int)cx : 1;
            var wy_ = (int)cy > 0 ? (int)cy : 1;

            // Blur for anti-aliasing
            var src_ = src;
            if (cx > 1 || cy > 1)
            {
                switch (blurMethod)
                {
                    case DownsamplingMethod.NearestNeighbor:
                        break;
                    case DownsamplingMethod.Box:
                        // The filter writes into a new buffer sized src divided by wx_ and wy_
                        // with integer division, so the 1000-wide example gives 333. Blur.Box
                        // receives src and this smaller buffer, with box sizes cx_ and cy_.
                        src_ = new ImageBuffer(src.Width / wx_, src.Height / wy_, src.Format);
                        Blur.Box(src, src_, cx_, cy_);
                        // Dividing the ratios by the same factors maps destination coordinates
                        // onto the smaller buffer: 3.33 becomes 1.11, so dst x 299 samples 332.2
                        // in a 333-wide buffer. Without this, coordinates would still be scaled
                        // for the full-size source.
                        cx /= wx_;
                        cy /= wy_;
                        break;
                    case DownsamplingMethod.Gaussian:
                        src_ = new ImageBuffer(src.Width / wx_, src.Height / wy_, src.Format);
                        // Sigma is the same as in Resize, computed from the ratio before it is
                        // divided.
                        Blur.Gaussian(src, src_, 0.5 * cx / 2, 0.5 * cy / 2, KernelNormalization.None, BorderMode.Replicate);
                        cx /= wx_;
                        cy /= wy_;
                        break;
                    default:
                        throw new SharpVisionException("Unsupported scaling blur method");
                }
            }

            // Resize
            switch (upsamplingMethod)
            {
                // When the blur method is NearestNeighbor, no intermediate buffer exists and cx,
                // cy keep their full values.
                case UpsamplingMethod.NearestNeighbor:
                    ResizeNN(src_, dst, cx, cy);
                    break;
                case UpsamplingMethod.Bilinear:
                    ResizeBilinear(src_, dst, cx, cy);
                    break;
                case UpsamplingMethod.Bicubic:
                    ResizeBicubic(src_, dst, cx, cy, -0.5);
                    break;
                default:
                    throw new SharpVisionException("Unsupported interpolation method");

            }
            return dst;
        }

        /// <summary>
        /// Downsamples the image by a factor of 2
        /// </summary>
        /// <param name="src">Source</param>
        /// <param name="dst">Destination</param>
        /// <param name="method">Downsampling method</param>
        /// <returns>Downsampled image</returns>
        public static ImageBuffer Down2x(ImageBuffer src, ImageBuffer dst, DownsamplingMethod method)
        {
            Helper.CheckFormat(src, dst);
            // Half size uses integer division, so a 101x75 source needs a 50x37 destination. The
            // nearest and box halvings then never read the source's last column and row.
            if (dst.Width != src.Width / 2 || dst.Height != src.Height / 2)
                throw new SharpVisionException("Destination ImageBuffer must have half the size of source Image Buffer");

            switch (method)
            {
                case DownsamplingMethod.NearestNeighbor:
                    return Down2xNN(src, dst);
                case DownsamplingMethod.Box:
                    return Down2xBox(src, dst);
                case DownsamplingMethod.Gaussian:
                    return Down2xGaussian(src, dst);
                default:
                    throw new SharpVisionException("Scaling methode not yet implemented :-(");
            }
        }

        #region Private methods

        /// <summary>
        /// Samples src at (x*cx, y*cy) for each destination pixel through GetPixelNN, so with cx 4
        /// destination x 10 reads source x 40. The format of src picks grayscale, with one sample
        /// per pixel, or color, with channels C0 to C2 each sampled separately at the same point.
        /// Any other format throws.
        /// </summary>
        private static ImageBuffer ResizeNN(ImageBuffer src, ImageBuffer dst, double cx, double cy)
        {
            var width = dst.Width;
            var height = dst.Height;
            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:

                    // ForEachLine hands the lambda each destination row index y, and the lambda
                    // fills every column of that row.
                    dst.ForEachLine((y) =>
                    {
                        for (int x = 0; x < width; x++)
                        {
                            dst[x, y] = src.GetPixelNN(x * cx, y * cy);
                        }
                    });
                    break;
                case BufferFormat.FormatColor:
                    dst.ForEachLine((y) =>
                    {
                        for (int x = 0; x < width; x++)
                        {
                            dst[x, y, Channel.C0] = src.GetPixelNN(x * cx, y * cy, Channel.C0);
                            dst[x, y, Channel.C1] = src.GetPixelNN(x * cx, y * cy, Channel.C1);
                            dst[x, y, Channel.C2] = src.GetPixelNN(x * cx, y * cy, Channel.C2);
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported buffer format");
            }

            return dst;
        }

        /// <summary>
        /// Uses the same coordinate mapping and format handling as ResizeNN, but samples through
        /// GetPixelBilinear.
        /// </summary>
        private static ImageBuffer ResizeBilinear(ImageBuffer src, ImageBuffer dst, double cx, double cy)
        {
            var width = dst.Width;
            var height = dst.Height;
            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:

                    dst.ForEachLine((y) =>
                    {
                        for (int x = 0; x < width; x++)
                        {
                            dst[x, y] = src.GetPixelBilinear(x * cx, y * cy);
                        }
                    });
                    break;
                case BufferFormat.FormatColor:
                    dst.ForEachLine((y) =>
                    {
                        for (int x = 0; x < width; x++)
                        {
                            dst[x, y, Channel.C0] = src.GetPixelBilinear(x * cx, y * cy, Channel.C0);
                            dst[x, y, Channel.C1] = src.GetPixelBilinear(x * cx, y * cy, Channel.C1);
                            dst[x, y, Channel.C2] = src.GetPixelBilinear(x * cx, y * cy, Channel.C2);
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported buffer format");
            }

            return dst;
        }

        /// <summary>
        /// Uses the same mapping again, through GetPixelBicubic, passing alpha unchanged for each
        /// sample and channel.
        /// </summary>
        private static ImageBuffer ResizeBicubic(ImageBuffer src, ImageBuffer dst, double cx, double cy, double alpha)
        {
            var width = dst.Width;
            var height = dst.Height;
            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine((y) =>
                    {
                        for (int x = 0; x < width; x++)
                        {
                            dst[x, y] = src.GetPixelBicubic(x * cx, y * cy, alpha);
                        }
                    });
                    break;
                case BufferFormat.FormatColor:
                    dst.ForEachLine((y) =>
                    {
                        for (int x = 0; x < width; x++)
                        {
                            dst[x, y, Channel.C0] = src.GetPixelBicubic(x * cx, y * cy, alpha, Channel.C0);
                            dst[x, y, Channel.C1] = src.GetPixelBicubic(x * cx, y * cy, alpha, Channel.C1);
                            dst[x, y, Channel.C2] = src.GetPixelBicubic(x * cx, y * cy, alpha, Channel.C2);
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported buffer format");
            }


            return dst;
        }

        /// <summary>
        /// Copies the top-left pixel of each 2x2 source block: destination (x, y) takes source (2x,
        /// 2y), so (3, 5) reads (6, 10).
        /// </summary>
        private static ImageBuffer Down2xNN(ImageBuffer src, ImageBuffer dst)
        {
            var width = dst.Width;
            var height = dst.Height;
            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine((y) =>
                    {
                        for (int x = 0; x < width; x++)
                        {
                            dst[x, y] = src[x * 2, y * 2];
                        }
                    });
                    break;
                case BufferFormat.FormatColor:
                    dst.ForEachLine((y) =>
                    {
                        for (int x = 0; x < width; x++)
                        {
                            dst[x, y, Channel.C0] = src[x * 2, y * 2, Channel.C0];
                            dst[x, y, Channel.C1] = src[x * 2, y * 2, Channel.C1];
                            dst[x, y, Channel.C2] = src[x * 2, y * 2, Channel.C2];
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported buffer format");
            }


            return dst;
        }

        /// <summary>
        /// Averages each 2x2 block with equal weights of 0.25, so destination (3, 5) averages
        /// source columns 6 and 7 on rows 10 and 11. Because dst is half of src by integer
        /// division, 2x+1 stays inside the source even for odd widths.
        /// </summary>
        private static ImageBuffer Down2xBox(ImageBuffer src, ImageBuffer dst)
        {
            var width = dst.Width;
            var height = dst.Height;
            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine((y) =>
                    {
                        for (int x = 0; x < width; x++)
                        {
                            dst[x, y] = 0.25 * (src[x * 2, y * 2] + src[x * 2 + 1, y * 2] + src[x * 2, y * 2 + 1] + src[x * 2 + 1, y * 2 + 1]);
                        }
                    });
                    break;
                case BufferFormat.FormatColor:
                    dst.ForEachLine((y) =>
                    {
                        for (int x = 0; x < width; x++)
                        {
                            dst[x, y, Channel.C0] = 0.25 * (src[x * 2, y * 2, Channel.C0] + src[x * 2 + 1, y * 2, Channel.C0] + src[x * 2, y * 2 + 1, Channel.C0] + src[x * 2 + 1, y * 2 + 1, Channel.C0]);
                            dst[x, y, Channel.C1] = 0.25 * (src[x * 2, y * 2, Channel.C1] + src[x * 2 + 1, y * 2, Channel.C1] + src[x * 2, y * 2 + 1, Channel.C1] + src[x * 2 + 1, y * 2 + 1, Channel.C1]);
                            dst[x, y, Channel.C2] = 0.25 * (src[x * 2, y * 2, Channel.C2] + src[x * 2 + 1, y * 2, Channel.C2] + src[x * 2, y * 2 + 1, Channel.C2] + src[x * 2 + 1, y * 2 + 1, Channel.C2]);
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported buffer format");
            }

            return dst;
        }

        /// <summary>
        /// Builds a 5x5 separable Gaussian kernel with sigma 1.75 on both axes and no
        /// normalization, then convolves src into the half-size dst through
        /// Convolve.WithSeparableKernel.
        /// </summary>
        private static ImageBuffer Down2xGaussian(ImageBuffer src, ImageBuffer dst)
        {
            var ker = SeparableKernel.BuildGaussian(5, 5, 1.75, 1.75, KernelNormalization.None);
            Convolve.WithSeparableKernel(src, dst, ker);

            return dst;
        }
        #endregion
    }
}
