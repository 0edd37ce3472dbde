/*
 * Builds a two-dimensional histogram from a chosen pair of channels of color ImageBuffers, kept as
 * a flat square table of nbBins by nbBins counts. Add can be called repeatedly to accumulate
 * several images, NormalizeAsPdf then divides every bin by the number of pixels added, and
 * BackProject maps each pixel of another image to the value of its bin.
 */
using System;

namespace SharpVision{
    /// <summary>
    ///  2D histogram of colored ImageBuffers
    /// </summary>
    public class Histogram2D : HistogramBase{
        #region Members
        /// <summary>
        /// First channel to build the histogram from
        /// </summary>
        private Channel m_channel1;

        /// <summary>
        /// Second channel to build the histogram from
        /// </summary>
        private Channel m_channel2;
        #endregion

        #region Constructors
        /// <summary>
        /// Copies the channel pair; the rest of the state is left to the base copy constructor.
        /// </summary>
        public Histogram2D(Histogram2D src) : base(src) {
            m_channel1 = src.m_channel1;
            m_channel2 = src.m_channel2;
        }
        public Histogram2D(ImageBuffer src, Channel channel1, Channel channel2, 
                           double minRange, double maxRange, int nbBins) 
                                : this( channel1, channel2, minRange, maxRange, nbBins) {
            Add(src);
        }

        public Histogram2D(ImageBuffer src, Channel channel1, Channel channel2, int reductionFactor) 
                                : this(channel1, channel2, reductionFactor) {
            Add(src);
        }

        public Histogram2D(Channel channel1, Channel channel2, double minRange, 
                           double maxRange, int nbBins) : base(minRange, maxRange, nbBins) {
            m_channel1 = channel1;
            m_channel2 = channel2;
            m_histo = new double[m_nbBins * m_nbBins];
        }

        /// <summary>
        /// Uses the range 0 to 255 with 256 &gt;&gt; (reductionFactor - 1) bins, so a factor of 1
        /// keeps 256 bins and a factor of 3 gives 64.
        /// </summary>
        public Histogram2D(Channel channel1, Channel channel2, int reductionFactor) 
            : this(channel1, channel2, 0, 255, 256 >> (reductionFactor-1)) {}
        #endregion

        protected override HistogramBase Clone() {
            return new Histogram2D(this);
        }

        public override void Add(ImageBuffer src) {
            if(src.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("2D Histograms can only be built for color ImageBuffers");
            // Counts every pixel of src, including those the ranged branch below skips, so
            // NormalizeAsPdf divides by the full pixel total.
            m_nbValues += src.NbPixels;

            double dec = Math.Log(m_nbBins, 2);
            // Fast branch: with the 0 to 255 range and a power-of-two bin count, a bin index is
            // the value shifted right; for 64 bins dec is 6, shift is 2, and value 200 lands in
            // bin 50.
            if(m_minRange == 0 && m_maxRange == 255 && m_nbBins <= 256 && (int)dec == dec) {
                int shift = 8 - (int)dec;

                src.ForEachPixel(i => { this[(int)src[i, m_channel1] >> shift,
                                             (int)src[i, m_channel2] >> shift]++; }, false);
            } else {
                // The 1.001 factor keeps the range maximum inside the last bin: range 0 to 100
                // with 10 bins maps 100 to 9.99, bin 9 rather than 10. A zero-width range uses
                // nbBins as the scale.
                double div = (m_maxRange - m_minRange != 0)  
                            ? m_nbBins / ((m_maxRange-m_minRange) * 1.001) //CAREFUL DIVISION FATAL PEDANTS
                            : m_nbBins;

                src.ForEachPixel(i => {
                    // A pixel is counted only when both of its channels lie within the range.
                    if(src[i, m_channel1] >= m_minRange && src[i, m_channel1] <= m_maxRange &&
                       src[i, m_channel2] >= m_minRange && src[i, m_channel2] <= m_maxRange)
                        this[(int)((src[i, m_channel1]-m_minRange)*div),
                             (int)((src[i, m_channel2]-m_minRange)*div)]++; }, false);

            }
        }
    
        public override void NormalizeAsPdf() {
            if(m_nbValues == 0)
                return;
            double invsize = 1.0 / m_nbValues;
            for(int j=0; j<m_nbBins; j++) {
                for(int i=0; i<m_nbBins; i++) {
                    this[j,i] *= invsize;
                }
            }
        }
        
        public override ImageBuffer BackProject(ImageBuffer src, ImageBuffer dst) {
            if(src.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("Backprojection can only be done on color ImageBuffers");

            if(dst == null)
                dst = new ImageBuffer(src.Width, src.Height, BufferFormat.FormatGrayScale);

            if(dst.Format != BufferFormat.FormatGrayScale)
                throw new SharpVisionException("Destination ImageBuffers must be grayscale");

            Helper.CheckSize(src, dst);

            // Same scale as the ranged branch of Add; with range 0 to 255 and 64 bins, value 200
            // gives 50.1, bin 50, matching the shift path.
            double div = m_nbBins / ((m_maxRange - m_minRange) * 1.001); //CAREFUL DIVISION FATAL PEDANTS

            src.ForEachPixel(delegate(int i) { 
                if(src[i, m_channel1] >= m_minRange && src[i, m_channel1] <= m_maxRange &&
                   src[i, m_channel2] >= m_minRange && src[i, m_channel2] <= m_maxRange)
                    dst[i] = this[(int)((src[i, m_channel1]-m_minRange)*div),
                                  (int)((src[i, m_channel2]-m_minRange)*div)];
                else 
                    dst[i] = m_minRange;});
            return dst;
        }
    
        /// <summary>
        /// Row-major by the first channel: with 64 bins, indexes (2, 5) read slot 2*64+5 = 133.
        /// </summary>
        public double this[int c1Index, int c2Index] {
            get { return m_histo[c1Index * m_nbBins + c2Index]; }
            set { m_histo[c1Index * m_nbBins + c2Index] = value; }
        }
    }
}
