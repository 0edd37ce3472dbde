/*
 * Is the base for in-place separable lifting wavelets. A subclass supplies the ordered row and
 * column lifting steps and the low- and high-pass scale factors. ForwardTrans runs each level with
 * step = 2, 4, 8 and so on, applying the steps in order and then normalizing. It works either
 * level by level on both axes (NonStandard) or on all row levels before all column levels
 * (Standard). ReverseTrans works out the largest step used and walks back down to 2. At each step
 * it normalizes first and then runs the steps in reverse order with negated coefficients.
 */
using System;
using System.Linq;

namespace SharpVision.Decompositions.LiftingWavelets
{
    abstract class LiftingWavelet
    {
        /// <summary>
        /// Steps for each axis, each called as (buffer, step, direction) and run in array order
        /// forward and in reverse order on inverse.
        /// </summary>
        protected LiftingStep[] m_rowsLiftingSteps;
        protected LiftingStep[] m_columnsLiftingSteps;
        /// <summary>
        /// Scale factors for low-pass and high-pass samples; both 1.0 unless a subclass sets them.
        /// </summary>
        protected double normalizeL = 1.0;
        protected double normalizeH = 1.0;

        /// <summary>
        /// Multiplies low-pass samples (x a multiple of step) by normL and high-pass samples (x +
        /// step/2) by normH. For width 8 and step 4, end is 6, so samples 0 and 4 are low and 2 and
        /// 6 are high.
        /// </summary>
        protected virtual void NormalizeRows(ImageBuffer source, int step, TransformDir direction)
        {
            int end = source.Width - step / 2;

            double normL;
            double normH;
            // Reverse swaps the two factors instead of dividing. This inverts the forward scaling
            // only while normalizeL * normalizeH equals 1, as it does for the defaults and for
            // CDF9_7.
            if (direction == TransformDir.Forward) { normL = normalizeL; normH = normalizeH; }
            else { normL = normalizeH; normH = normalizeL; }

            switch (source.Format)
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachLine((y) =>
                    {
                        for (int x = 0; x < end; x += step)
                        {
                            source[x, y] = normL * source[x, y];
                            source[x + step / 2, y] = normH * source[x + step / 2, y];
                        }
                    });
                    break;
                case BufferFormat.FormatColor:
                    source.ForEachLine((y) =>
                    {
                        for (int x = 0; x < end; x += step)
                        {
                            source[x, y, Channel.C0] = normL * source[x, y, Channel.C0];
                            source[x, y, Channel.C1] = normL * source[x, y, Channel.C1];
                            source[x, y, Channel.C2] = normL * source[x, y, Channel.C2];
                            source[x + step / 2, y, Channel.C0] = normH * source[x + step / 2, y, Channel.C0];
                            source[x + step / 2, y, Channel.C1] = normH * source[x + step / 2, y, Channel.C1];
                            source[x + step / 2, y, Channel.C2] = normH * source[x + step / 2, y, Channel.C2];
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format!");
            }
        }

        /// <summary>
        /// Same scaling along each column, with Height in place of Width.
        /// </summary>
        protected virtual void NormalizeColumns(ImageBuffer source, int step, TransformDir direction)
        {
            int end = source.Height - step / 2;

            double normL;
            double normH;
            if (direction == TransformDir.Forward) { normL = normalizeL; normH = normalizeH; }
            else { normL = normalizeH; normH = normalizeL; }

            switch (source.Format)
            {
                case BufferFormat.FormatGrayScale:
                    source.ForEachColumn((x) =>
                    {
                        for (int y = 0; y < end; y += step)
                        {
                            source[x, y] = normL * source[x, y];
                            source[x, y + step / 2] = normH * source[x, y + step / 2];
                        }
                    });
                    break;
                case BufferFormat.FormatColor:
                    source.ForEachColumn((x) =>
                    {
                        for (int y = 0; y < end; y += step)
                        {
                            source[x, y, Channel.C0] = normL * source[x, y, Channel.C0];
                            source[x, y, Channel.C1] = normL * source[x, y, Channel.C1];
                            source[x, y, Channel.C2] = normL * source[x, y, Channel.C2];
                            source[x, y + step / 2, Channel.C0] = normH * source[x, y + step / 2, Channel.C0];
                            source[x, y + step / 2, Channel.C1] = normH * source[x, y + step / 2, Channel.C1];
                            source[x, y + step / 2, Channel.C2] = normH * source[x, y + step / 2, Channel.C2];
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format!");
            }
        }

        /// <summary>
        /// nbLevels caps the number of levels, and -1 means as many as the size allows.
        /// </summary>
        public void ForwardTrans(ImageBuffer source, WaveletDecompositionType decompositionType, int nbLevels)
        {
            int width = source.Width;
            int height = source.Height;

            // Width 512 gives floor(log2 512) - 1 = 8 row levels at most, with the last using step
            // 2^8 = 256. A width that is not a power of two is rounded down in the log.
            int nbPasseX = (Int32)Math.Log(width, 2.0) - 1;
            int nbPasseY = (Int32)Math.Log(height, 2.0) - 1;

            if (decompositionType == WaveletDecompositionType.NonStandard)
            {
                int passe = 0;

                // Each pass doubles the step, so level k works on samples 2^k apart and leaves the
                // coarser low-pass samples for the next pass.
                for (int step = 2; width > 1 || height > 1; width >>= 1, height >>= 1, step *= 2)
                {
                    // An axis whose level limit is used up is skipped while the other carries on.
                    // For 512x256, rows get 8 levels and columns 7.
                    if (passe < nbPasseX)
                    {
                        for (int i = 0; i < m_rowsLiftingSteps.Length; i++)
                        {
                            m_rowsLiftingSteps[i](source, step, TransformDir.Forward);
                        }

                        NormalizeRows(source, step, TransformDir.Forward);
                    }

                    if (passe < nbPasseY)
                    {
                        for (int i = 0; i < m_columnsLiftingSteps.Length; i++)
                        {
                            m_columnsLiftingSteps[i](source, step, TransformDir.Forward);
                        }

                        NormalizeColumns(source, step, TransformDir.Forward);
                    }

                    ++passe;

                    // check if the number of levels chosen has been reached
                    if (nbLevels != -1)
                        if (passe == nbLevels)
                            break;

                    // check if the upper limit for levels has been reached
                    if (passe >= nbPasseY && passe >= nbPasseX)
                        break;
                }
            }

            else if (decompositionType == WaveletDecompositionType.Standard)
            {
                int passe = 0;

                // Every row level runs before any column level, each with its own counter and
                // limit.
                for (int step = 2; width > 1; width >>= 1, step *= 2)
                {
                    for (int i = 0; i < m_rowsLiftingSteps.Length; i++)
                    {
                        m_rowsLiftingSteps[i](source, step, TransformDir.Forward);
                    }

                    NormalizeRows(source, step, TransformDir.Forward);

                    ++passe;

                    // check if the number of levels chosen has been reached
                    if (nbLevels != -1)
                        if (passe == nbLevels)
                            break;

                    // check if the upper limit for levels has been reached
                    if (passe == nbPasseX)
                        break;
                }

                passe = 0;

                // The counter restarts, so columns get their own nbLevels or nbPasseY levels.
                for (int step = 2; height > 1; height >>= 1, step *= 2)
                {
                    for (int i = 0; i < m_columnsLiftingSteps.Length; i++)
                    {
                        m_columnsLiftingSteps[i](source, step, TransformDir.Forward);
                    }

                    NormalizeColumns(source, step, TransformDir.Forward);

                    ++passe;

                    // check if the number of levels chosen has been reached
                    if (nbLevels != -1)
                        if (passe == nbLevels)
                            break;

                    // check if the upper limit for levels has been reached
                    if (passe == nbPasseY)
                        break;
                }
            }
        }

        public void ReverseTrans(ImageBuffer source, WaveletDecompositionType decompositionType, int nbLevels)
        {
            int width = source.Width;
            int height = source.Height;

            int iWidth;
            // iWidth is the largest row step used forward. For width 512 and nbLevels -1 it is 2^8
            // = 256; for nbLevels 3 it is 2^3 = 8, matching forward steps 2, 4 and 8.
            if (nbLevels == -1 || nbLevels > Math.Log(width, 2.0) - 1)
                iWidth = (Int32)Math.Pow(2, (Int32)Math.Log(width, 2.0) - 1);
            else
                iWidth = (Int32)Math.Pow(2, nbLevels);

            int iHeight;
            if (nbLevels == -1 || nbLevels > Math.Log(height, 2.0) - 1)
                iHeight = (Int32)Math.Pow(2, (Int32)Math.Log(height, 2.0) - 1);
            else
                iHeight = (Int32)Math.Pow(2, nbLevels);

            if (decompositionType == WaveletDecompositionType.NonStandard)
            {
                // Runs from the coarsest step down to 2. Each axis is inverted only at steps no
                // larger than its own top step, so 512x256 undoes columns from 128 and rows from
                // 256.
                for (int step = Math.Max(iWidth, iHeight); step > 1; step /= 2)
                {
                    if (step <= iWidth)
                    {
                        // Normalization comes before the lifting steps here because forward ran it
                        // last; the steps are then run backwards.
                        NormalizeRows(source, step, TransformDir.Reverse);

                        for (int i = 0; i < m_rowsLiftingSteps.Length; i++)
                        {
                            m_rowsLiftingSteps[m_rowsLiftingSteps.Length - 1 - i](source, step, TransformDir.Reverse);
                        }
                    }

                    if (step <= iHeight)
                    {
                        NormalizeColumns(source, step, TransformDir.Reverse);

                        for (int i = 0; i < m_columnsLiftingSteps.Length; i++)
                        {
                            m_columnsLiftingSteps[m_columnsLiftingSteps.Length - 1 - i](source, step, TransformDir.Reverse);
                        }
                    }
                }
            }

            else if (decompositionType == WaveletDecompositionType.Standard)
            {
                // Standard layout: every row level is undone from iWidth down to 2, then every
                // column level from iHeight down to 2.
                for (int step = iWidth; step > 1; step /= 2)
                {
                    NormalizeRows(source, step, TransformDir.Reverse);

                    for (int i = 0; i < m_rowsLiftingSteps.Length; i++)
                    {
                        m_rowsLiftingSteps[m_rowsLiftingSteps.Length - 1 - i](source, step, TransformDir.Reverse);
                    }
                }

                for (int step = iHeight; step > 1; step /= 2)
                {
                    NormalizeColumns(source, step, TransformDir.Reverse);

                    for (int i = 0; i < m_columnsLiftingSteps.Length; i++)
                    {
                        m_columnsLiftingSteps[m_columnsLiftingSteps.Length - 1 - i](source, step, TransformDir.Reverse);
                    }
                }
            }
        }
    }
}
