/*
 * Gives a sub-band view of an in-place lifting wavelet buffer. Coefficient (x, y) of one band is
 * read or written at buffer position (decX + x * 2^L, decY + y * 2^L), so no data is copied.
 */
using System;

namespace SharpVision.Decompositions
{
    public class LiftingWaveletCoefsIndexer
    {
        private WaveletDetailType m_type;
        private ImageBuffer m_source;
        private int m_level;
        /// <summary>
        /// Sampling stride 2^L. With source width 512 and L = 1, Width is 512 / 2 = 256.
        /// </summary>
        private int m_powLevel;

        /// <summary>
        /// Offsets of the detail band inside each stride cell; both stay 0 for the approximation
        /// view.
        /// </summary>
        private int decX;
        private int decY;

        internal LiftingWaveletCoefsIndexer(ImageBuffer source, int nbLevels)
        {
            decX = 0;
            decY = 0;

            m_source = source;
            m_level = nbLevels;
            m_powLevel = (int)Math.Pow(2, nbLevels);
        }

        /// <summary>
        /// Level 0 gives stride 2 and offsets of 1. Diagonal reads odd columns of odd rows,
        /// Horizontal reads even columns of odd rows, and Vertical reads odd columns of even rows.
        /// </summary>
        internal LiftingWaveletCoefsIndexer(ImageBuffer source, WaveletDetailType type, int level) : this(source, level + 1)
        {
            m_type = type;

            switch (type)
            {
                case WaveletDetailType.Diagonal:
                    decX = m_powLevel / 2;
                    decY = m_powLevel / 2;
                    break;
                case WaveletDetailType.Horizontal:
                    decY = m_powLevel / 2;
                    break;
                case WaveletDetailType.Vertical:
                    decX = m_powLevel / 2;
                    break;
            }
        }

        public int Width
        {
            get
            {
                return m_source.Width / m_powLevel;
            }
        }

        public int Height
        {
            get
            {
                return m_source.Height / m_powLevel;
            }
        }

        public double this[int x, int y]
        {
            get
            {
                return m_source[decX + x * m_powLevel, decY + y * m_powLevel];
            }
            set
            {
                // Values are narrowed to float when stored in the buffer.
                m_source[decX + x * m_powLevel, decY + y * m_powLevel] = (float)value;
            }
        }

        public double this[int x, int y, Channel channel]
        {
            get
            {
                return m_source[decX + x * m_powLevel, decY + y * m_powLevel, channel];
            }
            set
            {
                m_source[decX + x * m_powLevel, decY + y * m_powLevel, channel] = (float)value;
            }
        }
    }
}
