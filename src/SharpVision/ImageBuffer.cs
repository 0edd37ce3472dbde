using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using SharpVision.Drawing;
using SharpVision.Codecs.Decoders;

namespace SharpVision
{
    /// <summary>
    /// Represents an image and provides facilities to access, manipulate and store its data.
    /// </summary>
    public class ImageBuffer : IDisposable
    {
        #region Fields
        private bool m_disposed;
        private double[] m_buffer;
        private int m_bufferWidth;
        private int m_bufferHeight;
        /// <summary>
        /// Stride counts doubles, not bytes: m_bufferWidth for grayscale and 3 * m_bufferWidth for
        /// color, with no padding. The 4-byte alignment from GetStride applies only to the byte
        /// arrays exchanged with GDI+.
        /// </summary>
        private int m_stride;

        /// <summary>
        /// This is the image area inside the border. It equals the buffer size except in buffers
        /// made by CreateCopyWithBorder, where the buffer is the image plus the four borders.
        /// </summary>
        private int m_imageWidth;
        private int m_imageHeight;
        /// <summary>
        /// m_nbPixels counts buffer pixels, border included, and m_nbValues counts doubles. A 10x4
        /// color buffer has 40 pixels and 120 values.
        /// </summary>
        private int m_nbPixels;
        private int m_nbValues;

        private int m_leftBorderWidth;
        private int m_rightBorderWidth;
        private int m_topBorderHeight;
        private int m_bottomBorderHeight;

        private BufferFormat m_format;
        private int m_nbChannels;
        /// <summary>
        /// Init and InitFrom reset this to RGB. Only InitFromNoCopy and the copy helpers carry a
        /// source's value over.
        /// </summary>
        internal BufferColorSpace m_colorSpace;
        #endregion

        #region Disposal
        /// <summary>
        /// Implements IDisposable
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The buffer is already released at this point, so the finalizer has nothing left to
            // do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// For IDisposable
        /// </summary>
        /// <param name="disposing">Indicates if the dispose method has been explicitly called from the user (true)
        /// or implicitly by the GC (false)</param>
        private void Dispose(bool disposing)
        {
            // The flag makes Dispose idempotent, so a repeated call cannot hand the same array to
            // the pool twice.
            if (!m_disposed)
            {
                // The disposing flag is not consulted, so explicit disposal and finalization both
                // return the array to the pool when pooling is on. Afterwards the instance holds
                // no buffer, and any indexer call throws NullReferenceException.
                if (DefaultConfig.UseMemoryPool)
                    MemoryPool.Pool.RegisterObject(m_buffer);

                m_buffer = null;
                m_disposed = true;
            }
        }

        /// <summary>
        /// Called when the object is collected by the GC
        /// </summary>
        ~ImageBuffer()
        {
            Dispose(false);
        }
        #endregion

        #region Constructors
       /// <summary>
        ///  Creates an ImageBuffer from a file in FormatGrayScale or Format24BitsColor automatically image 
        /// format given image type see <see cref="SharpVisionException"/>
        /// </summary>
        /// <param name="fileName">Image file full path</param>
        public ImageBuffer(string fileName)
        {
            // AutoDetectFileFormat is used only as a probe here and its return value is discarded.
            // A SharpVisionException means the extension is not one the GDI+ path handles, which
            // sends the file to the HDR branch or to the error below.
            bool unknownFormat = false;
            try
            {
                Helper.AutoDetectFileFormat(fileName);
            }
            catch(SharpVisionException)
            {
                unknownFormat = true;
            }

            if (unknownFormat)
            {
                string extension = Path.GetExtension(fileName).ToLower();
                if (extension == ".hdr")
                {
                    HdrDecoder hdrDecoder = new HdrDecoder();
                    ImageBuffer imageBuffer = hdrDecoder.DecodeHdr(fileName);
                    // The decoded buffer is adopted by reference, not copied, so the temporary and
                    // this instance point at the same array from here on.
                    InitFromNoCopy(imageBuffer);
                    // Without this, the temporary's finalizer would run Dispose(false), hand the
                    // array this instance now shares back to the memory pool when pooling is on,
                    // and null its own reference. Suppressing finalization leaves the shared array
                    // held by this instance alone.
                    GC.SuppressFinalize(imageBuffer);
                    return;
                }
                // This is reached for every extension the probe rejects other than .hdr. The
                // message carries the lowercased extension.
                throw new SharpVisionException("Unsupported '" + extension + "' file extension.");
            }
            else
            {
                // Use standard .NET decoders
                Bitmap bmp = (Bitmap)Bitmap.FromFile(fileName);
                using(bmp)
                {
                    // A bitmap judged grayscale gets a one-channel buffer; anything else gets
                    // three channels.
                    if (Helper.IsGrayscale(bmp))
                    {
                        // Init must come before the copy. The copy writes through the indexers and
                        // reads m_bufferWidth and m_bufferHeight, which Init sets from the bitmap.
                        Init(bmp.Width, bmp.Height, BufferFormat.FormatGrayScale);
                        CopyToGrayscale(bmp);
                    }
                    else
                    {
                        Init(bmp.Width, bmp.Height, BufferFormat.FormatColor);
                        CopyToColor(bmp);
                    }
                }
            }
       }

        /// <summary>
        /// Here the format is forced rather than detected, and only GDI+ decoders are used, so .hdr
        /// files are not handled. A color file requested as grayscale is averaged per pixel. A
        /// grayscale file requested as color is converted by LockBits to 24-bit RGB, which gives
        /// three equal channels.
        /// </summary>
        public ImageBuffer(string fileName, BufferFormat format)
        {
            Bitmap bmp = (Bitmap)Bitmap.FromFile(fileName);
            using(bmp)
            {
                Init(bmp.Width, bmp.Height, format);
                switch(format)
                {
                    case BufferFormat.FormatGrayScale:
                        CopyToGrayscale(bmp);
                        break;

                    case BufferFormat.FormatColor:
                        CopyToColor(bmp);
                        break;

                    default:
                        throw new SharpVisionException("ImageBufferFormat not supported");
                }
            }
        }

       /// <summary>
        /// Creates an ImageBuffer of the specified size and format
       /// </summary>
        /// <param name="width">Buffer width</param>
        /// <param name="height">Buffer height</param>
        /// <param name="format">Buffer format</param>
        public ImageBuffer(int width, int height, BufferFormat format)
        {
            Init(width, height, format);
        }
        #endregion

        #region Initialization & Utilities
        /// <summary>
        /// Computes the stride given a width. GDI+ requires each line of an image to be aligned on 4 bytes.
        /// This method computes returns the corresponding aligned stride
        /// </summary>
        /// <param name="width">Image width</param>
        /// <returns>Aligned stride</returns>
        internal int GetStride(int width)
        {
            // Rounds width up to the next multiple of 4. For example, 10 gives 12, 15 (a 5-pixel
            // color row) gives 16, and 12 stays 12.
            int modulo = width % 4;
            return width + (modulo != 0 ? 4 - modulo : 0);
       }

        /// <summary>
        /// Copies the pixel values stored in the source buffer into the destination buffer. The source and
        /// destination buffers may be of different dimensions or formats.
        /// </summary>
        /// <param name="source">The source where pixel values are taken from</param>
        private void InitFrom(ImageBuffer source)
        {
            // Builds a fresh, border-free buffer of the source's size and format in its own array.
            // The source's border metadata is not carried over, so its whole buffer becomes image
            // area.
            m_disposed = false;

            m_imageWidth = m_bufferWidth = source.Width;
            m_imageHeight = m_bufferHeight = source.Height;
            m_format = source.Format;

            m_nbPixels = m_bufferWidth * m_bufferHeight;

            m_leftBorderWidth = 0;
            m_rightBorderWidth = 0;
            m_topBorderHeight = 0;
            m_bottomBorderHeight = 0;

            switch (m_format)
            {
                case BufferFormat.FormatGrayScale:
                    m_stride = m_bufferWidth;
                    m_nbChannels = 1;

                    // Allocation
                    bool reference;
                    if (DefaultConfig.UseMemoryPool)
                        m_buffer = MemoryPool.Pool.New<double>(m_stride * m_bufferHeight, false, out reference);
                    else
                        m_buffer = new double[m_stride * m_bufferHeight];

                    // Copy
                    if (source.Format == BufferFormat.FormatGrayScale)
                    {
                        // Buffer.BlockCopy counts bytes, hence Length * sizeof(double), 8 bytes
                        // per value.
                        System.Buffer.BlockCopy(source.m_buffer, 0, m_buffer, 0, source.m_buffer.Length * sizeof(double));
                    }
                    else
                    {
                        ForEachPixel(delegate(int i)
                        {
                            // The float literal 3f is widened, so the average of the three
                            // channels is computed in double.
                            this[i] = (source[i, Channel.C0] + source[i, Channel.C1] + source[i, Channel.C2]) / 3f;
                        });
                    }

                    break;

                case BufferFormat.FormatColor:
                    m_stride = 3 * m_bufferWidth;
                    m_nbChannels = 3;

                    // Allocation
                    if (DefaultConfig.UseMemoryPool)
                        m_buffer = MemoryPool.Pool.New<double>(m_stride * m_bufferHeight, false, out reference);
                    else
                        m_buffer = new double[m_stride * m_bufferHeight];

                    if (source.Format == BufferFormat.FormatColor)
                    {
                        System.Buffer.BlockCopy(source.m_buffer, 0, m_buffer, 0, source.m_buffer.Length * sizeof(double));
                    }
                    else
                    {
                        ForEachPixel(delegate(int i)
                       {
                           this[i, Channel.C0] = source[i];
                           this[i, Channel.C1] = source[i];
                           this[i, Channel.C2] = source[i];
                       });
                    }

                    break;

                default:
                    throw new SharpVisionException("ImageBufferFormat not supported");
            }

            // Set after allocation; for example, a 4x2 color source gives 24 values.
            m_nbValues = m_stride * m_bufferHeight;
            // The color space becomes RGB whatever the source's was.
            m_colorSpace = BufferColorSpace.RGB;
        }

        /// <summary>
        /// Adopts the source's array, stride, channel count, value count and color space as they
        /// are; nothing is allocated or copied. The source must not be disposed or finalized
        /// afterwards, since either would return the shared array to the pool while this instance
        /// still uses it.
        /// </summary>
        private void InitFromNoCopy(ImageBuffer source)
        {
            m_disposed = false;

            m_imageWidth = m_bufferWidth = source.Width;
            m_imageHeight = m_bufferHeight = source.Height;
            m_format = source.Format;

            m_nbPixels = m_bufferWidth * m_bufferHeight;

            m_leftBorderWidth = 0;
            m_rightBorderWidth = 0;
            m_topBorderHeight = 0;
            m_bottomBorderHeight = 0;

            m_stride = source.m_stride;
            m_nbChannels = source.m_nbChannels;


            m_buffer = source.m_buffer;
            m_nbValues = source.m_nbValues;
            m_colorSpace = source.m_colorSpace;
        }

        /// <summary>
        /// Creates an image buffer of a given size and format.
        /// </summary>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="format">Image format</param>
        private void Init(int width, int height, BufferFormat format)
        {
            // Only zero is rejected here; other widths and heights are taken as given.
            if (width == 0 || height == 0)
                throw new SharpVisionException("ImageBuffer width and height must greater than 0");

            m_disposed = false;

            m_imageWidth = m_bufferWidth = width;
            m_imageHeight = m_bufferHeight = height;
            m_format = format;

            m_nbPixels = m_bufferWidth * m_bufferHeight;

            m_leftBorderWidth = 0;
            m_rightBorderWidth = 0;
            m_topBorderHeight = 0;
            m_bottomBorderHeight = 0;

            switch (m_format)
            {
                case BufferFormat.FormatGrayScale:
                    m_stride = m_bufferWidth;
                    m_nbChannels = 1;
                    break;

                case BufferFormat.FormatColor:
                    m_stride = 3 * m_bufferWidth;
                    m_nbChannels = 3;
                    break;

                default:
                    throw new SharpVisionException("ImageBufferFormat not supported");
            }

           // For example, 5x3 gives 15 values for grayscale and 45 for color.
           m_nbValues = m_stride * m_bufferHeight;

            // Allocation
            bool reference;
            // Arrays from new are zero-filled by the runtime; what the pool returns depends on
            // MemoryPool.
            if (DefaultConfig.UseMemoryPool)
                m_buffer = MemoryPool.Pool.New<double>(m_stride * m_bufferHeight, true, out reference);
            else
                m_buffer = new double[m_stride * m_bufferHeight];

            m_colorSpace = BufferColorSpace.RGB;
        }
        #endregion

        #region Data Manipulation
        /// <summary>
        /// Copies the specified Bitmap image data to the internal buffer. NB: only 24 bit RGB images supported.
        /// </summary>
        /// <param name="source">Bitmap containing image to load</param>
        private byte[] CopyToColorByteArray(Bitmap source)
        {
            // Create a buffer to copy image data
            int stride = GetStride(3 * source.Width);
            // Rows are padded to a multiple of 4 bytes, the layout GDI+ uses for 24-bit data. The
            // row count comes from m_bufferHeight, so Init must already have sized this instance
            // from the same bitmap.
            byte[] buffer = new byte[stride * m_bufferHeight];
            // The array is pinned so GDI+ can write into it through Scan0 without the garbage
            // collector moving it during LockBits.
            SharedPinnedArray<byte> pBuffer = new SharedPinnedArray<byte>(buffer);

            // Copy image to buffer
            IntPtr pBufferStart = pBuffer.PinnedPtr;

            BitmapData bitmapData = new BitmapData();
            bitmapData.Scan0 = pBufferStart;
            bitmapData.Width = source.Width;
            bitmapData.Height = source.Height;
            bitmapData.Stride = stride;
            bitmapData.PixelFormat = PixelFormat.Format24bppRgb;

            // UserInputBuffer makes LockBits write the pixels, converted to 24-bit RGB, straight
            // into the pinned buffer described by bitmapData, so unlocking right after leaves the
            // data in buffer. GDI+ stores these pixels blue, green, red, so each pixel's first
            // byte is blue.
            source.LockBits(new Rectangle(0, 0, source.Width, source.Height), 
                ImageLockMode.ReadOnly | ImageLockMode.UserInputBuffer, 
                PixelFormat.Format24bppRgb, bitmapData);
            source.UnlockBits(bitmapData);

            // The pin is released once GDI+ is done, and the returned array is ordinary managed
            // memory again.
            pBuffer.ReleaseReference();
            return buffer;
        }

        /// <summary>
        /// Copies the specified Bitmap image data to the internal buffer. NB: only 24 bit RGB images supported.
        /// </summary>
        /// <param name="source">Bitmap containing image to load</param>
        internal void CopyToGrayscale(Bitmap source)
        {
            // This must match the stride CopyToColorByteArray used, because rows in buff are
            // located with it.
            int stride = GetStride(3 * source.Width);
            byte[] buff = CopyToColorByteArray(source);
            // The byte sum and the division are integer operations, so the average truncates:
            // bytes 10, 11 and 13 give 11.
            ForEachLine(delegate(int y)
            {
                for (int x = 0; x < m_bufferWidth; x++)
                    this[x, y] = (buff[3 * x + y * stride] + 
                        buff[3 * x + y * stride + 1] + buff[3 * x + y * stride + 2]) / 3;
            });
        }

        /// <summary>
        /// Copies the specified Bitmap image data to the internal buffer. NB: only 24 bit RGB images supported.
        /// </summary>
        /// <param name="source">Bitmap containing image to load</param>
        internal void CopyToColor(Bitmap source)
        {
            int stride = GetStride(3 * source.Width);
            byte[] buff = CopyToColorByteArray(source);
            ForEachLine(delegate(int y)
            {
                for (int x = 0; x < m_bufferWidth; x++)
                {
                    // The three bytes go to C0, C1 and C2 in stored order, so C0 receives the blue
                    // byte GDI+ writes first.
                    this[x, y, Channel.C0] = buff[3 * x + y * stride];
                    this[x, y, Channel.C1] = buff[3 * x + y * stride + 1];
                    this[x, y, Channel.C2] = buff[3 * x + y * stride + 2];
                }
            });
        }

        /// <summary>
        /// Fills the border of the internal buffer using a replicate method: each border pixel is set
        /// to the value of the nearest image layer pixel.
        /// </summary>
        private void BuildReplicatedBorder()
        {
            // Top and bottom rows are filled first, over the image columns only. The left and
            // right passes then run over the full buffer height, so the corners copy from rows
            // already filled and take the value of the nearest image corner pixel. Running the
            // side passes first would leave the corners with whatever the buffer held before.
            switch (m_format)
            {
                case BufferFormat.FormatColor:
                    for (int i = 0; i < m_topBorderHeight; i++)
                    {
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, i, Channel.C0] = this[j, m_topBorderHeight, Channel.C0];
                            this[j, i, Channel.C1] = this[j, m_topBorderHeight, Channel.C1];
                            this[j, i, Channel.C2] = this[j, m_topBorderHeight, Channel.C2];
                        }
                    }

                    // This is the last image row, the source for every bottom border row. For
                    // example, buffer height 12 with bottom border 2 gives row 9, and rows 10 and
                    // 11 copy it.
                    int bottomPosition = m_bufferHeight - m_bottomBorderHeight - 1;
                    for (int i = m_bufferHeight - m_bottomBorderHeight; i < m_bufferHeight; i++)
                    {
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, i, Channel.C0] = this[j, bottomPosition, Channel.C0];
                            this[j, i, Channel.C1] = this[j, bottomPosition, Channel.C1];
                            this[j, i, Channel.C2] = this[j, bottomPosition, Channel.C2];
                        }
                    }

                    for (int i = 0; i < m_bufferHeight; i++)
                    {
                        for (int j = 0; j < m_leftBorderWidth; j++)
                        {
                            this[j, i, Channel.C0] = this[m_leftBorderWidth, i, Channel.C0];
                            this[j, i, Channel.C1] = this[m_leftBorderWidth, i, Channel.C1];
                            this[j, i, Channel.C2] = this[m_leftBorderWidth, i, Channel.C2];
                        }
                    }

                    // This is the first right border column; every right border column copies
                    // column rightPosition - 1, the last image column. For example, buffer width
                    // 14 with right border 3 makes columns 11 to 13 copy column 10.
                    int rightPosition = m_bufferWidth - m_rightBorderWidth;
                    for (int i = 0; i < m_bufferHeight; i++)
                    {
                        for (int j = rightPosition; j < m_bufferWidth; j++)
                        {
                            this[j, i, Channel.C0] = this[rightPosition - 1, i, Channel.C0];
                            this[j, i, Channel.C1] = this[rightPosition - 1, i, Channel.C1];
                            this[j, i, Channel.C2] = this[rightPosition - 1, i, Channel.C2];
                        }
                    }
                    break;

                case BufferFormat.FormatGrayScale:
                    for (int i = 0; i < m_topBorderHeight; i++)
                    {
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, i] = this[j, m_topBorderHeight];
                        }
                    }

                    bottomPosition = m_bufferHeight - m_bottomBorderHeight - 1;
                    for (int i = m_bufferHeight - m_bottomBorderHeight; i < m_bufferHeight; i++)
                    {
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, i] = this[j, bottomPosition];
                        }
                    }

                    for (int i = 0; i < m_bufferHeight; i++)
                    {
                        for (int j = 0; j < m_leftBorderWidth; j++)
                        {
                            this[j, i] = this[m_leftBorderWidth, i];
                        }
                    }

                    rightPosition = m_bufferWidth - m_rightBorderWidth;
                    for (int i = 0; i < m_bufferHeight; i++)
                    {
                        for (int j = rightPosition; j < m_bufferWidth; j++)
                        {
                            this[j, i] = this[rightPosition - 1, i];
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills the image buffer border with the three specified channel values.
        /// </summary>
        /// <param name="channel1">First channel value</param>
        /// <param name="channel2">Second channel value</param>
        /// <param name="channel3">Third channel value</param>
        private void BuildFillBorder(double channel1, double channel2, double channel3)
        {
            // Grayscale buffers use channel1 alone. Top and bottom rows cover the image columns,
            // and the left and right passes cover the full height, so the corners are filled too.
            // Since the values are constants, the pass order does not matter here.
            switch (m_format)
            {
                case BufferFormat.FormatColor:
                    for (int i = 0; i < m_topBorderHeight; i++)
                    {
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, i, Channel.C0] = channel1;
                            this[j, i, Channel.C1] = channel2;
                            this[j, i, Channel.C2] = channel3;
                        }
                    }

                    for (int i = m_bufferHeight - m_bottomBorderHeight; i < m_bufferHeight; i++)
                    {
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, i, Channel.C0] = channel1;
                            this[j, i, Channel.C1] = channel2;
                            this[j, i, Channel.C2] = channel3;
                        }
                    }

                    for (int i = 0; i < m_leftBorderWidth; i++)
                    {
                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[i, j, Channel.C0] = channel1;
                            this[i, j, Channel.C1] = channel2;
                            this[i, j, Channel.C2] = channel3;
                        }
                    }

                    for (int i = m_bufferWidth - m_rightBorderWidth; i < m_bufferWidth; i++)
                    {
                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[i, j, Channel.C0] = channel1;
                            this[i, j, Channel.C1] = channel2;
                            this[i, j, Channel.C2] = channel3;
                        }
                    }
                    break;

                case BufferFormat.FormatGrayScale:
                    for (int i = 0; i < m_topBorderHeight; i++)
                    {
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, i] = channel1;
                        }
                    }

                    for (int i = m_bufferHeight - m_bottomBorderHeight; i < m_bufferHeight; i++)
                    {
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, i] = channel1;
                        }
                    }

                    for (int i = 0; i < m_leftBorderWidth; i++)
                    {
                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[i, j] = channel1;
                        }
                    }

                    for (int i = m_bufferWidth - m_rightBorderWidth; i < m_bufferWidth; i++)
                    {
                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[i, j] = channel1;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills the image border using the mirror method: the border pixels are symmetric to the nearest
        /// image pixels, with respect to the image boundary
        /// </summary>
        private void BuildMirrorBorder()
        {
            // Borders reflect the image with the edge repeated: the row just outside the image
            // takes the first image row, the next takes the second, and so on. When a border is
            // larger than the image, the reflection folds back every m_imageHeight (or
            // m_imageWidth) steps. With image height 3 and top border 5, the border rows from the
            // image outward take image rows 0, 1, 2, 2, 1. Top and bottom come first over the
            // image columns, so the full-height left and right passes mirror the corners from rows
            // already filled.
            switch (m_format)
            {
                case BufferFormat.FormatColor:
                    int offset = m_topBorderHeight;
                    for (int i = 0; i < m_topBorderHeight; i++)
                    {
                        int index = i % m_imageHeight;
                        // An odd fold count reverses direction. index stays in [0, m_imageHeight),
                        // so the source is always an image row, never a border row.
                        if ((i / m_imageHeight) % 2 != 0)
                            index = m_imageHeight - 1 - index;

                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, offset - 1 - i, Channel.C0] = this[j, offset + index, Channel.C0];
                            this[j, offset - 1 - i, Channel.C1] = this[j, offset + index, Channel.C1];
                            this[j, offset - 1 - i, Channel.C2] = this[j, offset + index, Channel.C2];
                        }
                    }

                    // This is the first bottom border row; sources count upward from bottomOffset
                    // - 1, the last image row.
                    int bottomOffset = m_bufferHeight - m_bottomBorderHeight;
                    for (int i = 0; i < m_bottomBorderHeight; i++)
                    {
                        int index = i % m_imageHeight;
                        if ((i / m_imageHeight) % 2 != 0)
                            index = m_imageHeight - 1 - index;

                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, bottomOffset + i, Channel.C0] = 
                                this[j, bottomOffset - 1 - index, Channel.C0];
                            this[j, bottomOffset + i, Channel.C1] =
                                this[j, bottomOffset - 1 - index, Channel.C1];
                            this[j, bottomOffset + i, Channel.C2] =
                                this[j, bottomOffset - 1 - index, Channel.C2];
                        }
                    }

                    // The same scheme across columns, running over the full buffer height so the
                    // corners are included.
                    offset = m_leftBorderWidth;
                    for (int i = 0; i < m_leftBorderWidth; i++)
                    {
                        int index = i % m_imageWidth;
                        if ((i / m_imageWidth) % 2 != 0) index = m_imageWidth - 1 - index;

                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[offset - 1 - i, j, Channel.C0] = this[offset + index, j, Channel.C0];
                            this[offset - 1 - i, j, Channel.C1] = this[offset + index, j, Channel.C1];
                            this[offset - 1 - i, j, Channel.C2] = this[offset + index, j, Channel.C2];
                        }
                    }

                    // This is the first right border column; sources count leftward from
                    // rightOffset - 1, the last image column.
                    int rightOffset = m_bufferWidth - m_rightBorderWidth;
                    for (int i = 0; i < m_rightBorderWidth; i++)
                    {
                        int index = i % m_imageWidth;
                        if ((i / m_imageWidth) % 2 != 0) index = m_imageWidth - 1 - index;

                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[rightOffset + i, j, Channel.C0] = this[rightOffset - 1 - index, j, Channel.C0];
                            this[rightOffset + i, j, Channel.C1] = this[rightOffset - 1 - index, j, Channel.C1];
                            this[rightOffset + i, j, Channel.C2] = this[rightOffset - 1 - index, j, Channel.C2];
                        }
                    }
                    break;

                case BufferFormat.FormatGrayScale:
                    offset = m_topBorderHeight;
                    for (int i = 0; i < m_topBorderHeight; i++)
                    {
                        int index = i % m_imageHeight;
                        if ((i / m_imageHeight) % 2 != 0)
                            index = m_imageHeight - 1 - index;

                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, offset - 1 - i] = this[j, offset + index];
                        }
                    }

                    bottomOffset = m_bufferHeight - m_bottomBorderHeight;
                    for (int i = 0; i < m_bottomBorderHeight; i++)
                    {
                        int index = i % m_imageHeight;
                        if ((i / m_imageHeight) % 2 != 0)
                            index = m_imageHeight - 1 - index;

                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, bottomOffset + i] = this[j, bottomOffset - 1 - index];
                        }
                    }

                    offset = m_leftBorderWidth;
                    for (int i = 0; i < m_leftBorderWidth; i++)
                    {
                        int index = i % m_imageWidth;
                        if ((i / m_imageWidth) % 2 != 0) index = m_imageWidth - 1 - index;

                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[offset - 1 - i, j] = this[offset + index, j];
                        }
                    }

                    rightOffset = m_bufferWidth - m_rightBorderWidth;
                    for (int i = 0; i < m_rightBorderWidth; i++)
                    {
                        int index = i % m_imageWidth;
                        if ((i / m_imageWidth) % 2 != 0) index = m_imageWidth - 1 - index;

                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[rightOffset + i, j] = this[rightOffset - 1 - index, j];
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills the borders by repeating the image periodically. Each border row copies the row
        /// m_imageHeight further inward, and each border column copies the column m_imageWidth
        /// further inward. Both top and bottom are walked from the image outward, so when a border
        /// is larger than the image the source is a border row already filled. With image height 2
        /// and top border 3, row 2 copies row 4, row 1 copies row 3, and row 0 copies row 2. Left
        /// and right run last over the full height, which tiles the corners as well.
        /// </summary>
        private void BuildTileBorder()
        {
            switch (m_format)
            {
                case BufferFormat.FormatColor:
                    for (int i = 0; i < m_topBorderHeight; i++)
                    {
                        // This starts at the row nearest the image. Walking from row 0 inward
                        // instead would read rows not yet filled whenever the border is taller
                        // than the image.
                        int index = m_topBorderHeight - 1 - i;
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, index, Channel.C0] = this[j, index + m_imageHeight, Channel.C0];
                            this[j, index, Channel.C1] = this[j, index + m_imageHeight, Channel.C1];
                            this[j, index, Channel.C2] = this[j, index + m_imageHeight, Channel.C2];
                        }
                    }

                    for (int i = 0; i < m_bottomBorderHeight; i++)
                    {
                        int index = m_bufferHeight - m_bottomBorderHeight + i;
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, index, Channel.C0] = this[j, index - m_imageHeight, Channel.C0];
                            this[j, index, Channel.C1] = this[j, index - m_imageHeight, Channel.C1];
                            this[j, index, Channel.C2] = this[j, index - m_imageHeight, Channel.C2];
                        }
                    }

                    for (int i = 0; i < m_leftBorderWidth; i++)
                    {
                        int index = m_leftBorderWidth - 1 - i;
                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[index, j, Channel.C0] = this[index + m_imageWidth, j, Channel.C0];
                            this[index, j, Channel.C1] = this[index + m_imageWidth, j, Channel.C1];
                            this[index, j, Channel.C2] = this[index + m_imageWidth, j, Channel.C2];
                        }
                    }

                    for (int i = 0; i < m_rightBorderWidth; i++)
                    {
                        int index = m_bufferWidth - m_rightBorderWidth + i;
                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[index, j, Channel.C0] = this[index - m_imageWidth, j, Channel.C0];
                            this[index, j, Channel.C1] = this[index - m_imageWidth, j, Channel.C1];
                            this[index, j, Channel.C2] = this[index - m_imageWidth, j, Channel.C2];
                        }
                    }
                    break;

                case BufferFormat.FormatGrayScale:
                    for (int i = 0; i < m_topBorderHeight; i++)
                    {
                        int index = m_topBorderHeight - 1 - i;
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, index] = this[j, index + m_imageHeight];
                        }
                    }

                    for (int i = 0; i < m_bottomBorderHeight; i++)
                    {
                        // This starts at the first bottom border row and moves outward for the
                        // same reason: a deep border's source is a bottom row filled one period
                        // earlier.
                        int index = m_bufferHeight - m_bottomBorderHeight + i;
                        for (int j = m_leftBorderWidth; j < m_bufferWidth - m_rightBorderWidth; j++)
                        {
                            this[j, index] = this[j, index - m_imageHeight];
                        }
                    }

                    for (int i = 0; i < m_leftBorderWidth; i++)
                    {
                        int index = m_leftBorderWidth - 1 - i;
                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[index, j] = this[index + m_imageWidth, j];
                        }
                    }

                    for (int i = 0; i < m_rightBorderWidth; i++)
                    {
                        int index = m_bufferWidth - m_rightBorderWidth + i;
                        for (int j = 0; j < m_bufferHeight; j++)
                        {
                            this[index, j] = this[index - m_imageWidth, j];
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Cubic convolution weight for a sample at signed distance x, with alpha shaping the
        /// negative lobes. It is 1 at distance 0, 0 at distance 1, and 0 from distance 2 on, so a
        /// point exactly on a sample returns that sample. With alpha = -0.5 and the point halfway
        /// between samples, the four weights are -0.0625, 0.5625, 0.5625 and -0.0625, summing to 1.
        /// </summary>
        private static double GetCubicCoeff(double x, double alpha)
        {
            double res = 0;

            double abs = Math.Abs(x);
            double xabs2 = abs * abs;
            double xabs3 = abs * abs * abs;

            if (abs >= 0 && abs < 1)
                res = (alpha + 2) * xabs3 - (alpha + 3) * xabs2 + 1;
            else if (abs >= 1 && abs < 2)
                res = alpha * xabs3 - 5 * alpha * xabs2 + 8 * alpha * abs - 4 * alpha;

            return res;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the left border width
        /// </summary>
        public int LeftBorderWidth { get { return m_leftBorderWidth; } }
        /// <summary>
        /// Returns the right border width
        /// </summary>
        public int RightBorderWidth { get { return m_rightBorderWidth; } }
        /// <summary>
        /// Returns the top border height
        /// </summary>
        public int TopBorderHeight { get { return m_topBorderHeight; } }
        /// <summary>
        /// Returns the bottom border height
        /// </summary>
        public int BottomBorderHeight { get { return m_bottomBorderHeight; } }
        /// <summary>
        /// Returns the internal buffer
        /// </summary>
        internal double[] Buffer { get { return m_buffer; } }
        /// <summary>
        /// Returns the aligned internal buffer stride
        /// </summary>
        internal int Stride { get { return m_stride; } }
        /// <summary>
        /// Returns the internal buffer width
        /// </summary>
        public int Width { get { return m_bufferWidth; } }
        /// <summary>
        /// Returns the internal buffer height
        /// </summary>
        public int Height { get { return m_bufferHeight; } }
        /// <summary>
        /// Returns the effective image width 
        /// </summary>
        public int ImageWidth { get { return m_imageWidth; } }
        /// <summary>
        /// Returns the effective image height 
        /// </summary>
        public int ImageHeight { get { return m_imageHeight; } }
       /// <summary>
        /// Returns the number of pixels in the picture
        /// </summary>
        public int NbPixels { get { return m_nbPixels; } }
       /// <summary>
        /// Returns the number of values in the internal buffer
        /// </summary>
        public int NbValues { get { return m_nbValues; } }
        /// <summary>
        /// Returns the buffer format
        /// </summary>
        public BufferFormat Format { get { return m_format; } }
        /// <summary>
        /// Returns the color space used in this buffer
        /// </summary>
        public BufferColorSpace ColorSpace { get { return m_colorSpace; } }
        #endregion

        #region Utilities
        /// <summary>
        /// Clamps the given abscissa so that it stays inside the image boundary, e.g. x &gt;= 0, x &lt; width
        /// </summary>
        /// <param name="x">Abscissa value to be clamped</param>
        /// <returns>Clamped value</returns>
        public int ClipX(int x)
        {
            // Clamps to the buffer, border included, not to the image area. With Width 10, -3
            // becomes 0 and 12 becomes 9.
            return Math.Max(Math.Min(x, Width - 1), 0);
        }

        /// <summary>
        /// Clamps the given abscissa so that it stays inside the image boundary, e.g. x &gt;= 0, x &lt; width
        /// </summary>
        /// <param name="x">Abscissa value to be clamped</param>
        /// <returns>Clamped value</returns>
        public double ClipX(double x)
        {
            // Same bounds for fractional coordinates: a value between Width - 1 and Width is
            // pulled back to Width - 1.
            return Math.Max(Math.Min(x, Width - 1), 0);
        }

        /// <summary>
        /// Clamps the given ordinate so that it stays inside the image boundary, e.g. y &gt;= 0, y &lt; height
        /// </summary>
        /// <param name="y">Ordinate value to be clamped</param>
        /// <returns>Clamped value</returns>
        public int ClipY(int y)
        {
            return Math.Max(Math.Min(y, Height - 1), 0);
        }

        /// <summary>
        /// Clamps the given ordinate so that it stays inside the image boundary, e.g. y &gt;= 0, y &lt; height
        /// </summary>
        /// <param name="y">Ordinate value to be clamped</param>
        /// <returns>Clamped value</returns>
        public double ClipY(double y)
        {
            return Math.Max(Math.Min(y, Height - 1), 0);
        }

        /// <summary>
        /// Returns true if the specified pixel position is located inside the image area
        /// </summary>
        /// <param name="x">Pixel abscissa</param>
        /// <param name="y">Pixel ordinate</param>
        /// <returns>true if the position is inside the image area, false otherwise</returns>
        public bool IsInside(int x, int y)
        {
            // Tests buffer bounds, so border pixels count as inside.
            return (x >= 0 && y >= 0 && x < m_bufferWidth && y < m_bufferHeight);
        }

        /// <summary>
        /// Sets the pixel at the specified position to the color specified by a double value. Does nothing if the position is out of bounds.
        /// </summary>
        /// <param name="x">Pixel abscissa</param>
        /// <param name="y">Pixel ordinate</param>
        /// <param name="grayLevel">Pixel value</param>
        public void SetPixel(int x, int y, double grayLevel)
        {
            // Out-of-range positions are ignored silently.
            if (IsInside(x, y))
                this[x, y] = grayLevel;
        }

       /// <summary>
       /// Sets the pixel at the specified position to the color specified by three double values. Does nothing if the position is out of bounds.
       /// </summary>
       /// <param name="x">Pixel abscissa</param>
       /// <param name="y">Pixel ordinate</param>
        /// <param name="channel1">Values of the first channel</param>
        /// <param name="channel2">Values of the second channel</param>
        /// <param name="channel3">Values of the third channel</param>
        public void SetPixel(int x, int y, double channel1, double channel2, double channel3)
        {
            // Writes three consecutive values at the pixel, which is the color layout.
            if (IsInside(x, y))
            {
                this[x, y, Channel.C0] = channel1;
                this[x, y, Channel.C1] = channel2;
                this[x, y, Channel.C2] = channel3;
            }
        }

        /// <summary>
        /// Sets all the pixels to 0.
        /// </summary>
        public void Clear()
        {
            // Border values are cleared as well.
            Fill(0);
        }

        /// <summary>
        /// Fills the image area with the specified value.
        /// </summary>
        /// <param name="val">Value the image surface is to be filled with</param>
        public void Fill(double val)
        {
            // Runs over every stored value, so border values and all channels receive val.
            ForEachValue(delegate(int i)
            {
                this[i] = val;
            });
        }

        /// <summary>
        /// Fills the image area with the specified values. Only valid for color images.
        /// </summary>
        /// <param name="val1">First channel value</param>
        /// <param name="val2">Second channel value</param>
        /// <param name="val3">Third channel value</param>
        public void Fill(double val1, double val2, double val3)
        {
            // The pixel loop writes three values per pixel. The check limits it to color buffers,
            // whose m_nbValues is 3 * m_nbPixels.
            if(this.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("This method is only valid for color ImageBuffers.");
        
            ForEachPixel(delegate(int i)
            {
                this[3 * i] = val1;
                this[3 * i + 1] = val2;
                this[3 * i + 2] = val3;
            });
       }
        #endregion

        #region Copy Image Data
        /// <summary>
        /// Copies the pixel values stored in the source buffer into the destination buffer. The source and
        /// destination buffers may be of different dimensions or formats.
        /// </summary>
        /// <returns>The buffer containing the destination image</returns>
        internal byte[] CopyToRawByteArray()
        {
            return CopyToRawByteArray(false);
        }

        /// <summary>
        /// Copies the pixel values stored in the source buffer into the destination buffer. The source and
        /// destination buffers may be of different dimensions or formats.
        /// </summary>
        /// <param name="normalize">If true, the min and max pixel values are stretched to 0 and 1 (visualization purpose)</param>
        /// <returns>The buffer containing the destination image</returns>
        internal byte[] CopyToRawByteArray(bool normalize)
        {
            // Output holds one byte per stored value, with rows padded to a multiple of 4. A
            // 5-pixel color row of 15 values becomes 16 bytes, and the bytes keep the buffer's
            // channel order.
            int stride = GetStride(m_stride);
            byte[] buff = new byte[stride * m_bufferHeight];

            if (!normalize)
            {
                // Copy without normalize
                ForEachLine(delegate(int y)
                {
                    for (int x = 0; x < m_stride; x++)
                    {
                        double v = m_buffer[y * m_stride + x];
                        // Clamping keeps the cast in byte range; casting a double outside 0 to 255
                        // in an unchecked context gives an unspecified value. Within range the
                        // cast truncates, so 12.7 becomes 12.
                        if (v < 0f) v = 0f;
                        if (v > 255f) v = 255f;
                        buff[y * stride + x] = (byte)v;
                    }
                });
            }
            else
            {
                // Values are stretched linearly so min maps to 0 and max to 255. For example, with
                // min 10 and max 60, a value of 35 gives 127 after truncation.
                double min = Computation.Statistics.Min(this);
                double max = Computation.Statistics.Max(this);
                ForEachLine(delegate(int y)
                {
                    for (int x = 0; x < m_stride; x++)
                    {
                        buff[y * stride + x] = (byte)((255 * (m_buffer[y * m_stride + x] - min) / (max - min)));
                    }
                });
            }

            return buff;
        }

        /// <summary>
        /// Copies the specified Bitmap image data to the internal buffer. NB: only 24 bit RGB images supported.
        /// </summary>
        /// <returns>The buffer containing the destination image</returns>
        internal byte[] CopyToARGBByteArray()
        {
            return CopyToARGBByteArray(false);
        }

        /// <summary>
        /// Copies the specified Bitmap image data to the internal buffer. NB: only 24 bit RGB images supported.
        /// </summary>
        /// <param name="normalize">If true, the min and max pixel values are stretched to 0 and 1 (visualization purpose)</param>
        /// <returns>The buffer containing the destination image</returns>
        internal byte[] CopyToARGBByteArray(bool normalize)
        {
            // Create a buffer to copy image data
            int stride = 4 * Width + 1;
            byte[] buff = new byte[stride * m_bufferHeight];

            if (!normalize)
            {
                switch (m_format)
                {
                    case BufferFormat.FormatColor:
                        ForEachLine(delegate(int y)
                        {
                            double v;

                            // Each pixel takes four bytes: alpha 255, then the three channel
                            // values in stored order. p2 walks the row's stored values.
                            int p = y * stride;
                            int p2 = y * m_stride;
                            for (int x = 0; x < Width; x++)
                            {
                                //ARGB
                                buff[p++] = 255;

                                v = m_buffer[p2++];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;

                                v = m_buffer[p2++];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;

                                v = m_buffer[p2++];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;
                            }
                        });
                        break;

                    case BufferFormat.FormatGrayScale:
                        ForEachLine(delegate(int y)
                        {
                            double v;
                            int p = y * stride;
                            int p2 = y * m_stride;
                            for (int x = 0; x < Width; x++)
                            {
                                // After the alpha byte, the gray value fills all three color
                                // bytes.
                                buff[p++] = 255;
                                
                                v = m_buffer[p2++];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                
                                buff[p++] = (byte)v;
                                buff[p++] = (byte)v;
                                buff[p++] = (byte)v;
                            }
                        });
                        break;

                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer Format.");
                }
            }
            else
            {
                // Same linear stretch as CopyToRawByteArray, with min giving 0 and max giving 255;
                // alpha stays 255.
                double min = Computation.Statistics.Min(this);
                double max = Computation.Statistics.Max(this);

                switch (m_format)
                {
                    case BufferFormat.FormatColor:
                        ForEachLine(delegate(int y)
                        {
                            int p = y * stride;
                            int p2 = y * m_stride;
                            for (int x = 0; x < Width; x++)
                            {
                                //NB:Pixel data stored as bgr
                                //ARGB
                                buff[p++] = 255;

                                buff[p++] = (byte)((255 * (m_buffer[p2++] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2++] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2++] - min) / (max - min)));
                            }
                        });
                        break;

                    case BufferFormat.FormatGrayScale:
                        ForEachLine(delegate(int y)
                        {
                            int p = y * stride;
                            int p2 = y * m_stride;
                            for (int x = 0; x < Width; x++)
                            {
                                buff[p++] = 255;
                                // p2 advances only with the last of the three writes, so all three
                                // bytes come from the same gray value.
                                buff[p++] = (byte)((255 * (m_buffer[p2] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2++] - min) / (max - min)));
                            }
                        });
                        break;

                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer Format.");
                }
            }

            return buff;
        }

        /// <summary>
        /// Copies the specified Bitmap image data to the internal buffer. NB: only 24 bit RGB images supported.
        /// </summary>
        /// <returns>The buffer containing the destination image</returns>
        internal byte[] CopyToRGBByteArray()
        {
            return CopyToRGBByteArray(false);
        }

        /// <summary>
        /// Copies the specified Bitmap image data to the internal buffer. NB: only 24 bit RGB images supported.
        /// </summary>
        /// <param name="normalize">If true, the min and max pixel values are stretched to 0 and 1 (visualization purpose)</param>
        /// <returns>The buffer containing the destination image</returns>
        internal byte[] CopyToRGBByteArray(bool normalize)
        {
            // Create a buffer to copy image data
            int stride = GetStride(3 * Width);
            byte[] buff = new byte[stride * m_bufferHeight];

            if (!normalize)
            {
                switch (m_format)
                {
                    case BufferFormat.FormatColor:
                        ForEachLine(delegate(int y)
                        {
                            double v;

                            // Output bytes follow the stored channel order, C0 first.
                            int p = y * stride;
                            int p2 = y * m_stride;
                            for (int x = 0; x < Width; x++)
                            {
                                v = m_buffer[p2++];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;

                                v = m_buffer[p2++];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;

                                v = m_buffer[p2++];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;
                            }
                        });
                        break;

                    case BufferFormat.FormatGrayScale:
                        ForEachLine(delegate(int y)
                        {
                            double v;
                            int p = y * stride;
                            int p2 = y * m_stride;
                            for (int x = 0; x < Width; x++)
                            {
                                // Grayscale values are repeated into three bytes to form an RGB
                                // pixel.
                                v = m_buffer[p2++];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;
                                buff[p++] = (byte)v;
                                buff[p++] = (byte)v;
                            }
                        });
                        break;

                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer Format.");
                }
            }
            else
            {
                double min = Computation.Statistics.Min(this);
                double max = Computation.Statistics.Max(this);

                switch (m_format)
                {
                    case BufferFormat.FormatColor:
                        ForEachLine(delegate(int y)
                        {
                            int p = y * stride;
                            int p2 = y * m_stride;
                            for (int x = 0; x < Width; x++)
                            {
                                //NB:Pixel data stored as bgr
                                buff[p++] = (byte)((255 * (m_buffer[p2++] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2++] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2++] - min) / (max - min)));
                            }
                        });
                        break;

                    case BufferFormat.FormatGrayScale:
                        ForEachLine(delegate(int y)
                        {
                            int p = y * stride;
                            int p2 = y * m_stride;
                            for (int x = 0; x < Width; x++)
                            {
                                // p2 advances only on the third write, so one gray value feeds all
                                // three bytes.
                                buff[p++] = (byte)((255 * (m_buffer[p2] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2++] - min) / (max - min)));
                            }
                        });
                        break;

                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer Format.");
                }
            }

            return buff;
        }

        /// <summary>
        /// Copies the specified Bitmap image data to the internal buffer. NB: only 24 bit RGB images supported.
        /// </summary>
        /// <returns>The buffer containing the destination image</returns>
        internal byte[] CopyToBGRByteArray()
        {
            return CopyToBGRByteArray(false);
        }

        /// <summary>
        /// Copies the specified Bitmap image data to the internal buffer. NB: only 24 bit RGB images supported.
        /// </summary>
        /// <param name="normalize">If true, the min and max pixel values are stretched to 0 and 1 (visualization purpose)</param>
        /// <returns>The buffer containing the destination image</returns>
        internal byte[] CopyToBGRByteArray(bool normalize)
        {
            // Create a buffer to copy image data
            int stride = GetStride(3 * Width);
            byte[] buff = new byte[stride * m_bufferHeight];

            if (!normalize)
            {
                switch (m_format)
                {
                    case BufferFormat.FormatColor:
                        ForEachLine(delegate(int y)
                        {
                            double v;

                            int p = y * stride;
                            // p2 starts on the third value of the row's first pixel. Each pixel is
                            // written C2, C1, C0, reversing the stored order, and p2 then moves on
                            // 3 values.
                            int p2 = y * m_stride + 2;
                            for (int x = 0; x < Width; x++)
                            {
                                v = m_buffer[p2];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;

                                v = m_buffer[p2 - 1];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;

                                v = m_buffer[p2 - 2];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;

                                p2 += 3;
                            }
                        });
                        break;

                    case BufferFormat.FormatGrayScale:
                        ForEachLine(delegate(int y)
                        {
                            double v;
                            int p = y * stride;
                            int p2 = y * m_stride;
                            for (int x = 0; x < Width; x++)
                            {
                                v = m_buffer[p2++];
                                if (v < 0f) v = 0f;
                                if (v > 255f) v = 255f;
                                buff[p++] = (byte)v;
                                buff[p++] = (byte)v;
                                buff[p++] = (byte)v;
                            }
                        });
                        break;

                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer Format.");
                }
            }
            else
            {
                double min = Computation.Statistics.Min(this);
                double max = Computation.Statistics.Max(this);

                switch (m_format)
                {
                    case BufferFormat.FormatColor:
                        ForEachLine(delegate(int y)
                        {
                            int p = y * stride;
                            // Same reversed order as the unnormalized branch, with p2 moving 3
                            // values per pixel.
                            int p2 = y * m_stride + 2;
                            for (int x = 0; x < Width; x++)
                            {
                                //NB:Pixel data stored as bgr
                                buff[p++] = (byte)((255 * (m_buffer[p2] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2 - 1] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2 - 2] - min) / (max - min)));
                                p2 += 3;
                            }
                        });
                        break;

                    case BufferFormat.FormatGrayScale:
                        ForEachLine(delegate(int y)
                        {
                            int p = y * stride;
                            int p2 = y * m_stride;
                            for (int x = 0; x < Width; x++)
                            {
                                buff[p++] = (byte)((255 * (m_buffer[p2] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2] - min) / (max - min)));
                                buff[p++] = (byte)((255 * (m_buffer[p2++] - min) / (max - min)));
                            }
                        });
                        break;

                    default:
                        throw new SharpVisionException("Unsupported ImageBuffer Format.");
                }
            }

            return buff;
        }

        /// <summary>
        /// Saves the ImageBuffer to a file
        /// </summary>
        /// <param name="fileName">Destination file path and name</param>
        public void Save(string fileName)
        {
            // The format comes from the file name before the stream is opened, so a name the probe
            // rejects throws without creating or truncating the file.
            ImageFormat format = Helper.AutoDetectFileFormat(fileName);
            // FileMode.Create replaces an existing file.
            using (System.IO.FileStream fs =
                new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                Save(fs, format);
            }
        }

        /// <summary>
        /// Saves the ImageBuffer to a stream
        /// </summary>
        /// <param name="stream">Destination .NET Stream</param>
        /// <param name="format">Destination stream format</param>
        public void Save(Stream stream, ImageFormat format)
        {
            // Convert to byte[]
            byte[] buffer = CopyToRawByteArray();

            // Create pinned pointer to byte[]
            SharedPinnedArray<byte> pBuff = new SharedPinnedArray<byte>(buffer);
            // The byte array stays pinned for the whole save and is released after the bitmap is
            // disposed.
            IntPtr pBuffStart = pBuff.PinnedPtr;

            // Create Bitmap from PBYTE
            using(Bitmap bmp =
                new Bitmap(this.m_bufferWidth, this.m_bufferHeight, Helper.GetPixelFormat(this)))
            {
                // Custom palette for grayscale images
                if (this.m_format == BufferFormat.FormatGrayScale)
                {
                    // Index i maps to gray level i, so each stored byte shows as that gray level.
                    // Bitmap.Palette returns a copy, which is why the edited palette is assigned
                    // back.
                    ColorPalette pal = bmp.Palette;
                    for (int i = 0; i < 256; i++)
                        pal.Entries[i] = Color.FromArgb(i, i, i);
                    bmp.Palette = pal;
                }

                BitmapData bmpData = new BitmapData();
                bmpData.Width = m_bufferWidth;
                bmpData.Height = m_bufferHeight;
                // This must match the padded row length CopyToRawByteArray produced, since
                // Marshal.Copy below moves Stride * Height bytes from that array.
                bmpData.Stride = GetStride(m_stride);
                bmpData.PixelFormat = bmp.PixelFormat;
                bmpData.Scan0 = pBuffStart;

                bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly,
                    bmp.PixelFormat, bmpData);
                System.Runtime.InteropServices.Marshal.Copy(buffer, 0, bmpData.Scan0, bmpData.Stride * bmpData.Height);
                bmp.UnlockBits(bmpData);

                // Save image to file
                bmp.Save(stream, format);
            }

            pBuff.ReleaseReference();
        }
        #endregion

        #region Accessors
        /// <summary>
        /// Returns the [index]th value of the internal buffer
        /// </summary>
        public double this[int index]
        {
            get
            {
                // Flat access over every stored value, border included.
                return m_buffer[index];
            }
            set
            {
                m_buffer[index] = value;
            }
        }

        /// <summary>
        /// Returns the [i]th channel of the [index]th pixel of the buffer
        /// </summary>
        public double this[int index, Channel channel]
        {
            get
            {
                // index counts pixels, and a pixel's values sit m_nbChannels apart. On a color
                // buffer pixel 4 starts at value 12, and the channel's integer value is added to
                // that. On a grayscale buffer only a zero channel value stays within the pixel.
                return m_buffer[index * m_nbChannels + (int)channel];
            }
            set
            {
                m_buffer[index * m_nbChannels + (int)channel] = value;
            }
        }

        /// <summary>
        /// Returns [y][x]th value of the buffer
        /// </summary>
        public double this[int x, int y]
        {
            get
            {
                // (x, y) addresses a value, not a pixel: x runs over the m_stride values of a row.
                // On a color buffer, pixel column px and channel c sit at x = 3 * px + c. Rows are
                // m_stride apart, so a 10-pixel color buffer starts row 1 at value 30.
                return m_buffer[y * m_stride + x];
            }
            set
            {
                m_buffer[y * m_stride + x] = value;
            }
        }

        /// <summary>
        /// Returns the [i]th channel of the pixel at row [y] and column [x] of the buffer
        /// </summary>
        public double this[int x, int y, Channel channel]
        {
            get
            {
                // Three values per pixel are assumed whatever the format. For width 10 color,
                // pixel (2, 1) starts at value 30 + 6 = 36. Only the array's own bounds are
                // checked, so an x past the row end reads into the next row.
                return m_buffer[y * m_stride + 3 * x + (int)channel];
            }
            set
            {
                m_buffer[y * m_stride + 3 * x + (int)channel] = value;
            }
        }
        #endregion

        #region Image Channels Manipulation
        /// <summary>
        /// Extracts the channel at the specified position. Only valid for color images.
        /// </summary>
        /// <param name="index">Index of the channel to extract, should be in range [0 1 2]</param>
        /// <returns>A grayscale representation of the channel at [index]</returns>
        public ImageBuffer GetChannel(int index)
        {
            // The index is checked against the channel count before the format check, so a
            // grayscale buffer fails on any index, at one check or the other.
            if (index < 0 || index >= m_nbChannels)
                throw new SharpVisionException("Channel index out of bound");

            if (m_format != BufferFormat.FormatColor)
                throw new SharpVisionException("Method only valid for color ImageBuffers");

            // The result has this buffer's full size, border values included, but no border
            // metadata of its own.
            ImageBuffer channel = new ImageBuffer(m_bufferWidth, m_bufferHeight, BufferFormat.FormatGrayScale);

            ForEachPixel(delegate(int i)
            {
                channel[i] = this[3 * i + index];
            });

            return channel;
        }
        #endregion

        #region Copy Facilities
        /// <summary>
        /// Returns an exact copy of this
        /// </summary>
        /// <returns>An exact copy of this</returns>
        public ImageBuffer CreateCopy()
        {
            ImageBuffer img = new ImageBuffer(this.Width, this.Height, this.Format);
            Blit.Copy(this, img);
            // Init resets the color space to RGB, so it is copied explicitly. Border metadata is
            // not copied, and the copy's image area is its whole buffer.
            img.m_colorSpace = m_colorSpace;
            return img;
        }

        /// <summary>
        /// Returns a copy without the pixel content
        /// </summary>
        /// <returns>A copy without the pixel content</returns>
        public ImageBuffer CreateFrom()
        {
            // Same size, format and color space; the pixel content is whatever the allocation
            // provides.
            ImageBuffer img = new ImageBuffer(this.Width, this.Height, this.Format);
            img.m_colorSpace = m_colorSpace;
            return img;
        }
        #endregion

        #region Copy Facilities with Border Creation
        /// <summary>
        /// Creates a new surface with a border containing a copy of this
        /// </summary>
        /// <param name="leftBorderWidth">Left border width, must be &gt; 0</param>
        /// <param name="rightBorderWidth">Right border width, must be &gt; 0</param>
        /// <param name="topBorderHeight">Top border height, must be &gt; 0</param>
        /// <param name="bottomBorderHeight">Bottom border height, must be &gt; 0</param>
        /// <param name="borderMode">Border mode</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int leftBorderWidth, int rightBorderWidth, 
            int topBorderHeight, int bottomBorderHeight, BorderMode borderMode)
        {
            // The new buffer is this buffer plus the borders, and the source lands at (left, top).
            // For example, a 10x8 source with left 2, right 3, top 1 and bottom 1 gives 15x10.
            ImageBuffer i = new ImageBuffer(Width + leftBorderWidth + rightBorderWidth, 
                Height + topBorderHeight + bottomBorderHeight, Format);
            Blit.Copy(this, i, new Point(leftBorderWidth, topBorderHeight));
            i.m_leftBorderWidth = leftBorderWidth;
            i.m_rightBorderWidth = rightBorderWidth;
            i.m_topBorderHeight = topBorderHeight;
            i.m_bottomBorderHeight = bottomBorderHeight;
            // The image area is this buffer's full Width and Height, so any border this buffer
            // already has becomes image content in the copy. These fields must be set before a
            // Build method runs, because every one of them reads them.
            i.m_imageWidth = Width;
            i.m_imageHeight = Height;

            switch (borderMode)
            {
                case BorderMode.Replicate:
                    i.BuildReplicatedBorder();
                    break;

                case BorderMode.Fill:
                    double fill1, fill2, fill3;
                    // In this overload the fill values come from configuration; the overloads
                    // below take them as arguments.
                    DefaultConfig.GetBorderFill(out fill1, out fill2, out fill3);
                    i.BuildFillBorder(fill1, fill2, fill3);
                    break;

                case BorderMode.Mirror:
                    i.BuildMirrorBorder();
                    break;

                case BorderMode.Tile:
                    i.BuildTileBorder();
                    break;

                default:
                    throw new SharpVisionException("Border mode not implemented");
            }

            return i;
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the filling mode.
        /// </summary>
        /// <param name="leftBorderWidth">Left border width, must be &gt; 0</param>
        /// <param name="rightBorderWidth">Right border width, must be &gt; 0</param>
        /// <param name="topBorderHeight">Top border height, must be &gt; 0</param>
        /// <param name="bottomBorderHeight">Bottom border height, must be &gt; 0</param>
        /// <param name="channel1Fill">First channel value</param>
        /// <param name="channel2Fill">Second channel value</param>
        /// <param name="channel3Fill">Third channel value</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int leftBorderWidth, int rightBorderWidth,
            int topBorderHeight, int bottomBorderHeight, double channel1Fill, double channel2Fill, 
            double channel3Fill)
        {
            ImageBuffer i = new ImageBuffer(Width + leftBorderWidth + rightBorderWidth, 
                Height + topBorderHeight + bottomBorderHeight, Format);
            // Same layout as the border-mode overload; only the fill values differ.
            Blit.Copy(this, i, new Point(leftBorderWidth, topBorderHeight));
            i.m_leftBorderWidth = leftBorderWidth;
            i.m_rightBorderWidth = rightBorderWidth;
            i.m_topBorderHeight = topBorderHeight;
            i.m_bottomBorderHeight = bottomBorderHeight;
            i.m_imageWidth = Width;
            i.m_imageHeight = Height;
            i.BuildFillBorder(channel1Fill, channel2Fill, channel3Fill);
            return i;
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the filling mode.
        /// </summary>
        /// <param name="leftBorderWidth">Left border width, must be &gt; 0</param>
        /// <param name="rightBorderWidth">Right border width, must be &gt; 0</param>
        /// <param name="topBorderHeight">Top border height, must be &gt; 0</param>
        /// <param name="bottomBorderHeight">Bottom border height, must be &gt; 0</param>
        /// <param name="channelFill">Channels value (dito to channel to fill)</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int leftBorderWidth, int rightBorderWidth,
            int topBorderHeight, int bottomBorderHeight, double channelFill)
        {
            ImageBuffer i = new ImageBuffer(Width + leftBorderWidth + rightBorderWidth, 
                Height + topBorderHeight + bottomBorderHeight, Format);
            Blit.Copy(this, i, new Point(leftBorderWidth, topBorderHeight));
            i.m_leftBorderWidth = leftBorderWidth;
            i.m_rightBorderWidth = rightBorderWidth;
            i.m_topBorderHeight = topBorderHeight;
            i.m_bottomBorderHeight = bottomBorderHeight;
            i.m_imageWidth = Width;
            i.m_imageHeight = Height;
            i.BuildFillBorder(channelFill, channelFill, channelFill);
            return i;
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the filling mode.
        /// </summary>
        /// <param name="xBorderWidth">border width, must be &gt; 0</param>
        /// <param name="yBorderHeight">border height, must be &gt; 0</param>
        /// <param name="channelFill">Channels value (dito to channel to fill)</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int xBorderWidth, int yBorderHeight, double channelFill)
        {
            // xBorderWidth is used for both the left and right sides, and yBorderHeight for both
            // top and bottom.
            return CreateCopyWithBorder(xBorderWidth, xBorderWidth, yBorderHeight, yBorderHeight, channelFill);
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the filling mode.
        /// </summary>
        /// <param name="borderWidth">Border width, must be &gt; 0</param>
        /// <param name="channelFill">Channels value (dito to channel to fill)</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int borderWidth, double channelFill)
        {
            return CreateCopyWithBorder(borderWidth, borderWidth, channelFill);
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the configured border mode. 
        /// </summary>
        /// <param name="borderWidth">Border width, must be &gt; 0</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int borderWidth)
        {
            // borderWidth is passed as both the horizontal and the vertical border.
            return CreateCopyWithBorder(borderWidth, borderWidth, DefaultConfig.BorderMode);
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the specified border mode. 
        /// </summary>
        /// <param name="borderWidth">Border width, must be &gt; 0</param>
        /// <param name="borderMode">Border mode</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int borderWidth, BorderMode borderMode)
        {
            return CreateCopyWithBorder(borderWidth, borderWidth, borderMode);
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the filling mode.
        /// </summary>
        /// <param name="xBorderWidth">Border width, must be &gt; 0</param>
        /// <param name="yBorderHeight">Border height, must be &gt; 0</param>
        /// <param name="channel1Fill">First channel value</param>
        /// <param name="channel2Fill">Second channel value</param>
        /// <param name="channel3Fill">Third channel value</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int xBorderWidth, int yBorderHeight, 
            double channel1Fill, double channel2Fill, double channel3Fill)
        {
            return CreateCopyWithBorder(xBorderWidth, xBorderWidth, yBorderHeight, yBorderHeight,
                channel1Fill, channel2Fill, channel3Fill);
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the filling mode.
        /// </summary>
        /// <param name="borderWidth">Border width, must be &gt; 0</param>
        /// <param name="channel1Fill">First channel value</param>
        /// <param name="channel2Fill">Second channel value</param>
        /// <param name="channel3Fill">Third channel value</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int borderWidth, 
            double channel1Fill, double channel2Fill, double channel3Fill)
        {
            return CreateCopyWithBorder(borderWidth, borderWidth, channel1Fill, 
                channel2Fill, channel3Fill); 
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the configured border mode.
        /// </summary>
        /// <param name="xBorderWidth">Border width, must be &gt; 0</param>
        /// <param name="yBorderHeight">Border height, must be &gt; 0</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int xBorderWidth, int yBorderHeight)
        {
            return CreateCopyWithBorder(xBorderWidth, yBorderHeight, DefaultConfig.BorderMode);
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the specified border mode.
        /// </summary>
        /// <param name="xBorderWidth">Border width, must be &gt; 0</param>
        /// <param name="yBorderHeight">Border height, must be &gt; 0</param>
        /// <param name="borderMode">Border mode</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int xBorderWidth, int yBorderHeight, BorderMode borderMode)
        {
            return CreateCopyWithBorder(xBorderWidth, xBorderWidth, yBorderHeight, yBorderHeight, borderMode);
        }

        /// <summary>
        /// Creates a new surface with a border containing a copy of this using the configured border mode.
        /// </summary>
        /// <param name="leftBorderWidth">Left border width, must be &gt; 0</param>
        /// <param name="rightBorderWidth">Right border width, must be &gt; 0</param>
        /// <param name="topBorderHeight">Top border height, must be &gt; 0</param>
        /// <param name="bottomBorderHeight">Bottom border height, must be &gt; 0</param>
        /// <returns>A new ImageBuffer with a border containing a copy of this</returns>
        public ImageBuffer CreateCopyWithBorder(int leftBorderWidth, int rightBorderWidth,
            int topBorderHeight, int bottomBorderHeight)
        {
            return CreateCopyWithBorder(leftBorderWidth, rightBorderWidth, topBorderHeight, bottomBorderHeight,
                DefaultConfig.BorderMode);
        }
        #endregion

        #region Change Image Content
        /// <summary>
        /// Constructs a color ImageBuffer from 3 grayscale ImageBuffers.
        /// The destination ImageBuffer must be in Format24BitsColor to get a 3 layers color image.
        /// </summary>
        /// <param name="channel1">First layer values</param>
        /// <param name="channel2">Second layer values</param>
        /// <param name="channel3">Third layer values</param>
        public void SetChannels(ImageBuffer channel1, ImageBuffer channel2, ImageBuffer channel3)
       {
            if (m_format != BufferFormat.FormatColor)
                throw new SharpVisionException("ImageBuffer format must be Format24BitsColor");

            if (channel1.Width != m_bufferWidth || channel2.Width != m_bufferWidth ||
                    channel3.Width != m_bufferWidth ||
                    channel1.Height != m_bufferHeight || channel2.Height != m_bufferHeight ||
                    channel3.Height != m_bufferHeight)
            {
                throw new SharpVisionException(
                    "Channels must have the same width and height as current ImageBuffer");
            }

            // Each channel is read by flat index, so pixel i of a grayscale channel maps to pixel
            // i here. Sizes are checked above; the channels' formats are not.
            ForEachPixel(delegate(int i)
            {
                this[3 * i] = channel1[i];
                this[3 * i + 1] = channel2[i];
                this[3 * i + 2] = channel3[i];
            });
       }

        /// <summary>
        /// Sets the specified channel image content. The specified ImageBuffer must be a grayscale image and have the same
        /// width and height as this.
        /// </summary>
        /// <param name="source">The ImageBuffer containing the new content for the channel </param>
        /// <param name="index">Index of the channel to change</param>
        public void SetChannel(ImageBuffer source, int index)
       {
            // Values are spaced m_nbChannels apart, so on a grayscale buffer index 0 copies the
            // source over the whole buffer.
            if (index < 0 || index >= m_nbChannels)
                throw new SharpVisionException("Channel index out of bound");

            if (source.Width != m_bufferWidth || source.Height != m_bufferHeight)
                throw new SharpVisionException("Channels must have the same width and height as current ImageBuffer");

            ForEachPixel(delegate(int i)
            {
                // The source is read by flat index, so its value i must be pixel i, as in a
                // grayscale buffer.
                this[m_nbChannels * i + index] = source[i];
            });
       }
        #endregion

        #region Loop Utilities
        /// <summary>
        /// Iterates over all values in the buffer depending on the system configuration (actives multithreading
        /// if enabled, does not depend on ImageBuffer format).
        /// </summary>
        /// <param name="processing">Function to be applied at each iteration</param>
        public void ForEachValue(Action<int> processing)
        {
            ForEachValue(processing, DefaultConfig.Parallelize);
        }

        /// <summary>
        /// Iterates over all values in the buffer (does not depend on ImageBuffer format).
        /// </summary>
        /// <param name="processing">Function to be applied at each iteration</param>
        /// <param name="parallelize">True to use Framework 4's Parallel.For, false otherwise</param>
        public void ForEachValue(Action<int> processing, bool parallelize)
        {
            // Both branches visit the same indices. The parallel one walks each row's m_stride
            // values, and the serial one walks 0 to m_nbValues - 1, where m_nbValues is m_stride *
            // m_bufferHeight. Rows may run concurrently, so the callback must not write to
            // anything shared between rows.
            if (parallelize)
            {
                ParallelFor(0, m_bufferHeight, delegate(int i)
                {
                    for (int j = i * m_stride; j < (i + 1) * m_stride; j++)
                        processing(j);
                });
            }
            else
            {
                for (int j = 0; j < m_nbValues; j++)
                    processing(j);
            }
        }

        /// <summary>
        /// Iterates over all pixels in the buffer depending on the system configuration (actives multithreading
        /// if enabled, does not depend on ImageBuffer format).
        /// </summary>
        /// <param name="processing">Function to be applied at each iteration</param>
        public void ForEachPixel(Action<int> processing)
        {
            ForEachPixel(processing, DefaultConfig.Parallelize);
        }

        /// <summary>
        /// Iterates over all pixels in the buffer (does not depend on ImageBuffer format).
        /// </summary>
        /// <param name="processing">Function to be applied at each iteration</param>
        /// <param name="parallelize">True to use Framework 4's Parallel.For, false otherwise</param>
        public void ForEachPixel(Action<int> processing, bool parallelize)
        {
            if (parallelize)
            {
                // Row i covers pixel indices i * m_bufferWidth to (i + 1) * m_bufferWidth - 1.
                // Over all rows that is exactly 0 to m_nbPixels - 1, the same set the serial loop
                // visits.
                ParallelFor(0, m_bufferHeight, delegate(int i)
                {
                    for (int j = i * m_bufferWidth; j < (i + 1) * m_bufferWidth; j++)
                        processing(j);
                });
            }
            else
            {
                for (int j = 0; j < m_nbPixels; j++)
                    processing(j);
            }
        }

        /// <summary>
        /// Iterates over all lines in the buffer depending on the system configuration (actives multithreading
        /// if enabled, does not depend on ImageBuffer format).
        /// </summary>
        /// <param name="processing">Function to be applied at each iteration</param>
        public void ForEachLine(Action<int> processing)
        {
            ForEachLine(processing, DefaultConfig.Parallelize);
        }

        /// <summary>
        /// Iterates over all lines in the buffer (does not depend on ImageBuffer format).
        /// </summary>
        /// <param name="processing">Function to be applied at each iteration</param>
        /// <param name="parallelize">True to use Framework 4's Parallel.For, false otherwise</param>
        public void ForEachLine(Action<int> processing, bool parallelize)
        {
            if (parallelize)
            {
                // Lines may run concurrently, so a line callback must not depend on the order of
                // other lines.
                ParallelFor(0, m_bufferHeight, delegate(int y)
                {
                    processing(y);
                });
            }
            else
            {
                for (int j = 0; j < m_bufferHeight; j++)
                    processing(j);
            }
        }

        /// <summary>
        /// Iterates over all values in the buffer depending on the system configuration (actives multithreading
        /// if enabled, does not depend on ImageBuffer format).
        /// </summary>
        /// <param name="processing">Function to be applied at each iteration</param>
        public void ForEachColumn(Action<int> processing)
        {
            ForEachColumn(processing, DefaultConfig.Parallelize);
        }

        /// <summary>
        /// Iterates over all values in the buffer (does not depend on ImageBuffer format).
        /// </summary>
        /// <param name="processing">Function to be applied at each iteration</param>
        /// <param name="parallelize">True to use Framework 4's Parallel.For, false otherwise</param>
        public void ForEachColumn(Action<int> processing, bool parallelize)
        {
            if (parallelize)
            {
                // Columns are counted in pixels, 0 to m_bufferWidth - 1. The size threshold in
                // ParallelFor still compares m_nbValues.
                ParallelFor(0, m_bufferWidth, delegate(int x)
                {
                    processing(x);
                });
            }
            else
            {
                for (int j = 0; j < m_bufferWidth; j++)
                    processing(j);
            }
        }

        /// <summary>
        /// Calls Parallel.For if enabled and if the buffer is big enough. Calls simple
        /// loop otherwise.
        /// </summary>
        /// <param name="fromInclusive">First value</param>
        /// <param name="toExcusive">Last value</param>
        /// <param name="processing">Function to apply at each iteration</param>
        public void ParallelFor(int fromInclusive, int toExcusive, Action<int> processing)
        {
            // The explicit parallelize argument of the ForEach helpers only selects this path.
            // Parallel.For still runs only if DefaultConfig.Parallelize is on and the buffer holds
            // more values than DefaultConfig.MinImageSizeForParallelLoop; otherwise the range runs
            // in order on the calling thread, and callbacks must work either way.
            if (DefaultConfig.Parallelize && m_nbValues > DefaultConfig.MinImageSizeForParallelLoop)
                Parallel.For(fromInclusive, toExcusive, processing);
            else
                for (int i = fromInclusive; i < toExcusive; i++) processing(i);
        }
        #endregion

        #region Interpolators
        /// <summary>
        /// Returns the [i]th channel of the pixel which pixel is the closest to (x,y)
        /// </summary>
        /// <param name="x">Source surface abscissa</param>
        /// <param name="y">Source surface ordinate</param>
        /// <param name="channel">Channel index</param>
        /// <returns>This[x,y,channel]</returns>
        public double GetPixelNN(double x, double y, Channel channel)
        {
            // The casts truncate toward zero, so x = 2.9 reads column 2 and x = -0.5 reads column
            // 0.
            return this[(int)x, (int)y, channel];
        }

        /// <summary>
        /// Returns the pixel which is the closest to (x,y)
        /// </summary>
        /// <param name="x">Source surface abscissa</param>
        /// <param name="y">Source surface ordinate</param>
        /// <returns>This[x,y]</returns>
        public double GetPixelNN(double x, double y)
        {
            return this[(int)x, (int)y];
        }

        /// <summary>
        /// Returns the [i]th channel of the bilinear interpolation at coordinates (x,y)
        /// </summary>
        /// <param name="x">Source surface abscissa</param>
        /// <param name="y">Source surface ordinate</param>
        /// <param name="channel">Channel index</param>
        /// <returns>Bilinear interpolation at coordinates (x,y)</returns>
        public double GetPixelBilinear(double x, double y, Channel channel)
        {
            int x1 = (int)x;
            // x2 and y2 are clamped to the last column and row, so at the right or bottom edge
            // both samples come from the same pixel. x1 and y1 are used as they are, so
            // coordinates are expected inside the buffer.
            int x2 = (x1 + 1 < m_bufferWidth) ? (x1 + 1) : m_bufferWidth - 1;

            int y1 = (int)y;
            int y2 = (y1 + 1 < m_bufferHeight) ? (y1 + 1) : m_bufferHeight - 1;

            // x3 is the fractional part of x and x4 its complement. For example, x = 2.25 weights
            // column 2 by 0.75 and column 3 by 0.25.
            double x4 = x1 + 1 - x;
            double x3 = x - x1;
            double y4 = y1 + 1 - y;
            double y3 = y - y1;

            double topInterp = x4 * this[x1, y1, channel] + x3 * this[x2, y1, channel];
            double bottomInterp = x4 * this[x1, y2, channel] + x3 * this[x2, y2, channel];
            return y4 * topInterp + y3 * bottomInterp;
        }

        /// <summary>
        /// Returns bilinear interpolation for pixel at coordinates (x,y)
        /// </summary>
        /// <param name="x">Source surface abscissa</param>
        /// <param name="y">Source surface ordinate</param>
        /// <returns>Bilinear interpolation at coordinates (x,y)</returns>
        public double GetPixelBilinear(double x, double y)
        {
            int x1 = (int)x;
            int x2 = (x1 + 1 < m_bufferWidth) ? (x1 + 1) : m_bufferWidth - 1;

            int y1 = (int)y;
            int y2 = (y1 + 1 < m_bufferHeight) ? (y1 + 1) : m_bufferHeight - 1;

            double x4 = x1 + 1 - x;
            double x3 = x - x1;
            double y4 = y1 + 1 - y;
            double y3 = y - y1;

            double topInterp = x4 * this[x1, y1] + x3 * this[x2, y1];
            double bottomInterp = x4 * this[x1, y2] + x3 * this[x2, y2];
            return y4 * topInterp + y3 * bottomInterp;
        }

        /// <summary>
        /// Returns the [i]th channel of the bicubic interpolation at coordinates (x,y) with alpha equals to -0.5
        /// </summary>
        /// <param name="x">Source surface abscissa</param>
        /// <param name="y">Source surface ordinate</param>
        /// <returns>Bicubic interpolation at coordinates (x,y)</returns>
        public double GetPixelBicubic(double x, double y)
        {
            // The default alpha of -0.5 gives the halfway weights shown at GetCubicCoeff.
            return GetPixelBicubic(x, y, -0.5);
        }

        /// <summary>
        /// Returns the [i]th channel of the bicubic interpolation at coordinates (x,y) with the specified alpha
        /// </summary>
        /// <param name="x">Source surface abscissa</param>
        /// <param name="y">Source surface ordinate</param>
        /// <param name="alpha">Bicubic smooth coefficient</param>
        /// <returns>Bicubic interpolation at coordinates (x,y)</returns>
        public double GetPixelBicubic(double x, double y, double alpha)
        {
            int xBase = (int)x;
            // Neighbour indices are clamped to the buffer, so near an edge the edge column or row
            // is read more than once instead of indexing outside the array.
            int xMinus1 = (xBase - 1 >= 0) ? xBase - 1 : 0;
            int xPlus1 = (xBase + 1 < m_bufferWidth) ? xBase + 1 : m_bufferWidth - 1;
            int xPlus2 = (xBase + 2 < m_bufferWidth) ? xBase + 2 : m_bufferWidth - 1;

            int yBase = (int)y;
            int yMinus1 = (yBase - 1 >= 0) ? yBase - 1 : 0;
            int yPlus1 = (yBase + 1 < m_bufferHeight) ? yBase + 1 : m_bufferHeight - 1;
            int yPlus2 = (yBase + 2 < m_bufferHeight) ? yBase + 2 : m_bufferHeight - 1;

            // These are the distances from x to the four neighbour columns; in the interior, x =
            // 3.5 gives -1.5, -0.5, 0.5 and 1.5.
            double ax1 = GetCubicCoeff((xMinus1 - x), alpha);
            double ax2 = GetCubicCoeff((xBase - x), alpha);
            double ax3 = GetCubicCoeff((xPlus1 - x), alpha);
            double ax4 = GetCubicCoeff((xPlus2 - x), alpha);

            double ay1 = GetCubicCoeff((yMinus1 - y), alpha);
            double ay2 = GetCubicCoeff((yBase - y), alpha);
            double ay3 = GetCubicCoeff((yPlus1 - y), alpha);
            double ay4 = GetCubicCoeff((yPlus2 - y), alpha);

            double v1 = ax1 * this[xMinus1, yMinus1] + ax2 * this[xBase, yMinus1] + 
                ax3 * this[xPlus1, yMinus1] + ax4 * this[xPlus2, yMinus1];
            
            double v2 = ax1 * this[xMinus1, yBase] + ax2 * this[xBase, yBase] +
                ax3 * this[xPlus1, yBase] + ax4 * this[xPlus2, yBase];
            
            double v3 = ax1 * this[xMinus1, yPlus1] + ax2 * this[xBase, yPlus1] +
                ax3 * this[xPlus1, yPlus1] + ax4 * this[xPlus2, yPlus1];
            
            double v4 = ax1 * this[xMinus1, yPlus2] + ax2 * this[xBase, yPlus2] +
                ax3 * this[xPlus1, yPlus2] + ax4 * this[xPlus2, yPlus2];

            // The four row results are blended with the vertical weights, the same way the columns
            // were.
            return ay1 * v1 + ay2 * v2 + ay3 * v3 + ay4 * v4;
        }

        /// <summary>
        /// Returns the [i]th channel of the bicubic interpolation at coordinates (x,y) with alpha equals to -0.5
        /// </summary>
        /// <param name="x">Source surface abscissa</param>
        /// <param name="y">Source surface ordinate</param>
        /// <param name="channel">Channel index</param>
        /// <returns>Bicubic interpolation at coordinates (x,y)</returns>
        public double GetPixelBicubic(double x, double y, Channel channel)
        {
            return GetPixelBicubic(x, y, -0.5, channel);
        }

        /// <summary>
        /// Returns the [i]th channel of the bicubic interpolation at coordinates (x,y) with alpha equals to the specified
        /// value
        /// </summary>
        /// <param name="x">Source surface abscissa</param>
        /// <param name="y">Source surface ordinate</param>
        /// <param name="alpha">Bicubic smooth coefficient</param>
        /// <param name="channel">Channel index</param>
        /// <returns>Bicubic interpolation at coordinates (x,y)</returns>
        public double GetPixelBicubic(double x, double y, double alpha, Channel channel)
        {
            int xBase = (int)x;
            int xMinus1 = (xBase - 1 >= 0) ? xBase - 1 : 0;
            int xPlus1 = (xBase + 1 < m_bufferWidth) ? xBase + 1 : m_bufferWidth - 1;
            int xPlus2 = (xBase + 2 < m_bufferWidth) ? xBase + 2 : m_bufferWidth - 1;

            int yBase = (int)y;
            int yMinus1 = (yBase - 1 >= 0) ? yBase - 1 : 0;
            int yPlus1 = (yBase + 1 < m_bufferHeight) ? yBase + 1 : m_bufferHeight - 1;
            int yPlus2 = (yBase + 2 < m_bufferHeight) ? yBase + 2 : m_bufferHeight - 1;

            //These 2 variables serves to "normalize" x,y according to where (xBase, yBase) is
            double d1 = xBase - x;
            double d2 = yBase - y;

            // For non-negative x, d1 lies in (-1, 0], so the four arguments are the signed
            // distances to columns xBase - 1 to xBase + 2. For example, x = 3.5 gives d1 = -0.5
            // and arguments -1.5, -0.5, 0.5 and 1.5.
            double ax1 = GetCubicCoeff((d1 - 1), alpha);
            double ax2 = GetCubicCoeff(d1, alpha);
            double ax3 = GetCubicCoeff((d1 + 1), alpha);
            double ax4 = GetCubicCoeff((d1 + 2), alpha);

            double ay1 = GetCubicCoeff((d2 - 1), alpha);
            double ay2 = GetCubicCoeff(d2, alpha);
            double ay3 = GetCubicCoeff((d2 + 1), alpha);
            double ay4 = GetCubicCoeff((d2 + 2), alpha);

            double v1 = ax1 * this[xMinus1, yMinus1, channel] + ax2 * this[xBase, yMinus1, channel] + 
                ax3 * this[xPlus1, yMinus1, channel] + ax4 * this[xPlus2, yMinus1, channel];

            double v2 = ax1 * this[xMinus1, yBase, channel] + ax2 * this[xBase, yBase, channel] +
                ax3 * this[xPlus1, yBase, channel] + ax4 * this[xPlus2, yBase, channel];

            double v3 = ax1 * this[xMinus1, yPlus1, channel] + ax2 * this[xBase, yPlus1, channel] +
                ax3 * this[xPlus1, yPlus1, channel] + ax4 * this[xPlus2, yPlus1, channel];

            double v4 = ax1 * this[xMinus1, yPlus2, channel] + ax2 * this[xBase, yPlus2, channel] +
                ax3 * this[xPlus1, yPlus2, channel] + ax4 * this[xPlus2, yPlus2, channel];

            return ay1 * v1 + ay2 * v2 + ay3 * v3 + ay4 * v4;
        }
        #endregion

        #region Math Operators Overload
        /// <summary>
        /// Sizes and formats are checked first. The result is a fresh, border-free buffer in RGB
        /// color space, whatever im1's color space or borders.
        /// </summary>
        public static ImageBuffer operator +(ImageBuffer im1, ImageBuffer im2)
        {
            Helper.CheckSize(im1, im2);
            Helper.CheckFormat(im1, im2);
            ImageBuffer dest = new ImageBuffer(im1.Width, im1.Height, im1.Format);
            dest.ForEachValue(delegate(int i)
            {
                dest[i] = im1[i] + im2[i];
            });

            return dest;
        }

        public static ImageBuffer operator +(ImageBuffer image, double val)
        {
            ImageBuffer dest = new ImageBuffer(image.Width, image.Height, image.Format);
            dest.ForEachValue(delegate(int i)
            {
                dest[i] = image[i] + val;
            });

            return dest;
        }

        public static ImageBuffer operator +(double val, ImageBuffer image)
        {
            // Scalar addition is commutative, so this reuses the image-first overload.
            return image + val;
        }

        public static ImageBuffer operator -(ImageBuffer image)
        {
            ImageBuffer dest = new ImageBuffer(image.Width, image.Height, image.Format);
            dest.ForEachValue(delegate(int i)
            {
                dest[i] = -image[i];
            });

            return dest;
        }

        public static ImageBuffer operator -(ImageBuffer image, double val)
        {
            ImageBuffer dest = new ImageBuffer(image.Width, image.Height, image.Format);
            dest.ForEachValue(delegate(int i)
            {
                dest[i] = image[i] - val;
            });

            return dest;
        }

        public static ImageBuffer operator -(double val, ImageBuffer image)
        {
            ImageBuffer dest = new ImageBuffer(image.Width, image.Height, image.Format);
            dest.ForEachValue(delegate(int i)
            {
                // Each result value is val minus the stored value, so the order of the operands
                // matters here.
                dest[i] = val - image[i];
            });

            return dest;
        }

        public static ImageBuffer operator -(ImageBuffer im1, ImageBuffer im2)
        {
            Helper.CheckSize(im1, im2);
            Helper.CheckFormat(im1, im2);
            ImageBuffer dest = new ImageBuffer(im1.Width, im1.Height, im1.Format);
            dest.ForEachValue(delegate(int i)
            {
                dest[i] = im1[i] - im2[i];
            });

            return dest;
        }

        public static ImageBuffer operator *(ImageBuffer im1, ImageBuffer im2)
        {
            Helper.CheckSize(im1, im2);
            Helper.CheckFormat(im1, im2);
            ImageBuffer dest = new ImageBuffer(im1.Width, im1.Height, im1.Format);
            dest.ForEachValue(delegate(int i)
            {
                dest[i] = im1[i] * im2[i];
            });

            return dest;
        }

        public static ImageBuffer operator *(ImageBuffer image, double val)
        {
            ImageBuffer dest = new ImageBuffer(image.Width, image.Height, image.Format);
            dest.ForEachValue(delegate(int i)
            {
                dest[i] = image[i] * val;
            });

            return dest;
        }

        public static ImageBuffer operator *(double val, ImageBuffer image)
        {
            return image * val;
        }

        public static ImageBuffer operator /(ImageBuffer im1, ImageBuffer im2)
        {
            Helper.CheckSize(im1, im2);
            Helper.CheckFormat(im1, im2);
            ImageBuffer dest = new ImageBuffer(im1.Width, im1.Height, im1.Format);
            dest.ForEachValue(delegate(int i)
            {
                // Double arithmetic applies: dividing by a zero value gives infinity, or NaN for 0
                // / 0, rather than throwing.
                dest[i] = im1[i] / im2[i];
            });

            return dest;
        }

        public static ImageBuffer operator /(ImageBuffer image, double val)
        {
            ImageBuffer dest = new ImageBuffer(image.Width, image.Height, image.Format);
            dest.ForEachValue(delegate(int i)
            {
                // A val of zero makes every value infinite or NaN under double rules; nothing
                // throws.
                dest[i] = image[i] / val;
            });

            return dest;
        }

        public static ImageBuffer operator /(double val, ImageBuffer image)
        {
            ImageBuffer dest = new ImageBuffer(image.Width, image.Height, image.Format);
            dest.ForEachValue(delegate(int i)
            {
                // Any zero value in the image gives infinity there, or NaN if val is also zero.
                dest[i] = val / image[i];
            });

            return dest;
        }
        #endregion

        /// <summary>
        /// Returns the type of the pixel (double)
        /// </summary>
        public static Type PixelType { get { return typeof(double); } }
    }
}
