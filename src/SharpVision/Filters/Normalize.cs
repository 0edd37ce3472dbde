/*
 * Rescales the values of an ImageBuffer, or of a raw double array, to a chosen range or by a
 * computed factor. Each public operation has a form that writes into dst and an in-place form that
 * passes the same buffer as both source and destination. The in-place form works because every
 * statistic is gathered before any value is written, and each output value depends only on the
 * input value at the same index. The sum-based methods first reduce the buffer to one scalar,
 * splitting the work into blocks under Parallel.For when DefaultConfig allows it. They then
 * multiply every value by the reciprocal of that scalar. The internal array overloads repeat the
 * sum-based logic sequentially on interleaved three-value color data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using SharpVision.Computation;

namespace SharpVision.Filters
{
    /// <summary>
    /// Holds no state of its own; each method works only on its arguments and the settings it reads
    /// from DefaultConfig.
    /// </summary>
    public static class Normalize
    {
        /// <summary>
        /// Limits each value to [min, max] independently, with no statistics needed. For min = 0
        /// and max = 1, -0.2 becomes 0, 1.5 becomes 1 and 0.4 is kept. If min is greater than max,
        /// the first test wins: values below min become min and every other value becomes max.
        /// </summary>
        public static ImageBuffer Clip(ImageBuffer src, ImageBuffer dst, double min, double max)
        {
            // dst is reassigned to whatever the helper returns, and that is the buffer written and
            // returned, so callers should use the return value.
            dst = Helper.CheckSizeAndFormat(src, dst);

            src.ForEachValue((i) =>
                {
                    double v = src[i];
                    // A NaN value fails both comparisons and is written through unchanged.
                    if (v < min) v = min;
                    else if (v > max) v = max;
                    dst[i] = v;
                }
            );

            return dst;
        }

        /// <summary>
        /// In-place form; image is both source and destination, which works because each output
        /// value reads only its own input value.
        /// </summary>
        public static ImageBuffer Clip(ImageBuffer image, double min, double max)
        {
            return Clip(image, image, min, max);
        }

        /// <summary>
        /// Linearly maps the current value range of src onto [min, max]. The extremes are read
        /// once, before any value is written, so an in-place call still sees the original data.
        /// Example: with curMin = 10, curMax = 20, min = 0 and max = 255, a value of 15 gives f =
        /// 0.5 and becomes 127.5.
        /// </summary>
        public static ImageBuffer MinMax(ImageBuffer src, ImageBuffer dst, double min, double max)
        {
            double curMin = Statistics.Min(src);
            double curMax = Statistics.Max(src);

            dst = Helper.CheckSizeAndFormat(src, dst);

            src.ForEachValue((i) =>
            {
                // When every value is equal, curMax equals curMin and f is forced to 0 instead of
                // dividing by zero, so the whole output becomes min. Passing min greater than max
                // gives an inverted mapping, with the darkest input going to the larger bound.
                double f = curMax > curMin ? (src[i] - curMin) / (curMax - curMin) : 0.0;
                dst[i] = min + f * (max - min);
            }
            );

            return dst;
        }

        public static ImageBuffer MinMax(ImageBuffer image, double min, double max)
        {
            return MinMax(image, image, min, max);
        }

        /// <summary>
        /// In-place form; the inner method writes straight into its dst argument, so returning
        /// image gives the result.
        /// </summary>
        public static ImageBuffer DivideBySum(ImageBuffer image)
        {
            DivideBySum(image, image);
            return image;
        }

        /// <summary>
        /// Scales src so that its values sum to 1 and writes the result to dst. dst is indexed
        /// directly, without the size helper used by Clip, so it must already exist and accept
        /// every index of src. For color buffers each channel is summed separately and the largest
        /// channel sum is the divisor. Any other format leaves the sum at 0, which gives a factor
        /// of 1 and a plain copy.
        /// </summary>
        public static ImageBuffer DivideBySum(ImageBuffer src, ImageBuffer dst)
        {
            double sum = 0.0;
            // Used as the number of work blocks, not as a size: each parallel path below runs
            // exactly nbBlocs iterations, one per block.
            int nbBlocs = DefaultConfig.MinParallelLoopSize;

            // Sum computation
            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                    // The parallel sum is used only when it is enabled and the buffer holds more
                    // values than the configured threshold; smaller buffers take the sequential
                    // loop.
                    if (DefaultConfig.Parallelize && src.NbValues > DefaultConfig.MinImageSizeForParallelLoop)
                    {
                        object sync = new object();

                        // Each block builds its own partial sum without sharing, and only the
                        // final add to sum is locked, so there is one lock per block rather than
                        // one per value.
                        Parallel.For(0, nbBlocs, (_) =>
                        {
                            int s = src.NbValues / nbBlocs;
                            int index = _ * s;
                            // Each block covers s values and the last block also takes the
                            // remainder. Example: NbValues = 10 and nbBlocs = 4 give s = 2 and the
                            // ranges [0,2), [2,4), [4,6) and [6,10). If NbValues is smaller than
                            // nbBlocs, s is 0 and the last block covers everything.
                            int ei = (_ < nbBlocs - 1 ? (_ + 1) * s : src.NbValues);
                            double temp = 0.0;

                            for (int i = index; i < ei; i++)
                            {
                                temp += src[i];
                            }

                            // The lock is required because several blocks may finish at once and
                            // sum = sum + temp is not atomic for doubles; without it, partial sums
                            // could be lost.
                            lock (sync)
                            {
                                sum = sum + temp;
                            }
                        }
                        );
                    }
                    else
                    {
                        for (int i = 0; i < src.NbValues; i++)
                        {
                            sum += src[i];
                        }
                    }
                    break;

                // Color data is read per pixel and channel, so the blocks are ranges of pixels and
                // three channel totals are kept in t.
                case BufferFormat.FormatColor:
                    double[] t = new double[3];

                    if (DefaultConfig.Parallelize && src.NbValues > DefaultConfig.MinImageSizeForParallelLoop)
                    {
                        // Each channel array has one slot per block, and a block writes only its
                        // own slot _, so the parallel loop needs no lock; the slots are combined
                        // after Parallel.For returns.
                        var temp = new
                        {
                            temp0 = new double[nbBlocs],
                            temp1 = new double[nbBlocs],
                            temp2 = new double[nbBlocs]
                        };

                        Parallel.For(0, nbBlocs, (_) =>
                        {
                            int s = src.NbPixels / nbBlocs;
                            int index = _ * s;
                            int ei = (_ < nbBlocs - 1 ? (_ + 1) * s : src.NbPixels);

                            for (int i = index; i < ei; i++)
                            {
                                temp.temp0[_] += src[i, Channel.C0];
                                temp.temp1[_] += src[i, Channel.C1];
                                temp.temp2[_] += src[i, Channel.C2];
                            }
                        }
                        );

                        // Merges the per-block partial sums into the three channel totals
                        // sequentially, after every block has completed.
                        for (int i = 0; i < nbBlocs; i++)
                        {
                            t[0] += temp.temp0[i];
                            t[1] += temp.temp1[i];
                            t[2] += temp.temp2[i];
                        }
                    }
                    else
                    {
                        for (int i = 0; i < src.NbPixels; i++)
                        {
                            t[0] += src[i, Channel.C0];
                            t[1] += src[i, Channel.C1];
                            t[2] += src[i, Channel.C2];
                        }
                    }

                    // Dividing by the largest channel sum applies one common factor to all
                    // channels and keeps their ratios. Example: channel sums 2, 4 and 8 give sum =
                    // 8, so the channels then sum to 0.25, 0.5 and 1.
                    sum = t.Max();
                    break;
            }

            // Normalization
            if (sum != 0.0)
                sum = 1.0 / sum;
            else
                sum = 1.0;

            // sum now holds the multiplier: its reciprocal when non-zero, or 1 when the values
            // summed to exactly 0, in which case the data is copied unchanged.
            src.ForEachValue((i) =>
                {
                    dst[i] = src[i] * sum;
                }
            );

            return dst;
        }

        /// <summary>
        /// In-place form returning image, since the inner call writes directly into its dst
        /// argument.
        /// </summary>
        public static ImageBuffer DivideBySumOfAbs(ImageBuffer image)
        {
            DivideBySumOfAbs(image, image);
            return image;
        }

        /// <summary>
        /// Follows DivideBySum step for step but sums absolute values, so negative values cannot
        /// cancel positive ones and the divisor is zero only when every value is zero. Example:
        /// values 2, -3 and 5 give a divisor of 10 and become 0.2, -0.3 and 0.5, whose absolute
        /// values sum to 1.
        /// </summary>
        public static ImageBuffer DivideBySumOfAbs(ImageBuffer src, ImageBuffer dst)
        {
            double sum = 0.0;
            int nbBlocs = DefaultConfig.MinParallelLoopSize;

            // Sum computation
            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                    if (DefaultConfig.Parallelize && src.NbValues > DefaultConfig.MinImageSizeForParallelLoop)
                    {
                        object sync = new object();

                        Parallel.For(0, nbBlocs, (_) =>
                        {
                            int s = src.NbValues / nbBlocs;
                            int index = _ * s;
                            int ei = (_ < nbBlocs - 1 ? (_ + 1) * s : src.NbValues);
                            double temp = 0.0;

                            for (int i = index; i < ei; i++)
                            {
                                temp += Math.Abs(src[i]);
                            }

                            lock (sync)
                            {
                                sum = sum + temp;
                            }
                        }
                        );
                    }
                    else
                    {
                        for (int i = 0; i < src.NbValues; i++)
                        {
                            sum += Math.Abs(src[i]);
                        }
                    }
                    break;

                // Absolute sums are kept per channel; the largest of the three becomes the common
                // divisor at the end of this case.
                case BufferFormat.FormatColor:
                    double[] t = new double[3];

                    if (DefaultConfig.Parallelize && src.NbValues > DefaultConfig.MinImageSizeForParallelLoop)
                    {
                        var temp = new
                        {
                            temp0 = new double[nbBlocs],
                            temp1 = new double[nbBlocs],
                            temp2 = new double[nbBlocs]
                        };

                        Parallel.For(0, nbBlocs, (_) =>
                        {
                            int s = src.NbPixels / nbBlocs;
                            int index = _ * s;
                            int ei = (_ < nbBlocs - 1 ? (_ + 1) * s : src.NbPixels);

                            for (int i = index; i < ei; i++)
                            {
                                temp.temp0[_] += Math.Abs(src[i, Channel.C0]);
                                temp.temp1[_] += Math.Abs(src[i, Channel.C1]);
                                temp.temp2[_] += Math.Abs(src[i, Channel.C2]);
                            }
                        }
                        );

                        for (int i = 0; i < nbBlocs; i++)
                        {
                            t[0] += temp.temp0[i];
                            t[1] += temp.temp1[i];
                            t[2] += temp.temp2[i];
                        }
                    }
                    else
                    {
                        for (int i = 0; i < src.NbPixels; i++)
                        {
                            t[0] += Math.Abs(src[i, Channel.C0]);
                            t[1] += Math.Abs(src[i, Channel.C1]);
                            t[2] += Math.Abs(src[i, Channel.C2]);
                        }
                    }

                    sum = t.Max();
                    break;
            }

            // Normalization
            if (sum != 0.0)
                sum = 1.0 / sum;
            else
                sum = 1.0;

            // Every value is multiplied by the same factor; an all-zero source gives a factor of 1
            // and an all-zero output.
            src.ForEachValue((i) =>
                {
                    dst[i] = src[i] * sum;
                }
            );

            return dst;
        }

        /// <summary>
        /// In-place form returning image; the inner call writes directly into image.
        /// </summary>
        public static ImageBuffer DivideByMaxSum(ImageBuffer image)
        {
            DivideByMaxSum(image, image);
            return image;
        }

        /// <summary>
        /// Divides by the larger of the total positive mass and the total negative mass, so the
        /// bigger of the two totals maps to magnitude 1. Example: values 3, -5 and 1 give sumPos =
        /// 4 and sumNeg = -5; the divisor is 5 and the results are 0.6, -1 and 0.2.
        /// </summary>
        public static ImageBuffer DivideByMaxSum(ImageBuffer src, ImageBuffer dst)
        {
            double sumPos = 0.0;
            double sumNeg = 0.0;
            int nbBlocs = DefaultConfig.MinParallelLoopSize;

            // Sum computation
            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                    if (DefaultConfig.Parallelize && src.NbValues > DefaultConfig.MinImageSizeForParallelLoop)
                    {
                        object sync = new object();
                        Parallel.For(0, nbBlocs, (_) =>
                        {
                            int s = src.NbValues / nbBlocs;
                            int index = _ * s;
                            int ei = (_ < nbBlocs - 1 ? (_ + 1) * s : src.NbValues);
                            double posTemp = 0.0;
                            double negTemp = 0.0;

                            for (int i = index; i < ei; i++)
                            {
                                // Zero goes to the negative branch, where it adds nothing, so
                                // zeros change neither total.
                                if (src[i] > 0.0)
                                    posTemp += src[i];
                                else
                                    negTemp += src[i];
                            }

                            // Both totals are updated under one lock, so each block's pair of
                            // partial sums is added as a unit.
                            lock (sync)
                            {
                                sumPos += posTemp;
                                sumNeg += negTemp;
                            }
                        }
                        );
                    }
                    else
                    {
                        for (int i = 0; i < src.NbValues; i++)
                        {
                            if (src[i] > 0.0)
                                sumPos += src[i];
                            else
                                sumNeg += src[i];
                        }
                    }
                    break;


                // Positive and negative totals are kept separately for each channel, six
                // accumulators in all.
                case BufferFormat.FormatColor:
                    double[] pos = new double[3];
                    double[] neg = new double[3];
                    if (DefaultConfig.Parallelize && src.NbValues > DefaultConfig.MinImageSizeForParallelLoop)
                    {
                        // Six per-block arrays with one slot per block in each; blocks write only
                        // their own slot, so the parallel loop needs no lock.
                        var temp = new
                        {
                            posTemp0 = new double[nbBlocs],
                            negTemp0 = new double[nbBlocs],
                            posTemp1 = new double[nbBlocs],
                            negTemp1 = new double[nbBlocs],
                            posTemp2 = new double[nbBlocs],
                            negTemp2 = new double[nbBlocs]
                        };

                        Parallel.For(0, nbBlocs, (_) =>
                        {
                            int s = src.NbPixels / nbBlocs;
                            int index = _ * s;
                            int ei = (_ < nbBlocs - 1 ? (_ + 1) * s : src.NbPixels);

                            for (int i = index; i < ei; i++)
                            {
                                if (src[i, Channel.C0] > 0.0)
                                    temp.posTemp0[_] += src[i, Channel.C0];
                                else
                                    temp.negTemp0[_] += src[i, Channel.C0];

                                if (src[i, Channel.C1] > 0.0)
                                    temp.posTemp1[_] += src[i, Channel.C1];
                                else
                                    temp.negTemp1[_] += src[i, Channel.C1];

                                if (src[i, Channel.C2] > 0.0)
                                    temp.posTemp2[_] += src[i, Channel.C2];
                                else
                                    temp.negTemp2[_] += src[i, Channel.C2];
                            }
                        }
                        );

                        for (int i = 0; i < nbBlocs; i++)
                        {
                            pos[0] += temp.posTemp0[i];
                            neg[0] += temp.negTemp0[i];
                            pos[1] += temp.posTemp1[i];
                            neg[1] += temp.negTemp1[i];
                            pos[2] += temp.posTemp2[i];
                            neg[2] += temp.negTemp2[i];
                        }
                    }
                    else
                    {
                        for (int i = 0; i < src.NbPixels; i++)
                        {
                            if (src[i, Channel.C0] > 0.0)
                                pos[0] += src[i, Channel.C0];
                            else
                                neg[0] += src[i, Channel.C0];

                            if (src[i, Channel.C1] > 0.0)
                                pos[1] += src[i, Channel.C1];
                            else
                                neg[1] += src[i, Channel.C1];

                            if (src[i, Channel.C2] > 0.0)
                                pos[2] += src[i, Channel.C2];
                            else
                                neg[2] += src[i, Channel.C2];
                        }
                    }
                    // The largest positive channel total and the most negative channel total are
                    // chosen independently and may come from different channels. Example: pos =
                    // {4, 6, 1} and neg = {-2, -7, 0} give sumPos = 6 and sumNeg = -7.
                    sumPos = pos.Max();
                    sumNeg = neg.Min();
                    break;
            }

            // Normalization
            sumNeg = -sumNeg;
            // sumNeg is now a magnitude; the larger of the two magnitudes becomes the divisor.
            if (sumNeg > sumPos)
                sumPos = sumNeg;

            // A divisor of 0 occurs when nothing non-zero was summed, including a format that
            // matched no case; it becomes a factor of 1.
            if (sumPos != 0.0)
                sumPos = 1.0 / sumPos;
            else
                sumPos = 1.0;

            // Here iteration follows dst's indices while values are read from src, so dst must not
            // have indices beyond those of src.
            dst.ForEachValue((i) =>
            {
                dst[i] = src[i] * sumPos;
            }
            );

            return dst;
        }

        /// <summary>
        /// Mean and std dev normalization. src will not be changed if dst is set.
        /// </summary>
        public static void MeanStdDev(ImageBuffer src, ImageBuffer dst, double mean, double std)
        {
            // Both statistics are taken from src before any write, so the in-place overload still
            // standardizes using the original values. Example: curMean = 100, curStd = 20, mean =
            // 0 and std = 1 map 140 to 2 and 80 to -1.
            var curMean = Statistics.Mean(src);
            var curStd = Statistics.StandardDeviation(src);

            // A constant image has zero deviation; using 1 avoids a division by zero and maps
            // every value to the target mean, because src[i] - curMean is then 0.
            if (curStd == 0.0) curStd = 1.0;

            switch (src.Format)
            {
                case BufferFormat.FormatGrayScale:
                case BufferFormat.FormatColor:
                    src.ForEachValue((i) => {
                        double v = (src[i] - curMean) / curStd;
                        dst[i] = v * std + mean;
                    });
                    break;

                // Formats other than grayscale and color are rejected, after the statistics have
                // already been computed.
                default:
                    throw new SharpVisionException("Unsupported image buffer format");

            }
        }

        /// <summary>
        /// Mean and std dev normalization. Image will be changed.
        /// </summary>
        public static void MeanStdDev(ImageBuffer image, double mean, double std)
        {
            MeanStdDev(image, image, mean, std);
        }

        #region Obsolete

        internal static void DivideBySum(double[] src, double[] dst)
        {
            DivideBySum(src, dst, BufferFormat.FormatGrayScale);
        }

        /// <summary>
        /// Sequential equivalent of the ImageBuffer DivideBySum on a raw array. For color, src
        /// holds interleaved triples, with channel k of pixel p at index 3p + k. Its length must be
        /// a multiple of 3, or src[i + 1] and src[i + 2] run past the end.
        /// </summary>
        internal static void DivideBySum(double[] src, double[] dst, BufferFormat format)
        {
            double sum = 0;

            switch (format)
            {
                case BufferFormat.FormatGrayScale:
                    for (int i = 0; i < src.Length; i++)
                    {
                        sum += src[i];
                    }
                    break;

                case BufferFormat.FormatColor:
                    double[] t = new double[3];

                    for (int i = 0; i < src.Length; i += 3)
                    {
                        t[0] += src[i];
                        t[1] += src[i + 1];
                        t[2] += src[i + 2];
                    }

                    sum = t.Max();
                    break;
            }
            
            // Normalization
            if (sum != 0)
                sum = 1.0 / sum;
            else
                sum = 1.0;

            // dst is filled over its own length while src is read at the same index, so src must
            // be at least as long as dst; src and dst may be the same array.
            for (int i = 0; i < dst.Length; i++)
                dst[i] = src[i] * sum;
        }

        internal static void DivideBySumOfAbs(double[] src, double[] dst)
        {
            DivideBySumOfAbs(src, dst, BufferFormat.FormatGrayScale);
        }

        /// <summary>
        /// Array form of DivideBySumOfAbs, with the same interleaved color layout and length rules
        /// as the array DivideBySum; the divisor is the largest per-channel sum of absolute values.
        /// </summary>
        internal static void DivideBySumOfAbs(double[] src, double[] dst, BufferFormat format)
        {
            double sum = 0;

            switch (format)
            {
                case BufferFormat.FormatGrayScale:
                    for (int i = 0; i < src.Length; i++)
                    {
                        sum += Math.Abs(src[i]);
                    }
                    break;

                case BufferFormat.FormatColor:
                    double[] t = new double[3];

                    for (int i = 0; i < src.Length; i += 3)
                    {
                        t[0] += Math.Abs(src[i]);
                        t[1] += Math.Abs(src[i + 1]);
                        t[2] += Math.Abs(src[i + 2]);
                    }

                    sum = t.Max();
                    break;
            }            

            // Normalization
            if (sum != 0)
                sum = 1.0 / sum;
            else
                sum = 1.0;

            for (int i = 0; i < dst.Length; i++)
                dst[i] = src[i] * sum;
        }

        internal static void DivideByMaxSum(double[] src, double[] dst)
        {
            DivideByMaxSum(src, dst, BufferFormat.FormatGrayScale);
        }

        /// <summary>
        /// Array form of DivideByMaxSum: sums positive and non-positive values separately, per
        /// channel for interleaved color data, and divides by the larger magnitude. Example: {2,
        /// -1, 0, -4} gives sumPos = 2 and sumNeg = -5, so the factor is 1/5.
        /// </summary>
        internal static void DivideByMaxSum(double[] src, double[] dst, BufferFormat format)
        {
            // Sum compute
            double sumPos = 0;
            double sumNeg = 0;

            switch (format)
            {
                case BufferFormat.FormatGrayScale:
                    for (int i = 0; i < src.Length; i++)
                    {
                        if (src[i] > 0)
                            sumPos += src[i];
                        else
                            sumNeg += src[i];
                    }
                    break;

                case BufferFormat.FormatColor:
                    double[] pos = new double[3];
                    double[] neg = new double[3];

                    // Each step reads one interleaved pixel, and its channel values go to index 0,
                    // 1 or 2 of pos and neg.
                    for (int i = 0; i < src.Length; i += 3)
                    {
                        if (src[i] > 0)
                            pos[0] += src[i];
                        else
                            neg[0] += src[i];

                        if (src[i + 1] > 0)
                            pos[1] += src[i + 1];
                        else
                            neg[1] += src[i + 1];

                        if (src[i + 2] > 0)
                            pos[2] += src[i + 2];
                        else
                            neg[2] += src[i + 2];
                    }

                    sumPos = pos.Max();
                    sumNeg = neg.Min();
                    break;
            }

            // Normalization
            sumNeg = -sumNeg;
            // The larger magnitude of the positive and negative totals becomes the divisor, as in
            // the ImageBuffer version.
            if (sumNeg > sumPos)
                sumPos = sumNeg;

            if (sumPos != 0)
                sumPos = 1.0 / sumPos;
            else
                sumPos = 1.0;

            // As in the other array forms, src and dst may be the same array, because each output
            // reads only its own index.
            for (int i = 0; i < dst.Length; i++)
                dst[i] = src[i] * sumPos;
        }
        #endregion
    }
}
