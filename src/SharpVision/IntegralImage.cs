/*
 * Builds a summed-area table from an ImageBuffer so that the sum or mean of any axis-aligned box
 * can be read with four lookups. The bordered constructors first make a copy with borders and pass
 * it to the main constructor, which fills a table one row and one column larger than the buffer,
 * keeping row and column zero at zero. GetRectSum converts image coordinates to buffer coordinates
 * through the border sizes before reading the four corners. Dispose hands the table to the
 * MemoryPool when the pool is in use, and a guard flag keeps it from being handed back twice.
 */
using System;

namespace SharpVision
{
    /// <summary>
    /// Summed-area table of an image: each value is the sum of the source values above and to the left
    /// of it, itself included (IntegralImageR is the 45 degree rotated version). Row and column -1 hold
    /// zeros, so that a box starting on the first row or column of the buffer can be summed.
    /// </summary>
    public class IntegralImage : IDisposable
    {
        private bool m_disposed;

        /// <summary>
        /// Laid out as (bufferHeight + 1) rows of m_stride doubles; row 0 and the first
        /// m_nbChannels entries of each row stay zero, and they play the part of row and column -1.
        /// </summary>
        private double[] m_buffer;

        /// <summary>
        /// Doubles per table row: one extra pixel for the zero column, times the channel count; for
        /// example, a 10 pixel wide color buffer gives (10 + 1) * 3 = 33.
        /// </summary>
        private int m_stride;
        private int m_bufferWidth;
        private int m_bufferHeight;

        private int m_imageWidth;
        private int m_imageHeight;

        private int m_leftBorderWidth;
        private int m_rightBorderWidth;
        private int m_topBorderHeight;
        private int m_bottomBorderHeight;

        private BufferFormat m_format;
        private int m_nbChannels;

        #region CONSTRUCTORS / DESTRUCTOR / DISPOSE

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Also reached from the finalizer with disposing false, so an undisposed table still goes
        /// back to the pool; the m_disposed check makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (DefaultConfig.UseMemoryPool)
                {
                    MemoryPool.Pool.RegisterObject(m_buffer);
                }
                m_buffer = null;
                m_disposed = true;
            }
        }

        ~IntegralImage()
        {
            Dispose(false);
        }

        public IntegralImage(ImageBuffer source, int xBorderWidth, int yBorderWidth, BorderMode borderMode)
            : this(source.CreateCopyWithBorder(xBorderWidth, yBorderWidth, borderMode))
        { }

        public IntegralImage(ImageBuffer source, int xBorderWidth, int yBorderWidth)
            : this(source.CreateCopyWithBorder(xBorderWidth, yBorderWidth, DefaultConfig.BorderMode))
        { }

        public IntegralImage(ImageBuffer source, int borderWidth, BorderMode borderMode)
            : this(source, borderWidth, borderWidth, borderMode)
        { }

        public IntegralImage(ImageBuffer source, int borderWidth)
            : this(source, borderWidth, borderWidth, DefaultConfig.BorderMode)
        { }

        public IntegralImage(ImageBuffer source)
        {
            bool cacheExist;

            m_disposed = false;
            m_format = source.Format;

            m_bufferWidth = source.Width;
            m_bufferHeight = source.Height;
            m_leftBorderWidth = source.LeftBorderWidth;
            m_rightBorderWidth = source.RightBorderWidth;
            m_topBorderHeight = source.TopBorderHeight;
            m_bottomBorderHeight = source.BottomBorderHeight;
            m_imageWidth = source.ImageWidth;
            m_imageHeight = source.ImageHeight;

            switch (source.Format)
            {
                case BufferFormat.FormatGrayScale:
                    m_nbChannels = 1;
                    break;
                case BufferFormat.FormatColor:
                    m_nbChannels = 3;
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format.");
            }
            // A gray buffer 2 wide has a stride of 3, and its 2 lines give a 3-row table.
            m_stride = (m_bufferWidth + 1) * m_nbChannels;

            // The zero row and column are needed: a pooled array is asked for with clear set to
            // true, and a new array starts at zero.
            if (DefaultConfig.UseMemoryPool)
                m_buffer = MemoryPool.Pool.New<double>(m_stride * (m_bufferHeight + 1), true, out cacheExist);
            else
                m_buffer = new double[m_stride * (m_bufferHeight + 1)];

            // Each channel: running sum along the line plus the value of the line above
            int sourceStride = m_bufferWidth * m_nbChannels;
            for (int y = 0; y < m_bufferHeight; y++)
            {
                for (int c = 0; c < m_nbChannels; c++)
                {
                    double lineSum = 0;
                    // Starts at line y + 1 and skips the nbChannels zeros of column -1; i and j
                    // advance by nbChannels, so each channel is summed on its own.
                    int i = (y + 1) * m_stride + m_nbChannels + c;
                    for (int j = y * sourceStride + c; j < (y + 1) * sourceStride; j += m_nbChannels, i += m_nbChannels)
                    {
                        lineSum += source[j];
                        m_buffer[i] = lineSum + m_buffer[i - m_stride];
                    }
                }
            }
        }

        #endregion

        #region PROPERTIES

        public int LeftBorderWidth { get { return m_leftBorderWidth; } }
        public int RightBorderWidth { get { return m_rightBorderWidth; } }
        public int TopBorderHeight { get { return m_topBorderHeight; } }
        public int BottomBorderHeight { get { return m_bottomBorderHeight; } }

        public int ImageWidth { get { return m_imageWidth; } }

        public int ImageHeight { get { return m_imageHeight; } }

        public BufferFormat Format { get { return m_format; } }

        public double this[int x, int y]
        {
            get
            {
                // The +1 on both axes makes a coordinate of -1 read the zero row or column.
                return m_buffer[(y + 1) * m_stride + x + 1];
            }
        }

        public double this[int x, int y, Channel channel]
        {
            get
            {
                // Each pixel takes m_nbChannels consecutive doubles, and the channel's value sits
                // at offset (int)channel.
                return m_buffer[(y + 1) * m_stride + m_nbChannels * (x + 1) + (int)channel];
            }
        }

        #endregion

        #region OTHER

        /// <summary>
        /// Sum of the image values in the width x height rectangle centred on (x, y), in image coordinates.
        /// </summary>
        public double GetRectSum(int x, int y, int width, int height, Channel channel)
        {
            // The border width turns image x into buffer x, and -1 - width/2 gives the column just
            // left of the box; for example, x = 10, width 3 and no border give x1 = 8, so columns
            // 9 to 11 are summed. With an even width such as 4, x1 = 7 and columns 8 to 11 are
            // summed.
            int x1 = x + m_leftBorderWidth - 1 - width / 2;
            int y1 = y + m_topBorderHeight - 1 - height / 2;

            // The lower-right total, minus the strips above and to the left, plus the corner they
            // both removed; x1 and y1 must not go below -1.
            return this[x1 + width, y1 + height, channel] + this[x1, y1, channel]
                - this[x1 + width, y1, channel] - this[x1, y1 + height, channel];
        }

        public double GetRectMean(int x, int y, int width, int height, Channel channel)
        {
            // The division is done in double, so a zero width or height gives NaN or infinity
            // instead of an exception.
            return GetRectSum(x, y, width, height, channel) / (width * height);
        }

        #endregion
    }
}
