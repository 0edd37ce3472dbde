/*
 * Filters images by sliding a kernel window over a border-padded copy of the source and writing
 * weighted sums into the destination. The padded copy is made before any write, so the in-place
 * overloads, which pass one image as both source and destination, still read original pixels only.
 * The destination may be smaller than the source by an integer factor; each output pixel then
 * starts its window xStep or yStep source pixels after its neighbour's. Separable kernels run as a
 * vertical then a horizontal pass for each output row, or as a single pass when one kernel axis
 * has length 1. Overloads without a border mode use DefaultConfig.BorderMode.
 */
namespace SharpVision.Filters {
    /// <summary>
    /// Convolve filters 
    /// </summary>
    public static class Convolve {
        /// <summary>
        /// Filtering with a separable kernel.
        /// </summary>
        /// <param name="src">The source image.</param>
        /// <param name="dst">The destination image.</param>
        /// <param name="kernel">The kernel to be filtered with.</param>
        /// <returns>The destination image.</returns>
        public static ImageBuffer WithSeparableKernel(ImageBuffer src, ImageBuffer dst, SeparableKernel kernel) {
            return Convolve.WithSeparableKernel(src, dst, kernel, DefaultConfig.BorderMode);
        }

        /// <summary>
        /// Filtering with a separable kernel.
        /// </summary>
        /// <param name="src">The source image.</param>
        /// <param name="dst">The destination image.</param>
        /// <param name="kernel">The kernel to be filtered with.</param>
        /// <param name="borderMode">Border extraplolation type, one of: IMPL_BORDER_...</param>
        /// <returns>The destination image.</returns>
        public static ImageBuffer WithSeparableKernel(ImageBuffer src, ImageBuffer dst, SeparableKernel kernel,
                                                      BorderMode borderMode) {
            // A kernel one row tall needs only the horizontal pass, and one column wide only the
            // vertical pass. These cases skip the two-pass path and its per-row buffers. A 1x1
            // kernel takes the first branch.
            if (kernel.Height == 1) {
                return Convolve.WithSeparableKernelX(src, dst, kernel, borderMode);
            }
            if (kernel.Width == 1) {
                return Convolve.WithSeparableKernelY(src, dst, kernel, borderMode);
            }

            int kWidth = kernel.Width;
            int kHeight = kernel.Height;

            // The padding splits kWidth - 1 columns and kHeight - 1 rows around the image, with
            // the extra one going to the second amount for even sizes. kWidth 5 gives 2 and 2;
            // kWidth 4 gives 1 and 2. With this padding, output column x reads temp columns
            // x*xStep through x*xStep + kWidth - 1.
            int k_width2 = (kWidth - 1) / 2;
            int k_width2b = kWidth - 1 - k_width2;

            int k_height2 = (kHeight - 1) / 2;
            int k_height2b = kHeight - 1 - k_height2;

            double[] xKernel = kernel.XKernel;
            double[] yKernel = kernel.YKernel;

            Helper.CheckSizeIntegerMultipleAndFormat(src, dst);

            // Integer division gives the sampling step. Example: a 640x480 source into a 320x240
            // destination gives steps of 2, so output pixel (x, y) filters the window whose
            // top-left is temp (2x, 2y). A same-size destination gives steps of 1.
            int xStep = src.Width / dst.Width;
            int yStep = src.Height / dst.Height;

            ImageBuffer temp = src.CreateCopyWithBorder(k_width2, k_width2b, k_height2, k_height2b, borderMode);

            switch (src.Format) {
                case BufferFormat.FormatColor:
                    // For each output row, the vertical kernel is first applied down every temp
                    // column, border columns included because the horizontal pass reads them. This
                    // yields one value per column and channel, and the horizontal kernel then runs
                    // along those values using the x step. The arrays are allocated inside the
                    // per-line delegate, so no buffer is shared between rows.
                    dst.ForEachLine(delegate(int y) {
                        int yOffset = y * yStep;
                        double[] rArr = new double[temp.Width];
                        double[] gArr = new double[temp.Width];
                        double[] bArr = new double[temp.Width];

                        for (int x = 0; x < temp.Width; x++) {
                            double rAcc = 0;
                            double gAcc = 0;
                            double bAcc = 0;

                            // Covers temp rows yOffset through yOffset + kHeight - 1, weighted by
                            // yKernel.
                            for (int i = 0; i < kHeight; i++) {
                                double yWeight = yKernel[i];
                                rAcc += temp[x, yOffset + i, Channel.C0] * yWeight;
                                gAcc += temp[x, yOffset + i, Channel.C1] * yWeight;
                                bAcc += temp[x, yOffset + i, Channel.C2] * yWeight;
                            }

                            rArr[x] = rAcc;
                            gArr[x] = gAcc;
                            bArr[x] = bAcc;
                        }

                        int xOffset = 0;

                        for (int x = 0; x < dst.Width; x++) {
                            var rAcc = 0.0;
                            var gAcc = 0.0;
                            var bAcc = 0.0;

                            // Example: with xKernel (0.25, 0.5, 0.25) and column values 10, 20, 30
                            // starting at xOffset, the output is 2.5 + 10 + 7.5 = 20.
                            for (int i = 0; i < kWidth; i++) {
                                double xWeight = xKernel[i];
                                rAcc += rArr[xOffset + i] * xWeight;
                                gAcc += gArr[xOffset + i] * xWeight;
                                bAcc += bArr[xOffset + i] * xWeight;
                            }

                            dst[x, y, Channel.C0] = rAcc;
                            dst[x, y, Channel.C1] = gAcc;
                            dst[x, y, Channel.C2] = bAcc;

                            xOffset += xStep;
                        }
                    });
                    break;
                case BufferFormat.FormatGrayScale:
                    // Grayscale runs the same two passes with one channel, read and written
                    // through the two-index indexer.
                    dst.ForEachLine(delegate(int y) {
                        int yOffset = y * yStep;
                        double[] arr = new double[temp.Width];

                        for (int x = 0; x < temp.Width; x++) {
                            double acc = 0.0;
                            for (int i = 0; i < kHeight; i++) {
                                acc += temp[x, yOffset + i] * yKernel[i];
                            }
                            arr[x] = acc;
                        }

                        int xOffset = 0;

                        for (int x = 0; x < dst.Width; x++) {
                            var acc = 0.0;
                            for (int i = 0; i < kWidth; i++) {
                                acc += arr[xOffset + i] * xKernel[i];
                            }

                            dst[x, y] = acc;

                            xOffset += xStep;
                        }
                    });
                    break;
                // Any other format throws after the padded copy is made but before dst is written.
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer Format");
            }

            return dst;
        }

        /// <summary>
        /// In-place filtering with a separable kernel.
        /// </summary>
        /// <param name="image">The image that will be filtered.</param>
        /// <param name="kernel">The kernel to be filtered with.</param>
        /// <returns>The destination image.</returns>
        public static ImageBuffer WithSeparableKernel(ImageBuffer image, SeparableKernel kernel) {
            return Convolve.WithSeparableKernel(image, image, kernel);
        }

        /// <summary>
        /// In-place filtering with a separable kernel.
        /// </summary>
        /// <param name="image">The image that will be filtered.</param>
        /// <param name="kernel">The kernel to be filtered with.</param>
        /// <param name="borderMode">Border extraplolation type, one of: IMPL_BORDER_...</param>
        /// <returns>The destination image.</returns>
        public static ImageBuffer WithSeparableKernel(ImageBuffer image, SeparableKernel kernel, BorderMode borderMode) {
            return Convolve.WithSeparableKernel(image, image, kernel, borderMode);
        }

        /// <summary>
        /// Filtering with a kernel.
        /// </summary>
        /// <param name="src">The source image.</param>
        /// <param name="dst">The destination image.</param>
        /// <param name="kernel">The kernel to be filtered with.</param>
        /// <returns>The destination image.</returns>
        public static ImageBuffer WithKernel(ImageBuffer src, ImageBuffer dst, Kernel kernel) {
            return Convolve.WithKernel(src, dst, kernel, DefaultConfig.BorderMode);
        }

        /// <summary>
        /// Filtering with a kernel.
        /// </summary>
        /// <param name="src">The source image.</param>
        /// <param name="dst">The destination image.</param>
        /// <param name="kernel">The kernel to be filtered with.</param>
        /// <param name="borderMode">Border extraplolation type, one of: IMPL_BORDER_...</param>
        /// <returns>The destination image.</returns>
        public static ImageBuffer WithKernel(ImageBuffer src, ImageBuffer dst, Kernel kernel, BorderMode borderMode) {
            int kWidth = kernel.Width;
            int kHeight = kernel.Height;

            int width2 = (kWidth - 1) / 2;
            int width2b = kWidth - 1 - width2;
            int height2 = (kHeight - 1) / 2;
            int height2b = kHeight - 1 - height2;

            // The padded copy is taken before the size check, so a mismatched destination throws
            // only after this copy.
            ImageBuffer temp = src.CreateCopyWithBorder(width2, width2b, height2, height2b, borderMode);

            Helper.CheckSizeIntegerMultipleAndFormat(src, dst);

            int xStep = src.Width / dst.Width;
            int yStep = src.Height / dst.Height;

            switch (src.Format) {
                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine(delegate(int y) {
                        int yOffset = y * yStep;
                        int xOffset = 0;

                        for (int x = 0; x < dst.Width; x++) {
                            double acc = 0.0;
                            int wy = 0;

                            // wy and wx advance with yy and xx, so kernel[0, 0] weights the
                            // window's top-left sample and kernel[kWidth - 1, kHeight - 1] its
                            // bottom-right. The kernel is indexed [column, row] and applied in
                            // window order without flipping.
                            for (int yy = yOffset; yy < yOffset + kHeight; yy++) {
                                int wx = 0;

                                for (int xx = xOffset; xx < xOffset + kWidth; xx++) {
                                    acc += temp[xx, yy] * kernel[wx, wy];
                                    wx++;
                                }

                                wy++;
                            }

                            dst[x, y] = acc;
                            // xOffset moves by xStep per output column, while yOffset stays fixed
                            // for the whole row.
                            xOffset += xStep;
                        }
                    });
                    break;
                case BufferFormat.FormatColor:
                    // Colour pixels repeat the same window walk, with one accumulator per channel
                    // all sharing each kernel weight.
                    dst.ForEachLine(delegate(int y) {
                        int yOffset = y * yStep;

                        int xOffset = 0;

                        for (int x = 0; x < dst.Width; x++) {
                            double accR = 0.0;
                            double accG = 0.0;
                            double accB = 0.0;

                            int wy = 0;

                            for (int yy = yOffset; yy < yOffset + kHeight; yy++) {
                                int wx = 0;

                                for (int xx = xOffset; xx < xOffset + kWidth; xx++) {
                                    accR += temp[xx, yy, Channel.C0] * kernel[wx, wy];
                                    accG += temp[xx, yy, Channel.C1] * kernel[wx, wy];
                                    accB += temp[xx, yy, Channel.C2] * kernel[wx, wy];
                                    wx++;
                                }

                                wy++;
                            }

                            dst[x, y, Channel.C0] = accR;
                            dst[x, y, Channel.C1] = accG;
                            dst[x, y, Channel.C2] = accB;

                            xOffset += xStep;
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported image buffer format");
            }

            return dst;
        }

        /// <summary>
        /// In-place filtering with a kernel.
        /// </summary>
        /// <param name="image">The image that will be filtered.</param>
        /// <param name="kernel">The kernel to be filtered with.</param>
        /// <param name="borderMode">Border extraplolation type, one of: IMPL_BORDER_...</param>
        /// <returns>The destination image.</returns>
        public static ImageBuffer WithKernel(ImageBuffer image, Kernel kernel, BorderMode borderMode) {
            return Convolve.WithKernel(image, image, kernel, borderMode);
        }

        /// <summary>
        /// In-place filtering with a kernel.
        /// </summary>
        /// <param name="image">The image that will be filtered.</param>
        /// <param name="kernel">The kernel to be filtered with.</param>
        /// <returns>The destination image.</returns>
        public static ImageBuffer WithKernel(ImageBuffer image, Kernel kernel) {
            return Convolve.WithKernel(image, image, kernel, DefaultConfig.BorderMode);
        }

        /// <summary>
        /// Filtering with a one-dimensional kernel.
        /// </summary>
        /// <param name="src">The source image.</param>
        /// <param name="dst">The destination image.</param>
        /// <param name="kernel">The kernel to be filtered with.</param>
        /// <param name="borderMode">Border extraplolation type, one of: IMPL_BORDER_...</param>
        /// <returns>The destination image.</returns>
        public static ImageBuffer WithSeparableKernelX(ImageBuffer src, ImageBuffer dst, SeparableKernel kernel,
                                                       BorderMode borderMode) {
            // The vertical padding still comes from kernel.Height. When reached from
            // WithSeparableKernel the height is 1, so both vertical pads are 0 and temp row
            // yOffset is source row y*yStep.
            int kWidth = kernel.Width;
            int kHeight = kernel.Height;

            int k_width2 = (kWidth - 1) / 2;
            int k_width2b = kWidth - 1 - k_width2;

            int k_height2 = (kHeight - 1) / 2;
            int k_height2b = kHeight - 1 - k_height2;

            double[] xKernel = kernel.XKernel;

            Helper.CheckSizeIntegerMultipleAndFormat(src, dst);

            int xStep = src.Width / dst.Width;
            int yStep = src.Height / dst.Height;

            ImageBuffer temp = src.CreateCopyWithBorder(k_width2, k_width2b, k_height2, k_height2b, borderMode);

            // Each output pixel sums kWidth samples along a single temp row, starting at xOffset
            // and weighted by xKernel.
            switch (src.Format) {
                case BufferFormat.FormatColor:
                    dst.ForEachLine(delegate(int y) {
                        int yOffset = y * yStep;

                        double rAcc;
                        double gAcc;
                        double bAcc;

                        int xOffset = 0;

                        // The accumulators are declared once per row and reset to zero for each
                        // output column.
                        for (int x = 0; x < dst.Width; x++) {
                            rAcc = 0;
                            gAcc = 0;
                            bAcc = 0;

                            for (int i = 0; i < kWidth; i++) {
                                double weight = xKernel[i];
                                rAcc += temp[xOffset + i, yOffset, Channel.C0] * weight;
                                gAcc += temp[xOffset + i, yOffset, Channel.C1] * weight;
                                bAcc += temp[xOffset + i, yOffset, Channel.C2] * weight;
                            }

                            dst[x, y, Channel.C0] = rAcc;
                            dst[x, y, Channel.C1] = gAcc;
                            dst[x, y, Channel.C2] = bAcc;

                            xOffset += xStep;
                        }
                    });
                    break;
                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine(delegate(int y) {
                        int yOffset = y * yStep;

                        double acc;
                        int xOffset = 0;

                        for (int x = 0; x < dst.Width; x++) {
                            acc = 0;
                            for (int i = 0; i < kWidth; i++) {
                                acc += temp[xOffset + i, yOffset] * xKernel[i];
                            }
                            dst[x, y] = acc;

                            xOffset += xStep;
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer Format");
            }

            return dst;
        }

        /// <summary>
        /// Filtering with a one-dimensional kernel.
        /// </summary>
        /// <param name="src">The source image.</param>
        /// <param name="dst">The destination image.</param>
        /// <param name="kernel">The kernel to be filtered with.</param>
        /// <param name="borderMode">Border extraplolation type, one of: IMPL_BORDER_...</param>
        /// <returns>The destination image.</returns>
        public static ImageBuffer WithSeparableKernelY(ImageBuffer src, ImageBuffer dst, SeparableKernel kernel,
                                                       BorderMode borderMode) {
            // The horizontal padding still comes from kernel.Width. When reached from
            // WithSeparableKernel the width is 1, so both horizontal pads are 0 and temp column
            // xOffset is source column x*xStep.
            int kWidth = kernel.Width;
            int kHeight = kernel.Height;

            int k_width2 = (kWidth - 1) / 2;
            int k_width2b = kWidth - 1 - k_width2;

            int k_height2 = (kHeight - 1) / 2;
            int k_height2b = kHeight - 1 - k_height2;

            double[] yKernel = kernel.YKernel;

            Helper.CheckSizeIntegerMultipleAndFormat(src, dst);

            int xStep = src.Width / dst.Width;
            int yStep = src.Height / dst.Height;

            ImageBuffer temp = src.CreateCopyWithBorder(k_width2, k_width2b, k_height2, k_height2b, borderMode);

            switch (src.Format) {
                case BufferFormat.FormatColor:
                    dst.ForEachLine(delegate(int y) {
                        int yOffset = y * yStep;

                        double rAcc;
                        double gAcc;
                        double bAcc;
                        int xOffset = 0;

                        for (int x = 0; x < dst.Width; x++) {
                            rAcc = 0;
                            gAcc = 0;
                            bAcc = 0;

                            // Each output pixel sums kHeight samples down a single temp column,
                            // starting at yOffset and weighted by yKernel.
                            for (int i = 0; i < kHeight; i++) {
                                double weight = yKernel[i];
                                rAcc += temp[xOffset, yOffset + i, Channel.C0] * weight;
                                gAcc += temp[xOffset, yOffset + i, Channel.C1] * weight;
                                bAcc += temp[xOffset, yOffset + i, Channel.C2] * weight;
                            }

                            dst[x, y, Channel.C0] = rAcc;
                            dst[x, y, Channel.C1] = gAcc;
                            dst[x, y, Channel.C2] = bAcc;

                            xOffset += xStep;
                        }
                    });
                    break;
                case BufferFormat.FormatGrayScale:
                    dst.ForEachLine(delegate(int y) {
                        int yOffset = y * yStep;

                        double acc;
                        int xOffset = 0;

                        for (int x = 0; x < dst.Width; x++) {
                            acc = 0;
                            // Grayscale uses the same column walk with one channel read through
                            // the two-index indexer.
                            for (int i = 0; i < kHeight; i++) {
                                acc += temp[xOffset, yOffset + i] * yKernel[i];
                            }
                            dst[x, y] = acc;

                            xOffset += xStep;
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
