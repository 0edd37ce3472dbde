/*
 * Loads the image named by the points, resizes it to the points' resized size, and then measures
 * how well a blurred reconstruction from growing prefixes of the fixations matches it. Each public
 * method builds a fresh RetinalMap per prefix of cpt*step fixations and returns one value per
 * prefix, either a normalized mean absolute difference or a JPEG or PNG size ratio.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;

using SharpVision;
using Filters = SharpVision.Filters;

namespace Drararen.Mesures
{
    /// <summary>
    /// Give coverage information for images
    /// </summary>
    public class ImageCoverage
    {
        private ImageBuffer m_sourceImg;
        private DataPoints m_points;
        private double m_foveaSize;

        public ImageCoverage(DataPoints points, double foveaSize)
		{
            m_foveaSize = foveaSize;
            m_points = points;

            // The source is read from the file named by ImageName and resampled to ResizedSize,
            // keeping the file's pixel format.
            ImageBuffer img = new ImageBuffer(points.ImageName);
            m_sourceImg = new ImageBuffer(points.ResizedSize.Width, points.ResizedSize.Height, img.Format);
            Filters.Scale.FastResize(img, m_sourceImg, DownsamplingMethod.Box, UpsamplingMethod.Bicubic);
        }

        public List<double> MeanOfAbsDiff(int step)
        {
            object sync = new object();
            List<double> res = new List<double>();

            // Integer division sets the number of samples. For example, with Length 10 and step 3,
            // cpt runs 0..2, giving prefixes of 0, 3 and 6 fixations, the first with no fixation
            // at all.
            for (int cpt = 0; cpt < m_points.Length / step; cpt++)
            {
                double meanDiff = 0;
                // A new map per sample keeps fixations from earlier prefixes out of this one.
                Vision.RetinalMap rm = new Vision.RetinalMap(m_sourceImg, m_foveaSize);

                for (int i = 0; i < (cpt * step); i++)
                {
                    rm.AddFixation(m_points[i]);
                }

                ImageBuffer reconstructed = rm.BluredSourceFromHeatmap();
                m_sourceImg.ForEachValue((j) => 
                {
                    meanDiff += Math.Abs(m_sourceImg[j] - reconstructed[j]);
                }, false);

                // Dividing by NbValues*255 gives the mean absolute difference per value divided by
                // 255.
                res.Add(meanDiff / (m_sourceImg.NbValues * 255));
            }
            return res;
        }

        public List<double> JpegCompressionRatio(int step)
        {
            object sync = new object();
            List<double> res = new List<double>();
            MemoryStream stream1 = new MemoryStream();
            MemoryStream stream2 = new MemoryStream();
            for (int cpt = 0; cpt < m_points.Length / step; cpt++)
            {
                // Both streams are emptied so their lengths count only this sample's encoding.
                stream1.SetLength(0);
                stream2.SetLength(0);

                Vision.RetinalMap rm = new Vision.RetinalMap(m_sourceImg, m_foveaSize);

                for (int i = 0; i < (cpt * step); i++)
                {
                    rm.AddFixation(m_points[i]);
                }

                ImageBuffer reconstructed = rm.BluredSourceFromHeatmap();

                m_sourceImg.Save(stream1, ImageFormat.Jpeg);
                reconstructed.Save(stream2, ImageFormat.Jpeg);

                // A ratio above 1 means the reconstruction encodes to more JPEG bytes than the
                // source.
                res.Add((double)stream2.Length / (double)stream1.Length);
            }

            return res;
        }

        public List<double> PngCompressionRatio(int step)
        {
            object sync = new object();
            List<double> res = new List<double>();
            MemoryStream stream1 = new MemoryStream();
            MemoryStream stream2 = new MemoryStream();
            for (int cpt = 0; cpt < m_points.Length / step; cpt++)
            {
                stream1.SetLength(0);
                stream2.SetLength(0);

                Vision.RetinalMap rm = new Vision.RetinalMap(m_sourceImg, m_foveaSize);
                ImageBuffer newImg;
                for (int i = 0; i < (cpt * step); i++)
                {
                    rm.AddFixation(m_points[i]);
                }

                newImg = rm.BluredSourceFromHeatmap();
                newImg = rm.BluredSourceFromHeatmap();
                m_sourceImg.Save(stream1, ImageFormat.Png);
                newImg.Save(stream2, ImageFormat.Png);

                res.Add((double)stream2.Length / (double)stream1.Length);
            }

            return res;
        }
    }
}
