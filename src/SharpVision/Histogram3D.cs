/*
 * Builds a three-dimensional histogram over all three channels of color ImageBuffers, kept as a
 * flat cube of nbBins cubed counts. Add accumulates pixels, NormalizeAsPdf scales the counts by
 * the number of pixels added, and BackProject turns each pixel into the value of its bin. With 256
 * bins the cube holds 16,777,216 doubles.
 */
using System;

namespace SharpVision{
    /// <summary>
    ///  3D histogram of colored ImageBuffers
    /// </summary>
    public class Histogram3D : HistogramBase{
        #region Members
        /// <summary>
        /// Memory-accelerator to speed up the histogram accesses
        /// </summary>
        private int m_nbBins2;
        #endregion

        #region Constructors
        /// <summary>
        /// Recomputes the cached square of the bin count, which is not a base field.
        /// </summary>
        public Histogram3D(Histogram3D src) : base(src) {
            m_nbBins2 = m_nbBins * m_nbBins;
        }
        public Histogram3D(ImageBuffer src, double minRange, double maxRange, int nbBins) : this(minRange, maxRange, nbBins) {
            Add(src);
        }

        public Histogram3D(ImageBuffer src, int reductionFactor) : this(reductionFactor) {
            Add(src);
        }

        public Histogram3D(double minRange, double maxRange, int nbBins) : base(minRange, maxRange, nbBins) {
            m_histo = new double[m_nbBins * m_nbBins * m_nbBins];
            m_nbBins2 = m_nbBins * m_nbBins;
        }

        /// <summary>
        /// Range 0 to 255 with 256 &gt;&gt; (reductionFactor - 1) bins; a factor of 4 gives 32 bins
        /// and a 32,768-slot cube.
        /// </summary>
        public Histogram3D(int reductionFactor) : this(0, 255, 256 >> (reductionFactor-1)) {}
        #endregion
        
        protected override HistogramBase Clone() {
            return new Histogram3D(this);
        }

        public override void Add(ImageBuffer src) {
            if(src.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("3D Histograms can only be built for color ImageBuffers");

            // Adds every pixel to the count, even those the ranged branch skips.
            m_nbValues += src.NbPixels;

            double dec = Math.Log(m_nbBins, 2);
            // With range 0 to 255 and a power-of-two bin count, each channel is binned by a shift:
            // 32 bins give dec 5 and shift 3, so value 200 goes to bin 25.
            if(m_minRange == 0 && m_maxRange == 255 && m_nbBins <= 256 && (int)dec == dec) {
                int shift = 8 - (int)dec;

                src.ForEachPixel(i => { this[(int)src[i, Channel.C0] >> shift,
                                             (int)src[i, Channel.C1] >> shift,
                                             (int)src[i, Channel.C2] >> shift]++; }, false);
            } else {
                // The 1.001 factor keeps the range maximum below nbBins: with 32 bins over 0 to
                // 255, value 255 scales to 31.97, bin 31. A zero-width range uses nbBins as the
                // scale.
                double div = (m_maxRange - m_minRange != 0)  
                            ? m_nbBins / ((m_maxRange-m_minRange) * 1.001) //CAREFUL DIVISION FATAL PEDANTS
                            : m_nbBins;

                src.ForEachPixel(i => {
                    // A pixel is counted only when all three of its channels lie within the range.
                    if(src[i, Channel.C0] >= m_minRange && src[i, Channel.C0] <= m_maxRange &&
                       src[i, Channel.C1] >= m_minRange && src[i, Channel.C1] <= m_maxRange &&
                       src[i, Channel.C2] >= m_minRange && src[i, Channel.C2] <= m_maxRange)
                        this[(int)((src[i, Channel.C0]-m_minRange)*div),
                             (int)((src[i, Channel.C1]-m_minRange)*div),
                             (int)((src[i, Channel.C2]-m_minRange)*div)]++; }, false);
            }
        }
    
        public override void NormalizeAsPdf() {
            // An empty histogram is left unchanged, avoiding a division by zero.
            if(m_nbValues == 0)
                return;
            double invsize = 1.0 / m_nbValues;
            for(int i=0; i<m_nbBins; i++) {
                for(int j=0; j<m_nbBins; j++) {
                    for(int k=0; k<m_nbBins; k++) {
                        this[i,j,k] *= invsize;
                    }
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
            // Uses the same scale as the ranged branch of Add; a pixel with any channel out of
            // range gets m_minRange instead of a bin value.
            double div = m_nbBins / ((m_maxRange - m_minRange) * 1.001); //CAREFUL DIVISION FATAL PEDANTS

            src.ForEachPixel(delegate(int i) { 
                if(src[i, Channel.C0] >= m_minRange && src[i, Channel.C0] <= m_maxRange &&
                   src[i, Channel.C1] >= m_minRange && src[i, Channel.C1] <= m_maxRange &&
                   src[i, Channel.C2] >= m_minRange && src[i, Channel.C2] <= m_maxRange)
                    dst[i] = this[(int)((src[i, Channel.C0]-m_minRange)*div),
                                  (int)((src[i, Channel.C1]-m_minRange)*div),
                                  (int)((src[i, Channel.C2]-m_minRange)*div)];
                else 
                    dst[i] = m_minRange;});
            return dst;
        }
    
        /// <summary>
        /// The index is c0*nbBins2 + c1*nbBins + c2: with 32 bins, (1, 2, 3) reads slot 1024 + 64 +
        /// 3 = 1091.
        /// </summary>
        public double this[int c0Index, int c1Index, int c2Index] {
            get { return m_histo[c0Index * m_nbBins2 + c1Index * m_nbBins + c2Index]; }
            set { m_histo[c0Index * m_nbBins2 + c1Index * m_nbBins + c2Index] = value; }
        }
    }
}
