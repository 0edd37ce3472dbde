/*
 * Builds two whole-image orientation pyramids from a grayscale integral image. Each level is the
 * absolute difference between a square box blur and an elongated one, using the same box sizes as
 * the retina column version. The indexer, SumAllScales and Save choose a pyramid by orientation
 * and m_isRotated: Ori0/Ori90 when not rotated, Ori45/Ori135 when rotated, and the other pair
 * throws. ApplyRetinalBlur, called after construction, zeroes everything outside a square around a
 * point at every level, and all later reads see the zeroed data.
 */
using System;
using System.Drawing;
using SharpVision;
using SharpVision.Filters;

namespace Drararen.Vision
{
    
    public class OrientedPyr : IOriented
    {
        private const int m_smallBoxSize = 1; // std ori0 : 1
        private const int m_bigBoxSize = 3;   // std ori0 : 3

        private int m_startScale = 0;
        private int m_endScale = 0;
        
        private bool m_isRotated;

        /// <summary>
        /// Level n is scale m_startScale + n. Served as Ori0 when not rotated and as Ori45 when
        /// rotated.
        /// </summary>
        private Pyramid m_ori1;
        /// <summary>
        /// Same layout, served as Ori90 or Ori135.
        /// </summary>
        private Pyramid m_ori2;

        /// <summary>
        /// Copies both pyramids through Pyramid's copy constructor along with the scale range and
        /// rotation flag.
        /// </summary>
        public OrientedPyr(OrientedPyr source)
        {
            this.m_startScale = source.m_startScale;
            this.m_endScale = source.m_endScale;
            this.m_isRotated = source.m_isRotated;

            this.m_ori1 = new Pyramid(source.m_ori1);
            this.m_ori2 = new Pyramid(source.m_ori2);
        }

        /// <summary>
        /// Accepts only grayscale integral images and throws SharpVisionException for any other
        /// format before allocating anything.
        /// </summary>
        public OrientedPyr(IntegralImage image, int startScale, int endScale)
        {
            m_isRotated = false;

            if (image.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException("Only grayscale images are supported");
            }

            m_startScale = startScale;
            // Level 0 is the image divided by 2^startScale: 640x480 with start 1 gives 320x240.
            int width = image.ImageWidth / (int)Math.Pow(2, startScale);
            int height = image.ImageHeight / (int)Math.Pow(2, startScale);
            m_ori1 = new Pyramid(width, height, image.Format, endScale - startScale + 1);
            m_ori2 = new Pyramid(width, height, image.Format, endScale - startScale + 1);
            // The end scale comes from the level count the pyramid reports, not from endScale
            // directly, so the indexer range follows the pyramid.
            m_endScale = startScale + m_ori1.NbLevels - 1;

            
            // sum of absolute values of differences of boxes => three fast gaussian blur needed
            for (int i = m_startScale; i <= m_endScale; ++i)
            {
                // Blurred buffers are image / 2^i. The pixel index j is shared with the pyramid
                // level, so the level must have the same layout as these buffers.
                ImageBuffer blured1 = new ImageBuffer(image.ImageWidth / (int)Math.Pow(2, i), image.ImageHeight / (int)Math.Pow(2, i), image.Format);
                ImageBuffer blured2 = new ImageBuffer(image.ImageWidth / (int)Math.Pow(2, i), image.ImageHeight / (int)Math.Pow(2, i), image.Format);

                int sizeBigBoxH = (int)Math.Pow(2, i) * m_bigBoxSize;
                int sizeBigBoxV = (int)Math.Pow(2, i) * m_bigBoxSize;
                // Square blur, 3 * 2^i on both sides, read by both differences.
                Blur.FastBox(image, blured1, sizeBigBoxV, sizeBigBoxH);

                int sizeSmallBoxH = (int)Math.Pow(2, i);
                sizeBigBoxV = (int)Math.Pow(2, i) * m_bigBoxSize;
                Blur.FastBox(image, blured2, sizeSmallBoxH, sizeBigBoxV);

                // The first difference is taken before blured2 is overwritten with the swapped
                // box.
                m_ori1[i - m_startScale].ForEachPixel(j =>
                    {
                        m_ori1[i - m_startScale][j] = Math.Abs(blured1[j] - blured2[j]);
                    }
                    );

                sizeBigBoxH = (int)Math.Pow(2, i) * m_bigBoxSize;
                sizeSmallBoxH = (int)Math.Pow(2, i);
                // Elongated box with its sides swapped, reusing blured2.
                Blur.FastBox(image, blured2, sizeBigBoxH, sizeSmallBoxH);

                m_ori2[i - m_startScale].ForEachPixel(j =>
                    {
                        m_ori2[i - m_startScale][j] = Math.Abs(blured1[j] - blured2[j]);
                    }
                    );
            }
        }

        /// <summary>
        /// Same computation from a rotated integral image, so the pyramids answer to Ori45 and
        /// Ori135. Keep box sizes in step with the other constructor.
        /// </summary>
        public OrientedPyr(IntegralImageR image, int startScale, int endScale) 
        {
            m_isRotated = true;

            if (image.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException("Only grayscale images are supported");
            }


            m_startScale = startScale;
            int width = image.ImageWidth / (int)Math.Pow(2, startScale);
            int height = image.ImageHeight / (int)Math.Pow(2, startScale);
            m_ori1 = new Pyramid(width, height, image.Format, endScale - startScale + 1);
            m_ori2 = new Pyramid(width, height, image.Format, endScale - startScale + 1);
            m_endScale = startScale + m_ori1.NbLevels - 1;

            // sum of absolute values of differences of boxes => three fast gaussian blur needed
            for (int i = m_startScale; i <= m_endScale; ++i)
            {
                ImageBuffer blured1 = new ImageBuffer(image.ImageWidth / (int)Math.Pow(2, i), image.ImageHeight / (int)Math.Pow(2, i), image.Format);
                ImageBuffer blured2 = new ImageBuffer(image.ImageWidth / (int)Math.Pow(2, i), image.ImageHeight / (int)Math.Pow(2, i), image.Format);

                int sizeBigBoxH = (int)Math.Pow(2, i) * m_bigBoxSize;
                int sizeBigBoxV = (int)Math.Pow(2, i) * m_bigBoxSize;
                Blur.FastBox(image, blured1, sizeBigBoxV, sizeBigBoxH);

                int sizeSmallBoxH = (int)Math.Pow(2, i);
                sizeBigBoxV = (int)Math.Pow(2, i) * m_bigBoxSize;
                Blur.FastBox(image, blured2, sizeSmallBoxH, sizeBigBoxV);

                m_ori1[i - m_startScale].ForEachPixel(j =>
                    {
                        m_ori1[i - m_startScale][j] = Math.Abs(blured1[j] - blured2[j]);
                    }
                    );

                sizeBigBoxH = (int)Math.Pow(2, i) * m_bigBoxSize;
                sizeSmallBoxH = (int)Math.Pow(2, i);
                Blur.FastBox(image, blured2, sizeBigBoxH, sizeSmallBoxH);

                m_ori2[i - m_startScale].ForEachPixel(j =>
                    {
                        m_ori2[i - m_startScale][j] = Math.Abs(blured1[j] - blured2[j]);
                    }
                    );
            }
        }

        public ImageBuffer this[int scale, Orientation ori]
        {
            get
            {
                // Valid absolute scales run from m_startScale to m_startScale + NbLevels - 1.
                // Anything else throws a plain Exception.
                if (scale - m_startScale >= 0 && scale - m_startScale < m_ori1.NbLevels) // can't retrieve levels outside visibility zone
                {
                    Pyramid tmp = null;

                    switch (ori)
                    {
                        case Orientation.Ori0:
                            if (!m_isRotated)
                                tmp = m_ori1;
                            else
                                throw new SharpVisionException("Orientation not available in this pyramid");
                            break;

                        case Orientation.Ori45:
                            if (m_isRotated)
                                tmp = m_ori1;
                            else
                                throw new SharpVisionException("Orientation not available in this pyramid");
                            break;

                        case Orientation.Ori90:
                            if (!m_isRotated)
                                tmp = m_ori2;
                            else
                                throw new SharpVisionException("Orientation not available in this pyramid");
                            break;

                        case Orientation.Ori135:
                            if (m_isRotated)
                                tmp = m_ori2;
                            else
                                throw new SharpVisionException("Orientation not available in this pyramid");
                            break;
                    }

                    return tmp[scale - m_startScale];
                }

                throw new Exception("Index must be between " + m_startScale + " and " + m_endScale + "...");
            }
        }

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

        public void SumAllScales(ImageBuffer dest, Orientation ori)
        {
            Pyramid tmp = null;

            switch (ori)
            {
                case Orientation.Ori0:
                    if (!m_isRotated)
                        tmp = m_ori1;
                    else
                        throw new SharpVisionException("Orientation not available in this pyramid");
                    break;

                case Orientation.Ori45:
                    if (m_isRotated)
                        tmp = m_ori1;
                    else
                        throw new SharpVisionException("Orientation not available in this pyramid");
                    break;

                case Orientation.Ori90:
                    if (!m_isRotated)
                        tmp = m_ori2;
                    else
                        throw new SharpVisionException("Orientation not available in this pyramid");
                    break;

                case Orientation.Ori135:
                    if (m_isRotated)
                        tmp = m_ori2;
                    else
                        throw new SharpVisionException("Orientation not available in this pyramid");
                    break;
            }

            // Merging across levels is left to Pyramid.SumAllScales, with bilinear upsampling and
            // box downsampling.
            tmp.SumAllScales(dest, UpsamplingMethod.Bilinear, DownsamplingMethod.Box);
        }

        /// <summary>
        /// At each scale i, keeps only a size x size square centred on location / 2^i and sets both
        /// pyramids to 0 elsewhere. With location (320,240), size 64 and i = 2, pixels from (48,28)
        /// to (111,91) survive, because Rectangle.Contains excludes the right and bottom edges.
        /// </summary>
        public void ApplyRetinalBlur(Point location, int size) 
        {
            for (int i = m_startScale; i <= m_endScale; ++i)
            {
                int k = (int)Math.Pow(2, i);
                Rectangle visibleZone = new Rectangle(
                    location.X / k - size / 2, // leftUpX
                    location.Y / k - size / 2, // leftUpY
                    size,  // width
                    size); // height

                // Iterates over m_ori1's dimensions but also writes m_ori2 at the same
                // coordinates. This works because both pyramids are built with identical size
                // arguments.
                m_ori1[i - m_startScale].ForEachLine(y =>
                {
                    for (int x = 0; x < m_ori1[i - m_startScale].Width; ++x)
                    {
                        if (visibleZone.Contains(new Point(x, y)) == false)
                        {
                            m_ori1[i - m_startScale][x, y] = 0;
                            m_ori2[i - m_startScale][x, y] = 0;
                        }
                    }
                }
                );
            }
        }

        /// <summary>
        /// Checks the orientation against the rotation flag like the indexer, then leaves file
        /// naming to Pyramid.Save.
        /// </summary>
        public void Save(string fileName, Orientation ori)
        {
            Pyramid tmp = null;

            switch (ori)
            {
                case Orientation.Ori0:
                    if (!m_isRotated)
                        tmp = m_ori1;
                    else
                        throw new SharpVisionException("Orientation not available in this pyramid");
                    break;

                case Orientation.Ori45:
                    if (m_isRotated)
                        tmp = m_ori1;
                    else
                        throw new SharpVisionException("Orientation not available in this pyramid");
                    break;

                case Orientation.Ori90:
                    if (!m_isRotated)
                        tmp = m_ori2;
                    else
                        throw new SharpVisionException("Orientation not available in this pyramid");
                    break;

                case Orientation.Ori135:
                    if (m_isRotated)
                        tmp = m_ori2;
                    else
                        throw new SharpVisionException("Orientation not available in this pyramid");
                    break;
            }

            tmp.Save(fileName);
        }
    }
}
