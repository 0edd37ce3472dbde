/*
 * Runs one level of a Haar transform in place on an ImageBuffer, along rows or along columns,
 * using two lifting steps per axis. The predict step replaces the second sample of each pair with
 * its difference from the first. The update step then adds half of that difference to the first
 * sample, which turns it into the pair's mean. The constructor hands these steps to the base class
 * as per-axis arrays, with predict listed before update; undoing them needs update's reverse
 * first, because predict's reverse reads the restored first sample. Grayscale and three-channel
 * color buffers are handled, and any other format throws.
 */
using System;
using SharpVision;

namespace SharpVision.Decompositions.LiftingWavelets {
    /// <summary>
    /// Haar wavelet, which is implemented using the lifting scheme.
    /// </summary>
    class Haar : LiftingWavelet {
        /// <summary>
        /// Single shared instance, created on the first read of Instance and reused afterwards.
        /// </summary>
        private static Haar m_instance;

        /// <summary>
        /// Private, so the only way to get a Haar object is through Instance.
        /// </summary>
        private Haar() {
            // Update reads the differences that Predict leaves in the second slot of each pair, so
            // Predict comes first in both arrays.
            m_rowsLiftingSteps = new LiftingStep[] { PredictRows, UpdateRows };
            m_columnsLiftingSteps = new LiftingStep[] { PredictColumns, UpdateColumns };
        }

        /// <summary>
        /// Builds the Haar object the first time it is read and returns that same object on every
        /// later read.
        /// </summary>
        public static Haar Instance {
            get {
                if (m_instance == null) m_instance = new Haar();
                return m_instance;
            }
        }

        /// <summary>
        /// No scaling is applied in either direction, so after a forward pass each pair holds its
        /// plain mean and its plain difference.
        /// </summary>
        protected override void NormalizeRows(ImageBuffer source, int step, TransformDir direction) { }
        protected override void NormalizeColumns(ImageBuffer source, int step, TransformDir direction) { }

        /// <summary>
        /// In each row, pairs are (i, i+step/2) with i advancing by step. Forward subtracts the
        /// first sample from the second, and reverse adds it back. Example with step 2: values 4
        /// and 10 become 4 and 6. Reverse turns the 6 back into 10 only once UpdateRows has already
        /// restored the 4.
        /// </summary>
        protected void PredictRows(ImageBuffer source, int step, TransformDir direction) {
            // Keeps the partner index i+step/2 inside the row. With width 5 and step 2, end is 4,
            // so pairs (0,1) and (2,3) are processed and sample 4 is left unchanged.
            int end = source.Width - step / 2;
            switch (source.Format) {
                case BufferFormat.FormatGrayScale
                    :
                    source.ForEachLine(y => {
                        // A direction other than Forward or Reverse leaves the row untouched.
                        if (direction == TransformDir.Forward) {
                            for (int i = 0; i < end; i += step) {
                                double temp = source[i, y];

                                int index = i + step / 2;
                                // Only the second slot changes here; the first slot keeps its
                                // value for UpdateRows to use.
                                source[index, y] -= temp;
                            }
                        } else if (direction == TransformDir.Reverse) {
                            for (int i = 0; i < end; i += step) {
                                double temp = source[i, y];

                                int index = i + step / 2;
                                // Exactly undoes the forward subtraction, provided source[i, y]
                                // holds the same value it had when the difference was taken.
                                source[index, y] += temp;
                            }
                        }
                    });
                    break;
                // Each of the three channels gets the same pairing as grayscale, and no channel's
                // values affect another's.
                case BufferFormat.FormatColor
                    :
                    source.ForEachLine(y => {
                        if (direction == TransformDir.Forward) {
                            for (int i = 0; i < end; i += step) {
                                double r = source[i, y, Channel.C0];
                                double g = source[i, y, Channel.C1];
                                double b = source[i, y, Channel.C2];

                                int index = i + step / 2;
                                source[index, y, Channel.C0] -= r;
                                source[index, y, Channel.C1] -= g;
                                source[index, y, Channel.C2] -= b;
                            }
                        } else if (direction == TransformDir.Reverse) {
                            for (int i = 0; i < end; i += step) {
                                double r = source[i, y, Channel.C0];
                                double g = source[i, y, Channel.C1];
                                double b = source[i, y, Channel.C2];

                                int index = i + step / 2;
                                source[index, y, Channel.C0] += r;
                                source[index, y, Channel.C1] += g;
                                source[index, y, Channel.C2] += b;
                            }
                        }
                    });
                    break;
                // Any other format throws before a single sample has been modified.
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format!");
            }
        }
        /// <summary>
        /// Same as PredictRows but runs down each column x, pairing row positions i and i+step/2.
        /// </summary>
        protected void PredictColumns(ImageBuffer source, int step, TransformDir direction) {
            // Bounds the partner row index by Height. With height 8 and step 4, end is 6, so pairs
            // (0,2) and (4,6) are processed.
            int end = source.Height - step / 2;
            switch (source.Format) {
                case BufferFormat.FormatGrayScale
                    :
                    source.ForEachColumn(x => {
                        if (direction == TransformDir.Forward) {
                            for (int i = 0; i < end; i += step) {
                                double temp = source[x, i];

                                int index = i + step / 2;
                                source[x, index] -= temp;
                            }
                        } else if (direction == TransformDir.Reverse) {
                            for (int i = 0; i < end; i += step) {
                                double temp = source[x, i];

                                int index = i + step / 2;
                                source[x, index] += temp;
                            }
                        }
                    });
                    break;
                case BufferFormat.FormatColor
                    :
                    source.ForEachColumn(x => {
                        if (direction == TransformDir.Forward) {
                            for (int i = 0; i < end; i += step) {
                                double r = source[x, i, Channel.C0];
                                double g = source[x, i, Channel.C1];
                                double b = source[x, i, Channel.C2];

                                int index = i + step / 2;
                                source[x, index, Channel.C0] -= r;
                                source[x, index, Channel.C1] -= g;
                                source[x, index, Channel.C2] -= b;
                            }
                        } else if (direction == TransformDir.Reverse) {
                            for (int i = 0; i < end; i += step) {
                                double r = source[x, i, Channel.C0];
                                double g = source[x, i, Channel.C1];
                                double b = source[x, i, Channel.C2];

                                int index = i + step / 2;
                                source[x, index, Channel.C0] += r;
                                source[x, index, Channel.C1] += g;
                                source[x, index, Channel.C2] += b;
                            }
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format!");
            }
        }
        /// <summary>
        /// Forward adds half of the difference that PredictRows stored at i+step/2 to the sample at
        /// i, and reverse subtracts it. Continuing the example: the difference is 6, so 4 becomes 4
        /// + 3 = 7, which is the mean of 4 and 10. Reverse gives 7 − 3 = 4.
        /// </summary>
        protected void UpdateRows(ImageBuffer source, int step, TransformDir direction) {
            int end = source.Width - step / 2;
            switch (source.Format) {
                case BufferFormat.FormatGrayScale
                    :
                    source.ForEachLine(y => {
                        if (direction == TransformDir.Forward) {
                            for (int i = 0; i < end; i += step) {
                                int index = i + step / 2;
                                // Dividing by 2.0 keeps the half. A difference of 5 adds 2.5, and
                                // reverse removes exactly that same 2.5.
                                double temp = source[index, y] / 2.0;
                                source[i, y] += temp;
                            }
                        } else if (direction == TransformDir.Reverse) {
                            for (int i = 0; i < end; i += step) {
                                int index = i + step / 2;
                                double temp = source[index, y] / 2.0;
                                // The stored difference is not changed by this step, so the same
                                // half is subtracted that was added in the forward pass.
                                source[i, y] -= temp;
                            }
                        }
                    });
                    break;
                case BufferFormat.FormatColor
                    :
                    source.ForEachLine(y => {
                        if (direction == TransformDir.Forward) {
                            for (int i = 0; i < end; i += step) {
                                int index = i + step / 2;
                                double r = source[index, y, Channel.C0] / 2.0;
                                double g = source[index, y, Channel.C1] / 2.0;
                                double b = source[index, y, Channel.C2] / 2.0;

                                source[i, y, Channel.C0] += r;
                                source[i, y, Channel.C1] += g;
                                source[i, y, Channel.C2] += b;
                            }
                        } else if (direction == TransformDir.Reverse) {
                            for (int i = 0; i < end; i += step) {
                                int index = i + step / 2;
                                double r = source[index, y, Channel.C0] / 2.0;
                                double g = source[index, y, Channel.C1] / 2.0;
                                double b = source[index, y, Channel.C2] / 2.0;

                                source[i, y, Channel.C0] -= r;
                                source[i, y, Channel.C1] -= g;
                                source[i, y, Channel.C2] -= b;
                            }
                        }
                    });
                    break;
                default:
                    throw new SharpVisionException("Unsupported ImageBuffer format!");
            }
        }
        /// <summary>
        /// Column counterpart of UpdateRows, turning the first sample of each vertical pair into
        /// the pair mean in the forward direction.
        /// </summary>
        protected void UpdateColumns(ImageBuffer source, int step, TransformDir direction) {
            // Same bound as in PredictColumns, so update covers exactly the pairs that predict
            // produced.
            int end = source.Height - step / 2;

            switch (source.Format) {
                case BufferFormat.FormatGrayScale
                    :
                    source.ForEachColumn(x => {
                        if (direction == TransformDir.Forward) {
                            for (int i = 0; i < end; i += step) {
                                int index = i + step / 2;
                                double temp = source[x, index] / 2.0;

                                source[x, i] += temp;
                            }
                        } else if (direction == TransformDir.Reverse) {
                            for (int i = 0; i < end; i += step) {
                                int index = i + step / 2;
                                double temp = source[x, index] / 2.0;

                                // Must run before PredictColumns' reverse, which needs this
                                // restored value to rebuild the second sample.
                                source[x, i] -= temp;
                            }
                        }
                    });
                    break;
                case BufferFormat.FormatColor
                    :
                    source.ForEachColumn(x => {
                        if (direction == TransformDir.Forward) {
                            for (int i = 0; i < end; i += step) {
                                int index = i + step / 2;
                                double r = source[x, index, Channel.C0] / 2.0;
                                double g = source[x, index, Channel.C1] / 2.0;
                                double b = source[x, index, Channel.C2] / 2.0;

                                source[x, i, Channel.C0] += r;
                                source[x, i, Channel.C1] += g;
                                source[x, i, Channel.C2] += b;
                            }
                        } else if (direction == TransformDir.Reverse) {
                            for (int i = 0; i < end; i += step) {
                                int index = i + step / 2;
                                double r = source[x, index, Channel.C0] / 2.0;
                                double g = source[x, index, Channel.C1] / 2.0;
                                double b = source[x, index, Channel.C2] / 2.0;

                                source[x, i, Channel.C0] -= r;
                                source[x, i, Channel.C1] -= g;
                                source[x, i, Channel.C2] -= b;
                            }
                        }
                    });
                    break;
                default:
                    // Unsupported formats are rejected here as well, so no column is touched.
                    throw new SharpVisionException("Unsupported ImageBuffer format!");
            }
        }
    }
}
