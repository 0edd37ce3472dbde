namespace SharpVision.Filters
{
    /// <summary>
    /// Static class that provides helper methods for flipping image content about
    /// an axis or swapping quadrants.
    /// </summary>
    public static class Flip
    {
        #region — In-place methods —

        /// <summary>
        /// Flip image content about its horizontal axis.
        /// </summary>
        /// <param name="image">Image content that will be flipped in place.</param>
        /// <returns>Returns flipped image content.</returns>
        public static ImageBuffer XAxis(ImageBuffer image)
        {
            int width = image.Width;
            int stride = image.Stride;
            int halfWidth;
            int end;
            int height = image.Height;

            switch (image.Format)
            {
                case BufferFormat.FormatGrayScale:
                    // Values are counted, not pixels. Only the left half is swapped with its
                    // mirror, so with an odd width the middle pixel stays in place.
                    halfWidth = width / 2;
                    // end is the first value of a row's last pixel. stride / width is used as
                    // values per pixel, so rows must carry no padding beyond width times channels.
                    end = stride - 1;
                    break;
                case BufferFormat.FormatColor:
                    halfWidth = 3 * (width / 2);
                    end = stride - 3;
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer Format");
            }

            image.ForEachLine((y) =>
            {
                int pos = y * stride;
                int e = pos + end;
                double tmp;

                for (int x = 0; x < halfWidth; x++)
                {
                    tmp = image[pos];
                    image[pos] = image[e];
                    image[e] = tmp;
                    pos++;
                    // e steps forward through the mirrored pixel's channels, then jumps back to
                    // the previous pixel's first channel. With 3 channels the steps are +1, +1,
                    // -5. With 1 channel, (x+1) % 1 is always 0, so the step is always -1.
                    e += (x + 1) % (stride / width) != 0 ? 1 : 1 - 2 * (stride / width);
                }
            });

            return image;
        }

        /// <summary>
        /// Flip image content about its vertical axis.
        /// </summary>
        /// <param name="image">Image content that will be flipped in place.</param>
        /// <returns>Returns flipped image content.</returns>
        public static ImageBuffer YAxis(ImageBuffer image)
        {            
            int bottom = image.Height - 1;
            int stride = image.Stride;
            int halfHeight = image.Height / 2;
            int limit;

            switch (image.Format)
            {
                case BufferFormat.FormatGrayScale:
                    limit = image.Width;
                    break;
                case BufferFormat.FormatColor:
                    limit = image.Width * 3;
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer Format");
            }

            // Each iteration swaps only rows y and bottom-y, so no two iterations touch the same
            // row. With an odd height the middle row is never visited and stays put.
            image.ParallelFor(0, halfHeight, (y) =>
            {
                double tmp;
                int up = y * stride;
                int down = (bottom - y) * stride;

                for (int i = 0; i < limit; i++)
                {
                    tmp = image[up];
                    image[up] = image[down];
                    image[down] = tmp;
                    up++;
                    down++;
                }
            });

            return image;
        }

        /// <summary>
        /// Swap quadrants of image content.
        /// </summary>
        /// <param name="image">Image content whose quadrants will be swapped in place.</param>
        /// <returns>Returns image content with swapped buffer quadrants.</returns>
        public static ImageBuffer SwapQuadrants(ImageBuffer image)
        {
            // w2 is half the width scaled by stride / width, in the same units as Stride. For a
            // 4-wide grayscale image it is 2.
            int w2 = image.Width / 2 * (image.Stride / image.Width);
            int h2 = image.Height / 2;

            image.ParallelFor(0, h2, (y) =>
            {
                double tmp;

                for (int x = 0; x < w2; x++)
                {
                    // Top-left is swapped with bottom-right, then bottom-left with top-right. Each
                    // iteration touches only rows y and y + h2, so rows never overlap between
                    // iterations.
                    tmp = image[x + w2, y + h2];
                    image[x + w2, y + h2] = image[x, y];
                    image[x, y] = tmp;

                    tmp = image[x, y + h2];
                    image[x, y + h2] = image[x + w2, y];
                    image[x + w2, y] = tmp;
                }
            });

            return image;
        }

        #endregion

        #region — Copying methods —

        /// <summary>
        /// Flip image content about its horizontal axis.
        /// </summary>
        /// <param name="src">Source image content that will be flipped.</param>
        /// <param name="dst">Directive to flip image content or create a new ImageBuffer instance.
        ///                   Specifying a concrete instance will result in flipping image content
        ///                   to destination ImageBuffer. A null value will automatically create a
        ///                   new ImageBuffer instance with flipped content. Identical instances will
        ///                   lead to error.</param>
        /// <returns>Flipped image content.</returns>
        public static ImageBuffer XAxis(ImageBuffer src, ImageBuffer dst)
        {
            int width = src.Width;
            int stride = src.Stride;
            int halfWidth;
            int end;
            int height = src.Height;

            if (src != dst)
            {
                // The buffer returned by the check replaces dst, and all writes below go to it.
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                    // Rounding up includes the middle column of an odd width. There pos meets e,
                    // and the pixel is copied onto itself so dst still receives it.
                    halfWidth = (width + 1) / 2;
                    end = stride - 1;
                    break;
                case BufferFormat.FormatColor:
                    halfWidth = 3 * ((width + 1) / 2);
                    end = stride - 3;
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer Format");
            }

            src.ForEachLine((y) =>
            {
                int pos = y * stride;
                int e = pos + end;

                for (int x = 0; x < halfWidth; x++)
                {
                    dst[pos] = src[e];
                    dst[e] = src[pos];
                    pos++;
                    e += (x + 1) % (stride / width) != 0 ? 1 : 1 - 2 * (stride / width);
                }
            });

            return dst;
        }

        /// <summary>
        /// Flip image content about its vertical axis.
        /// </summary>
        /// <param name="src">Source image content that will be flipped.</param>
        /// <param name="dst">Directive to flip image content or create a new ImageBuffer instance.
        ///                   Specifying a concrete instance will result in flipping image content
        ///                   to destination ImageBuffer. A null value will automatically create a
        ///                   new ImageBuffer instance with flipped content. Identical instances will
        ///                   lead to error.</param>
        /// <returns>Flipped image content.</returns>
        public static ImageBuffer YAxis(ImageBuffer src, ImageBuffer dst)
        {            
            int bottom = src.Height - 1;
            int stride = src.Stride;
            // Rounding up includes the middle row of an odd height, where up equals down, so that
            // row is copied too.
            int halfHeight = (src.Height + 1) / 2;
            int limit;

            if (src != dst)
            {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                    limit = src.Width;
                    break;
                case BufferFormat.FormatColor:
                    limit = src.Width * 3;
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer Format");
            }

            src.ParallelFor(0, halfHeight, (y) =>
            {
                int up = y * stride;
                int down = (bottom - y) * stride;

                for (int i = 0; i < limit; i++)
                {
                    dst[up] = src[down];
                    dst[down] = src[up];
                    up++;
                    down++;
                }
            });

            return dst;
        }

        /// <summary>
        /// Swap quadrants of image content.
        /// </summary>
        /// <param name="src">Source image content where source quadrants will be swapped.</param>
        /// <param name="dst">Directive to swap image quadrants or create a new ImageBuffer instance.
        ///                   Specifying a concrete instance will result in swapping image quadrants
        ///                   to destination ImageBuffer. A null value will automatically create a
        ///                   new ImageBuffer instance with swapped quadrants. Identical instances will
        ///                   lead to error.</param>
        /// <returns>Image content with swapped quadrants.</returns>
        public static ImageBuffer SwapQuadrants(ImageBuffer src, ImageBuffer dst)
        {
            int w2 = src.Width / 2 * (src.Stride / src.Width);
            int h2 = src.Height / 2;

            if (src != dst)
            {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            // Each iteration writes only rows y and y + h2 of dst.
            src.ParallelFor(0, h2, (y) =>
            {
                for (int x = 0; x < w2; x++)
                {
                    dst[x + w2, y + h2] = src[x, y];
                    dst[x, y] = src[x + w2, y + h2];
                    dst[x, y + h2] = src[x + w2, y];
                    dst[x + w2, y] = src[x, y + h2];
                }

                // an odd last column stays in place
                for (int x = 2 * w2; x < src.Stride; x++)
                {
                    dst[x, y] = src[x, y];
                    dst[x, y + h2] = src[x, y + h2];
                }
            });

            // so does an odd last row
            for (int x = 0; x < src.Stride * (src.Height % 2); x++)
            {
                dst[x, src.Height - 1] = src[x, src.Height - 1];
            }

            return dst;
        }

        #endregion
    }
}
