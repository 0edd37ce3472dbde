/*
 * Thresholds a grayscale ImageBuffer against one global level, or against a blurred local mean of
 * each pixel's neighbourhood. Each public method runs the same steps in order. It rejects a
 * non-grayscale src or dst, lets Helper.CheckSizeAndFormat settle the output buffer, and, for the
 * Adaptive variants, fills that buffer with a Box or Gaussian blur of src. A single ForEachPixel
 * pass then overwrites each output pixel. Binary variants write 1 or 0, Mask variants keep the
 * source value or write 0, and Inv variants turn the >= test into <=.
 */
namespace SharpVision.Filters
{
    public static class Threshold
    {
        /// <summary>
        /// Pixels at or above threshold get 1 and all others get 0, so the result is a 0/1 mask.
        /// With threshold 100, a pixel of 100 gives 1 and a pixel of 99 gives 0.
        /// </summary>
        public static ImageBuffer Binary(ImageBuffer src, ImageBuffer dst, double threshold)
        {
            // Both formats are checked before CheckSizeAndFormat runs, so dst must already be a
            // grayscale ImageBuffer object.
            if(src.Format != BufferFormat.FormatGrayScale || dst.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException("Thresholding can only be applied to Grayscale ImageBuffers.");
            }
            // The buffer returned here replaces dst. The lambda below captures the variable after
            // this assignment, so it writes into the buffer that is returned.
            dst = Helper.CheckSizeAndFormat(src, dst);
            // The single linear index i addresses both src and dst, which relies on the matching
            // sizes settled above.
            src.ForEachPixel((i) => { if (src[i] >= threshold) dst[i] = 1; else dst[i] = 0; });
            return dst;
        }

        /// <summary>
        /// The test is &lt;=, so a pixel exactly equal to threshold also maps to 1, just as it does
        /// in Binary. The two outputs are complements only for values other than threshold.
        /// </summary>
        public static ImageBuffer BinaryInv(ImageBuffer src, ImageBuffer dst, double threshold)
        {
            if (src.Format != BufferFormat.FormatGrayScale || dst.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException("Thresholding can only be applied to Grayscale ImageBuffers.");
            }
            dst = Helper.CheckSizeAndFormat(src, dst);
            src.ForEachPixel((i) => { if (src[i] <= threshold) dst[i] = 1; else dst[i] = 0; });
            return dst;
        }

        /// <summary>
        /// Keeps the gray value of pixels at or above threshold and zeroes the rest. With threshold
        /// 100, the values 120 and 80 become 120 and 0.
        /// </summary>
        public static ImageBuffer Mask(ImageBuffer src, ImageBuffer dst, double threshold)
        {
            if (src.Format != BufferFormat.FormatGrayScale || dst.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException("Thresholding can only be applied to Grayscale ImageBuffers.");
            }
            dst = Helper.CheckSizeAndFormat(src, dst);
            src.ForEachPixel((i) => { if (src[i] >= threshold) dst[i] = src[i]; else dst[i] = 0; });
            return dst;
        }

        /// <summary>
        /// Keeps the values at or below threshold. With threshold 100, a pixel of 80 stays 80 and a
        /// pixel of 120 becomes 0.
        /// </summary>
        public static ImageBuffer MaskInv(ImageBuffer src, ImageBuffer dst, double threshold)
        {
            if (src.Format != BufferFormat.FormatGrayScale || dst.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException("Thresholding can only be applied to Grayscale ImageBuffers.");
            }
            dst = Helper.CheckSizeAndFormat(src, dst);
            src.ForEachPixel((i) => { if (src[i] <= threshold) dst[i] = src[i]; else dst[i] = 0; });
            return dst;
        }

        /// <summary>
        /// dst first receives a blur of src over a square of neighbourhoodSize. Each pixel then
        /// gets 1 where addFactor + src*multFactor &gt;= its local mean. With multFactor 1,
        /// addFactor 5, src 100 and a mean of 103, the test is 105 &gt;= 103, which gives 1.
        /// </summary>
        public static ImageBuffer Adaptive(ImageBuffer src, ImageBuffer dst, int neigbourhoodSize, DownsamplingMethod adaptiveMethod, double multFactor, double addFactor)
        {
            if (src.Format != BufferFormat.FormatGrayScale || dst.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException("Thresholding can only be applied to Grayscale ImageBuffers.");
            }

            dst = Helper.CheckSizeAndFormat(src, dst);

            // NearestNeighbor, and any value other than Box or Gaussian, throws before any
            // thresholding; dst has already been prepared by this point.
            switch (adaptiveMethod)
            {
                case DownsamplingMethod.NearestNeighbor:
                    throw new SharpVisionException("Nearest Neighor method not supported (and useless).");
                case DownsamplingMethod.Box:
                    Blur.FastBox(src, dst, neigbourhoodSize, neigbourhoodSize);
                    break;
                case DownsamplingMethod.Gaussian:
                    Blur.Gaussian(src, dst, neigbourhoodSize, neigbourhoodSize);
                    break;
                default:
                    throw new SharpVisionException("Unsupported ScaleBlurMethod.");
            }

            // Each step reads dst[i] once before overwriting it, so the blur result and the output
            // can share dst without a scratch buffer.
            src.ForEachPixel((i) => { if ((addFactor + src[i] * multFactor) >= dst[i]) dst[i] = 1; else dst[i] = 0; });
            return dst;
        }

        /// <summary>
        /// Uses the same blur as Adaptive with the test reversed: a pixel gets 1 where the scaled
        /// and offset value is at or below its local mean.
        /// </summary>
        public static ImageBuffer AdaptiveInv(ImageBuffer src, ImageBuffer dst, int neigbourhoodSize, DownsamplingMethod adaptiveMethod, double multFactor, double addFactor)
        {
            if (src.Format != BufferFormat.FormatGrayScale || dst.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException("Thresholding can only be applied to Grayscale ImageBuffers.");
            }

            dst = Helper.CheckSizeAndFormat(src, dst);
            switch (adaptiveMethod)
            {
                case DownsamplingMethod.NearestNeighbor:
                    throw new SharpVisionException("Nearest Neighor method not supported (and useless).");
                case DownsamplingMethod.Box:
                    Blur.FastBox(src, dst, neigbourhoodSize, neigbourhoodSize);
                    break;
                case DownsamplingMethod.Gaussian:
                    Blur.Gaussian(src, dst, neigbourhoodSize, neigbourhoodSize);
                    break;
                default:
                    throw new SharpVisionException("Unsupported ScaleBlurMethod.");
            }

            src.ForEachPixel((i) => { if ((addFactor + src[i] * multFactor) <= dst[i]) dst[i] = 1; else dst[i] = 0; });
            return dst;
        }

        /// <summary>
        /// Keeps the source value where addFactor + src*multFactor reaches the local mean, and
        /// writes 0 elsewhere.
        /// </summary>
        public static ImageBuffer AdaptiveMask(ImageBuffer src, ImageBuffer dst, int neigbourhoodSize, DownsamplingMethod adaptiveMethod, double multFactor, double addFactor)
        {
            if (src.Format != BufferFormat.FormatGrayScale || dst.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException("Thresholding can only be applied to Grayscale ImageBuffers.");
            }

            dst = Helper.CheckSizeAndFormat(src, dst);
            switch (adaptiveMethod)
            {
                case DownsamplingMethod.NearestNeighbor:
                    throw new SharpVisionException("Nearest Neighor method not supported (and useless).");
                case DownsamplingMethod.Box:
                    Blur.FastBox(src, dst, neigbourhoodSize, neigbourhoodSize);
                    break;
                case DownsamplingMethod.Gaussian:
                    Blur.Gaussian(src, dst, neigbourhoodSize, neigbourhoodSize);
                    break;
                default:
                    throw new SharpVisionException("Unsupported ScaleBlurMethod.");
            }

            src.ForEachPixel((i) => { if ((addFactor + src[i] * multFactor) >= dst[i]) dst[i] = src[i]; else dst[i] = 0; });
            return dst;
        }

        /// <summary>
        /// Keeps the source value where the scaled and offset pixel does not exceed its local mean;
        /// as before, dst holds the blur first.
        /// </summary>
        public static ImageBuffer AdaptiveMaskInv(ImageBuffer src, ImageBuffer dst, int neigbourhoodSize, DownsamplingMethod adaptiveMethod, double multFactor, double addFactor)
        {
            if (src.Format != BufferFormat.FormatGrayScale || dst.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException("Thresholding can only be applied to Grayscale ImageBuffers.");
            }

            dst = Helper.CheckSizeAndFormat(src, dst);
            switch (adaptiveMethod)
            {
                case DownsamplingMethod.NearestNeighbor:
                    throw new SharpVisionException("Nearest Neighor method not supported (and useless).");
                case DownsamplingMethod.Box:
                    Blur.FastBox(src, dst, neigbourhoodSize, neigbourhoodSize);
                    break;
                case DownsamplingMethod.Gaussian:
                    Blur.Gaussian(src, dst, neigbourhoodSize, neigbourhoodSize);
                    break;
                default:
                    throw new SharpVisionException("Unsupported ScaleBlurMethod.");
            }
            src.ForEachPixel((i) => { if ((addFactor + src[i] * multFactor) <= dst[i]) dst[i] = src[i]; else dst[i] = 0; });
            return dst;
        }
    }
}
