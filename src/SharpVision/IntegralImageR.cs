/*
 * Builds and queries a table of summed values for a grayscale or three-channel ImageBuffer,
 * covering any border the buffer carries. GetRectSum reads it with the four-corner pattern of a
 * 45-degree rotated summed-area table. The constructor fills the table in two passes. First, a
 * forward pass top to bottom seeds row 0 and columns 0 and 1, then applies
 * T(x,y)=T(x-1,y-1)+T(x-1,y)-T(x-2,y-1)+I(x,y). Second, a backward pass from the bottom right adds
 * T(x-1,y+1)-T(x-2,y). The array may come from MemoryPool and is handed back to it on disposal.
 */
using System;

namespace SharpVision
{
    public class IntegralImageR: IDisposable
    {
        /// <summary>
        /// Makes Dispose run its work only once.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Holds the table row-major with m_stride doubles per row; a color table stores three
        /// interleaved channel values per cell.
        /// </summary>
        private double[] m_buffer;

        private int m_stride;
        private int m_bufferWidth;
        private int m_bufferHeight;

        /// <summary>
        /// Size without borders; the table itself spans the full bordered Width by Height.
        /// </summary>
        private int m_imageWidth;
        private int m_imageHeight;

        /// <summary>
        /// Border sizes of the source buffer. GetRectSum adds them so that callers can pass
        /// inner-image coordinates.
        /// </summary>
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
        /// Both explicit disposal and the finalizer return the buffer to MemoryPool when pooling is
        /// enabled.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if(DefaultConfig.UseMemoryPool)
                {
                    MemoryPool.Pool.RegisterObject(m_buffer);
                }
                m_buffer = null;
                m_disposed = true;
            }
        }

        ~IntegralImageR()
        {
            Dispose(false);
        }

        /// <summary>
        /// Builds the table over a bordered copy of source, so corners that reach past the image
        /// edge still fall inside the buffer; borderMode decides what the border holds.
        /// </summary>
        public IntegralImageR(ImageBuffer source, int xBorderWidth, int yBorderWidth, BorderMode borderMode)
            : this(source.CreateCopyWithBorder(xBorderWidth, yBorderWidth, borderMode))
        { }

        public IntegralImageR(ImageBuffer source, int xBorderWidth, int yBorderWidth)
            : this(source.CreateCopyWithBorder(xBorderWidth, yBorderWidth, DefaultConfig.BorderMode))
        { }

        public IntegralImageR(ImageBuffer source, int borderWidth, BorderMode borderMode)
            : this(source, borderWidth, borderWidth, borderMode)
        { }

        public IntegralImageR(ImageBuffer source, int borderWidth)
            : this(source,borderWidth,borderWidth,DefaultConfig.BorderMode)
        { }

        /// <summary>
        /// Only grayscale and color formats are handled; any other format falls through to the
        /// throw at the end.
        /// </summary>
        public IntegralImageR(ImageBuffer source)
        {
            double current = 0, colorCurrent0 = 0, colorCurrent1 = 0;
            bool cacheExist;

            m_disposed = false;

            m_format = source.Format;

            //size
            m_bufferWidth = source.Width;
            m_bufferHeight = source.Height;
            m_leftBorderWidth = source.LeftBorderWidth;
            m_rightBorderWidth = source.RightBorderWidth;
            m_topBorderHeight = source.TopBorderHeight;
            m_bottomBorderHeight = source.BottomBorderHeight;
            m_imageWidth = source.ImageWidth;
            m_imageHeight = source.ImageHeight;
            

            switch(source.Format)
            {
                case BufferFormat.FormatGrayScale:
                    m_nbChannels = 1;
                    m_stride = m_bufferWidth*m_nbChannels;

                    if (DefaultConfig.UseMemoryPool)
                    {
                        m_buffer = MemoryPool.Pool.New<double>(m_bufferWidth * m_bufferHeight * m_nbChannels, true, out cacheExist);
                    }
                    else
                    {
                        m_buffer = new double[m_bufferWidth * m_bufferHeight * m_nbChannels];
                    }
                    
                    //first line
                    current = 0;
                    // Row 0 is a running sum along x, which is what the forward recurrence gives
                    // when every row above is zero.
                    for (int i = 0; i < m_bufferWidth; ++i)
                    {
                        current += source[i, 0];
                        this[i, 0] = current;
                    }

                    //first column (to define the beginning of the next loop)
                    for (int i = 0; i < m_bufferHeight; ++i)
                        this[0, i] = source[0, i];

                    //2nd Column
                    this[1, 0] = (this[0, 0]) + source[1, 0];
                    // Column 1 is the recurrence with T(-1,y) taken as zero and column 0 holding
                    // raw values, giving I(0,y-1)+I(0,y)+I(1,y).
                    for (int i = 1; i < m_bufferHeight; ++i)
                        this[1, i] = (this[0, i - 1] + this[0, i]) + source[1, i];

                    //Other interior lines
                    for (int j = m_stride; j < m_stride * m_bufferHeight; j += m_stride)
                    {
                        // Handles columns 2 and up of rows 1 and up. Every term read lies in the
                        // previous row or further left, so it was already written in this pass and
                        // each cell is set before it is read.
                        for (int i = 2; i < m_stride; ++i)
                            this[i + j] = (this[i - 1 + j - m_stride] + this[i - 1 + j]) + source[i + j] - this[i - 2 + j - m_stride];
                    }

                    //last line
                    for (int i = m_bufferWidth - 1; i >= 2; i--)
                        this[i, m_bufferHeight - 1] = this[i, m_bufferHeight - 1] + (this[i, m_bufferHeight - 1] - this[i - 2, m_bufferHeight - 1]);

                    //last column
                    for (int i = m_bufferHeight * m_stride - 2 * m_stride; i >= 0; i -= m_stride)
                        for (int j = m_stride - 1; j >= 2; --j)
                            this[j + i] = this[j + i] + (this[j - 1 + i + m_stride] - this[j - 2 + i]);

                    // The two descending loops before this apply the backward step, with the last
                    // row using its own value in place of the missing row below. They run right to
                    // left and bottom to top, so T(x-2,y) still holds its forward value when read.
                    // This loop handles column 1, which they skip: with T(-1,y) absent, the step
                    // reduces to adding T(0,y+1), a raw source value.
                    for (int i = 0; i < m_bufferHeight - 1; i++)
                        this[1, i] = this[1, i] + this[0, i + 1];

                    return;

                case BufferFormat.FormatColor:
                    // Runs the same passes on three interleaved channels, so one x step is 3
                    // elements and x-2 is 6 elements back.
                    m_nbChannels = 3;
                    m_stride = m_bufferWidth * m_nbChannels;

                    if (DefaultConfig.UseMemoryPool)
                    {
                        m_buffer = MemoryPool.Pool.New<double>(m_bufferWidth * m_bufferHeight * m_nbChannels, true, out cacheExist);
                    }
                    else
                    {
                        m_buffer = new double[m_bufferWidth * m_bufferHeight * m_nbChannels];
                    }

                    //first line
                    current = colorCurrent0 = colorCurrent1 = 0;
                    for (int i = 0; i < m_bufferWidth; ++i)
                    {
                        current += source[i, 0, Channel.C0];
                        colorCurrent0 += source[i, 0, Channel.C1];
                        colorCurrent1 += source[i, 0, Channel.C2];
                        this[i, 0, Channel.C0] = current;
                        this[i, 0, Channel.C1] = colorCurrent0;
                        this[i, 0, Channel.C2] = colorCurrent1;
                    }

                    //first column (to define the beg of the next loop)
                    for (int i = 0; i < m_bufferHeight; ++i)
                    {
                        this[0, i, Channel.C0] = source[0, i, Channel.C0];
                        this[0, i, Channel.C1] = source[0, i, Channel.C1];
                        this[0, i, Channel.C2] = source[0, i, Channel.C2];
                    }

                    //2nd Column
                    this[1, 0, Channel.C0] = (this[0, 0, Channel.C0]) + source[1, 0, Channel.C0];
                    this[1, 0, Channel.C1] = (this[0, 0, Channel.C1]) + source[1, 0, Channel.C1];
                    this[1, 0, Channel.C2] = (this[0, 0, Channel.C2]) + source[1, 0, Channel.C2];
                    for (int i = 1; i < m_bufferHeight; ++i)
                    {
                        this[1, i, Channel.C0] = (this[0, i - 1, Channel.C0] + this[0, i, Channel.C0]) + source[1, i, Channel.C0];
                        this[1, i, Channel.C1] = (this[0, i - 1, Channel.C1] + this[0, i, Channel.C1]) + source[1, i, Channel.C1];
                        this[1, i, Channel.C2] = (this[0, i - 1, Channel.C2] + this[0, i, Channel.C2]) + source[1, i, Channel.C2];
                    }

                    //Other interior lines
                    for (int i = m_stride; i < m_stride * m_bufferHeight; i += m_stride)
                    {
                        // j starts at 6, the first channel of column 2, and advances one cell of
                        // three values at a time.
                        for (int j = 3 * 2; j < m_stride; j += 3)
                        {
                            this[j + i] = this[j - 3 + i - m_stride] + this[j - 3 + i] + source[j + i] - this[j - 3 * (1 + 1) + i - m_stride];
                            this[j + i + 1] = this[j - 3 + i - m_stride + 1] + this[j - 3 + i + 1] + source[j + i + 1] - this[j - 3 * (1 + 1) + i - m_stride + 1];
                            this[j + i + 2] = this[j - 3 + i - m_stride + 2] + this[j - 3 + i + 2] + source[j + i + 2] - this[j - 3 * (1 + 1) + i - m_stride + 2];
                        }
                    }

                    //last line
                    for (int i = m_bufferWidth - 1; i >= 2; i--)
                    {
                        this[i, m_bufferHeight - 1, Channel.C0] = this[i, m_bufferHeight - 1, Channel.C0] + (this[i, m_bufferHeight - 1, Channel.C0] - this[i - 2, m_bufferHeight - 1, Channel.C0]);
                        this[i, m_bufferHeight - 1, Channel.C1] = this[i, m_bufferHeight - 1, Channel.C1] + (this[i, m_bufferHeight - 1, Channel.C1] - this[i - 2, m_bufferHeight - 1, Channel.C1]);
                        this[i, m_bufferHeight - 1, Channel.C2] = this[i, m_bufferHeight - 1, Channel.C2] + (this[i, m_bufferHeight - 1, Channel.C2] - this[i - 2, m_bufferHeight - 1, Channel.C2]);
                    }

                    //last column
                    for (int i = m_bufferHeight * m_stride - 2 * m_stride; i >= 0; i -= m_stride)
                    {
                        // Starts at m_stride-3, the first channel of the last column, and stops at
                        // column 2, as in the grayscale pass.
                        for (int j = m_stride - 3; j >= 3 * 2; j -= 3)
                        {
                            this[j + i] = this[j + i] + (this[j - 3 + i + m_stride] - this[j - 3 * 2 + i]);
                            this[j + i + 1] = this[j + i + 1] + (this[j - 3 + i + m_stride + 1] - this[j - 3 * 2 + i + 1]);
                            this[j + i + 2] = this[j + i + 2] + (this[j - 3 + i + m_stride + 2] - this[j - 3 * 2 + i + 2]);
                        }
                    }

                    for (int i = 0; i < m_bufferHeight - 1; i++)
                    {
                        this[1, i, Channel.C0] = this[1, i, Channel.C0] + this[0, i + 1, Channel.C0];
                        this[1, i, Channel.C1] = this[1, i, Channel.C1] + this[0, i + 1, Channel.C1];
                        this[1, i, Channel.C2] = this[1, i, Channel.C2] + this[0, i + 1, Channel.C2];
                    }
                    return;
            }

            throw new SharpVisionException("Unsupported ImageBuffer format.");
            
        }

        #endregion

        #region PROPERTIES

        public int LeftBorderWidth { get { return m_leftBorderWidth; } }
        public int RightBorderWidth { get { return m_rightBorderWidth; } }
        public int TopBorderHeight { get { return m_topBorderHeight; } }
        public int BottomBorderHeight { get { return m_bottomBorderHeight; } }

        /// <summary>
        /// Returns the live array, so writes through it change the table.
        /// </summary>
        internal double[] Buffer { get { return m_buffer; } }

        internal int Stride { get { return m_stride; } }

        public int Width { get { return m_bufferWidth; } }

        public int Height { get { return m_bufferHeight; } }

        public int ImageWidth { get { return m_imageWidth; } }

        public int ImageHeight { get { return m_imageHeight; } }

        public BufferFormat Format { get { return m_format; } }

        public double this[int index]
        {
            get
            {
                return m_buffer[index];
            }
            set
            {
                m_buffer[index] = value;
            }
        }

        /// <summary>
        /// The element is the pixel index times the channel count plus the channel.
        /// </summary>
        public double this[int index, Channel channel]
        {
            get
            {
                return m_buffer[index * m_nbChannels + (int)channel];
            }
            set
            {
                m_buffer[index * m_nbChannels + (int)channel] = value;
            }
        }
        
        /// <summary>
        /// Reads y*m_stride+x. On a color table this is a raw element within row y, not pixel x.
        /// </summary>
        public double this[int x, int y]
        {
            get
            {
                return m_buffer[y * m_stride + x];
            }
            set
            {
                m_buffer[y * m_stride + x] = value;
            }
        }

        /// <summary>
        /// The 3*x step assumes three channels, so this fits color tables only.
        /// </summary>
        public double this[int x, int y, Channel channel]
        {
            get
            {
                return m_buffer[y * m_stride + 3 * x + (int)channel];
            }
            set
            {
                m_buffer[y * m_stride + 3 * x + (int)channel] = value;
            }
        }

        #endregion

        #region OTHER

        /// <summary>
        /// Sums a 45-degree tilted rectangle from four table corners, after shifting x and y by the
        /// borders and by half of width minus height. With borders of 10 and x=5, y=5, width 4,
        /// height 2: border=1, x becomes 14 and y becomes 12, and the corners read are (18,16),
        /// (12,14), (14,12) and (16,18). Nothing checks bounds, so the borders must be wide enough
        /// for every corner.
        /// </summary>
        public double GetRectSum(int x, int y, int width, int height)
        {
            int border = (width - height) / 2;
            x += m_leftBorderWidth - border;
            y += m_topBorderHeight - height - border;

            return (this[x + width, y + width] + this[x - height, y + height] - this[x, y] - this[x + width - height, y + width + height]);
        }

        /// <summary>
        /// Uses the same corner arithmetic for a single channel of a color table.
        /// </summary>
        public double GetRectSum(int x, int y, int width, int height, Channel channel)
        {
            
            int border = (width - height)/2;
            x += m_leftBorderWidth - border;
            y += m_topBorderHeight - height - border;

            return (this[x + width, y + width, channel] + this[x - height, y + height, channel] - this[x, y, channel] - this[x + width - height, y + width + height, channel]);
        }

        /// <summary>
        /// Divides the sum by width*height; a zero side gives infinity or NaN through double
        /// division.
        /// </summary>
        public double GetRectMean(int x, int y, int width, int height)
        {
            return GetRectSum(x,y,width,height)/(width*height);
        }

        public double GetRectMean(int x, int y, int width, int height, Channel channel)
        {
            return GetRectSum(x, y, width, height, channel) / (width * height);
        }

        #endregion
    }
}
