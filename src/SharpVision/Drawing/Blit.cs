using System.Drawing;
using System;
using System.Threading.Tasks;

namespace SharpVision.Drawing {
    /// <summary>
    /// Public class offering simple ImageBuffer manipulation capabilities
    /// </summary>
    public static class Blit {
        // Ensure that the source Rectangle and Destination offset are
        // within proper bounds : X >= 0, Y >= 0, X <= dst.Width, Y <= dst.Height
        private static void ClipSrcRectAndDstOffset(ImageBuffer src, ImageBuffer dst, ref Point dstOffset, ref Rectangle srcRect) {
            // X out of bounds
            if (dstOffset.X < 0) {
                // A negative offset means the source would start left of dst, so the hidden
                // columns are skipped by moving the source start right by the same amount. For
                // example, offset X = -5 with srcRect X=0, Width=20 becomes srcRect X=5, Width=15
                // at offset X=0.
                srcRect.X -= dstOffset.X;
                srcRect.Width += dstOffset.X;
                dstOffset.X = 0;
            }
            // Y out of bounds
            if (dstOffset.Y < 0) {
                // This is the same adjustment done vertically: the rows above dst are dropped from
                // the top of srcRect.
                srcRect.Y -= dstOffset.Y;
                srcRect.Height += dstOffset.Y;
                dstOffset.Y = 0;
            }
            // Width out of bounds
            if (dstOffset.X + srcRect.Width - dst.Width > 0) {
               // The left-edge clip above must run first, so that this check sees the final offset
               // and width. For example, with dst.Width=100, offset X=90 and Width=15, the area
               // overshoots by 5 and is cut to Width=10.
               srcRect.Width -= dstOffset.X + srcRect.Width - dst.Width;
            }
            // Height out of bounds
            if (dstOffset.Y + srcRect.Height - dst.Height > 0) {
                // Width and Height may end up zero or negative when the area lies wholly outside
                // dst. Every caller tests for that before looping.
                srcRect.Height -= dstOffset.Y + srcRect.Height - dst.Height;
            }
        }

        #region Copy

        /// <summary>
        /// Copy content of srcRect in src to subrectangle in dst pointed by dstOffset
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="dstOffset">copy location</param>
        /// <param name="srcRect">source area</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Copy(ImageBuffer src, ImageBuffer dst, Point dstOffset, Rectangle srcRect) {
            Helper.CheckFormat(src, dst);
            // Point and Rectangle are structs passed by value, so clipping rewrites only this
            // method's copies. The caller's offset and rectangle stay unchanged.
            ClipSrcRectAndDstOffset(src, dst, ref dstOffset, ref srcRect);

            // Nothing overlaps dst here. Returning early also skips the format switch, so an
            // unsupported format only throws when some area is left to process.
            if (srcRect.Width <= 0 || srcRect.Height <= 0) {
                return dst;
            }

            switch (src.Format) {
                case BufferFormat.FormatColor:
                    // Rows are split across workers. Each y writes only its own dst row, so no two
                    // iterations write the same dst values.
                    src.ParallelFor(0, srcRect.Height, y => {
                        for (int x = 0; x < srcRect.Width; x++) {
                            // A color pixel is three consecutive values, and rows are addressed
                            // through Stride. Source and destination each use their own Stride, so
                            // the two images may have different widths.
                            int srcOff = (y + srcRect.Y) * src.Stride + 3 * (x + srcRect.X);
                            int dstOff = (y + dstOffset.Y) * dst.Stride + 3 * (x + dstOffset.X);
                            dst[dstOff] = src[srcOff];
                            dst[dstOff + 1] = src[srcOff + 1];
                            dst[dstOff + 2] = src[srcOff + 2];
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    src.ParallelFor(0, srcRect.Height, y => {
                        for (int x = 0; x < srcRect.Width; x++) {
                            // Grayscale rows are addressed by Width rather than Stride, with one
                            // value per pixel and no row padding.
                            int srcOff = (y + srcRect.Y) * src.Width + (x + srcRect.X);
                            int dstOff = (y + dstOffset.Y) * dst.Width + (x + dstOffset.X);
                            dst[dstOff] = src[srcOff];
                        }
                    });
                    break;

                default:
                    // This is reached only for formats other than color and grayscale.
                    throw new SharpVisionException("Unsupported ImageBuffer format");
            }
            return dst;
        }

        /// <summary>
        /// Copy content of src image to subrectangle in dst pointed by dstOffset
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="dstOffset">copy location</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Copy(ImageBuffer src, ImageBuffer dst, Point dstOffset) {
            // The whole source is used as the area, and clipping still trims it to dst bounds.
            return Copy(src, dst, dstOffset, new Rectangle(0, 0, src.Width, src.Height));
        }

        /// <summary>
        /// Copy content of src image to dst image
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Copy(ImageBuffer src, ImageBuffer dst) {
            Helper.CheckFormat(src, dst);

            // Buffer.BlockCopy counts bytes, not elements, so the value count is multiplied by 8,
            // the size of one element. For example, a 100x100 color image holds 30000 values,
            // which is 240000 bytes.
            int nbBytes = src.NbValues * 8;
            // Small images are copied in a single call, and splitting starts only once the image
            // passes the configured size.
            if (src.NbValues > DefaultConfig.MinImageSizeForParallelLoop) {
                int nbTasks = DefaultConfig.MinParallelLoopSize;
                // Integer division leaves a remainder, which the last task picks up. For example,
                // 240000 bytes over 7 tasks gives blocks of 34285, and the last task copies from
                // 205710 to 240000, which is 34290 bytes.
                int blockSize = nbBytes / nbTasks;

                Parallel.For(0, nbTasks, i => {
                    int from = i * blockSize;
                    int to = i == nbTasks - 1 ? nbBytes : (i + 1) * blockSize;
                    // The same byte range is used in both buffers. The copy is flat and ignores
                    // Stride and offsets, so dst must hold at least as many values laid out like
                    // src. Chunk edges need not fall on element boundaries, because the ranges are
                    // contiguous and never overlap.
                    Buffer.BlockCopy(src.Buffer, from, dst.Buffer, from, to - from);
                });
            }
            else {
                Buffer.BlockCopy(src.Buffer, 0, dst.Buffer, 0, nbBytes);
            }

            return dst;
        }
        #endregion

        #region Add
            
        /// <summary>
        /// Add content of srcRect in src to subrectangle in dst pointed by dstOffset
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="dstOffset">add location</param>
        /// <param name="srcRect">source area</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Add(ImageBuffer src, ImageBuffer dst, Point dstOffset, Rectangle srcRect) {
            Helper.CheckFormat(src, dst);
            ClipSrcRectAndDstOffset(src, dst, ref dstOffset, ref srcRect);

            // An empty area returns before the format switch, just as in Copy.
            if (srcRect.Width <= 0 || srcRect.Height <= 0) {
                return dst;
            }

            switch (src.Format) {
                case BufferFormat.FormatColor:
                    src.ParallelFor(0, srcRect.Height, y => {
                        for (int x = 0; x < srcRect.Width; x++) {
                            int srcOff = (y + srcRect.Y) * src.Stride + 3 * (x + srcRect.X);
                            int dstOff = (y + dstOffset.Y) * dst.Stride + 3 * (x + dstOffset.X);
                            // The sum is stored as-is, with no clamping to any range.
                            dst[dstOff] += src[srcOff];
                            dst[dstOff + 1] += src[srcOff + 1];
                            dst[dstOff + 2] += src[srcOff + 2];
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    src.ParallelFor(0, srcRect.Height, y => {
                        for (int x = 0; x < srcRect.Width; x++) {
                            int srcOff = (y + srcRect.Y) * src.Width + (x + srcRect.X);
                            int dstOff = (y + dstOffset.Y) * dst.Width + (x + dstOffset.X);
                            dst[dstOff] += src[srcOff];
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format");
            }
            return dst;
        }
        /// <summary>
        /// Add content of src image to subrectangle in dst pointed by dstOffset
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="dstOffset">add location</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Add(ImageBuffer src, ImageBuffer dst, Point dstOffset) {
            // The whole source is used as the area and clipped to dst bounds by the full overload.
            return Add(src, dst, dstOffset, new Rectangle(0, 0, src.Width, src.Height));
        }
        /// <summary>
        /// Add content of src image to dst image
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Add(ImageBuffer src, ImageBuffer dst) {
            // One offset indexes both buffers, so dst is read with src's Stride and Width and must
            // share src's layout.
            Helper.CheckFormat(src, dst);

            switch (src.Format) {
                case BufferFormat.FormatColor:
                    // No clipping or offset applies here; every src row is added at the same
                    // position in dst.
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            int off = y * src.Stride + 3 * x;
                            dst[off] += src[off];
                            dst[off + 1] += src[off + 1];
                            dst[off + 2] += src[off + 2];
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            int off = y * src.Width + x;
                            dst[off] += src[off];
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format");
            }
            return dst;
        }
        #endregion

        #region Subtract
        /// <summary>
        /// Subtract content of srcRect in src from dst at dstOffset
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="dstOffset">subtract location</param>
        /// <param name="srcRect">source area</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Sub(ImageBuffer src, ImageBuffer dst, Point dstOffset, Rectangle srcRect) {
            Helper.CheckFormat(src, dst);
            ClipSrcRectAndDstOffset(src, dst, ref dstOffset, ref srcRect);

            if (srcRect.Width <= 0 || srcRect.Height <= 0)
            {
                return dst;
            }

            switch (src.Format) {
                case BufferFormat.FormatColor:
                    src.ParallelFor(0, srcRect.Height, y => {
                        for (int x = 0; x < srcRect.Width; x++) {
                            int srcOff = (y + srcRect.Y) * src.Stride + 3 * (x + srcRect.X);
                            int dstOff = (y + dstOffset.Y) * dst.Stride + 3 * (x + dstOffset.X);
                            // The difference is stored as-is, with no clamping, so results can
                            // fall below zero.
                            dst[dstOff] -= src[srcOff];
                            dst[dstOff + 1] -= src[srcOff + 1];
                            dst[dstOff + 2] -= src[srcOff + 2];
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    src.ParallelFor(0, srcRect.Height, y => {
                        for (int x = 0; x < srcRect.Width; x++) {
                            int srcOff = (y + srcRect.Y) * src.Width + (x + srcRect.X);
                            int dstOff = (y + dstOffset.Y) * dst.Width + (x + dstOffset.X);
                            dst[dstOff] -= src[srcOff];
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format");
            }

            return dst;
        }
        /// <summary>
        /// Subtract content of src image from subrectangle in dst pointed by dstOffset
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="dstOffset">subtract location</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Sub(ImageBuffer src, ImageBuffer dst, Point dstOffset) {
            // The whole source is used as the area and clipped to dst bounds by the full overload.
            return Sub(src, dst, dstOffset, new Rectangle(0, 0, src.Width, src.Height));
        }
        /// <summary>
        /// Subtract content of src image from dst image
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Sub(ImageBuffer src, ImageBuffer dst) {
            // One offset indexes both buffers, so dst must share src's layout.
            Helper.CheckFormat(src, dst);

            switch (src.Format) {
                case BufferFormat.FormatColor:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            int off = y * src.Stride + 3 * x;
                            dst[off] -= src[off];
                            dst[off + 1] -= src[off + 1];
                            dst[off + 2] -= src[off + 2];
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            int off = y * src.Width + x;
                            dst[off] -= src[off];
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format");
            }
            return dst;
        }
        #endregion

        #region Blend
        /// <summary>
        /// Blend content of srcRect in src with subrectangle in dst pointed by dstOffset
        /// Blending solution : newdst = (1-srcCoef)*dst + srcCoef*src
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="srcCoef">blending coefficent</param>
        /// <param name="dstOffset">blend location</param>
        /// <param name="srcRect">source area</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Blend(ImageBuffer src, ImageBuffer dst, double srcCoef, Point dstOffset, Rectangle srcRect) {
            Helper.CheckFormat(src, dst);
            ClipSrcRectAndDstOffset(src, dst, ref dstOffset, ref srcRect);

            // An empty area skips the switch entirely, so an unsupported format is not reported in
            // that case.
            if (srcRect.Width > 0 && srcRect.Height > 0)
            {
                // The coefficient is computed once for the whole area. For example, with srcCoef
                // 0.25, dst 100 and src 200 give 0.75*100 + 0.25*200 = 125. A srcCoef of 0 leaves
                // dst unchanged and 1 copies src. Values outside 0..1 are not rejected and
                // extrapolate.
                double dstCoef = 1 - srcCoef;
                switch (src.Format)
                {
                    case BufferFormat.FormatColor:
                        src.ParallelFor(0, srcRect.Height, y => {
                            for (int x = 0; x < srcRect.Width; x++) {
                                int srcOff = (y + srcRect.Y) * src.Stride + 3 * (x + srcRect.X);
                                int dstOff = (y + dstOffset.Y) * dst.Stride + 3 * (x + dstOffset.X);
                                dst[dstOff] = dstCoef * dst[dstOff] + srcCoef * src[srcOff];
                                dst[dstOff + 1] = dstCoef * dst[dstOff + 1] + srcCoef * src[srcOff + 1];
                                dst[dstOff + 2] = dstCoef * dst[dstOff + 2] + srcCoef * src[srcOff + 2];
                            }
                        });
                        break;

                    case BufferFormat.FormatGrayScale:
                        src.ParallelFor(0, srcRect.Height, y => {
                            for (int x = 0; x < srcRect.Width; x++) {
                                int srcOff = (y + srcRect.Y) * src.Width + (x + srcRect.X);
                                int dstOff = (y + dstOffset.Y) * dst.Width + (x + dstOffset.X);
                                dst[dstOff] = dstCoef * dst[dstOff] + srcCoef * src[srcOff];
                            }
                        });
                        break;

                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer format");
                }
            }
            return dst;
        }
        /// <summary>
        /// Blend content of src with subrectangle in dst pointed by dstOffset
        /// Blending solution : newdst = (1-srcCoef)*dst + srcCoef*src
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="srcCoef">blending coefficent</param>
        /// <param name="dstOffset">blend location</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Blend(ImageBuffer src, ImageBuffer dst, double srcCoef, Point dstOffset) {
            return Blend(src, dst, srcCoef, dstOffset, new Rectangle(0, 0, src.Width, src.Height));
        }
        /// <summary>
        /// Blend content of src with dst
        /// Blending solution : newdst = (1-srcCoef)*dst + srcCoef*src
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="srcCoef">blending coefficent</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Blend(ImageBuffer src, ImageBuffer dst, double srcCoef) {
            Helper.CheckFormat(src, dst);
            // This uses the same weighting as the clipped overload, but one offset serves both
            // buffers, so dst must share src's layout.
            double dstCoef = 1 - srcCoef;
            switch (src.Format)
            {
                case BufferFormat.FormatColor:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            int off = y * src.Stride + 3 * x;
                            dst[off] = dstCoef * dst[off] + srcCoef * src[off];
                            dst[off + 1] = dstCoef * dst[off + 1] + srcCoef * src[off + 1];
                            dst[off + 2] = dstCoef * dst[off + 2] + srcCoef * src[off + 2];
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            int off = y * src.Width + x;
                            dst[off] = dstCoef * dst[off] + srcCoef * src[off];
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format");
            }
            return dst;
        }
        /// <summary>
        /// Blend content of srcRect in src with subrectangle in dst pointed by dstOffset
        /// Blending solution : newdst = (1-srcCoef)*dst + srcCoef*src
        /// Each pixels of src are associated to a blending coefficient stored in srcCoef
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="srcCoefs">blending coefficients (Grayscale ImageBuffer)</param>
        /// <param name="dstOffset">blend location</param>
        /// <param name="srcRect">source area</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Blend(ImageBuffer src, ImageBuffer dst, ImageBuffer srcCoefs, Point dstOffset, Rectangle srcRect) {
            // The coefficient map is indexed in source coordinates, so it must match src's size,
            // not dst's.
            Helper.CheckSize(src, srcCoefs);
            Helper.CheckFormat(src, dst);
            ClipSrcRectAndDstOffset(src, dst, ref dstOffset, ref srcRect);

            if (srcRect.Width > 0 && srcRect.Height > 0)
            {
                switch (src.Format)
                {
                    case BufferFormat.FormatColor:
                        src.ParallelFor(0, srcRect.Height, y => {
                            for (int x = 0; x < srcRect.Width; x++) {
                                // There is one coefficient per pixel, shared by all three
                                // channels. It is read at the source position using grayscale
                                // addressing, row*Width+x.
                                int coefOff = (y + srcRect.Y) * src.Width + (x + srcRect.X);
                                int srcOff = (y + srcRect.Y) * src.Stride + 3 * (x + srcRect.X);
                                int dstOff = (y + dstOffset.Y) * dst.Stride + 3 * (x + dstOffset.X);
                                // A coefficient of 0 keeps dst and 1 takes src. Values outside
                                // 0..1 are used as-is.
                                dst[dstOff] = (1 - srcCoefs[coefOff]) * dst[dstOff] + srcCoefs[coefOff] * src[srcOff];
                                dst[dstOff + 1] = (1 - srcCoefs[coefOff]) * dst[dstOff + 1] + srcCoefs[coefOff] * src[srcOff + 1];
                                dst[dstOff + 2] = (1 - srcCoefs[coefOff]) * dst[dstOff + 2] + srcCoefs[coefOff] * src[srcOff + 2];
                            }
                        });
                        break;

                    case BufferFormat.FormatGrayScale:
                        src.ParallelFor(0, srcRect.Height, y => {
                            for (int x = 0; x < srcRect.Width; x++) {
                                int coefOff = (y + srcRect.Y) * src.Width + (x + srcRect.X);
                                int dstOff = (y + dstOffset.Y) * dst.Width + (x + dstOffset.X);
                                // src is indexed with coefOff here. For grayscale, the source
                                // offset has the same row*Width+x form, so the two are the same
                                // value.
                                dst[dstOff] = (1 - srcCoefs[coefOff]) * dst[dstOff] + srcCoefs[coefOff] * src[coefOff];
                            }
                        });
                        break;

                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer format");
                }
            }
            return dst;
        }
        /// <summary>
        /// Blend content of src with subrectangle in dst pointed by dstOffset
        /// Blending solution : newdst = (1-srcCoef)*dst + srcCoef*src
        /// Each pixels of src are associated to a blending coefficient stored in srcCoef
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="srcCoefs">blending coefficients (Grayscale ImageBuffer)</param>
        /// <param name="dstOffset">blend location</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Blend(ImageBuffer src, ImageBuffer dst, ImageBuffer srcCoefs, Point dstOffset) {
            return Blend(src, dst, srcCoefs, dstOffset, new Rectangle(0, 0, src.Width, src.Height));
        }
        /// <summary>
        /// Blend content of src with dst
        /// Blending solution : newdst = (1-srcCoef)*dst + srcCoef*src
        /// Each pixels of src are associated to a blending coefficient stored in srcCoef
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="srcCoefs">blending coefficients (Grayscale ImageBuffer)</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Blend(ImageBuffer src, ImageBuffer dst, ImageBuffer srcCoefs) {
            // The coefficient map is indexed like a grayscale image of src's size, and dst is
            // indexed with src's layout.
            Helper.CheckFormat(src, dst);

            switch (src.Format)
            {
                case BufferFormat.FormatColor:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            // Each color pixel reads its single coefficient at y*Width+x, while
                            // its channels are read at y*Stride+3*x.
                            int coefOff = y * src.Width + x;
                            int off = y * src.Stride + 3 * x;
                            dst[off] = (1 - srcCoefs[coefOff]) * dst[off] + srcCoefs[coefOff] * src[off];
                            dst[off + 1] = (1 - srcCoefs[coefOff]) * dst[off + 1] + srcCoefs[coefOff] * src[off + 1];
                            dst[off + 2] = (1 - srcCoefs[coefOff]) * dst[off + 2] + srcCoefs[coefOff] * src[off + 2];
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++)
                        {
                            int off = y * src.Width + x;
                            // In grayscale, one offset addresses the coefficient map, src and dst
                            // alike.
                            dst[off] = (1 - srcCoefs[off]) * dst[off] + srcCoefs[off] * src[off];
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format");
            }
            return dst;
        }
        #endregion

        #region Min-Max
        /// <summary>
        /// For each pixel in subrectangle of src defined by srcRect and the same position in 
        /// dst, set dst pixel with the value of the largest pixel between src and dst.
        /// The pixel at src dst position is pointed by dstOffset.
        /// Use the sum of channels to determine which pixel is the largest
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="dstOffset">max location</param>
        /// <param name="srcRect">source area</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Max(ImageBuffer src, ImageBuffer dst, Point dstOffset, Rectangle srcRect) {
            Helper.CheckFormat(src, dst);
            ClipSrcRectAndDstOffset(src, dst, ref dstOffset, ref srcRect);

            if (srcRect.Width > 0 && srcRect.Height > 0)
            {
                switch (src.Format)
                {
                    case BufferFormat.FormatColor:
                        src.ParallelFor(0, srcRect.Height, y => {
                            for (int x = 0; x < srcRect.Width; x++) {
                                int srcOff = (y + srcRect.Y) * src.Stride + 3 * (x + srcRect.X);
                                int dstOff = (y + dstOffset.Y) * dst.Stride + 3 * (x + dstOffset.X);
                                // The pixel with the larger channel sum wins as a whole, and
                                // channels are never mixed. For example, src (10,0,0) sums to 10
                                // and dst (3,3,3) sums to 9, so src replaces dst even though two
                                // dst channels are larger.
                                double srcNorm = src[srcOff] + src[srcOff + 1] + src[srcOff + 2];
                                double dstNorm = dst[dstOff] + dst[dstOff + 1] + dst[dstOff + 2];
                                // The comparison is strict, so on equal sums dst is kept.
                                if (srcNorm > dstNorm) {
                                    dst[dstOff] = src[srcOff];
                                    dst[dstOff + 1] = src[srcOff + 1];
                                    dst[dstOff + 2] = src[srcOff + 2];
                                }
                            }
                        });
                        break;

                    case BufferFormat.FormatGrayScale:
                        src.ParallelFor(0, srcRect.Height, y => {
                            for (int x = 0; x < srcRect.Width; x++) {
                                int srcOff = (y + srcRect.Y) * src.Width + (x + srcRect.X);
                                int dstOff = (y + dstOffset.Y) * dst.Width + (x + dstOffset.X);
                                // For grayscale the value itself is compared, and ties keep dst.
                                if (src[srcOff] > dst[dstOff]) {
                                    dst[dstOff] = src[srcOff];
                                }
                            }
                        });
                        break;

                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer format");
                }
            }
            return dst;
        }
        /// <summary>
        /// For each pixel in subrectangle of src and the same position in 
        /// dst, set dst pixel with the value of the largest pixel between src and dst.
        /// Use the sum of channels to determine which pixel is the largest
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="dstOffset">max location</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Max(ImageBuffer src, ImageBuffer dst, Point dstOffset) {
            // The whole source is used as the area and clipped to dst bounds.
            return Max(src, dst, dstOffset, new Rectangle(0, 0, src.Width, src.Height));
        }
        /// <summary>
        /// For each pixel in subrectangle of src and the same position in 
        /// dst, set dst pixel with the value of the largest pixel between src and dst.
        /// use the sum of channels to determine which pixel is the largest
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Max(ImageBuffer src, ImageBuffer dst) {
            // One offset indexes both buffers, so dst must share src's layout.
            Helper.CheckFormat(src, dst);

            switch (src.Format) {
                case BufferFormat.FormatColor:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            int off = y * src.Stride + 3 * x;
                            // The whole pixel is compared by channel sum, as in the clipped
                            // overload.
                            double srcNorm = src[off] + src[off + 1] + src[off + 2];
                            double dstNorm = dst[off] + dst[off + 1] + dst[off + 2];
                            if (srcNorm > dstNorm) {
                                dst[off] = src[off];
                                dst[off + 1] = src[off + 1];
                                dst[off + 2] = src[off + 2];
                            }
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            int off = y * src.Width + x;
                            if (src[off] > dst[off]) {
                                dst[off] = src[off];
                            }
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format");
            }
            return dst;
        }

        /// <summary>
        /// For each pixel in subrectangle of src defined by srcRect and the same position in 
        /// dst, set dst pixel with the value of the smallest pixel between src and dst.
        /// The pixel at src dst position is pointed by dstOffset.
        /// Use the sum of channels to determine which pixel is the smallest
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="dstOffset">min location</param>
        /// <param name="srcRect">source area</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Min(ImageBuffer src, ImageBuffer dst, Point dstOffset, Rectangle srcRect) {
            Helper.CheckFormat(src, dst);
            ClipSrcRectAndDstOffset(src, dst, ref dstOffset, ref srcRect);

            if (srcRect.Width > 0 && srcRect.Height > 0) {
                switch (src.Format) {
                    case BufferFormat.FormatColor:
                        src.ParallelFor(0, srcRect.Height, y => {
                            for (int x = 0; x < srcRect.Width; x++) {
                                int srcOff = (y + srcRect.Y) * src.Stride + 3 * (x + srcRect.X);
                                int dstOff = (y + dstOffset.Y) * dst.Stride + 3 * (x + dstOffset.X);
                                // This mirrors Max: the smaller channel sum wins the whole pixel.
                                // For example, src (0,0,9) beats dst (3,3,4) because 9 < 10.
                                double srcNorm = src[srcOff] + src[srcOff + 1] + src[srcOff + 2];
                                double dstNorm = dst[dstOff] + dst[dstOff + 1] + dst[dstOff + 2];
                                // The comparison is strict, so on equal sums dst is kept.
                                if (srcNorm < dstNorm) {
                                    dst[dstOff] = src[srcOff];
                                    dst[dstOff + 1] = src[srcOff + 1];
                                    dst[dstOff + 2] = src[srcOff + 2];
                                }
                            }
                        });
                        break;

                    case BufferFormat.FormatGrayScale:
                        src.ParallelFor(0, srcRect.Height, y => {
                            for (int x = 0; x < srcRect.Width; x++) {
                                int srcOff = (y + srcRect.Y) * src.Width + (x + srcRect.X);
                                int dstOff = (y + dstOffset.Y) * dst.Width + (x + dstOffset.X);
                                // For grayscale the value itself is compared, and ties keep dst.
                                if (src[srcOff] < dst[dstOff]) {
                                    dst[dstOff] = src[srcOff];
                                }
                            }
                        });
                        break;

                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer format");
                }
            }
            return dst;
        }
        /// <summary>
        /// For each pixel in subrectangle of src and the same position in 
        /// dst, set dst pixel with the value of the smallest pixel between src and dst.
        /// Use the sum of channels to determine which pixel is the smallest
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <param name="dstOffset">min location</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Min(ImageBuffer src, ImageBuffer dst, Point dstOffset) {
            // The whole source is used as the area and clipped to dst bounds.
            return Min(src, dst, dstOffset, new Rectangle(0, 0, src.Width, src.Height));
        }
        /// <summary>
        /// For each pixel in subrectangle of src and the same position in 
        /// dst, set dst pixel with the value of the smallest pixel between src and dst.
        /// use the sum of channels to determine which pixel is the smallest
        /// </summary>
        /// <param name="src">source image</param>
        /// <param name="dst">destination image</param>
        /// <returns>destination image</returns>
        public static ImageBuffer Min(ImageBuffer src, ImageBuffer dst) {
            // One offset indexes both buffers, so dst must share src's layout.
            Helper.CheckFormat(src, dst);

            switch (src.Format) {
                case BufferFormat.FormatColor:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            int off = y * src.Stride + 3 * x;
                            // The whole pixel is compared by channel sum, and ties keep dst.
                            double srcNorm = src[off] + src[off + 1] + src[off + 2];
                            double dstNorm = dst[off] + dst[off + 1] + dst[off + 2];
                            if (srcNorm < dstNorm) {
                                dst[off] = src[off];
                                dst[off + 1] = src[off + 1];
                                dst[off + 2] = src[off + 2];
                            }
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    src.ForEachLine(y => {
                        for (int x = 0; x < src.Width; x++) {
                            int off = y * src.Width + x;
                            if (src[off] < dst[off]) {
                                dst[off] = src[off];
                            }
                        }
                    });
                    break;

                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format");
            }
            return dst;
        }
        #endregion
    }
}
