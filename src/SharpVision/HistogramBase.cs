namespace SharpVision{
    /// <summary>
    ///  Class defining an histogram with common properties.
    /// </summary>
    public abstract partial class HistogramBase{
        #region Members
        /// <summary>
        /// Minimum value in the histogram.
        /// </summary>
        protected double m_minRange;

        /// <summary>
        /// Maximum value in the histogram.
        /// </summary>
        protected double m_maxRange;
        
        /// <summary>
        /// Number of bins in the histogram.
        /// </summary>
        protected int m_nbBins;

        /// <summary>
        /// Number of values stored in the histogram.
        /// </summary>
        protected double m_nbValues;
        
        /// <summary>
        /// The histogram itself.
        /// </summary>
        protected double[] m_histo;
        #endregion

        #region Constructors
        /// <summary>
        /// The base constructor sets nothing. m_histo stays null and the range, bin count and value
        /// count stay zero until a derived constructor fills them, so every subclass has to
        /// allocate m_histo before the indexer is used.
        /// </summary>
        protected HistogramBase(){}
        #endregion
        /// <summary>
        /// Clone this histogram
        /// </summary>
        /// <returns>
        /// Clone as HistogramBase
        /// </returns>
        abstract protected HistogramBase Clone();
        
        /// <summary>
        /// Add the values of an image into the histogram.
        /// </summary>
        /// <param name="img">
        /// Image to be added.
        /// </param>
        abstract public void Add(ImageBuffer img);
        
        /// <summary>
        /// Normalize the histogram to fit a PDF.
        /// </summary>
        abstract public void NormalizeAsPdf();

        /// <summary>
        /// Back projects the histogram (i.e. likelihood of each pixel in the image 
        /// to be counted in this histogram).
        /// </summary>
        /// <param name="src">
        /// ImageBuffer to back-project.
        /// </param>
        /// <param name="dst">
        /// Destination to store the back-projection.
        /// </param>
        /// <returns>
        /// Back-projected ImageBuffer.
        /// </returns>
        abstract public ImageBuffer BackProject(ImageBuffer src, ImageBuffer dst);

        /// <summary>
        ///  Accessor to the histogram as a table.
        ///  Operator [index]
        /// </summary>
        public double this[int index] {
            // The indexer goes straight to m_histo with no range check of its own, so index must
            // lie in [0, m_histo.Length). Writing here changes a bin without touching m_nbValues.
            get { return m_histo[index]; }
            set { m_histo[index] = value; }
        }

    

    
    }
}
