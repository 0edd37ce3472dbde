/*
 * Computes scalar statistics of an ImageBuffer: entropy, sum, mean, median, variance, global and
 * local extremes, and geometric moments. Sum, Variance, Max and Min split the flat value range
 * into DefaultConfig.MinParallelLoopSize blocks when DefaultConfig.Parallelize is set and the
 * image is large enough. Each block accumulates locally and merges into the shared result under a
 * lock. Mean and StandardDeviation are built on Sum and Variance. The local extremum searches
 * compare each pixel with its eight neighbours in a bordered copy, then pass the candidates to
 * CleanExtremums, which merges points that lie close together. The normalized moments are built on
 * the central moments, which are built on the raw moments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace SharpVision.Computation
{
    public class Statistics
    {
        #region Moments
        /// <summary>
        /// Calculate the Entropy of the Histogram
        /// </summary>
        /// <param name="im">image</param>
        public static double Entropy(ImageBuffer im)
        {
            // The histogram has 256 bins over 0 to 255. After NormalizeAsPdf the bin values are
            // read as probabilities p, and the result is the Shannon entropy -Σ p·log2 p in bits.
            Histogram1D hist = new Histogram1D(im, 0, 255, 256);
            double entropy = 0;
            hist.NormalizeAsPdf();
            // Empty bins are skipped because 0 · log2(0) would be 0 times negative infinity, which
            // is NaN. Example: two bins at 0.5 each give -(0.5·-1 + 0.5·-1) = 1 bit.
            for (int i = 0; i < 256; i++)
                if (hist[i] != 0)
                    entropy = entropy + hist[i] * Math.Log(hist[i], 2);

            return -entropy;
        }

        /// <summary>
        /// Calculate the Entropy of the Histogram
        /// </summary>
        /// <param name="im">image</param>
        /// <param name="min">minimum value (part of histogram to calculate entropy)</param>
        /// <param name="max">maximum value (part of histogram to calculate entropy)</param>
        public static double Entropy(ImageBuffer im, double min, double max)
        {
            // Same computation, but the 256 bins span [min, max] instead of [0, 255].
            Histogram1D hist = new Histogram1D(im, min, max, 256);
            double entropy = 0;
            hist.NormalizeAsPdf();
            for (int i = 0; i < 256; i++)
                if (hist[i] != 0)
                    entropy = entropy + hist[i] * Math.Log(hist[i], 2);
            return -entropy;
        }
        #endregion

        #region Sum
        /// <summary>
        /// Sum of all pixel values of the image
        /// </summary>
        /// <param name="im">Input image</param>
        public static double Sum(ImageBuffer im)
        {
            double ret = 0;
            // nbBlocs is the number of blocks the parallel loop runs, not a block size.
            int nbBlocs = DefaultConfig.MinParallelLoopSize;
            // Parallel only when enabled and the image has more than MinImageSizeForParallelLoop
            // values; smaller images use the plain loop below.
            if (DefaultConfig.Parallelize && im.NbValues > DefaultConfig.MinImageSizeForParallelLoop)
            {
                object sync = new object();
                Parallel.For(0, nbBlocs, (i) =>
                {
                    double temp = 0;
                    // Integer slicing: the last block also takes the remainder. Example: 10 values
                    // and 4 blocks give slice 2 and ranges [0,2), [2,4), [4,6), [6,10).
                    int slice = im.NbValues / nbBlocs;
                    int startingPoint = i * slice;
                    int endPoint = (i < nbBlocs - 1) ? (i + 1) * slice : im.NbValues;
                    for (int j = startingPoint; j < endPoint; j++)
                        temp += im[j];

                    // Each block adds its partial sum once, under the lock, so the shared total is
                    // not written concurrently. The order of these additions can vary between
                    // runs.
                    lock (sync)
                        ret += temp;
                });
            }
            else
            {
                for (int i = 0; i < im.NbValues; i++)
                    ret += im[i];
            }

            return ret;
        }
        #endregion

        #region Mean
        /// <summary>
        /// Calculate the mean of all values of the image
        /// </summary>
        /// <param name="im">Input image</param>
        public static double Mean(ImageBuffer im)
        {
            // An image with no values gives 0/0, which is NaN.
            return Sum(im) / im.NbValues;
        }
        #endregion

        #region Median
        /// <summary>
        /// Calculate the median of the image.
        /// </summary>
        /// <param name="im">Input image.</param>
        public static double Median(ImageBuffer im)
        {
            // The sort runs on the Buffer array of the copy returned by CreateCopy.
            double[] data = im.CreateCopy().Buffer;
            Array.Sort(data);
            // The index Height*Width/2 picks the middle value of an odd count; for an even count
            // it picks the upper of the two middle values. Example: 3×3 gives index 4, the fifth
            // of nine; 4×1 gives index 2, the third of four.
            int nb = im.Height * im.Width / 2;
            return data[nb];
        }

        public static double Median(ImageBuffer im, out Point medianLocation)
        {
            double[] data = im.CreateCopy().Buffer;
            // indexes starts as 0..n-1. Array.Sort(data, indexes) reorders it in step with data,
            // so indexes[k] keeps the original flat position of the k-th smallest value.
            int[] indexes = new int[data.Length];
            for (int i = 0; i < indexes.Length; ++i)
                indexes[i] = i;
            Array.Sort(data, indexes);
            int nb = im.Height * im.Width / 2;
            medianLocation = new Point();
            // The flat index is split by image width. Example: width 5 and index 12 give X = 2, Y
            // = 2.
            medianLocation.X = indexes[nb] % im.Width;
            medianLocation.Y = indexes[nb] / im.Width;
            return data[nb];
        }
        #endregion

        #region Variance & Standard Deviation
        /// <summary>
        /// Population variance computed in one pass as E[x²] - E[x]². Example: values 1, 2, 3 give
        /// mean 2 and mean of squares 14/3, so the variance is 14/3 - 4 ≈ 0.667.
        /// </summary>
        public static double Variance(ImageBuffer im)
        {
            double mean = 0;
            double mean2 = 0;

            int nbBlocs = DefaultConfig.MinParallelLoopSize;
            if (DefaultConfig.Parallelize && im.NbValues > DefaultConfig.MinImageSizeForParallelLoop)
            {
                object sync = new object();
                Parallel.For(0, nbBlocs, (i) =>
                {
                    double tempMean = 0;
                    double tempMean2 = 0;
                    int slice = im.NbValues / nbBlocs;
                    int startingPoint = i * slice;
                    int endPoint = (i < nbBlocs - 1) ? (i + 1) * slice : im.NbValues;
                    for (int j = startingPoint; j < endPoint; j++)
                    {
                        tempMean += im[j];
                        tempMean2 += (im[j] * im[j]);
                    }

                    // Both partial sums are merged in the same locked block so that they stay
                    // consistent with each other.
                    lock (sync)
                    {
                        mean += tempMean;
                        mean2 += tempMean2;
                    }
                });
            }
            else
            {
                for (int i = 0; i < im.NbValues; i++)
                {
                    mean += im[i];
                    mean2 += (im[i] * im[i]);
                }
            }

            // Both sums are divided by the count only after all blocks have merged.
            mean /= im.NbValues;
            mean2 /= im.NbValues;

            return mean2 - (mean * mean);
        }

        public static double StandardDeviation(ImageBuffer im)
        {
            // Standard deviation is the square root of the population variance above.
            return Math.Sqrt(Variance(im));
        }

        #endregion

        #region Max
        public static double Max(ImageBuffer im)
        {
            // The location is computed and then dropped; only the value is returned.
            Point location;
            return Max(im, out location);
        }

        public static double Max(ImageBuffer im, out Point maxLocation)
        {
            // The start values make any real value win the first comparison. If the image has no
            // values, double.MinValue is returned and maxLocation stays (0,0) because maxIndex
            // stays -1.
            double max = double.MinValue;
            int maxIndex = -1;
            maxLocation = new Point();

            int nbBlocs = DefaultConfig.MinParallelLoopSize;
            if (DefaultConfig.Parallelize && im.NbValues > DefaultConfig.MinImageSizeForParallelLoop)
            {
                object sync = new object();
                Parallel.For(0, nbBlocs, (i) =>
                {
                    double tempMax = double.MinValue;
                    int tempMaxIndex = -1;
                    int slice = im.NbValues / nbBlocs;
                    int startingPoint = i * slice;
                    int endPoint = (i < nbBlocs - 1) ? (i + 1) * slice : im.NbValues;
                    for (int j = startingPoint; j < endPoint; j++)
                    {
                        if (im[j] > tempMax)
                        {
                            tempMax = im[j];
                            tempMaxIndex = j;
                        }
                    }
                    lock (sync)
                    {
                        // Strict > keeps the current winner on ties, so among equal maxima from
                        // different blocks the reported index depends on which block takes the
                        // lock first. The sequential loop always keeps the first occurrence.
                        if (tempMax > max)
                        {
                            max = tempMax;
                            maxIndex = tempMaxIndex;
                        }
                    }
                });
            }
            else
            {
                for (int i = 0; i < im.NbValues; i++)
                {
                    if (im[i] > max)
                    {
                        max = im[i];
                        maxIndex = i;
                    }
                }
            }

            // The flat index becomes a point: Y is the row (index / Width) and X is the column
            // (index % Width).
            if (maxIndex != -1)
            {
                maxLocation.Y = maxIndex / im.Width;
                maxLocation.X = maxIndex % im.Width;
            }

            return max;
        }

        public static void LocalMax(ImageBuffer im, List<KeyValuePair<double, Point>> maxLocations)
        {
            // distThreshold 0 merges only points at exactly the same position, so each candidate
            // stays separate.
            LocalMax(im, maxLocations, 0);
        }

        public static void LocalMax(ImageBuffer im, List<KeyValuePair<double, Point>> maxLocations, int distThreshold)
        {
            // A copy with a one-pixel border, so that im[x,y] matches img2[x+1,y+1] and all eight
            // neighbours can be read without leaving the buffer, even at the image edge.
            ImageBuffer img2 = im.CreateCopyWithBorder(1);
            BufferFormat format = im.Format;
            if (format == BufferFormat.FormatGrayScale)
            {
                for (int y = 0; y < im.Height; ++y)
                {
                    for (int x = 0; x < im.Width; ++x)
                    {
                        // A pixel is kept when it is ≥ each of its eight neighbours (offset
                        // (x+1,y+1), the pixel itself, is skipped) and strictly greater than their
                        // mean. A flat area where all nine values are equal fails the mean test
                        // and is not reported.
                        if ((im[x, y]
                            >= img2[x, y] && im[x, y] >= img2[x + 1, y] && im[x, y] >= img2[x + 2, y] &&
                            im[x, y] >= img2[x, y + 1] && im[x, y] >= img2[x + 2, y + 1] &&
                            im[x, y] >= img2[x, y + 2] && im[x, y] >= img2[x + 1, y + 2] && im[x, y] >= img2[x + 2, y + 2] && im[x, y] > (img2[x, y] + img2[x + 1, y] + img2[x + 2, y] +
                                     img2[x, y + 1] + img2[x + 2, y + 1] + img2[x, y + 2] + img2[x + 1, y + 2] + img2[x + 2, y + 2]) / 8.0))
                            maxLocations.Add(new KeyValuePair<double, Point>(im[x, y], new Point(x, y)));
                    }
                }
            }
            else
                throw new SharpVisionException("Unsupported ImageBuffer format");

            // Nearby candidates are merged into averaged points, and the caller's list is
            // rewritten in place.
            CleanExtremums(maxLocations, distThreshold);
        }
        #endregion

        #region Min
        public static double Min(ImageBuffer im)
        {
            Point location;
            return Min(im, out location);
        }

        /// <summary>
        /// Mirror of Max(im, out Point): same blocks and lock, with &lt; and double.MaxValue as the
        /// starting value.
        /// </summary>
        public static double Min(ImageBuffer im, out Point minLocation)
        {
            double min = double.MaxValue;
            int minIndex = -1;
            minLocation = new Point();

            int nbBlocs = DefaultConfig.MinParallelLoopSize;
            if (DefaultConfig.Parallelize && im.NbValues > DefaultConfig.MinImageSizeForParallelLoop)
            {
                object sync = new object();
                Parallel.For(0, nbBlocs, (i) =>
                {
                    double tempMin = double.MaxValue;
                    int tempMinIndex = -1;
                    int slice = im.NbValues / nbBlocs;
                    int startingPoint = i * slice;
                    int endPoint = (i < nbBlocs - 1) ? (i + 1) * slice : im.NbValues;
                    for (int j = startingPoint; j < endPoint; j++)
                    {
                        if (im[j] < tempMin)
                        {
                            tempMin = im[j];
                            tempMinIndex = j;
                        }
                    }
                    lock (sync)
                    {
                        if (tempMin < min)
                        {
                            min = tempMin;
                            minIndex = tempMinIndex;
                        }
                    }
                });
            }
            else
            {
                for (int i = 0; i < im.NbValues; i++)
                {
                    if (im[i] < min)
                    {
                        min = im[i];
                        minIndex = i;
                    }
                }
            }

            if (minIndex != -1)
            {
                minLocation.Y = minIndex / im.Width;
                minLocation.X = minIndex % im.Width;
            }

            return min;
        }

        public static void LocalMin(ImageBuffer im, List<KeyValuePair<double, Point>> minLocations)
        {
            LocalMin(im, minLocations, 0);
        }

        /// <summary>
        /// Mirror of LocalMax: ≤ every neighbour and strictly below their mean. Only the grayscale
        /// format is accepted; any other format throws.
        /// </summary>
        public static void LocalMin(ImageBuffer im, List<KeyValuePair<double, Point>> minLocations, int distThreshold)
        {
            ImageBuffer img2 = im.CreateCopyWithBorder(1);
            BufferFormat format = im.Format;
            if (format == BufferFormat.FormatGrayScale)
            {
                for (int y = 0; y < im.Height; ++y)
                {
                    for (int x = 0; x < im.Width; ++x)
                    {
                        if ((im[x, y]
                            <= img2[x, y] && im[x, y] <= img2[x + 1, y] && im[x, y] <= img2[x + 2, y] &&
                            im[x, y] <= img2[x, y + 1] && im[x, y] <= img2[x + 2, y + 1] &&
                            im[x, y] <= img2[x, y + 2] && im[x, y] <= img2[x + 1, y + 2] && im[x, y] <= img2[x + 2, y + 2] && im[x, y] < (img2[x, y] + img2[x + 1, y] + img2[x + 2, y] +
                                     img2[x, y + 1] + img2[x + 2, y + 1] + img2[x, y + 2] + img2[x + 1, y + 2] + img2[x + 2, y + 2]) / 8.0))
                            minLocations.Add(new KeyValuePair<double, Point>(im[x, y], new Point(x, y)));
                    }
                }
            }
            else
                throw new SharpVisionException("Unsupported ImageBuffer format");

            CleanExtremums(minLocations, distThreshold);
        }
        #endregion

        #region Geometric moments
        /// <summary>
        /// Calculation of geometric moments for grayscale images after OpenCv function.
        /// </summary>
        public static double GeometricMoments(ImageBuffer im, int p, int q)
        {
            // Raw moment m_pq = Σ I(x,y)·x^p·y^q, where i is the column x and j is the row y. m00
            // is the sum of all values.
            double m = 0;
            for (int i = 0; i < im.Width; ++i)
                for (int j = 0; j < im.Height; ++j)
                    m += im[i, j] * Math.Pow(i, p) * Math.Pow(j, q);
            return m;
        }
        /// <summary>
        /// Calculation of central geometric moments for grayscale images after OpenCv function.
        /// </summary>
        public static double CentralGeometricMoments(ImageBuffer im, int p, int q)
        {
            double m = 0;
            // Centroid = (m10/m00, m01/m00). An image whose values sum to zero gives a zero
            // divisor here. Both centre values are recomputed on every call.
            double xCenter = GeometricMoments(im, 1, 0) / GeometricMoments(im, 0, 0);
            double yCenter = GeometricMoments(im, 0, 1) / GeometricMoments(im, 0, 0);
            for (int i = 0; i < im.Width; ++i)
                for (int j = 0; j < im.Height; ++j)
                    m += im[i, j] * Math.Pow(i - xCenter, p) * Math.Pow(j - yCenter, q);
            return m;
        }
        /// <summary>
        /// Calculation of the normalized central geometric moments for grayscale images after OpenCv function.
        /// </summary>
        public static double NormalizeCentralGeometricMoments(ImageBuffer im, int p, int q)
        {
            // η_pq = μ_pq / μ00^((p+q)/2 + 1). Example: p = 2, q = 0 gives exponent 2, so μ20 is
            // divided by μ00².
            double pq = (p + q) / 2.0 + 1;
            double mu00 = Math.Pow(CentralGeometricMoments(im, 0, 0), pq);
            return CentralGeometricMoments(im, p, q) / mu00;
        }
        #endregion

        private static void CleanExtremums(List<KeyValuePair<double, Point>> pointList)
        {
            // Overload that merges points within one pixel of each other.
            CleanExtremums(pointList, 1);
        }

        /// <summary>
        /// Groups points greedily. Each point joins the first existing group that has any member
        /// within distThreshold on both X and Y (Chebyshev distance); otherwise it starts a new
        /// group. Groups are never merged with each other later, so the result can depend on the
        /// order of the list.
        /// </summary>
        private static void CleanExtremums(List<KeyValuePair<double, Point>> pointList, int distThreshold)
        {
            List<List<KeyValuePair<double, Point>>> groupList = new List<List<KeyValuePair<double, Point>>>();
            foreach (KeyValuePair<double, Point> pair in pointList)
            {
                List<KeyValuePair<double, Point>> group = null;
                foreach (List<KeyValuePair<double, Point>> g in groupList)
                {
                    foreach (KeyValuePair<double, Point> pair2 in g)
                    {
                        if (System.Math.Abs(pair2.Value.X - pair.Value.X) <= distThreshold &&
                            System.Math.Abs(pair2.Value.Y - pair.Value.Y) <= distThreshold)
                        {
                            group = g;
                            break;
                        }
                    }
                    if (group != null)
                        break;
                }
                if (group == null)
                {
                    group = new List<KeyValuePair<double, Point>>();
                    groupList.Add(group);
                }
                group.Add(pair);
            }
            // The input list is replaced by one entry per group. Every group holds at least one
            // point, so meanCount is never zero here.
            pointList.Clear();
            foreach (List<KeyValuePair<double, Point>> group in groupList)
            {
                Point mean = new Point();
                double tmean = 0;
                int meanCount = 0;
                foreach (KeyValuePair<double, Point> pair in group)
                {
                    tmean += pair.Key;
                    mean.X += pair.Value.X;
                    mean.Y += pair.Value.Y;
                    meanCount++;
                }
                if (meanCount != 0)
                {
                    tmean /= meanCount;
                    // Positions are averaged with integer division, which truncates. Example:
                    // (2,3) with value 10 and (3,3) with value 20, at threshold 1, become one
                    // entry with value 15 at (2,3), since 5/2 = 2.
                    mean.X /= meanCount;
                    mean.Y /= meanCount;
                }
                pointList.Add(new KeyValuePair<double, Point>(tmean, mean));
            }
        }
    }
}
