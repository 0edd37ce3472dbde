/*
 * Builds two orientation feature maps per scale, but only inside a square "retina" window around
 * one point, and can add all scales back together at one resolution. Each constructor clamps the
 * scale range and, for each scale i, box-blurs the window three times with sides in multiples of
 * 2^i. It keeps the absolute differences between the square blur and two elongated blurs in two
 * columns of buffers. The indexer, SumAllScales and Save choose a column by orientation, and
 * m_isRotated decides which orientation names are valid. SumAllScales uses the stored location,
 * retina size and original image size to put each scale back in destination coordinates.
 */
using System;
using SharpVision;
using System.Threading.Tasks;
using SharpVision.Filters;
using SharpVision.Drawing;
using System.Drawing;

namespace Drararen.Vision
{
    
    /// <summary>
    /// Holds one retinaSize-square grayscale buffer per scale in each column; array index 0 is
    /// scale m_startScale.
    /// </summary>
    public class OrientedCol : IOriented
    {
        private const int m_smallBoxSize = 1; // std ori0 : 1
        /// <summary>
        /// The square box side at scale i is m_bigBoxSize * 2^i, so 3, 6 and 12 for i = 0, 1, 2.
        /// The narrow side of the elongated boxes is 2^i.
        /// </summary>
        private const int m_bigBoxSize = 3;   // std ori0 : 3

        /// <summary>
        /// Entry n is scale m_startScale + n. The indexer serves this column as Ori0 when not
        /// rotated and as Ori45 when rotated.
        /// </summary>
        private ImageBuffer[] m_ori1Column;
        /// <summary>
        /// Same layout as m_ori1Column, served as Ori90 when not rotated and as Ori135 when
        /// rotated.
        /// </summary>
        private ImageBuffer[] m_ori2Column;

        private int m_startScale = 0;
        private int m_endScale = 0;

        /// <summary>
        /// Chooses which pair of orientation names the two columns answer to. Each constructor sets
        /// it from the integral image type it was given.
        /// </summary>
        private bool m_isRotated;

        /// <summary>
        /// Retina centre in full-resolution coordinates. SumAllScales uses it to place every level
        /// in the destination.
        /// </summary>
        Point m_lastLocation;
        int m_retinaSize;

        /// <summary>
        /// Full-resolution size, used by SumAllScales to map retina coordinates into destination
        /// coordinates.
        /// </summary>
        int m_originalWidth;
        int m_originalHeight;


        /// <summary>
        /// Deep copy: CreateCopy duplicates each buffer, so editing one instance does not touch the
        /// other. The loop takes m_ori1Column's length for both arrays, which works because the
        /// constructors give both columns the same length.
        /// </summary>
        public OrientedCol(OrientedCol source)
        {
            this.m_startScale = source.m_startScale;
            this.m_endScale = source.m_endScale;
            this.m_isRotated = source.m_isRotated;
            this.m_lastLocation = source.m_lastLocation;
            this.m_retinaSize = source.m_retinaSize;
            this.m_originalWidth = source.m_originalWidth;
            this.m_originalHeight = source.m_originalHeight;

            m_ori1Column = new ImageBuffer[source.m_ori1Column.Length];
            m_ori2Column = new ImageBuffer[source.m_ori2Column.Length];

            for (int i = 0; i < m_ori1Column.Length; i++)
            {
                m_ori1Column[i] = source.m_ori1Column[i].CreateCopy();
                m_ori2Column[i] = source.m_ori2Column[i].CreateCopy();
            }
        }

        public OrientedCol(IntegralImage image, int startScale, int endScale, Point location, int retinaSize)
        {
            m_isRotated = false;

            m_startScale = startScale;

            // If the number of levels is too high...
            int maxLevel = (int)Math.Ceiling(Math.Log(Math.Min(image.ImageWidth, image.ImageHeight)) / Math.Log(2));
            // A non-negative endScale is capped at maxLevel - 1, and a negative one counts down
            // from the top. For 640x480, maxLevel = ceil(log2 480) = 9, so endScale 12 gives 8 and
            // endScale -2 gives max(9 - 2 - 1, 1) = 6. startScale is used as given.
            if (endScale >= 0)
                m_endScale = Math.Min(maxLevel - 1, endScale);
            else
                m_endScale = Math.Max(maxLevel + endScale - 1, 1);

            m_lastLocation = location;
            m_retinaSize = retinaSize;

            m_originalWidth = image.ImageWidth;
            m_originalHeight = image.ImageHeight;

            // One slot per scale from start to end inclusive; scales 2..6 give 5 entries.
            m_ori1Column = new ImageBuffer[m_endScale - m_startScale + 1];
            m_ori2Column = new ImageBuffer[m_endScale - m_startScale + 1];

            // sum of absolute values of differences of boxes => two fast gaussian blur needed
            Parallel.For(m_startScale, m_endScale + 1, i =>
                {
                    // Each iteration writes only slot i - m_startScale and its own temporary
                    // buffers, so scales can run concurrently without sharing writable data. k =
                    // 2^i.
                    int k = (int)Math.Pow(2, i);
                    // The window is in scale-i coordinates and centred on location / k. With
                    // location (320,240), k = 4 and retina 64 it starts at (48,28), is 64x64, and
                    // is then clipped to the 160x120 scaled image.
                    Rectangle visibleZoneTmp = new Rectangle(
                        location.X / k - retinaSize / 2, 
                        location.Y / k- retinaSize / 2, 
                        retinaSize, 
                        retinaSize) ;
                    visibleZoneTmp.Intersect(new Rectangle(0, 0, image.ImageWidth / k, image.ImageHeight / k)); // intersect with original image

                    // Output buffers are always the full retinaSize square, even when clipping
                    // makes the window smaller.
                    m_ori1Column[i - m_startScale] = new ImageBuffer(retinaSize, retinaSize, BufferFormat.FormatGrayScale);
                    m_ori2Column[i - m_startScale] = new ImageBuffer(retinaSize, retinaSize, BufferFormat.FormatGrayScale);

                    ImageBuffer blured1 = new ImageBuffer(retinaSize, retinaSize, image.Format);
                    ImageBuffer blured2 = new ImageBuffer(retinaSize, retinaSize, image.Format);

                    int sizeBigBoxH = (int)Math.Pow(2, i) * m_bigBoxSize;
                    int sizeBigBoxV = (int)Math.Pow(2, i) * m_bigBoxSize;
                    // Square blur, 3k on both sides. Both differences below read blured1, so it
                    // must not be reused for anything else.
                    Utilities.FastROIBox(image, blured1, sizeBigBoxV, sizeBigBoxH, k, k, visibleZoneTmp);
                    
                    int sizeSmallBoxH = (int)Math.Pow(2, i);
                    sizeBigBoxV = (int)Math.Pow(2, i) * m_bigBoxSize;
                    // Elongated blur, 2^i on one side and 3k on the other.
                    Utilities.FastROIBox(image, blured2, sizeSmallBoxH, sizeBigBoxV, k, k, visibleZoneTmp);

                    // The first column is computed before blured2 is overwritten by the next blur.
                    // If that blur ran first, both columns would hold the second difference.
                    m_ori1Column[i - m_startScale].ForEachPixel(j =>
                        {
                            m_ori1Column[i - m_startScale][j] = Math.Abs(blured1[j] - blured2[j]);
                        }
                        );

                    sizeBigBoxH = (int)Math.Pow(2, i) * m_bigBoxSize;
                    sizeSmallBoxH = (int)Math.Pow(2, i);
                    // Same elongated box with its sides swapped, written into blured2 again.
                    Utilities.FastROIBox(image, blured2, sizeBigBoxH, sizeSmallBoxH, k, k, visibleZoneTmp);

                    m_ori2Column[i - m_startScale].ForEachPixel(j =>
                    {
                        m_ori2Column[i - m_startScale][j] = Math.Abs(blured1[j] - blured2[j]);
                    }
                        );
                }
                );
        }

        /// <summary>
        /// Same computation as the IntegralImage constructor, but from a rotated integral image
        /// with m_isRotated set, so the columns answer to Ori45 and Ori135. Box sizes and scale
        /// clamping must stay in step with the other constructor.
        /// </summary>
        public OrientedCol(IntegralImageR image, int startScale, int endScale, Point location, int retinaSize) 
        {
            m_isRotated = true;

            m_startScale = startScale;

            // If the number of levels is too high...
            int maxLevel = (int)Math.Ceiling(Math.Log(Math.Min(image.ImageWidth, image.ImageHeight)) / Math.Log(2));
            if (endScale >= 0)
                m_endScale = Math.Min(maxLevel - 1, endScale);
            else
                m_endScale = Math.Max(maxLevel + endScale - 1, 1);

            m_lastLocation = location;
            m_retinaSize = retinaSize;

            m_originalWidth = image.ImageWidth;
            m_originalHeight = image.ImageHeight;

            m_ori1Column = new ImageBuffer[m_endScale - m_startScale + 1];
            m_ori2Column = new ImageBuffer[m_endScale - m_startScale + 1];

            // sum of absolute values of differences of boxes => two fast gaussian blur needed
            Parallel.For(m_startScale, m_endScale + 1, i =>
            {
                int k = (int)Math.Pow(2, i);
                Rectangle visibleZoneTmp = new Rectangle(
                    location.X / k - retinaSize / 2,
                    location.Y / k - retinaSize / 2,
                    retinaSize,
                    retinaSize);
                visibleZoneTmp.Intersect(new Rectangle(0, 0, image.ImageWidth / k, image.ImageHeight / k)); // intersect with original image
                
                m_ori1Column[i - m_startScale] = new ImageBuffer(retinaSize, retinaSize, BufferFormat.FormatGrayScale);
                m_ori2Column[i - m_startScale] = new ImageBuffer(retinaSize, retinaSize, BufferFormat.FormatGrayScale);

                ImageBuffer blured1 = new ImageBuffer(retinaSize, retinaSize, image.Format);
                ImageBuffer blured2 = new ImageBuffer(retinaSize, retinaSize, image.Format);

                int sizeBigBoxH = (int)Math.Pow(2, i) * m_bigBoxSize;
                int sizeBigBoxV = (int)Math.Pow(2, i) * m_bigBoxSize;
                Utilities.FastROIBox(image, blured1, sizeBigBoxV, sizeBigBoxH, k, k, visibleZoneTmp);

                int sizeSmallBoxH = (int)Math.Pow(2, i);
                sizeBigBoxV = (int)Math.Pow(2, i) * m_bigBoxSize;
                Utilities.FastROIBox(image, blured2, sizeSmallBoxH, sizeBigBoxV, k, k, visibleZoneTmp);

                m_ori1Column[i - m_startScale].ForEachPixel(j =>
                    {
                        m_ori1Column[i - m_startScale][j] = Math.Abs(blured1[j] - blured2[j]);
                    }
                    );

                sizeBigBoxH = (int)Math.Pow(2, i) * m_bigBoxSize;
                sizeSmallBoxH = (int)Math.Pow(2, i);
                Utilities.FastROIBox(image, blured2, sizeBigBoxH, sizeSmallBoxH, k, k, visibleZoneTmp);

                m_ori2Column[i - m_startScale].ForEachPixel(j =>
                    {
                        m_ori2Column[i - m_startScale][j] = Math.Abs(blured1[j] - blured2[j]);
                    }
                    );
            }
                );

        }
        
        /// <summary>
        /// scale is absolute: with start 2 and end 6, scale 4 reads slot 2. The stored buffer
        /// itself is returned, so writes through it change this object.
        /// </summary>
        public ImageBuffer this[int scale, Orientation ori]
        {
            get
            {
                // An out-of-range scale throws a plain Exception that names the valid range. An
                // orientation from the other pair throws SharpVisionException.
                if (scale - m_startScale >= 0 && scale - m_startScale < m_ori1Column.Length) // can't retrieve levels outside visibility zone
                {
                    ImageBuffer[] tmp = null;

                    switch (ori)
                    {
                        case Orientation.Ori0:
                            if (!m_isRotated)
                                tmp = m_ori1Column;
                            else
                                throw new SharpVisionException("Orientation not available in this column");
                            break;

                        case Orientation.Ori45:
                            if (m_isRotated)
                                tmp = m_ori1Column;
                            else
                                throw new SharpVisionException("Orientation not available in this column");
                            break;

                        case Orientation.Ori90:
                            if (!m_isRotated)
                                tmp = m_ori2Column;
                            else
                                throw new SharpVisionException("Orientation not available in this column");
                            break;

                        case Orientation.Ori135:
                            if (m_isRotated)
                                tmp = m_ori2Column;
                            else
                                throw new SharpVisionException("Orientation not available in this column");
                            break;
                    }

                    return tmp[scale - m_startScale];
                }           

                throw new Exception("Index must be between " + m_startScale + " and " + m_endScale + "...");
            }
        }

        /// <summary>
        /// Setting this recomputes nothing. It only changes which orientation names the existing
        /// columns answer to.
        /// </summary>
        public bool IsRotated
        {
            get
            {
                return m_isRotated;
            }
            set
            {
                m_isRotated = value;
            }
        }

        /// <summary>
        /// Clears dest and adds every scale of the chosen column into it, each at the place its
        /// retina window covers at dest's resolution.
        /// </summary>
        public void SumAllScales(ImageBuffer dest, Orientation ori)
        {
            ImageBuffer[] tmp = null;

            switch (ori)
            {
                case Orientation.Ori0:
                    if (!m_isRotated)
                        tmp = m_ori1Column;
                    else
                        throw new SharpVisionException("Orientation not available in this column");
                    break;

                case Orientation.Ori45:
                    if (m_isRotated)
                        tmp = m_ori1Column;
                    else
                        throw new SharpVisionException("Orientation not available in this column");
                    break;

                case Orientation.Ori90:
                    if (!m_isRotated)
                        tmp = m_ori2Column;
                    else
                        throw new SharpVisionException("Orientation not available in this column");
                    break;

                case Orientation.Ori135:
                    if (m_isRotated)
                        tmp = m_ori2Column;
                    else
                        throw new SharpVisionException("Orientation not available in this column");
                    break;
            }

            // Cleared first so dest holds only the sum of the levels.
            dest.Clear();

            for (int i = m_startScale; i <= m_endScale; ++i)
            {
                int scaleFactor = (int)Math.Pow(2, i);
                // The ratio of scale i's image size to dest. For 640 wide, dest 160 and i = 1,
                // scaleX = 640 / 320 = 2. For i = 3 it is 640 / 1280 = 0.5.
                double scaleX = (double)m_originalWidth / (double)(dest.Width * scaleFactor);
                double scaleY = (double)m_originalHeight / (double)(dest.Height * scaleFactor);

                ImageBuffer currentLevel = null;

                // If the level is coarser than dest on either axis, it is box-downsampled first. A
                // 64 buffer with scaleX 2 becomes 32, and the scale is then treated as 1:1.
                if (scaleX > 1 || scaleY > 1)
                {
                    currentLevel = new ImageBuffer((int)(tmp[i - m_startScale].Width / scaleX), (int)(tmp[i - m_startScale].Height / scaleY), dest.Format);
                    SharpVision.Filters.Scale.FastResize(tmp[i - m_startScale], currentLevel, DownsamplingMethod.Box, UpsamplingMethod.NearestNeighbor);
                    scaleX = 1.0;
                    scaleY = 1.0;
                }
                else
                {
                    currentLevel = tmp[i - m_startScale];
                }

                // Window in full-resolution coordinates, with side m_retinaSize * 2^i, centred on
                // m_lastLocation.
                Rectangle visibleZone = new Rectangle(
                    m_lastLocation.X - m_retinaSize / 2 * scaleFactor, // leftUpX
                    m_lastLocation.Y - m_retinaSize / 2 * scaleFactor, // leftUpY
                    m_retinaSize * scaleFactor,  // width
                    m_retinaSize * scaleFactor); // height

                // Mapped into dest coordinates, multiplying before the integer division. Width 128
                // at i = 1 becomes 128 * 160 / 640 = 32, which matches the downsampled level.
                visibleZone.X = visibleZone.X * dest.Width / m_originalWidth;
                visibleZone.Y = visibleZone.Y * dest.Height / m_originalHeight;
                visibleZone.Width = visibleZone.Width * dest.Width / m_originalWidth;
                visibleZone.Height = visibleZone.Height * dest.Height / m_originalHeight;
                visibleZone.Intersect(new Rectangle(0, 0, dest.Width, dest.Height));

                // At 1:1 the level is added directly at the window corner. Otherwise each dest
                // pixel samples the level bilinearly at step scaleX: at i = 3 a 512-wide window
                // maps to 128 dest pixels reading 64 level pixels.
                if (scaleX == 1.0 && scaleY == 1.0)
                {                  
                    Blit.Add(currentLevel, dest, new Point(visibleZone.X, visibleZone.Y));
                }
                else
                {                   
                    // Rows are processed in parallel, and each row writes only its own dest
                    // pixels.
                    dest.ParallelFor(0, visibleZone.Height, y =>
                        {
                            for (int x = 0; x < visibleZone.Width; ++x)
                                dest[visibleZone.Left + x, visibleZone.Top + y] += currentLevel.GetPixelBilinear(scaleX * x, scaleY * y);
                        }
                        );
                }
            }
        }

        /// <summary>
        /// The level index and orientation are inserted before the last '.': "out.png", Ori0, index
        /// 3 gives "out-Ori0-03.png". The number is the array index, not the scale, and the
        /// rotation flag is not checked. A name without '.' gives idx -1, and Substring then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Save(string fileName, Orientation ori)
        {
            int idx = fileName.LastIndexOf('.');
            for (int i = 0; i < m_ori1Column.Length; ++i)
            {
                string currentFileName = fileName.Substring(0, idx) + "-" + ori.ToString() + "-" + i.ToString("00") + fileName.Substring(idx);
                if (ori == Orientation.Ori45 || ori == Orientation.Ori0)
                    m_ori1Column[i].Save(currentFileName);
                else
                    m_ori2Column[i].Save(currentFileName);
            }
        }

    }
}
