using System;
using System.Collections.Generic;

using SharpVision;
using System.Threading.Tasks;
using Computation = SharpVision.Computation;
using Filters = SharpVision.Filters;


namespace Drararen.Mesures
{
   
    /// <summary>
    /// Tools to measure the similarity between two heatmaps. 
    /// Eye fixation heatmaps are build with the HeatMap class. 
    /// </summary>
    public class HeatMapsSimilarity
    {
        /// <summary>
        /// m_dataPointsSet and m_heatMapSet are filled together, so index i in each refers to the
        /// same recording. The first MeanNormalizedScanpathSaliency depends on this.
        /// </summary>
        private List<DataPoints> m_dataPointsSet;
        private List<Vision.HeatMap> m_heatMapSet;
        private double m_foveaSize;

        public HeatMapsSimilarity(double foveaSize)
        {
            m_dataPointsSet = new List<DataPoints>();
            m_heatMapSet = new List<Vision.HeatMap>();
            m_foveaSize = foveaSize;
        }

        /// <summary>
        /// Add all eye fixations points stored in the dataPoints argument to the current heat map.
        /// </summary>
        public void AddDataPoints(DataPoints dataPoints)
        {
            //Compute the heat map
            ImageBuffer acc = new ImageBuffer(dataPoints.ResizedSize.Width, dataPoints.ResizedSize.Height, BufferFormat.FormatGrayScale);
            // The map is sized to ResizedSize, so points must already be in resized coordinates.
            // The mean and correlation methods expect every map to share one size.
            Vision.HeatMap hm = new Vision.HeatMap(acc, m_foveaSize);
            m_dataPointsSet.Add(dataPoints);
            for (int i = 0; i < dataPoints.Length; i++)
            {
                hm.AddFixation(dataPoints[i]);
            }
            m_heatMapSet.Add(hm);
        }

        /// <summary>
        /// Build the mean heatmap of all heatmaps.
        /// </summary>
        public ImageBuffer BuildMeanHeatMap()
        {
            // An empty set throws here, which also keeps the division below from using a zero
            // count. Every map is combined at the first map's size.
            ImageBuffer meanHeatMap = new ImageBuffer(m_heatMapSet[0].GetMap().Width, m_heatMapSet[0].GetMap().Height, BufferFormat.FormatGrayScale);
            foreach (Vision.HeatMap hm in m_heatMapSet)
                meanHeatMap = meanHeatMap + hm.GetMap();
            meanHeatMap = meanHeatMap / (double)m_heatMapSet.Count;
            return meanHeatMap;
        }

        /// <summary>
        /// Build the standard deviation heat map of all heatmaps.
        /// </summary>
        public ImageBuffer BuildStdDevHeatMap()
        {
            ImageBuffer E = new ImageBuffer(m_heatMapSet[0].GetMap().Width, m_heatMapSet[0].GetMap().Height, BufferFormat.FormatGrayScale);
            ImageBuffer E_carre = new ImageBuffer(m_heatMapSet[0].GetMap().Width, m_heatMapSet[0].GetMap().Height, BufferFormat.FormatGrayScale);
            foreach (Vision.HeatMap hm in m_heatMapSet)
            {
                E = E + hm.GetMap();
                // These accumulate the sum and the sum of squares for the variance formula below.
                E_carre = E_carre + hm.GetMap() * hm.GetMap();
            }
            E = E / (double)m_heatMapSet.Count;
            E_carre = E_carre / (double)m_heatMapSet.Count;

            // variance = E[X^2] - E[X]^2, clamped at 0 against rounding, then its square root
            return Computation.Maths.Pow(Computation.Maths.Max(E_carre - (E * E), 0), 0.5);
        }

        /// <summary>
        /// Compute the mean cross correlation between all heatMaps
        /// </summary>
        /// <returns>The correlation</returns>
        public double MeanCrossCorrelation()
        {
            object sync = new object();
            double meanCrossCorr = 0;
            int cpt = 0;

            // Only pairs with j > i are compared, so each unordered pair is counted once: 4 maps
            // give 6 correlations. sync guards the shared sum and count across parallel
            // iterations.
            Parallel.For(0, m_heatMapSet.Count, (i) =>
            {
                double denum1 = 0;
                ImageBuffer heatMap1 = m_heatMapSet[i].GetMap();
                double meanHeat1 = Computation.Statistics.Mean(heatMap1);
                // The variance term of map i is computed once and reused for every j.
                heatMap1.ForEachPixel((x) => { denum1 += ((heatMap1[x] - meanHeat1) * (heatMap1[x] - meanHeat1)); }, false);

                //for each subsequent heat maps
                for (int j = i + 1; j < m_heatMapSet.Count; j++)
                {
                    //loop through pixels
                    double corr = 0;
                    double num = 0, denum2 = 0;
                    ImageBuffer heatMap2 = m_heatMapSet[j].GetMap();
                    double meanHeat2 = Computation.Statistics.Mean(heatMap2);
                    heatMap1.ForEachPixel((x) =>
                    {
                        num += ((heatMap1[x] - meanHeat1) * (heatMap2[x] - meanHeat2));
                        denum2 += ((heatMap2[x] - meanHeat2) * (heatMap2[x] - meanHeat2));
                    }, false);

                    // This is the Pearson correlation. A constant map has zero variance and yields
                    // 0 rather than NaN.
                    double sqDenum = Math.Sqrt(denum1 * denum2);
                    if (sqDenum != 0)
                        corr = num / sqDenum;

                    lock (sync)
                    {
                        meanCrossCorr += corr;
                        cpt++;
                    }
                }
            });

            // With fewer than two maps no pair exists and the result is 0.
            if (cpt != 0)
                meanCrossCorr = meanCrossCorr / cpt;
            return meanCrossCorr;
        }

        /// <summary>
        /// Compute the mean cross correlation between all heatMaps and a ground truth (heat map of the ground truth points)
        /// </summary>
        /// <param name="groundTruth">The ground truth</param>
        /// <returns>The mean cross correlation</returns>
        public double MeanCrossCorrelation(ImageBuffer groundTruth)
        {
            double meanCrossCorr = 0;
            int cpt = 0;
            // Only the first map's size is checked against the ground truth.
            if (m_heatMapSet[0].GetMap().Width != groundTruth.Width || m_heatMapSet[0].GetMap().Height != groundTruth.Height)
                throw new Exception("Images must have the same size");

            // The ground truth's mean and variance term are computed once for all maps.
            double denum1 = 0, meanGroundTruth = Computation.Statistics.Mean(groundTruth);
            groundTruth.ForEachPixel((i) => { denum1 += ((groundTruth[i] - meanGroundTruth) * (groundTruth[i] - meanGroundTruth)); }, false);

            //for each heat maps
            for (int j = 0; j < m_heatMapSet.Count; j++)
            {
                //loop through pixels
                double corr = 0;
                double num = 0, denum2 = 0;
                ImageBuffer heatMap2 = m_heatMapSet[j].GetMap();
                double meanHeat2 = Computation.Statistics.Mean(heatMap2);
                groundTruth.ForEachPixel((i) =>
                {
                    num += ((groundTruth[i] - meanGroundTruth) * (heatMap2[i] - meanHeat2));
                    denum2 += ((heatMap2[i] - meanHeat2) * (heatMap2[i] - meanHeat2));
                }, false);

                double sqDenum = Math.Sqrt(denum1 * denum2);
                if (sqDenum != 0)
                    corr = num / sqDenum;
                
                meanCrossCorr += corr;
                cpt++;
            }

            if (cpt != 0)
                meanCrossCorr = meanCrossCorr / cpt;
            return meanCrossCorr;
        }

        /// <summary>
        /// Compute the the cross correlation between a heat map and a ground truth (heat map of the ground truth points)
        /// </summary>
        /// <param name="modelHeatMap">The heat map</param>
        /// <param name="groundTruth">The ground truth</param>
        /// <returns>The cross correlation</returns>
        public static double CrossCorrelation(ImageBuffer modelHeatMap, ImageBuffer groundTruth)
        {
            double corr = 0;
            double num = 0, denum1 = 0, denum2 = 0;
            if (modelHeatMap.Width != groundTruth.Width || modelHeatMap.Height != groundTruth.Height)
                throw new Exception("Images must have the same size");

            double meanGroundTruth = Computation.Statistics.Mean(groundTruth);
            double meanHeat2 = Computation.Statistics.Mean(modelHeatMap);

            //loop through pixels
            groundTruth.ForEachPixel((i) =>
            {
                num += ((groundTruth[i] - meanGroundTruth) * (modelHeatMap[i] - meanHeat2));
                denum1 += ((groundTruth[i] - meanGroundTruth) * (groundTruth[i] - meanGroundTruth));
                denum2 += ((modelHeatMap[i] - meanHeat2) * (modelHeatMap[i] - meanHeat2));
            }, false);

            // The result lies in [-1, 1], and is 0 when either image is constant.
            double sqDenum = Math.Sqrt(denum1 * denum2);
			if (sqDenum != 0)
				corr = num / sqDenum;

            return corr;
        }

        /// <summary>
        /// Compute the mean KullbackLeibler divergence between all heatMaps
        /// </summary>
        /// <returns>The divergence</returns>
        public double MeanKullbackLeiblerDivergence()
        {
            object sync = new object();
            double meanKullbackLeibler = 0;
            int cpt = 0;

            // The divergence is not symmetric, so every ordered pair with a ≠ i is used: 3 maps
            // give 6 values.
            Parallel.For(0, m_heatMapSet.Count, (a) =>
            {
                // This is a copy because it is normalized in place below. Without it the stored
                // heat map would be overwritten.
                ImageBuffer heatMap1 = m_heatMapSet[a].GetMap().CreateCopy();
                ImageBuffer entropy1 = heatMap1.CreateFrom();
                // Scaling by 1/sum turns the map into a distribution summing to 1. The map's sum
                // must be non-zero.
                double invSum1 = 1.0/Computation.Statistics.Sum(heatMap1);
                heatMap1.ForEachPixel((i) => 
                { 
                    heatMap1[i] = heatMap1[i] * invSum1;
                    // The 1e-7 keeps the logarithm finite on zero pixels. entropy1 holds p·log2 p,
                    // so each pair sums p·(log2 p − log2 q).
                    entropy1[i] = heatMap1[i] * Math.Log(heatMap1[i] + 1e-7, 2);
                });

                //for all other hm
                for (int i = 0; i < m_heatMapSet.Count; i++)
                {
                    //loop through pixels
                    if (a != i)
                    {
                        double KL = 0;
                        ImageBuffer heatMap2 = m_heatMapSet[i].GetMap();
                        double invSum2 = 1.0 / Computation.Statistics.Sum(heatMap2);
                        heatMap2.ForEachPixel((j) =>
                        {
                            // In bits, p = 0.5 and q = 0.25 contribute 0.5·(−1 + 2) = 0.5,
                            // ignoring the 1e-7.
                            KL += entropy1[j] - heatMap1[j] * Math.Log(heatMap2[j] * invSum2 + 1e-7, 2);
                        }, false);

                        lock (sync)
                        {
                            meanKullbackLeibler += KL;
                            cpt++;
                        }
                    }
                }
            });

            if(cpt != 0)
                meanKullbackLeibler = meanKullbackLeibler / cpt;
            return meanKullbackLeibler;
        }

        /// <summary>
        /// Compute the mean KullbackLeibler divergence between all heatMaps and a ground truth (heat map of the ground truth points)
        /// </summary>
        /// <param name="groundTruth">The ground truth</param>
        /// <returns>The mean divergence</returns>
        public double MeanKullbackLeiblerDivergence(ImageBuffer groundTruth)
        {
            double meanKullbackLeibler = 0;
            int cpt = 0;
            if (m_heatMapSet[0].GetMap().Width != groundTruth.Width || m_heatMapSet[0].GetMap().Height != groundTruth.Height)
                throw new Exception("Images must have the same size");

            ImageBuffer entropy1 = groundTruth.CreateFrom();
            // Normalized values go into this copy so the caller's ground truth is left unchanged.
            ImageBuffer groundTruthPrec = groundTruth.CreateCopy();
            double invSum1 = 1.0 / Computation.Statistics.Sum(groundTruth);
            groundTruthPrec.ForEachPixel((i) => 
            {
                groundTruthPrec[i] = groundTruth[i] * invSum1;
                entropy1[i] = groundTruthPrec[i] * Math.Log(groundTruthPrec[i] + 1e-7, 2);
            });

            //for each heat maps
            for (int j = 0; j < m_heatMapSet.Count; j++)
            {
                //loop through pixels
                double KL = 0;
                ImageBuffer heatMap2 = m_heatMapSet[j].GetMap();
                double invSum2 = 1.0 / Computation.Statistics.Sum(heatMap2);
                heatMap2.ForEachPixel((i) =>
                {
                    KL += entropy1[i] - groundTruthPrec[i] * Math.Log(heatMap2[i] * invSum2 + 1e-7, 2);
                }, false);

                 meanKullbackLeibler += KL;
                 cpt++;
            }

            if (cpt != 0)
                meanKullbackLeibler = meanKullbackLeibler / cpt;
            return meanKullbackLeibler;
        }

        /// <summary>
        /// Compute the the Kullback-Leibler divergence between a heat map and a ground truth (heat map of the ground truth points)
        /// </summary>
        /// <param name="modelHeatMap">The heat map</param>
        /// <param name="groundTruth">The ground truth</param>
        /// <returns>The divergence</returns>
        public static double KullbackLeiblerDivergence(ImageBuffer modelHeatMap, ImageBuffer groundTruth)
        {
            double KL = 0;
            if (modelHeatMap.Width != groundTruth.Width || modelHeatMap.Height != groundTruth.Height)
                throw new Exception("Images must have the same size");

            double invSum1 = 1.0 / Computation.Statistics.Sum(groundTruth);
            double invSum2 = 1.0 / Computation.Statistics.Sum(modelHeatMap);
            //loop through pixels
            modelHeatMap.ForEachPixel((i) =>
            {
                double gTruthPrec = groundTruth[i] * invSum1;
                // This is the divergence of the model from the ground truth in bits. Both images
                // are scaled to sum to 1 and the 1e-7 guards the logarithm.
                KL += -gTruthPrec * Math.Log(modelHeatMap[i] * invSum2 + 1e-7, 2) + gTruthPrec * Math.Log(gTruthPrec + 1e-7, 2);
            }, false);

            return KL;
        }

        /// <summary>
        /// Compute mean scanpath saliency for all heat maps.
        /// Ground truth : all other users recorded about the same video.
        /// Note : the heat maps and ground truth must be build using the same alpha value (e.g. heatmaps builded with pixel values instead of degree for example).
        /// </summary>
        public double MeanNormalizedScanpathSaliency()
        {
            // Each map is normalized to mean 0 and standard deviation 1, then read at the
            // fixations of every other recording. The result is the average over n·(n−1) ordered
            // pairs.
            double meanNSS = 0;
            int cpt = 0;
            for (int i = 0; i < m_heatMapSet.Count; i++)
            {
                ImageBuffer nssHeatMap = m_heatMapSet[i].GetMap();
                ImageBuffer normalizedHp = nssHeatMap.CreateFrom();
                Filters.Normalize.MeanStdDev(nssHeatMap, normalizedHp, 0, 1);

                double minvalue = Computation.Statistics.Min(normalizedHp);
                //Compare to the similarity computed with other users
                for (int j = 0; j < m_heatMapSet.Count; j++)
                {
                    if (i != j)
                    {
                        double nss = 0;
                        // These points are used unscaled, so they must be in the same coordinates
                        // as the heat maps.
                        DataPoints test = m_dataPointsSet[j];
                        for (int k = 0; k < test.Length; k++)
                        {
                            int x = test[k].X, y = test[k].Y;
                            // A point outside the map scores the map's minimum instead of being
                            // dropped, so it still counts in the average.
                            if (x >= 0 && x < normalizedHp.Width && y >= 0 && y < normalizedHp.Height)
                            {
                                nss += normalizedHp[x, y];
                            }
                            else
                            {
                                nss += minvalue;
                            }
                        }
                        // A recording with no points adds 0 and is still counted in cpt.
                        if (test.Length != 0)
                            nss = nss / test.Length;

                        meanNSS += nss;
                        cpt++;
                    }
                }
            }
            if (cpt != 0)
                meanNSS = meanNSS / cpt;
            return meanNSS;
        }

        /// <summary>
        /// Compute the mean scanpath saliency for all heat maps compared to the ground truth.
        /// The heat maps size can be different from the ground truth saliency map size (it allows the same groundTruthPoints
        /// to be used for many heatMaps, computed with different scale factors).
        /// Note : the heat maps must be build using the same alpha value (e.g. heatmaps builded with pixel values instead of degree for example).
        /// </summary>
        /// <param name="groundTruthPoints">sets of ground truth points per frame (for one ground truth stream)</param>
        /// <param name="maxX">maximum x ground truth points value (ground truth resolution size)</param>
        /// <param name="maxY">maximum y ground truth points value (ground truth resolution size)</param>
        public double MeanNormalizedScanpathSaliency(List<System.Drawing.Point[]> groundTruthPoints, int maxX, int maxY)
        {
            double meanNSS = 0;
            int cpt = 0;
            for (int i = 0; i < m_heatMapSet.Count; i++)
            {
                // This maps ground truth coordinates to heat map pixels. With a 320-wide map and
                // maxX 640, scaleX is 0.5, and x = 101 becomes 50 after truncation.
                double scaleX = (double)m_heatMapSet[i].GetMap().Width / maxX;
                double scaleY = (double)m_heatMapSet[i].GetMap().Height / maxY;

                ImageBuffer normalizedHp = m_heatMapSet[i].GetMap().CreateFrom();
                Filters.Normalize.MeanStdDev(m_heatMapSet[i].GetMap(), normalizedHp, 0, 1);

                double minvalue = Computation.Statistics.Min(normalizedHp);
 
                for (int j = 0; j < groundTruthPoints.Count; j++)
                {
                    // Frames without points are skipped and not counted.
                    if (groundTruthPoints[j].Length != 0)
                    {
                        double nss = 0;
                        for (int k = 0; k < groundTruthPoints[j].Length; k++)
                        {
                            int x = (int)(groundTruthPoints[j][k].X * scaleX), y = (int)(groundTruthPoints[j][k].Y * scaleY);
                            if (x >= 0 && x < normalizedHp.Width && y >= 0 && y < normalizedHp.Height)
                            {
                                nss += normalizedHp[x, y];
                            }
                            else
                            {
                                // An out-of-range point scores the minimum normalized value and
                                // still counts toward the frame's average.
                                nss += minvalue;
                            }
                        }
                        nss = nss / groundTruthPoints[j].Length;

                        meanNSS += nss;
                        cpt++;
                    }
                }
            }
            if (cpt != 0)
                meanNSS = meanNSS / cpt;
            return meanNSS;
        }

        /// <summary>
        /// Compute mean scanpath saliency between a model heat map and the ground truth.
        /// The heat map size can be different from the ground truth saliency map size.
        /// Note : the heat map must be build using the same alpha value (e.g. heatmap builded with pixel values instead of degree for example).
        /// </summary>
        /// <param name="modelHeatMap">heatmap build with a model</param>
        /// <param name="groundTruthPoints">(eye fixations) ground truth points for one frame</param>
        /// <param name="maxX">maximum x ground truth points value (ground truth resolution size)</param>
        /// <param name="maxY">maximum y ground truth points value (ground truth resolution size)</param>
        public static double MeanNormalizedScanpathSaliency(ImageBuffer modelHeatMap, List<System.Drawing.Point[]> groundTruthPoints, int maxX, int maxY)
        {
            double meanNSS = 0;
            int cpt = 0;

            double scaleX = (double)modelHeatMap.Width / maxX;
            double scaleY = (double)modelHeatMap.Height / maxY;

            //normalize heatmaps : mean = 0 and dev = 1
            ImageBuffer normalizedHp = modelHeatMap.CreateFrom();
            Filters.Normalize.MeanStdDev(modelHeatMap, normalizedHp, 0, 1);
            double minvalue = Computation.Statistics.Min(normalizedHp);
            for (int j = 0; j < groundTruthPoints.Count; j++)
            {
                double nss = 0;
                for (int k = 0; k < groundTruthPoints[j].Length; k++)
                {
                    int x = (int)(groundTruthPoints[j][k].X * scaleX), y = (int)(groundTruthPoints[j][k].Y * scaleY);
                    if (x >= 0 && x < normalizedHp.Width && y >= 0 && y < normalizedHp.Height)
                    {
                        nss += normalizedHp[x, y];
                    }
                    else
                    {
                        nss += minvalue;
                    }
                }
                // Frames without points add nothing to the sum or the count.
                if (groundTruthPoints[j].Length != 0)
                {
                    nss = nss / groundTruthPoints[j].Length;

                    meanNSS += nss;
                    cpt++;
                }
            }

            if (cpt != 0)
                meanNSS = meanNSS / cpt;
            return meanNSS;
        }
    }
}
