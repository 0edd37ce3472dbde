using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

using SharpVision;
using SharpVision.Filters;
using SharpVision.Decompositions;

using Drararen.Vision;


namespace Drararen.Mesures
{
    /// <summary>
    /// Compute simple informations about the trajectory.
    /// </summary>
    public class TrajectoryStats
    {
        /// <summary>
        /// dataPoints has to contain data (a trajectory)
        /// </summary>
        private DataPoints m_dataPoints;

        public TrajectoryStats(DataPoints points)
        {
            m_dataPoints = points;
        }

        /// <summary>
        /// DisplacementLength
        /// </summary>
        public List<double> SaccadesLength()
        {
            List<double> results = new List<double>();

            // Euclidean distance between consecutive points, so n points give n-1 lengths and
            // fewer than two give an empty list. For example, (0,0) to (3,4) gives 5.
            for (int i = 1; i < m_dataPoints.Length; i++)
            {
                results.Add(Math.Sqrt((m_dataPoints[i].X - m_dataPoints[i - 1].X) * (m_dataPoints[i].X - m_dataPoints[i - 1].X) + (m_dataPoints[i].Y - m_dataPoints[i - 1].Y) * (m_dataPoints[i].Y - m_dataPoints[i - 1].Y)));
            }
            return results;
        }

        /// <summary>
        /// Mean displacement length
        /// </summary>
        public double MeanDisplacementLength(List<double> saccades)
        {
            // An empty list gives 0/0, which is NaN for doubles.
            return saccades.Sum() / saccades.Count();
        }

        /// <summary>
        /// Mean time between two successive saccades (ie mean length of a fixation). In frames.
        /// </summary>
        public KeyValuePair<int, double> MeanTimeBetweenSaccades(List<double> saccades, double minLength)
        {
            // Entries above minLength count as saccades, and the gaps between them are summed in
            // indices. This includes the lead gap from index 0 and the tail after the last
            // saccade, which counts as one more interval unless the last saccade is the final
            // entry. For example, [0,5,0,0,6,0] with minLength 1 sums 1+3+1 over 3 intervals,
            // giving (3, 5/3).
            double res = 0;
            int saccCpt = 0, lastSaccade = 0;
            for (int i = 0; i < saccades.Count; i++)
            {
                if (saccades[i] > minLength)
                {
                    res += (i - lastSaccade);
                    lastSaccade = i;
                    saccCpt++;
                }
            }
            res += saccades.Count - 1 - lastSaccade;
            if (saccades.Count - 1 != lastSaccade)
                saccCpt++;

            // Max keeps the division defined when the interval count stays zero.
            res = res / Math.Max(saccCpt, 1);
            return new KeyValuePair<int, double>(saccCpt, res);
        }

        public List<double> DeflateCompressionRatios(int step)
        {
            List<double> res = new List<double>();
            // Samples prefixes of 1, 1+step, ... frames below Length. Step must be positive, or
            // the loop never ends when Length exceeds 1.
            for (int i = 1; i < m_dataPoints.Length; i += step)
            {
                res.Add(DeflateCompressionRatio(i));
            }
            return res;
        }

        public double DeflateCompressionRatio()
        {
            return DeflateCompressionRatio(m_dataPoints.Length);
        }

        public double DeflateCompressionRatio(int nbFrames)
        {
            double ratio = 0;
            if (nbFrames > m_dataPoints.Length)
                throw new Exception("nbFrames is grater than the trajectory's number of points");
            MemoryStream stream = new MemoryStream();
            // leaveOpen is true so stream stays readable after Close. Close must come before
            // reading its length, to flush the final compressed block.
            DeflateStream gz = new DeflateStream(stream, CompressionMode.Compress, true);

            for (int i = 0; i < nbFrames; i++)
            {
                // Only the first four bytes of each coordinate are written, so the raw size is
                // nbFrames * 8.
                gz.Write(BitConverter.GetBytes(m_dataPoints[i].X), 0, 4);
                gz.Write(BitConverter.GetBytes(m_dataPoints[i].Y), 0, 4);
            }
            gz.Close();
            // Compressed size over raw size: 100 frames are 800 raw bytes, and 200 compressed
            // bytes give 0.25. An nbFrames of zero gives a non-finite ratio.
            ratio = (double)stream.Length / (double)(nbFrames * 2 * 4);
            return ratio;
        }
        
        /// <summary>
        /// Compute the normalized entropy of the spectral density of the saccade length.
        /// </summary>
        /// <returns>The entropy in [0,1]</returns>
        public List<double> SaccadesLengthFourierEntropies(int step)
        {
            List<double> res = new List<double>();
            // nbFrames runs 1, 1+step, ... and stays below Length, so the callee's check always
            // passes.
            for (int i = 1; i < m_dataPoints.Length; i += step)
            {
                res.Add(SaccadesLengthFourierEntropy(i));
            }
            return res;
        }

        /// <summary>
        /// Compute the normalized entropy of the spectral density of the saccade length.
        /// </summary>
        /// <returns>The entropy in [0,1]</returns>
        public double SaccadesLengthFourierEntropy()
        {
            // Length - 1 is the number of saccades, and Max keeps it non-negative.
            return SaccadesLengthFourierEntropy(Math.Max(m_dataPoints.Length - 1, 0));
        }

        /// <summary>
        /// Compute the normalized entropy of the spectral density of the saccade length using the nbFrame lasts frames.
        /// </summary>
        /// <returns>The entropy in [0,1]</returns>
        public double SaccadesLengthFourierEntropy(int nbFrames)
        {
            // Uses the first nbFrames saccade lengths, so nbFrames must be below the point count,
            // that is, at most the number of saccades.
            if (nbFrames >= m_dataPoints.Length)
                throw new Exception("nbFrames is grater than the trajectory's number of saccades");
            ImageBuffer transform = new ImageBuffer(nbFrames, 1, BufferFormat.FormatGrayScale);
            List<double> saccadesLength = SaccadesLength();
            for (int i = 0; i < nbFrames; i++)
            {
                transform[i] = saccadesLength[i];
            }

            FourierTransform fourier = new FourierTransform(transform);
            ImageBuffer spectralDensity = fourier.CreateSpectralDensity();
            ImageBuffer probaSp = new ImageBuffer(spectralDensity.Width, 1, BufferFormat.FormatGrayScale);
            Normalize.DivideBySum(spectralDensity, probaSp);

            //compues spectral density entropy
            double entropy = 0;
            // The maximum entropy is log2(width), reached by a uniform distribution. Four bins of
            // 0.25 give 2 bits, which normalizes to 1.
            for (int i = 0; i < spectralDensity.Width; i++)
            {
                // Zero bins are skipped because Math.Log(0) is negative infinity, and the product
                // would be NaN.
                if (probaSp[i] != 0)
                    entropy = entropy + probaSp[i] * Math.Log(probaSp[i], 2);
            }

            // normalized = entropy / entropy_max (one frame: a single frequency, no entropy)
            return spectralDensity.Width > 1 ? -entropy / Math.Log(spectralDensity.Width, 2) : 0;
        }
    }
}
