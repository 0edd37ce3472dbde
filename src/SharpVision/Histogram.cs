/*
 * Counts the values of an ImageBuffer into bins over a [min, max] range, for grayscale or
 * three-channel color images. It also supports bin-wise arithmetic between histograms,
 * equalization, normalization into a probability distribution, and back projection. HistogramBase
 * holds the range, the bin count, the number of values seen and a flat bin array. Histogram1D
 * fixes the format on the first Add and allocates the array at that point, so a histogram built
 * from a range alone has no bins until an image is added. Equalize turns the bins into one output
 * level per bin, and BackProject then maps each pixel of an image through those bins.
 */
using System;
namespace SharpVision
{
    /// <summary>
    /// Based on openCV's CvHistogram, originally based on UTHistogram1D
    /// http://muonstorage.kek.jp/vun/common/UTIL/UT_STC/UTIL/UTIL_Dev/UTIL_DevIIC/UTHistogram1D/README
    /// and UTHistogram1DC
    /// http://muonstorage.kek.jp/vun/common/UTIL/UT_STC/UTIL/UTIL_Dev/UTIL_DevIIC/UTHistogram1DC/README.
    /// </summary>
    public abstract partial class HistogramBase
    {
        /// <summary>
        /// Used by Clone. The copy gets its own bin array, so changing it leaves src untouched. src
        /// must already have bins, which are created on its first Add.
        /// </summary>
        protected HistogramBase(HistogramBase src)
        {
            m_minRange = src.MinRange;
            m_maxRange = src.MaxRange;
            m_nbBins = src.NbBins;
            m_nbValues = src.m_nbValues;
            m_histo = new double[src.m_histo.Length];
            src.m_histo.CopyTo(m_histo, 0);
        }

        /// <summary>
        /// m_histo stays unallocated here; a subclass creates it once the image format, and
        /// therefore the bin layout, is known.
        /// </summary>
        protected HistogramBase(double minRange, double maxRange, int nbBins)
        {
            m_minRange = minRange;
            m_maxRange = maxRange;
            m_nbBins = nbBins;
            m_nbValues = 0;
        }

        /// <summary>
        /// Uses a fixed 0..255 range with 256 &gt;&gt; (reductionFactor - 1) bins: a factor of 1
        /// gives 256 bins, 2 gives 128 and 3 gives 64.
        /// </summary>
        protected HistogramBase(int reductionFactor)
            : this(0.0, 255.0, 256>>(reductionFactor-1))
        { }

        /// <summary>
        /// Add is virtual, so a subclass override runs here before that subclass's own constructor
        /// body.
        /// </summary>
        protected HistogramBase(ImageBuffer src, double minRange, double maxRange, int nbBins)
            : this(minRange, maxRange, nbBins)
        {
            this.Add(src);
        }

        public HistogramBase(ImageBuffer src, int reductionFactor)
            : this(reductionFactor)
        {
            this.Add(src);
        }

        public int NbBins
        {
            get
            {
                return m_nbBins;
            }
        }

        public double MinRange
        {
            get
            {
                return m_minRange;
            }
        }

        public double MaxRange
        {
            get
            {
                return m_maxRange;
            }
        }

        /// <summary>
        /// Adds the two histograms bin by bin, after checking they share the same range and bin
        /// count. The result is a clone of histo1, so it keeps histo1's format and value count
        /// rather than the combined count.
        /// </summary>
        public static HistogramBase operator +(HistogramBase histo1, HistogramBase histo2)
        {
            if(histo1.m_histo.Length != histo2.m_histo.Length ||
                histo1.m_minRange != histo2.m_minRange ||
                histo1.m_maxRange != histo2.m_maxRange ||
                histo1.m_nbBins != histo2.m_nbBins)
            {
                throw new SharpVisionException("Histograms must have the same type, size, minRange, etc.");
            }
            var result = histo1.Clone();
            for(int i=0; i<histo1.m_histo.Length; i++)
            {
                result.m_histo[i] += histo2.m_histo[i];
            }
            return result;
        }

        /// <summary>
        /// Subtracts bin by bin; nothing clamps the results, so bins can become negative.
        /// </summary>
        public static HistogramBase operator -(HistogramBase histo1, HistogramBase histo2)
        {
            if (histo1.m_histo.Length != histo2.m_histo.Length ||
                histo1.m_minRange != histo2.m_minRange ||
                histo1.m_maxRange != histo2.m_maxRange ||
                histo1.m_nbBins != histo2.m_nbBins)
            {
                throw new SharpVisionException("Histograms must have the same type, size, minRange, etc.");
            }
            var result = histo1.Clone();
            for (int i = 0; i < histo1.m_histo.Length; i++)
            {
                result.m_histo[i] -= histo2.m_histo[i];
            }
            return result;
        }

        public static HistogramBase operator *(HistogramBase histo1, HistogramBase histo2)
        {
            if (histo1.m_histo.Length != histo2.m_histo.Length ||
                histo1.m_minRange != histo2.m_minRange ||
                histo1.m_maxRange != histo2.m_maxRange ||
                histo1.m_nbBins != histo2.m_nbBins)
            {
                throw new SharpVisionException("Histograms must have the same type, size, minRange, etc.");
            }
            var result = histo1.Clone();
            for (int i = 0; i < histo1.m_histo.Length; i++)
            {
                result.m_histo[i] *= histo2.m_histo[i];
            }
            return result;
        }

        /// <summary>
        /// Divides bin by bin in double arithmetic. A zero bin in histo2 gives infinity, or NaN
        /// when the matching histo1 bin is also zero, instead of throwing.
        /// </summary>
        public static HistogramBase operator /(HistogramBase histo1, HistogramBase histo2)
        {
            if (histo1.m_histo.Length != histo2.m_histo.Length ||
                histo1.m_minRange != histo2.m_minRange ||
                histo1.m_maxRange != histo2.m_maxRange ||
                histo1.m_nbBins != histo2.m_nbBins)
            {
                throw new SharpVisionException("Histograms must have the same type, size, minRange, etc.");
            }
            var result = histo1.Clone();
            for (int i = 0; i < histo1.m_histo.Length; i++)
            {
                result.m_histo[i] /= histo2.m_histo[i];
            }
            return result;
        }

    }

    public class Histogram1D : HistogramBase
    {
        /// <summary>
        /// Stays Undefined until the first Add, which fixes the format and sizes the bin array to
        /// match it.
        /// </summary>
        private BufferFormat m_format;

        public Histogram1D(Histogram1D src) : base(src) { this.m_format = src.Format; }

        public Histogram1D(ImageBuffer src, double minRange, double maxRange, int nbBins) : this(minRange, maxRange, nbBins) { this.Add(src); }

        public Histogram1D(ImageBuffer src, int reductionFactor) : this(reductionFactor) { this.Add(src); }

        public Histogram1D(int reductionFactor) : base(reductionFactor) { m_format = BufferFormat.Undefined; }

        public Histogram1D(double minRange, double maxRange, int nbBins) : base(minRange, maxRange, nbBins) { m_format = BufferFormat.Undefined; }

        protected override HistogramBase Clone()
        {
            return new Histogram1D(this);
        }

        #region ADD

        /// <summary>
        /// Adds one image's values to the counts. Every Add after the first must use the same
        /// format as the first.
        /// </summary>
        public override void Add(ImageBuffer src)
        {
            if (m_format == BufferFormat.Undefined)
            {
                m_format = src.Format;
                // Grayscale uses one counter per bin. Color uses three interleaved counters per
                // bin, reached through this[bin, channel] at bin*3+channel.
                m_histo = new double[src.Format == BufferFormat.FormatGrayScale? m_nbBins : m_nbBins * 3];
            }
            else if (m_format != src.Format)
            {
                throw new SharpVisionException("Histogram and source ImageBuffer have incompatible formats");
            }
            // Counts every pixel, including out-of-range values that the normal path skips, so
            // m_nbValues can exceed the sum of the bins.
            m_nbValues += src.NbPixels;

            //fast path for 8bit histogram with full range (this is the most frequent case)
            if (m_minRange == 0 && m_maxRange == 255 && m_nbBins == 256)
            {
                // Here each value is cast straight to a bin index, so every value must lie in
                // 0..255; a value of 255.7 lands in bin 255.
                switch (m_format)
                {
                    case BufferFormat.FormatGrayScale:
                        src.ForEachPixel((i) =>
                        {
                            this[(int)(src[i])]++;
                        }, false);
                        return;
                    case BufferFormat.FormatColor:
                        src.ForEachPixel((i) =>
                        {
                            this[(int)(src[i,Channel.C0]), Channel.C0]++;
                            this[(int)(src[i, Channel.C1]), Channel.C1]++;
                            this[(int)(src[i, Channel.C2]), Channel.C2]++;
                        }, false);
                        return;
                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer format.");
                }
            }

            //normal path
            double div = (m_maxRange - m_minRange != 0.0) ? ((m_nbBins * 1) / ((m_maxRange - m_minRange) * 1.001)) : m_nbBins;
            // div maps a value to a bin, and the 1.001 factor keeps the maximum inside the last
            // bin. For range 0..100 with 10 bins, div is about 0.0999, so 100 maps to 9.99, which
            // is bin 9; plain 10/100 would give index 10. When min equals max, div is nbBins and
            // only that single value passes, landing in bin 0.
            switch (m_format)
            {
                case BufferFormat.FormatGrayScale:
                    src.ForEachPixel((i) =>
                    {
                        if (src[i] >= m_minRange && src[i] <= m_maxRange)
                            this[(int)((src[i] - m_minRange) * div)]++;
                    }, false);
                    return;
                case BufferFormat.FormatColor:
                    src.ForEachPixel((i) =>
                    {
                        // Each channel is range-checked on its own, so one pixel can add to some
                        // channels and not to others.
                        if (src[i, Channel.C0] >= m_minRange && src[i, Channel.C0] <= m_maxRange)
                            this[(int)((src[i, Channel.C0] - m_minRange) * div), Channel.C0]++;
                        if (src[i, Channel.C1] >= m_minRange && src[i, Channel.C1] <= m_maxRange)
                            this[(int)((src[i, Channel.C1] - m_minRange) * div), Channel.C1]++;
                        if (src[i, Channel.C2] >= m_minRange && src[i, Channel.C2] <= m_maxRange)
                            this[(int)((src[i, Channel.C2] - m_minRange) * div), Channel.C2]++;
                    }, false);
                    return;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format.");
            }

        }

        #endregion

        #region OTHER

        //this function returns the cumulative sums of the bins
        private double[] GetCumulative()
        {
            // Keeps a running sum of the bins. Color sums are kept per channel at the same
            // interleaved index 3*i+c that the bins use, so the last entry of each channel counts
            // its in-range values.
            double[] p_cumulative;
            switch (m_format)
            {
                case BufferFormat.FormatGrayScale:
                    //get the probabilities
                    p_cumulative = new double[m_nbBins];
                    p_cumulative[0] = this[0];
                    for (int i = 1; i < m_nbBins; i++)
                    {
                        p_cumulative[i] = p_cumulative[i - 1] + this[i];
                    }

                    return p_cumulative;
                case BufferFormat.FormatColor:
                    p_cumulative = new double[m_nbBins * 3];
                    p_cumulative[0] = this[0, Channel.C0];
                    p_cumulative[1] = this[0, Channel.C1];
                    p_cumulative[2] = this[0, Channel.C2];
                    for (int i = 1; i < m_nbBins; i++)
                    {
                        p_cumulative[3 * i] = p_cumulative[3 * (i - 1)] + this[i, Channel.C0];
                        p_cumulative[3 * i + 1] = p_cumulative[3 * (i - 1) + 1] + this[i, Channel.C1];
                        p_cumulative[3 * i + 2] = p_cumulative[3 * (i - 1) + 2] + this[i, Channel.C2];
                    }
                    return p_cumulative;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format.");
            }
        }

        /// <summary>
        /// Equalizes this histogram. In other words, this method alters/optimizes the content
        /// so that the integration of values is linear (i.e. normalizing the probability).
        /// </summary>
        public void Equalize()
        {
            // Replaces each bin with round((cdf[i]-cdf[0])/(n-cdf[0])*MaxRange), so afterwards the
            // bins form a lookup table rather than counts. For counts 1, 1, 2 with MaxRange 255,
            // the cdf is 1, 2, 4 and the bins become 0, 85, 255.
            double[] cumulative = GetCumulative();
            switch (m_format)
            {
                case BufferFormat.FormatGrayScale:
                    for (int i = 0; i < m_nbBins; i++)
                        this[i] = Math.Round((cumulative[i] - cumulative[0])/(m_nbValues - cumulative[0])*MaxRange);
                    return;
                case BufferFormat.FormatColor:
                    for (int i = 0; i < m_nbBins; i++)
                    {
                        // cumulative[0], [1] and [2] are the first-bin sums of C0, C1 and C2 under
                        // the interleaved layout, and each serves as the offset for its own
                        // channel.
                        this[i, Channel.C0] = Math.Round((cumulative[3 * i    ] - cumulative[0])/(m_nbValues - cumulative[0])*MaxRange);
                        this[i, Channel.C1] = Math.Round((cumulative[3 * i + 1] - cumulative[1])/(m_nbValues - cumulative[1])* MaxRange);
                        this[i, Channel.C2] = Math.Round((cumulative[3 * i + 2] - cumulative[2])/(m_nbValues - cumulative[2])* MaxRange);
                    }
                    return;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format.");
            }
        }

        public override void NormalizeAsPdf()
        {
            // Divides every bin by the number of values seen, so each channel sums to 1 when all
            // values were in range. An empty histogram is left unchanged rather than divided by
            // zero.
            if (m_nbValues != 0)
            {
                for (int i = 0; i < m_histo.Length; i++)
                {
                    m_histo[i] /= m_nbValues;
                }
            }
        }

        /// <summary>
        /// Replaces each pixel with the content of the bin it falls into, and gives out-of-range
        /// pixels minRange. After Equalize, this applies the equalization table to the image.
        /// </summary>
        public override ImageBuffer BackProject(ImageBuffer src, ImageBuffer dst)
        {
            if (m_format != src.Format)
            {
                throw new SharpVisionException("Histogram and source ImageBuffer format must be the same.");
            }
            dst = Helper.CheckSizeAndFormat(src, dst);
            // Uses the same mapping as Add's normal path. For 0..255 with 256 bins, div is about
            // 1.0029, so any integer value k up to 255 lands in bin k, as it does on Add's fast
            // path.
            double div = (m_nbBins*1)/((m_maxRange - m_minRange)*1.001);
            switch(m_format)
            {
                case BufferFormat.FormatGrayScale:
                    dst.ForEachPixel((i) =>
                        {
                            if (src[i] >= m_minRange && src[i] <= m_maxRange)
                                dst[i] = this[(int)((src[i] - m_minRange) * div)];
                            else
                                dst[i] = m_minRange;
                        });
                    break;
                case BufferFormat.FormatColor:
                    dst.ForEachPixel((i) =>
                        {
                            if (src[i, Channel.C0] >= m_minRange && src[i, Channel.C0] <= m_maxRange)
                                dst[i, Channel.C0] = this[(int)((src[i, Channel.C0] - m_minRange) * div), Channel.C0];
                            else
                                dst[i, Channel.C0] = m_minRange;

                            if (src[i, Channel.C1] >= m_minRange && src[i, Channel.C1] <= m_maxRange)
                                dst[i, Channel.C1] = this[(int)((src[i, Channel.C1] - m_minRange) * div), Channel.C1];
                            else
                                dst[i, Channel.C1] = m_minRange;

                            if (src[i, Channel.C2] >= m_minRange && src[i, Channel.C2] <= m_maxRange)
                                dst[i, Channel.C2] = this[(int)((src[i, Channel.C2] - m_minRange) * div), Channel.C2];
                            else
                                dst[i, Channel.C2] = m_minRange;
                        });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format.");
            }

            return dst;
        }

        #endregion

        #region PROPERTIES

        public BufferFormat Format { get { return m_format; } }

        /// <summary>
        /// For a color histogram this reads the raw interleaved array, so index 3 is the first
        /// channel of bin 1.
        /// </summary>
        public double this[int binIndex]
        {
            get
            {
                return this.m_histo[binIndex];
            }
            set
            {
                this.m_histo[binIndex] = value;
            }
        }

        /// <summary>
        /// A bin sits at binIndex*3 plus the channel's integer value, so every bin occupies three
        /// consecutive elements.
        /// </summary>
        public double this[int binIndex, Channel channel]
        {
            get
            {
                return this.m_histo[binIndex * 3 + (int)channel];
            }
            set
            {
                this.m_histo[binIndex * 3 + (int)channel] = value;
            }
        }

        #endregion
    }
}
