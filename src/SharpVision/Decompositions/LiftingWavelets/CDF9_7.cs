/*
 * Performs the CDF 9/7 wavelet as in-place lifting on an ImageBuffer. The same interleaved layout
 * is used at every level: at a given step, low-pass samples sit at multiples of step and high-pass
 * samples at step/2 past them. Each row or column pass runs predict (alpha), update (beta),
 * predict (gamma) and update (delta), and the base class then scales the result. Every step only
 * adds a multiple of the opposite parity's neighbours, so negating the coefficient for the reverse
 * direction exactly undoes it. Edges use mirrored neighbours, counted twice.
 */
using System;
using System.Linq;

namespace SharpVision.Decompositions.LiftingWavelets
{
    class CDF9_7 : LiftingWavelet
    {
        /// <summary>
        /// The step order here is what the base class runs forward and reverses on inverse. The two
        /// scale factors are reciprocal (0.869864452 * 1.149604398 ≈ 1), which lets the base class
        /// invert the scaling just by swapping them.
        /// </summary>
        private  CDF9_7()
        {
            m_rowsLiftingSteps = new LiftingStep[] { Predict1Rows, Update1Rows, Predict2Rows, Update2Rows };
            m_columnsLiftingSteps = new LiftingStep[] { Predict1Columns, Update1Columns, Predict2Columns, Update2Columns };
            normalizeL = 0.869864452275695;
            normalizeH = 1.149604398;
        }

        private static CDF9_7 m_instance = null;
        /// <summary>
        /// Created on first access and reused afterwards; the instance keeps no per-image state.
        /// </summary>
        public static CDF9_7 Instance
        {
            get
            {
                if (m_instance == null)
                    m_instance = new CDF9_7();

                return m_instance;
            }
        }

        /// <summary>
        /// The four lifting coefficients, used in order by Predict1 (alpha), Update1 (beta),
        /// Predict2 (gamma) and Update2 (delta).
        /// </summary>
        private static double m_alpha = -1.586134342;
        private static double m_beta = -0.05298011854;
        private static double m_gamma = 0.8829110762;
        private static double m_delta = 0.4435068522;

        /// <summary>
        /// Adds coef times the sum of the two low-pass neighbours to every high-pass sample of each
        /// row. For width 8 and step 2, end is 6, so the loop updates x = 1, 3 and 5. The last
        /// sample, x = 7, has no right neighbour and uses twice source[6].
        /// </summary>
        private void PredictRows(ImageBuffer source, int step, TransformDir direction, double coef)
        {
            int end = source.Width - step;
            // Reverse applies the same step with a negated coefficient. This undoes the forward
            // step because the low-pass neighbours it reads are left unchanged.
            if (direction == TransformDir.Reverse) coef = -coef;

            switch(source.Format)
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachLine((y) =>
                    {
                        for (int x = step/2; x < end; x += step)
                            source[x, y] = source[x, y] + coef * (source[x-step/2, y] + source[x+step/2, y]);

                        // end + step/2 is the last high-pass position, Width - step/2, and its
                        // missing right neighbour is mirrored onto the left one.
                        source[end + step/2, y] = source[end + step/2, y] + coef * 2 * source[end, y];
                    });
                    break;
                case BufferFormat.FormatColor:
                    source.ForEachLine((y) =>
                    {
                        for (int x = step/2; x < end; x += step)
                        {
                            source[x, y, Channel.C0] = source[x, y, Channel.C0] + coef * (source[x-step/2, y, Channel.C0] + source[x+step/2, y, Channel.C0]);
                            source[x, y, Channel.C1] = source[x, y, Channel.C1] + coef * (source[x-step/2, y, Channel.C1] + source[x+step/2, y, Channel.C1]);
                            source[x, y, Channel.C2] = source[x, y, Channel.C2] + coef * (source[x-step/2, y, Channel.C2] + source[x+step/2, y, Channel.C2]);
                        }

                        source[end + step/2, y, Channel.C0] = source[end + step/2, y, Channel.C0] + coef * 2 * source[end, y, Channel.C0];
                        source[end + step/2, y, Channel.C1] = source[end + step/2, y, Channel.C1] + coef * 2 * source[end, y, Channel.C1];
                        source[end + step/2, y, Channel.C2] = source[end + step/2, y, Channel.C2] + coef * 2 * source[end, y, Channel.C2];
                    });
                    break;
                // Only grayscale and three-channel colour buffers are handled; any other format
                // throws.
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format!");
            }
            
        }

        /// <summary>
        /// Same predict step along each column, with Height in place of Width. The colour branch
        /// repeats the arithmetic for C0, C1 and C2.
        /// </summary>
        private void PredictColumns(ImageBuffer source, int step, TransformDir direction, double coef)
        {
            int end = source.Height - step;
            if (direction == TransformDir.Reverse) coef = -coef;

            switch (source.Format)
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachColumn((x) =>
                    {
                        for (int y = step / 2; y < end; y += step)
                            source[x, y] = source[x, y] + coef * (source[x, y - step / 2] + source[x, y + step / 2]);

                        source[x, end + step / 2] = source[x, end + step / 2] + coef * 2 * source[x, end];
                    });
                    break;
                case BufferFormat.FormatColor:
                    source.ForEachColumn((x) =>
                    {
                        for (int y = step / 2; y < end; y += step)
                        {
                            source[x, y, Channel.C0] = source[x, y, Channel.C0] + coef * (source[x, y - step / 2, Channel.C0] + source[x, y + step / 2, Channel.C0]);
                            source[x, y, Channel.C1] = source[x, y, Channel.C1] + coef * (source[x, y - step / 2, Channel.C1] + source[x, y + step / 2, Channel.C1]);
                            source[x, y, Channel.C2] = source[x, y, Channel.C2] + coef * (source[x, y - step / 2, Channel.C2] + source[x, y + step / 2, Channel.C2]);
                        }

                        source[x, end + step / 2, Channel.C0] = source[x, end + step / 2, Channel.C0] + coef * 2 * source[x, end, Channel.C0];
                        source[x, end + step / 2, Channel.C1] = source[x, end + step / 2, Channel.C1] + coef * 2 * source[x, end, Channel.C1];
                        source[x, end + step / 2, Channel.C2] = source[x, end + step / 2, Channel.C2] + coef * 2 * source[x, end, Channel.C2];
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format!");
            }
        }

        /// <summary>
        /// The first predict uses alpha and is the first step run on each row pass.
        /// </summary>
        protected void Predict1Rows(ImageBuffer source, int step, TransformDir direction)
        {
            PredictRows(source, step, direction, m_alpha);
        }

        protected void Predict1Columns(ImageBuffer source, int step, TransformDir direction)
        {
            PredictColumns(source, step, direction, m_alpha);
        }

        protected void Predict2Rows(ImageBuffer source, int step, TransformDir direction)
        {
            PredictRows(source, step, direction, m_gamma);
        }

        protected void Predict2Columns(ImageBuffer source, int step, TransformDir direction)
        {
            PredictColumns(source, step, direction, m_gamma);
        }

        /// <summary>
        /// Adds coef times the sum of the two high-pass neighbours to every low-pass sample of each
        /// row. For width 8 and step 2, end is 7, so after x = 0 the loop updates x = 2, 4 and 6,
        /// whose right neighbours 3, 5 and 7 exist.
        /// </summary>
        private void UpdateRows(ImageBuffer source, int step, TransformDir direction, double coef)
        {
            int end = source.Width - step / 2;
            if (direction == TransformDir.Reverse) coef = -coef;

            switch (source.Format)
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachLine((y) =>
                    {
                        // Sample 0 has no left high-pass neighbour, so it uses twice its right one
                        // at step/2.
                        source[0, y] = source[0, y] + coef * 2 * source[step / 2, y];

                        for (int x = step; x < end; x += step)
                            source[x, y] = source[x, y] + coef * (source[x - step / 2, y] + source[x + step / 2, y]);
                    });
                    break;
                case BufferFormat.FormatColor:
                    source.ForEachLine((y) =>
                    {
                        source[0, y, Channel.C0] = source[0, y, Channel.C0] + coef * 2 * source[step / 2, y, Channel.C0];
                        source[0, y, Channel.C1] = source[0, y, Channel.C1] + coef * 2 * source[step / 2, y, Channel.C1];
                        source[0, y, Channel.C2] = source[0, y, Channel.C2] + coef * 2 * source[step / 2, y, Channel.C2];

                        for (int x = step; x < end; x += step)
                        {
                            source[x, y, Channel.C0] = source[x, y, Channel.C0] + coef * (source[x - step / 2, y, Channel.C0] + source[x + step / 2, y, Channel.C0]);
                            source[x, y, Channel.C1] = source[x, y, Channel.C1] + coef * (source[x - step / 2, y, Channel.C1] + source[x + step / 2, y, Channel.C1]);
                            source[x, y, Channel.C2] = source[x, y, Channel.C2] + coef * (source[x - step / 2, y, Channel.C2] + source[x + step / 2, y, Channel.C2]);
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format!");
            }
        }

        /// <summary>
        /// Same update step along each column, with Height in place of Width.
        /// </summary>
        private void UpdateColumns(ImageBuffer source, int step, TransformDir direction, double coef)
        {
            int end = source.Height - step / 2;
            if (direction == TransformDir.Reverse) coef = -coef;

            switch (source.Format)
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachColumn((x) =>
                    {
                        source[x, 0] = source[x, 0] + coef * 2 * source[x, step / 2];

                        for (int y = step; y < end; y += step)
                            source[x, y] = source[x, y] + coef * (source[x, y - step / 2] + source[x, y + step / 2]);
                    });
                    break;
                case BufferFormat.FormatColor:
                    source.ForEachColumn((x) =>
                    {
                        source[x, 0, Channel.C0] = source[x, 0, Channel.C0] + coef * 2 * source[x, step / 2, Channel.C0];
                        source[x, 0, Channel.C1] = source[x, 0, Channel.C1] + coef * 2 * source[x, step / 2, Channel.C1];
                        source[x, 0, Channel.C2] = source[x, 0, Channel.C2] + coef * 2 * source[x, step / 2, Channel.C2];

                        for (int y = step; y < end; y += step)
                        {
                            source[x, y, Channel.C0] = source[x, y, Channel.C0] + coef * (source[x, y - step / 2, Channel.C0] + source[x, y + step / 2, Channel.C0]);
                            source[x, y, Channel.C1] = source[x, y, Channel.C1] + coef * (source[x, y - step / 2, Channel.C1] + source[x, y + step / 2, Channel.C1]);
                            source[x, y, Channel.C2] = source[x, y, Channel.C2] + coef * (source[x, y - step / 2, Channel.C2] + source[x, y + step / 2, Channel.C2]);
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format!");
            }
        }

        /// <summary>
        /// The first update uses beta and the second uses delta, which makes them the second and
        /// fourth lifting steps.
        /// </summary>
        protected void Update1Rows(ImageBuffer source, int step, TransformDir direction)
        {
            UpdateRows(source, step, direction, m_beta);
        }

        protected void Update1Columns(ImageBuffer source, int step, TransformDir direction)
        {
            UpdateColumns(source, step, direction, m_beta);
        }

        protected void Update2Rows(ImageBuffer source, int step, TransformDir direction)
        {
            UpdateRows(source, step, direction, m_delta);
        }

        protected void Update2Columns(ImageBuffer source, int step, TransformDir direction)
        {
            UpdateColumns(source, step, direction, m_delta);
        }
    }
}
