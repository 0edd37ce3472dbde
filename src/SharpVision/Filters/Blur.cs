using System;

namespace SharpVision.Filters
{
    /// <summary>
    /// Provides blur and downsampled blur methods for ImageBuffer objects.
    /// </summary>
    public static class Blur
    {
        #region Primitive methods
        #region Slow box filter

        /// <summary>
        /// Apply a box filter with specified border mode and input/output destination, with no integer optimizations.
        /// </summary>
        public static ImageBuffer FastBox(ImageBuffer src, ImageBuffer dst, int filterWidth, int filterHeight, BorderMode borderMode)
        {
            // if don't have multiple main thread, calls single threaded mode
            if (Parallel.NbCores == 1 && !DefaultConfig.Parallelize)
            {
                // The sliding-window version runs only when the machine has one core and
                // Parallelize is off. Every other case takes the two-pass path below.
                return FastBoxSingleThreaded(src, dst, filterWidth, filterHeight, borderMode);
            }

            // Horizontal border only, because the first pass slides along rows and rows keep their
            // src indices. With filterWidth 5 the border is 2 columns per side, so temp columns
            // 0..4 cover src columns -2..2.
            var temp = src.CreateCopyWithBorder(filterWidth / 2, 0, borderMode);
            var filterWidthEnd = filterWidth - 1;
            var filterHeightEnd = filterHeight - 1;
            // Sums stay unnormalised through the horizontal pass and are scaled once in the
            // vertical pass. A 3x5 filter gives div = 1/15.
            double div = 1.0 / (filterWidth * filterHeight);

            // temp already holds a bordered copy of src, so dst may be src itself: both passes
            // read only temp and write only dst.
            dst = Helper.CheckSizeAndFormat(src, dst);

            // Box filtering with a sliding window: horizontal pass, then vertical pass
            switch (src.Format)
            {
                case BufferFormat.FormatColor:
                    src.ForEachLine((int y) =>
                    {
                        double val0 = 0;
                        double val1 = 0;
                        double val2 = 0;

                        // Seed with temp columns 0..filterWidth-1, which is the window for output
                        // column 0.
                        for (int x = 0; x < filterWidth; x++)
                        {
                            val0 += temp[x, y, Channel.C0];
                            val1 += temp[x, y, Channel.C1];
                            val2 += temp[x, y, Channel.C2];
                        }

                        dst[0, y, Channel.C0] = val0;
                        dst[0, y, Channel.C1] = val1;
                        dst[0, y, Channel.C2] = val2;
                        // Slide right by one column: add the entering column x + filterWidthEnd
                        // and drop the leaving column x - 1. For x = src.Width - 1 the last read
                        // is column src.Width + filterWidth - 2, the last temp column when
                        // filterWidth is odd.
                        for (int x = 1; x < src.Width; x++)
                        {
                            val0 += temp[x + filterWidthEnd, y, Channel.C0] - temp[x - 1, y, Channel.C0];
                            val1 += temp[x + filterWidthEnd, y, Channel.C1] - temp[x - 1, y, Channel.C1];
                            val2 += temp[x + filterWidthEnd, y, Channel.C2] - temp[x - 1, y, Channel.C2];

                            // These are raw horizontal sums, not yet divided. The vertical pass
                            // reads them back through a new temp.
                            dst[x, y, Channel.C0] = val0;
                            dst[x, y, Channel.C1] = val1;
                            dst[x, y, Channel.C2] = val2;
                        }
                    });

                    // This rebuild must come after every row of the horizontal pass is done. The
                    // vertical pass needs all horizontal sums with a vertical border added.
                    temp = dst.CreateCopyWithBorder(0, filterHeight / 2, borderMode);
                    
                    src.ForEachColumn((int x) =>
                    {
                        double val0 = 0;
                        double val1 = 0;
                        double val2 = 0;

                        for (int y = 0; y < filterHeight; y++)
                        {
                            val0 += temp[x, y, Channel.C0];
                            val1 += temp[x, y, Channel.C1];
                            val2 += temp[x, y, Channel.C2];
                        }

                        // Multiplying by div turns the filterWidth x filterHeight sum into the
                        // mean.
                        dst[x, 0, Channel.C0] = val0 * div;
                        dst[x, 0, Channel.C1] = val1 * div;
                        dst[x, 0, Channel.C2] = val2 * div;
                        for (int y = 1; y < src.Height; y++)
                        {
                            // Slide down by one row, using the same add-entering, drop-leaving
                            // rule as the horizontal pass.
                            val0 += temp[x, y + filterHeightEnd, Channel.C0] - temp[x, y - 1, Channel.C0];
                            val1 += temp[x, y + filterHeightEnd, Channel.C1] - temp[x, y - 1, Channel.C1];
                            val2 += temp[x, y + filterHeightEnd, Channel.C2] - temp[x, y - 1, Channel.C2];

                            dst[x, y, Channel.C0] = val0 * div;
                            dst[x, y, Channel.C1] = val1 * div;
                            dst[x, y, Channel.C2] = val2 * div;
                        }
                    });
                    break;

                case BufferFormat.FormatGrayScale:
                    // Grayscale follows the color case on one channel: raw sums first, scaled by
                    // div only in the vertical pass.
                    src.ForEachLine((int y) =>
                    {
                        double val = 0;

                        for (int x = 0; x < filterWidth; x++)
                        {
                            val += temp[x, y];
                        }

                        dst[0, y] = val;
                        for (int x = 1; x < src.Width; x++)
                        {
                            val += temp[x + filterWidthEnd, y] - temp[x - 1, y];

                            dst[x, y] = val;
                        }
                    });

                    // As in the color branch, this must follow the completed horizontal pass.
                    temp = dst.CreateCopyWithBorder(0, filterHeight / 2, borderMode);
                    src.ForEachColumn((int x) =>
                    {
                        double val = 0;

                        for (int y = 0; y < filterHeight; y++)
                        {
                            val += temp[x, y];
                        }

                        dst[x, 0] = val * div;
                        for (int y = 1; y < src.Height; y++)
                        {
                            val += temp[x, y + filterHeightEnd] - temp[x, y - 1];

                            dst[x, y] = val * div;
                        }
                    });
                    break;
                default:
                    // Only color and grayscale buffers are handled.
                    throw new SharpVisionException("Unsupported ImageBuffer format.");
            }
            return dst;
        }

        /// <summary>
        /// Apply a box filter with specified border mode and input/output destination, with no integer optimizations.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method uses the default border mode (DefaultConfig.BorderMode).
        /// </remarks>
        public static ImageBuffer FastBox(ImageBuffer src, ImageBuffer dst, int filterWidth, int filterHeight)
        {
            return FastBox(src, dst, filterWidth, filterHeight, DefaultConfig.BorderMode);
        }


        #endregion

        #region Box Blur
        /// <summary>
        /// Apply a box blur with specific border mode and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a box kernel.
        /// </remarks>
        /// <see cref="Box(ImageBuffer, ImageBuffer, int, int)"/>
        public static ImageBuffer Box(ImageBuffer src, ImageBuffer dst, int filterWidth, int filterHeight, BorderMode borderMode)
        {
            // Box kernels here are always built with KernelNormalization.None, so
            // DefaultConfig.KernelNormalization has no effect on this path.
            var boxKernel = SeparableKernel.BuildBox(filterWidth, filterHeight, KernelNormalization.None);
            return Convolve.WithSeparableKernel(src, dst, boxKernel, borderMode);
        }

        /// <summary>
        /// Apply a box blur with specific border mode and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a box kernel.
        /// </remarks>
        /// <remarks>
        /// <b>Note: </b>This method uses the default border mode (DefaultConfig.BorderMode).
        /// </remarks>
        public static ImageBuffer Box(ImageBuffer src, ImageBuffer dst, int filterWidth, int filterHeight)
        {
            return Box(src, dst, filterWidth, filterHeight, DefaultConfig.BorderMode);
        }
        #endregion

        #region Gaussian Blur
        /// <summary>
        /// Apply a gaussian blur with specific border mode and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a gaussian kernel with
        /// matching parameters.
        /// </remarks>
        /// <see cref="Gaussian(ImageBuffer, ImageBuffer, double, double, KernelNormalization, BorderMode)"/>)
        public static ImageBuffer Gaussian(ImageBuffer src, ImageBuffer dst, double xSigma, double ySigma, KernelNormalization kernelNormalization, BorderMode borderMode)
        {
            // Determine kernel sizes
            var xsize = (int)Math.Ceiling(xSigma * 6);
            // The kernel size is six sigma rounded up. A sigma of 1.5 gives 9 taps and a sigma of
            // 1.0 gives 6, so the size can be even.
            var ysize = (int)Math.Ceiling(ySigma * 6);

            var gaussianKernel = SeparableKernel.BuildGaussian(xsize, ysize, xSigma, ySigma, kernelNormalization);
            return Convolve.WithSeparableKernel(src, dst, gaussianKernel, borderMode);
        }

        /// <summary>
        /// Apply a gaussian blur with specific border mode and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a gaussian kernel with
        /// matching parameters.
        /// </remarks>
        /// <remarks>
        /// <b>Note: </b>This method uses the default border mode (DefaultConfig.BorderMode) and kernel normalization method(DefaultConfig.KernelNormalization).
        /// </remarks>
        /// <see cref="Gaussian(ImageBuffer, ImageBuffer, int, int)"/>        
        public static ImageBuffer Gaussian(ImageBuffer src, ImageBuffer dst, double xSigma, double ySigma)
        {
            return Gaussian(src, dst, xSigma, ySigma, DefaultConfig.KernelNormalization, DefaultConfig.BorderMode);
        }

        /// <summary>
        /// Apply a gaussian blur with specific border mode, kernel normalization method and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a gaussian kernel with
        /// matching parameters.
        /// </remarks>
        /// <see cref="Gaussian(ImageBuffer, ImageBuffer, double, double, KernelNormalization, BorderMode)"/>)
        public static ImageBuffer Gaussian(ImageBuffer src, ImageBuffer dst, int filterWidth, int filterHeight, KernelNormalization kernelNormalization, BorderMode borderMode)
        {
            // The sizes are given directly here, and no sigma is passed to BuildGaussian.
            var gaussianKernel = SeparableKernel.BuildGaussian(filterWidth, filterHeight, kernelNormalization);
            return Convolve.WithSeparableKernel(src, dst, gaussianKernel, borderMode);
        }

        /// <summary>
        /// Apply a gaussian blur filter with specific border mode and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method uses the default border mode (DefaultConfig.BorderMode) and kernel normalization method(DefaultConfig.KernelNormalization).
        /// This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a gaussian kernel with
        /// matching parameters.
        /// </remarks>
        /// <see cref="Gaussian(ImageBuffer, ImageBuffer, double, double)"/>
        public static ImageBuffer Gaussian(ImageBuffer src, ImageBuffer dst, int filterWidth, int filterHeight)
        {
            return Gaussian(src, dst, filterWidth, filterHeight, DefaultConfig.KernelNormalization, DefaultConfig.BorderMode);
        }
        #endregion
        #endregion

        #region Convenience methods (in-place)
        #region Slow box filter

        /// <summary>
        /// Apply a box filter with specified border mode and input/output destination, with no integer optimizations.
        /// </summary>
        public static ImageBuffer FastBox(ImageBuffer image, int filterWidth, int filterHeight)
        {
            // In-place: src and dst are the same buffer. The result stays correct because both
            // passes read only from bordered copies.
            return FastBox(image, image, filterWidth, filterHeight, DefaultConfig.BorderMode);
        }

        /// <summary>
        /// Apply a box filter with specified border mode and input/output destination, with no integer optimizations.
        /// </summary>
        public static ImageBuffer FastBox(ImageBuffer image, int filterWidth, int filterHeight, BorderMode borderMode)
        {
            return FastBox(image, image, filterWidth, filterHeight, borderMode);
        }
        #endregion

        #region Box Blur
        /// <summary>
        /// Apply a box blur with specific border mode and sizes, into source
        /// .
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a box kernel.
        /// </remarks>
        /// <see cref="Box(ImageBuffer, int, int, BorderMode)"/>
        public static ImageBuffer Box(ImageBuffer image, int filterWidth, int filterHeight, BorderMode borderMode)
        {
            var boxKernel = SeparableKernel.BuildBox(filterWidth, filterHeight, KernelNormalization.None);
            // In-place Convolve overload, with the same fixed KernelNormalization.None as the
            // two-buffer Box.
            return Convolve.WithSeparableKernel(image, boxKernel, borderMode);
        }

        /// <summary>
        /// Apply a box blur with specific border mode and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method makes use of no integer optimizations and is executed the exact same way as a
        /// box <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a box kernel.
        /// </remarks>
        /// <remarks>
        /// <b>Note: </b>This method uses the default border mode (DefaultConfig.BorderMode).
        /// </remarks>
        /// <see cref="Box(ImageBuffer, int, int, BorderMode)"/>
        public static ImageBuffer Box(ImageBuffer image, int filterWidth, int filterHeight)
        {
            return Box(image, filterWidth, filterHeight, DefaultConfig.BorderMode);
        }
        #endregion

        #region Gaussian Blur
        /// <summary>
        /// Apply a gaussian blur with specific border mode and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a gaussian kernel with
        /// matching parameters.
        /// </remarks>
        /// <see cref="Gaussian(ImageBuffer, ImageBuffer, double, double, KernelNormalization, BorderMode)"/>)
        public static ImageBuffer Gaussian(ImageBuffer image, double xSigma, double ySigma, KernelNormalization kernelNormalization, BorderMode borderMode)
        {
            // Determine kernel sizes
            var xsize = (int)Math.Ceiling(xSigma * 6);
            // Same six-sigma sizing as the two-buffer overload, so the kernel size can be even.
            var ysize = (int)Math.Ceiling(ySigma * 6);

            // Build gaussian kernel and call convolve method.
            var gaussianKernel = SeparableKernel.BuildGaussian(xsize, ysize, xSigma, ySigma, kernelNormalization);
            return Convolve.WithSeparableKernel(image, gaussianKernel, borderMode);
        }

        /// <summary>
        /// Apply a gaussian blur with specific border mode and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a gaussian kernel with
        /// matching parameters.
        /// </remarks>
        /// <remarks>
        /// <b>Note: </b>This method uses the default border mode (DefaultConfig.BorderMode) and kernel normalization method(DefaultConfig.KernelNormalization).
        /// </remarks>
        /// <see cref="Gaussian(ImageBuffer, int, int)"/>   
        public static ImageBuffer Gaussian(ImageBuffer image, double xSigma, double ySigma)
        {
            return Gaussian(image, xSigma, ySigma, DefaultConfig.KernelNormalization, DefaultConfig.BorderMode);
        }

        /// <summary>
        /// Apply a gaussian blur with specific border mode, kernel normalization method and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a gaussian kernel with
        /// matching parameters.
        /// </remarks>
        /// <see cref="Gaussian(ImageBuffer, int, int)"/>
        public static ImageBuffer Gaussian(ImageBuffer image, int filterWidth, int filterHeight, KernelNormalization kernelNormalization, BorderMode borderMode)
        {
            // Build gaussian kernel and call convolve method.
            var gaussianKernel = SeparableKernel.BuildGaussian(filterWidth, filterHeight, kernelNormalization);
            return Convolve.WithSeparableKernel(image, gaussianKernel, borderMode);
        }

        /// <summary>
        /// Apply a gaussian blur filter with specific border mode and sizes, placing result on destination.
        /// </summary>
        /// <remarks>
        /// <b>Note: </b>This method uses the default border mode (DefaultConfig.BorderMode) and kernel normalization method(DefaultConfig.KernelNormalization).
        /// This method doesn't have integer optimizations and is executed the exact same way as a
        /// <see cref="SharpVision.Filters.Convolve.WithSeparableKernel(ImageBuffer, ImageBuffer, SeparableKernel, BorderMode)"/>) with a gaussian kernel with
        /// matching parameters.
        /// </remarks>
        /// <see cref="Gaussian(ImageBuffer, double, double)"/>
        public static ImageBuffer Gaussian(ImageBuffer image, int filterWidth, int filterHeight)
        {
            return Gaussian(image, filterWidth, filterHeight, DefaultConfig.KernelNormalization, DefaultConfig.BorderMode);
        }
        #endregion
        #endregion

        #region Experimental
        #region Integral Image Based
        #region Forward
        /// <summary>
        /// Apply box filter using an integral image as source.
        /// </summary>
        /// <remarks>
        /// The filter downscaling factor is the ratio between source image size and destination image size rounded down when it's not even.
        /// So, an 512x256 source image and 256x128 destination buffer will have the filter be a 2x2 fast box filtering on source.
        /// 
        /// Filtering factors must comply with the formula:
        /// <code>srcWidth/dstWidth = srcHeight/dstHeight</code>
        /// </remarks>
        /// <exception cref="SharpVisionException"></exception>
        public static ImageBuffer FastBox(IntegralImage src, ImageBuffer dst, int filterWidth, int filterHeight)
        {
            var xHalfFilterSize = filterWidth / 2;
            var yHalfFilterSize = filterHeight / 2;
            // Shifts back half a filter plus one more entry from each sampled position. With
            // LeftBorderWidth 3 and filterWidth 5, decX = 0, so for x = 0 the corner columns are 0
            // and 5, which span 5 columns.
            int decX = src.LeftBorderWidth - 1 - xHalfFilterSize;
            int decY = src.TopBorderHeight - 1 - yHalfFilterSize;
            // Integer division: 512 / 256 gives a step of 2, and a 500-wide source into 256 gives
            // a step of 1.
            int xStep = src.ImageWidth / dst.Width;
            int yStep = src.ImageHeight / dst.Height;

            // The corner reads reach half a filter before and after each sampled position, so
            // every border must be at least that wide.
            if (src.LeftBorderWidth < xHalfFilterSize || src.RightBorderWidth < xHalfFilterSize ||
                src.TopBorderHeight < yHalfFilterSize || src.BottomBorderHeight < yHalfFilterSize)
            {
                throw new SharpVisionException("Source intergral image borders size must be larger or equal to half the filter size");
            }

            // Mean over the box: a 4x4 filter gives 1/16.
            double div = 1.0 / (filterWidth * filterHeight);

            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                    dst.ParallelFor(0, dst.ImageHeight, (int y) =>
                    {
                        int ySrc = y * yStep + decY;
                        for (int x = 0; x < dst.ImageWidth; x++)
                        {
                            int xSrc = x * xStep + decX;
                            // Box sum from four corners: the two diagonal corners are added and
                            // the other two subtracted.
                            dst[x, y] = div * (
                                src[xSrc, ySrc] + src[xSrc + filterWidth, ySrc + filterHeight]
                                - src[xSrc + filterWidth, ySrc] - src[xSrc, ySrc + filterHeight]);
                        }
                    });
                    break;
                case BufferFormat.FormatColor:
                    dst.ParallelFor(0, dst.ImageHeight, (int y) =>
                    {
                        int ySrc = y * yStep + decY;
                        for (int x = 0; x < dst.ImageWidth; x++)
                        {
                            int xSrc = x * xStep + decX;
                            dst[x, y, Channel.C0] = div * (
                                src[xSrc, ySrc, Channel.C0] + src[xSrc + filterWidth, ySrc + filterHeight, Channel.C0]
                                - src[xSrc + filterWidth, ySrc, Channel.C0] - src[xSrc, ySrc + filterHeight, Channel.C0]);
                            dst[x, y, Channel.C1] = div * (
                                src[xSrc, ySrc, Channel.C1] + src[xSrc + filterWidth, ySrc + filterHeight, Channel.C1]
                                - src[xSrc + filterWidth, ySrc, Channel.C1] - src[xSrc, ySrc + filterHeight, Channel.C1]);
                            dst[x, y, Channel.C2] = div * (
                                src[xSrc, ySrc, Channel.C2] + src[xSrc + filterWidth, ySrc + filterHeight, Channel.C2]
                                - src[xSrc + filterWidth, ySrc, Channel.C2] - src[xSrc, ySrc + filterHeight, Channel.C2]);
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format.");
            }

            return dst;
        }
        #endregion

        #region Reverse
        /// <summary>
        /// Apply 45 degree rotated box filter using an integral image as source.
        /// </summary>
        /// <remarks>
        /// The filter downscaling factor is the ratio between source image size and destination image size rounded down when it's not even.
        /// So, an 512x256 source image and 256x128 destination buffer will have the filter be a 2x2 fast box filtering on source.
        /// </remarks>
        /// <exception cref="SharpVisionException"></exception>
        public static ImageBuffer FastBox(IntegralImageR src, ImageBuffer dst, int filterWidth, int filterHeight)
        {
            // Centres a non-square rotated box. A 7 wide, 3 high filter gives 2. Integer division
            // truncates toward zero, so 3 wide and 7 high gives -2.
            var halfDiff = (filterWidth - filterHeight) / 2;
            int decX = src.LeftBorderWidth - halfDiff;
            int decY = src.TopBorderHeight - filterHeight - halfDiff;
            int xStep = src.ImageWidth / dst.Width;
            int yStep = src.ImageHeight / dst.Height;

            // The corners reach xSrc - filterHeight and ySrc + filterWidth + filterHeight, so each
            // border must cover the full filter size, not half.
            if (src.LeftBorderWidth < filterWidth || src.RightBorderWidth < filterWidth ||
                src.TopBorderHeight < filterHeight || src.BottomBorderHeight < filterHeight)
            {
                throw new SharpVisionException("Source intergral image borders size must be larger or equal to the filter size");
            }

            // The divisor is twice filterWidth * filterHeight, so a 3x3 filter gives 1/18.
            double div = 1.0 / (filterWidth * filterHeight * 2);

            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                    dst.ParallelFor(0, dst.ImageHeight, (int y) =>
                    {
                        int ySrc = y * yStep + decY;
                        for (int x = 0; x < dst.ImageWidth; x++)
                        {
                            int xSrc = x * xStep + decX;
                            // Four corners of the 45 degree box, offset along both diagonals by
                            // filterWidth and filterHeight. Two are added and two subtracted, as
                            // in the upright case.
                            dst[x, y] = div * (
                                src[xSrc + filterWidth, ySrc + filterWidth] + src[xSrc - filterHeight, ySrc + filterHeight]
                                - src[xSrc, ySrc] - src[xSrc + filterWidth - filterHeight, ySrc + filterWidth + filterHeight]);
                        }
                    });
                    break;
                case BufferFormat.FormatColor:
                    dst.ParallelFor(0, dst.ImageHeight, (int y) =>
                    {
                        int ySrc = y * yStep + decY;
                        for (int x = 0; x < dst.ImageWidth; x++)
                        {
                            int xSrc = x * xStep + decX;
                            dst[x, y, Channel.C0] = div * (
                                src[xSrc + filterWidth, ySrc + filterWidth, Channel.C0] + src[xSrc - filterHeight, ySrc + filterHeight, Channel.C0]
                                - src[xSrc, ySrc, Channel.C0] - src[xSrc + filterWidth - filterHeight, ySrc + filterWidth + filterHeight, Channel.C0]);
                            dst[x, y, Channel.C1] = div * (
                                src[xSrc + filterWidth, ySrc + filterWidth, Channel.C1] + src[xSrc - filterHeight, ySrc + filterHeight, Channel.C1]
                                - src[xSrc, ySrc, Channel.C1] - src[xSrc + filterWidth - filterHeight, ySrc + filterWidth + filterHeight, Channel.C1]);
                            dst[x, y, Channel.C2] = div * (
                                src[xSrc + filterWidth, ySrc + filterWidth, Channel.C2] + src[xSrc - filterHeight, ySrc + filterHeight, Channel.C2]
                                - src[xSrc, ySrc, Channel.C2] - src[xSrc + filterWidth - filterHeight, ySrc + filterWidth + filterHeight, Channel.C2]);
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format.");
            }

            return dst;
        }
        #endregion
        #endregion

        #region Sliding Window Technique

        /// <summary>
        /// Fast box filter implementation that uses a sliding window variation of this filter.
        /// 
        /// This is a single threaded implementation and may consume more cyles than <see cref="FastBox(ImageBuffer, ImageBuffer, int, int, BorderMode)"/>
        /// </summary>
        /// <param name="src">Source image</param>
        /// <param name="dst">Destination image</param>
        /// <param name="filterWidth">Filter Width</param>
        /// <param name="filterHeight">Filter Height</param>
        /// <param name="borderMode">Border Mode</param>
        /// <returns></returns>
        private static ImageBuffer FastBoxSingleThreaded(ImageBuffer src, ImageBuffer dst, int filterWidth, int filterHeight, BorderMode borderMode)
        {
            // Both borders are added at once, unlike the two-pass path, because the running sums
            // below span the whole padded image.
            var temp = src.CreateCopyWithBorder(filterWidth / 2, filterHeight / 2, borderMode);
            // xSum[x] holds column x summed over the filterHeight rows of the current window.
            // xSum1 and xSum2 hold the same sums for C1 and C2.
            var xSum = new double[temp.Width]; // Sum for height = filter height
            var xSum1 = new double[temp.Width]; // Sum for height = filter height
            var xSum2 = new double[temp.Width]; // Sum for height = filter height

            // ySum[y] holds row y summed over the first filterWidth columns only. It is used only
            // to move the column-0 window down.
            var ySum = new double[temp.Height]; // Sum for width = filter width
            var ySum1 = new double[temp.Height]; // Sum for width = filter width
            var ySum2 = new double[temp.Height]; // Sum for width = filter width

            var div = 1.0 / (filterWidth * filterHeight);
            var filterWidthEnd = filterWidth - 1;
            var filterHeightEnd = filterHeight - 1;

            dst = Helper.CheckSizeAndFormat(src, dst);

            switch (src.Format)
            {
                case BufferFormat.FormatColor:
                    // Base value init
                    for (int x = 0; x < temp.Width; x++)
                    {
                        for (int y = 0; y < filterHeight; y++)
                        {
                            xSum[x] += temp[x, y, Channel.C0];
                            xSum1[x] += temp[x, y, Channel.C1];
                            xSum2[x] += temp[x, y, Channel.C2];
                        }
                    }
                    // The loop names are swapped here: x runs over rows and y over the first
                    // filterWidth columns, hence temp[y, x].
                    for (int x = 0; x < temp.Height; x++)
                    {
                        for (int y = 0; y < filterWidth; y++)
                        {
                            ySum[x] += temp[y, x, Channel.C0];
                            ySum1[x] += temp[y, x, Channel.C1];
                            ySum2[x] += temp[y, x, Channel.C2];
                        }
                    }

                    // First point store
                    double val = 0;
                    double val1 = 0;
                    double val2 = 0;

                    // The top-left window is rows 0..filterHeight-1 of the first-column sums.
                    for (int y = 0; y < filterHeight; y++)
                    {
                        val += ySum[y];
                        val1 += ySum1[y];
                        val2 += ySum2[y];
                    }

                    // Keeps the column-0 window sum for the current line, because val is consumed
                    // by the horizontal slide.
                    double xval = val;
                    double xval1 = val1;
                    double xval2 = val2;

                    dst[0, 0, Channel.C0] = div * val;
                    dst[0, 0, Channel.C1] = div * val1;
                    dst[0, 0, Channel.C2] = div * val2;

                    // Rest of the first line
                    for (int x = 1; x < src.Width; x++)
                    {
                        val = val - xSum[x - 1] + xSum[x + filterWidthEnd];
                        val1 = val1 - xSum1[x - 1] + xSum1[x + filterWidthEnd];
                        val2 = val2 - xSum2[x - 1] + xSum2[x + filterWidthEnd];

                        dst[x, 0, Channel.C0] = div * val;
                        dst[x, 0, Channel.C1] = div * val1;
                        dst[x, 0, Channel.C2] = div * val2;
                    }

                    // Other lines (slightly more optimized)
                    for (int y = 1; y < src.Height; y++)
                    {
                        // Moves the column-0 window down one row using ySum, which does not depend
                        // on xSum.
                        xval = val = xval - ySum[y - 1] + ySum[y + filterHeightEnd];
                        xval1 = val1 = xval1 - ySum1[y - 1] + ySum1[y + filterHeightEnd];
                        xval2 = val2 = xval2 - ySum2[y - 1] + ySum2[y + filterHeightEnd];
                        dst[0, y, Channel.C0] = div * val;
                        dst[0, y, Channel.C1] = div * val1;
                        dst[0, y, Channel.C2] = div * val2;

                        // Update Sliding Window
                        for (int x = 0; x < temp.Width; x++)
                        {
                            // xSum must cover rows y..y+filterHeightEnd before the horizontal
                            // slide below reads it.
                            xSum[x] = xSum[x] - temp[x, y - 1, Channel.C0] + temp[x, y + filterHeightEnd, Channel.C0];
                            xSum1[x] = xSum1[x] - temp[x, y - 1, Channel.C1] + temp[x, y + filterHeightEnd, Channel.C1];
                            xSum2[x] = xSum2[x] - temp[x, y - 1, Channel.C2] + temp[x, y + filterHeightEnd, Channel.C2];
                        }

                        // Blur all line
                        for (int x = 1; x < src.Width; x++)
                        {
                            // Same slide as on the first line: add column x + filterWidthEnd and
                            // drop column x - 1.
                            val = val - xSum[x - 1] + xSum[x + filterWidthEnd];
                            val1 = val1 - xSum1[x - 1] + xSum1[x + filterWidthEnd];
                            val2 = val2 - xSum2[x - 1] + xSum2[x + filterWidthEnd];

                            dst[x, y, Channel.C0] = div * val;
                            dst[x, y, Channel.C1] = div * val1;
                            dst[x, y, Channel.C2] = div * val2;
                        }
                    }
                    break;
                case BufferFormat.FormatGrayScale:
                    // Base value init
                    for (int x = 0; x < filterWidth; x++)
                    {
                        for (int y = 0; y < temp.Height; y++)
                        {
                            ySum[y] += temp[x, y];
                        }
                    }
                    // These are the same sums as the color branch, built in the other loop order.
                    for (int y = 0; y < filterHeight; y++)
                    {
                        for (int x = 0; x < temp.Width; x++)
                        {
                            xSum[x] += temp[x, y];
                        }
                    }

                    double firstVal = 0;
                    // Compute first column result
                    for (int y = 0; y < filterHeight; y++)
                    {
                        firstVal += ySum[y];
                    }

                    double xFirstVal = firstVal;
                    dst[0, 0] = div * firstVal;

                    // Rest of the line
                    for (int x = 1; x < src.Width; x++)
                    {
                        firstVal = firstVal - xSum[x - 1] + xSum[x + filterWidthEnd];
                        dst[x, 0] = div * firstVal;
                    }

                    // Rest of the picture
                    for (int y = 1; y < src.Height; y++)
                    {
                        // As in the color branch, the line restarts from the saved column-0 sum,
                        // moved down by one row of ySum.
                        xFirstVal = firstVal = xFirstVal - ySum[y - 1] + ySum[y + filterHeightEnd];
                        dst[0, y] = div * firstVal;

                        for (int x = 0; x < temp.Width; x++)
                        {
                            xSum[x] = xSum[x] - temp[x, y - 1] + temp[x, y + filterHeightEnd];
                        }

                        for (int x = 1; x < src.Width; x++)
                        {
                            firstVal = firstVal - xSum[x - 1] + xSum[x + filterWidthEnd];
                            dst[x, y] = div * firstVal;
                        }
                    }
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format.");
            }

            return dst;
        }
        #endregion
        #endregion
    }
}
