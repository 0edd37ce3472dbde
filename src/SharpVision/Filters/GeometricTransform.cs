using System;
using System.Drawing;

namespace SharpVision.Filters
{
    /// <summary>
    /// Contains all functions of geometric transformations.
    /// </summary>
    public static class GeometricTransform
    {
        #region Rotation

        /// <summary>
        /// Rotates the image. Default values of DefaultConfig are used for px fetching and upsampling.
        /// </summary>
        /// <param name="src">Source image buffer (will not changed).</param>
        /// <param name="dst">Destination image buffer.</param>
        /// <param name="angle">Angle in degrees.</param>
        /// <param name="center">Center of rotation.</param>
        /// <returns>An image buffer with rotated image.</returns>
        public static ImageBuffer Rotate(ImageBuffer src, ImageBuffer dst, double angle, Point center)
        {
            return Rotate(src, dst, angle, center, DefaultConfig.BorderMode, DefaultConfig.UpsamplingMethod);
        }

        /// <summary>
        /// Rotates the image.
        /// </summary>
        /// <param name="src">Source image buffer (will not changed).</param>
        /// <param name="dst">Destination image buffer.</param>
        /// <param name="angle">Angle in degrees.</param>
        /// <param name="center">Center of rotation.</param>
        /// <param name="borderMode">Border mode.</param>
        /// <param name="upsamplingMethod">Upsampling method.</param>
        /// <returns>An image buffer with rotated image.</returns>
        public static ImageBuffer Rotate(ImageBuffer src, ImageBuffer dst, double angle, Point center, 
            BorderMode borderMode, UpsamplingMethod upsamplingMethod)
        {
            // The angle is in degrees and negated. Each Rotate* sampler recomputes this same
            // value, and the two must stay equal or the border built below will not cover the area
            // that gets sampled.
            double cAngle = Math.Cos(-angle * Math.PI / 180);
            double sAngle = Math.Sin(-angle * Math.PI / 180);

            // dst is rebound to the buffer returned by the check; that buffer is the one filled
            // and returned.
            dst = Helper.CheckSizeAndFormat(src, dst);

            // The box starts as the source extent, so xMin and yMin never rise above 0 and the
            // left and top borders are never negative.
            double xMin = 0;
            double xMax = src.Width - 1;
            double yMin = 0;
            double yMax = src.Height - 1;

            PointF[] points = new PointF[4];
            points[0] = new PointF(0, 0);
            points[1] = new PointF(src.Width - 1, 0);
            points[2] = new PointF(0, src.Height - 1);
            points[3] = new PointF(src.Width, src.Height);

            double x, y;

            // The corners go through the same -angle mapping that the samplers apply to
            // destination pixels. The box they span therefore bounds the source positions read for
            // pixels inside the source extent.
            for (int i = 0; i < 4; i++)
            {
                x = points[i].X - center.X;
                y = points[i].Y - center.Y;
                points[i].X = (float)(center.X + x * cAngle - y * sAngle);
                points[i].Y = (float)(center.Y + y * cAngle + x * sAngle);

                if (points[i].X < xMin) { xMin = points[i].X; }
                if (points[i].Y < yMin) { yMin = points[i].Y; }
                if (points[i].X > xMax) { xMax = points[i].X; }
                if (points[i].Y > yMax) { yMax = points[i].Y; }
            }

            // whole pixels of border, and the sampling shifted by the same
            xMin = Math.Floor(xMin);
            // Example: a rotated corner at x = -3.4 floors to xMin = -4, giving a 4-pixel left
            // border. A destination pixel that maps to source x = -3.4 is then read at -3.4 - (-4)
            // = 0.6 in the padded copy.
            yMin = Math.Floor(yMin);
            // xMin and yMin are already whole, so -Math.Ceiling yields exactly -xMin and -yMin,
            // the same offsets the samplers subtract. The right and bottom sizes come from the box
            // maximum.
            ImageBuffer temp = src.CreateCopyWithBorder((int)-Math.Ceiling(xMin), (int)Math.Ceiling(xMax), 
                (int)-Math.Ceiling(yMin), (int)Math.Ceiling(yMax), borderMode);

            // Every sampler reads the padded copy, not src, and subtracts xMin and yMin to move
            // source coordinates into the copy's frame.
            switch (upsamplingMethod)
            {
                case UpsamplingMethod.NearestNeighbor:
                    RotateNN(temp, dst, angle, center, xMin, yMin);
                    break;

                case UpsamplingMethod.Bilinear:
                    RotateBilinear(temp, dst, angle, center, xMin, yMin);
                    break;

                case UpsamplingMethod.Bicubic:
                    RotateBicubic(temp, dst, angle, center, xMin, yMin);
                    break;

                default:
                    throw new SharpVisionException("Unsupported UpsamplingMethod.");
            }
            return dst;
        }

        #endregion
        /// <summary>
        /// Translates the image.
        /// </summary>
        /// <param name="src">Source image buffer (will not changed).</param>
        /// <param name="dst">Destination image buffer.</param>
        /// <param name="transX">x-translation.</param>
        /// <param name="transY">y-translation.</param>
        /// <returns>An image buffer with translated image, with size corresponding to parameter dst.</returns>
        public static ImageBuffer Translate(ImageBuffer src, ImageBuffer dst, int transX, int transY)
        {
            return Translate(src, dst, transX, transY, DefaultConfig.BorderMode);
        }

        /// <summary>
        /// Translates the image.
        /// </summary>
        /// <param name="src">Source image buffer (will not changed).</param>
        /// <param name="dst">Destination image buffer.</param>
        /// <param name="transX">x-translation.</param>
        /// <param name="transY">y-translation.</param>
        /// <param name="borderMode">Border mode.</param>
        /// <returns>An image buffer with translated image, with size corresponding to parameter dst.</returns>
        public static ImageBuffer Translate(ImageBuffer src, ImageBuffer dst, int transX, int transY, BorderMode borderMode)
        {
            dst = Helper.CheckSizeAndFormat(src, dst);
            // Padding is added only on the side the content moves toward; the argument order is
            // left, right, top, bottom. Example: transX = 3 adds 3 columns on the left, so dst[x]
            // reads src[x - 3] and the first 3 columns come from the border.
            ImageBuffer temp = src.CreateCopyWithBorder(transX > 0 ? transX : 0, transX < 0 ? -transX : 0, 
                transY > 0 ? transY : 0, transY < 0 ? -transY : 0, borderMode);

            // A negative shift pads the right or bottom side instead, so the read skips that many
            // columns. Example: transX = -2 gives decX = 2, and dst[x] reads src[x + 2].
            int decX = transX < 0 ? -transX : 0;
            int decY = transY < 0 ? -transY : 0;

            switch (src.Format)
            {
                case BufferFormat.FormatColor:
                    dst.ForEachLine(y =>
                        {
                            for (int x = 0; x < dst.Width; x++)
                            {
                                dst[x, y, Channel.C0] = temp[x + decX, y + decY, Channel.C0];
                                dst[x, y, Channel.C1] = temp[x + decX, y + decY, Channel.C1];
                                dst[x, y, Channel.C2] = temp[x + decX, y + decY, Channel.C2];
                            }
                        });
                    break;

                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine(y =>
                    {
                        for (int x = 0; x < dst.Width; x++)
                        {
                            dst[x, y] = temp[x + decX, y + decY];
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format.");
            }
            return dst;
        }

        #region Scale

        /// <summary>
        /// Resize an image by a fixed scale factor. Default values of DefaultConfig are used for px fetching, upsampling and downsampling.
        /// </summary>
        /// <param name="src">Source image buffer.</param>
        /// <param name="dst">Destination image buffer.</param>
        /// <param name="xScale">Scale factor for x coordinate.</param>
        /// <param name="yScale">Scale factor for y coordinate.</param>
        /// <returns>Returns an image buffer contains scaled source image with size corresponding to size of dst.</returns>
        public static ImageBuffer Scale(ImageBuffer src, ImageBuffer dst, double xScale, double yScale)
        {
            return Scale(src, dst, xScale, yScale, DefaultConfig.BorderMode, DefaultConfig.UpsamplingMethod, 
                DefaultConfig.ScaleBlurMethod);
        }

        /// <summary>
        /// Resize an image by a fixed scale factor.
        /// </summary>
        /// <param name="src">Source image buffer.</param>
        /// <param name="dst">Destination image buffer.</param>
        /// <param name="xScale">Scale factor for x coordinate.</param>
        /// <param name="yScale">Scale factor for y coordinate.</param>
        /// <param name="borderMode">How to deal with edge px problem.</param>
        /// <param name="upsamplingMethod">How to deal with floating point px indexation (interpolation). 
        /// Upsampling method to add extra data when scaling filter up.</param>
        /// <param name="scaleBlurMethod">Downsampling method to blur filter, if you scaling image down.</param>
        /// <returns>Returns an image buffer contains scaled source image with size corresponding to size of dst.</returns>
        public static ImageBuffer Scale(ImageBuffer src, ImageBuffer dst, double xScale, double yScale, BorderMode borderMode, 
            UpsamplingMethod upsamplingMethod, DownsamplingMethod scaleBlurMethod)
        {
            dst = Helper.CheckSizeAndFormat(src, dst);

            // The scaled size is truncated. Example: a width of 100 at xScale 0.333 gives 33
            // columns.
            ImageBuffer scaled = new ImageBuffer((int)(src.Width * xScale), (int)(src.Height * yScale), src.Format);
            SharpVision.Filters.Scale.FastResize(src, scaled, scaleBlurMethod, upsamplingMethod);

            // When the scaled image is smaller than dst, half of the gap becomes the left or top
            // border; otherwise there is none.
            int xBord1 = (dst.Width - scaled.Width) / 2 > 0 ? (dst.Width - scaled.Width) / 2 : 0;
            int yBord1 = (dst.Height - scaled.Height) / 2 > 0 ? (dst.Height - scaled.Height) / 2 : 0;

            // The right or bottom border takes the remainder so odd gaps still fill dst. Example:
            // dst 101 and scaled 50 give xBord1 = 25 and xBord2 = 26.
            int xBord2 = 2 * xBord1 + scaled.Width == dst.Width ? xBord1 : dst.Width - scaled.Width - xBord1;
            int yBord2 = 2 * yBord1 + scaled.Height == dst.Height ? yBord1 : dst.Height - scaled.Height - yBord1;

            // When the scaled image is larger than dst, the remainder is negative and is clamped
            // to no border.
            if (xBord2 < 0) { xBord2 = 0; }
            if (yBord2 < 0) { yBord2 = 0; }

            ImageBuffer temp;
            // The copy is made only when some border is needed; otherwise the scaled buffer is
            // read directly.
            if (xBord1 != 0 || yBord1 !=0 || xBord2 != 0 || yBord2 != 0)
            {
                temp = scaled.CreateCopyWithBorder(xBord1, xBord2, yBord1, yBord2, borderMode);
            }
            else
            {
                temp = scaled;
            }

            // An oversized image is cropped around its centre. Example: temp width 120 and dst
            // width 100 give decX = 10.
            int decX = (temp.Width - dst.Width) / 2 > 0 ? (temp.Width - dst.Width) / 2 : 0;
            int decY = (temp.Height - dst.Height) / 2 > 0 ? (temp.Height - dst.Height) / 2 : 0;

            switch (src.Format)
            {
                case BufferFormat.FormatColor:
                    dst.ForEachLine(y =>
                    {
                        for (int i = 0; i < dst.Width; i++)
                        {
                            dst[i, y, Channel.C0] = temp[i + decX, y + decY, Channel.C0];
                            dst[i, y, Channel.C1] = temp[i + decX, y + decY, Channel.C1];
                            dst[i, y, Channel.C2] = temp[i + decX, y + decY, Channel.C2];
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine(y =>
                    {
                        for (int i = 0; i < dst.Width; i++)
                        {
                            dst[i, y] = temp[i + decX, y + decY];
                        }
                    });
                    break;
            }

            return dst;
        }


        #endregion

        /// <summary>
        /// Rotation with bilinear upsample method.
        /// </summary>
        private static ImageBuffer RotateBilinear(ImageBuffer src, ImageBuffer dst, double angle, Point center,
            double xMin, double yMin)
        {
            // Inverse mapping: each destination pixel is rotated by -angle about center to find
            // where to sample. Every destination pixel is written exactly once, with no holes.
            double cAngle = Math.Cos(-angle * Math.PI / 180);
            double sAngle = Math.Sin(-angle * Math.PI / 180);

            switch (dst.Format)
            {
                case BufferFormat.FormatColor:
                    dst.ForEachLine(y =>
                    {
                        // y1 depends only on the row, so it is computed once per line.
                        int y1 = y - center.Y;
                        for (int x = 0; x < dst.Width; x++)
                        {
                            int x1 = x - center.X;
                            // Example: angle 90, center (0,0), destination (0,1) gives cAngle 0,
                            // sAngle -1, so x0 = 1 and y0 = 0 before the -xMin, -yMin shift into
                            // the padded copy.
                            double x0 = center.X - xMin + x1 * cAngle - y1 * sAngle;
                            double y0 = center.Y - yMin + y1 * cAngle + x1 * sAngle;
                            dst[x, y, Channel.C0] = src.GetPixelBilinear(x0, y0, Channel.C0);
                            dst[x, y, Channel.C1] = src.GetPixelBilinear(x0, y0, Channel.C1);
                            dst[x, y, Channel.C2] = src.GetPixelBilinear(x0, y0, Channel.C2);
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine(y =>
                    {
                        int y1 = y - center.Y;
                        for (int x = 0; x < dst.Width; x++)
                        {
                            int x1 = x - center.X;
                            double x0 = center.X - xMin + x1 * cAngle - y1 * sAngle;
                            double y0 = center.Y - yMin + y1 * cAngle + x1 * sAngle;
                            dst[x, y] = src.GetPixelBilinear(x0, y0);
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer Format");
            }

            return dst;
        }

        /// <summary>
        /// Rotation with zero order upsample method (NN).
        /// </summary>
        private static ImageBuffer RotateNN(ImageBuffer src, ImageBuffer dst, double angle, Point center,
            double xMin, double yMin)
        {
            // Same mapping as RotateBilinear; only the per-sample fetch differs.
            double cAngle = Math.Cos(-angle * Math.PI / 180);
            double sAngle = Math.Sin(-angle * Math.PI / 180);

            switch (dst.Format)
            {
                case BufferFormat.FormatColor:
                    dst.ForEachLine(y =>
                    {
                        int y1 = y - center.Y;
                        for (int x = 0; x < dst.Width; x++)
                        {
                            int x1 = x - center.X;
                            double x0 = center.X - xMin + x1 * cAngle - y1 * sAngle;
                            double y0 = center.Y - yMin + y1 * cAngle + x1 * sAngle;
                            dst[x, y, Channel.C0] = src.GetPixelNN(x0, y0, Channel.C0);
                            dst[x, y, Channel.C1] = src.GetPixelNN(x0, y0, Channel.C1);
                            dst[x, y, Channel.C2] = src.GetPixelNN(x0, y0, Channel.C2);
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine(y =>
                    {
                        int y1 = y - center.Y;
                        for (int x = 0; x < dst.Width; x++)
                        {
                            int x1 = x - center.X;
                            double x0 = center.X - xMin + x1 * cAngle - y1 * sAngle;
                            double y0 = center.Y - yMin + y1 * cAngle + x1 * sAngle;
                            dst[x, y] = src.GetPixelNN(x0, y0);
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer Format");
            }

            return dst;
        }

        /// <summary>
        /// Rotation with bicubic upsample method.
        /// </summary>
        private static ImageBuffer RotateBicubic(ImageBuffer src, ImageBuffer dst, double angle, Point center,
            double xMin, double yMin)
        {
            // Same mapping as RotateBilinear; bicubic sampling reads a wider neighbourhood around
            // each position than bilinear.
            double cAngle = Math.Cos(-angle * Math.PI / 180);
            double sAngle = Math.Sin(-angle * Math.PI / 180);

            switch (dst.Format)
            {
                case BufferFormat.FormatColor:
                    dst.ForEachLine(y =>
                    {
                        int y1 = y - center.Y;
                        for (int x = 0; x < dst.Width; x++)
                        {
                            int x1 = x - center.X;
                            double x0 = center.X - xMin + x1 * cAngle - y1 * sAngle;
                            double y0 = center.Y - yMin + y1 * cAngle + x1 * sAngle;
                            dst[x, y, Channel.C0] = src.GetPixelBicubic(x0, y0, Channel.C0);
                            dst[x, y, Channel.C1] = src.GetPixelBicubic(x0, y0, Channel.C1);
                            dst[x, y, Channel.C2] = src.GetPixelBicubic(x0, y0, Channel.C2);
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine(y =>
                    {
                        int y1 = y - center.Y;
                        for (int x = 0; x < dst.Width; x++)
                        {
                            int x1 = x - center.X;
                            double x0 = center.X - xMin + x1 * cAngle - y1 * sAngle;
                            double y0 = center.Y - yMin + y1 * cAngle + x1 * sAngle;
                            dst[x, y] = src.GetPixelBicubic(x0, y0);
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer Format");
            }

            return dst;
        }
    }
}
