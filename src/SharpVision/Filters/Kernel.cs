using System;

namespace SharpVision.Filters
{
    /// <summary>
    /// Two-dimensional (non-separable) image processing kernel of any size/type.
    /// </summary>
    public class Kernel
    {
        private int m_width;
        private int m_height;
        private double[] m_kernel;

        #region — Constructors —

        /// <summary>
        /// Private, so kernels come only from the builders, which always normalize afterwards; all
        /// values start at 0.
        /// </summary>
        private Kernel(int width, int height)
        {
            m_width = width;
            m_height = height;
            m_kernel = new double[m_height * m_width];
        }

        #endregion

        #region — Builders —

        /// <summary>
        /// Create kernel from doubly-dimensional array.
        /// </summary>
        /// <param name="kernelData">Kernel data.</param>
        /// <returns>Returns a Kernel instanced with specified data.</returns>
        public static Kernel FromArray(double[,] kernelData)
        {
            return FromArray(kernelData, DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Create kernel from doubly-dimensional array.
        /// </summary>
        /// <param name="kernelData">Kernel data.</param>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns a Kernel instanced with specified data and normalization method.</returns>
        public static Kernel FromArray(double[,] kernelData, KernelNormalization kernelNormalization)
        {
            // GetLength(0) counts rows and GetLength(1) counts columns, so a 2x3 array gives
            // Height 2 and Width 3.
            Kernel k = new Kernel(kernelData.GetLength(1), kernelData.GetLength(0));

            for (int y = 0; y < k.Height; y++)
            {
                for (int x = 0; x < k.Width; x++)
                {
                    // Transposes [row, column] array order into (x, y) kernel order.
                    k[x, y] = kernelData[y, x];
                }
            }

            // Normalization runs after every value is filled in because it works on the whole
            // array.
            NormalizeKernel(k, kernelNormalization);
            return k;
        }

        /// <summary>
        /// Build the standard 3x3 Laplacian 4 kernel.
        /// </summary>
        /// <returns>Returns an instance on 3x3 Laplacian 4 kernel.</returns>
        public static Kernel Build3x3Laplacian4()
        {
            // A centre of 1 and four -0.25 neighbours, so the entries sum to 0.
            return FromArray(new double[,] {{0,     -0.25, 0},
                                            {-0.25, 1,     -0.25},
                                            {0,     -0.25, 0}});
        }

        /// <summary>
        /// Build the standard 3x3 Laplacian 8 kernel.
        /// </summary>
        /// <returns>Returns an instance on 3x3 Laplacian 8 kernel.</returns>
        public static Kernel Build3x3Laplacian8()
        {
            // A centre of 1 and eight -0.125 neighbours, so the entries sum to 0.
            return FromArray(new double[,] {{-0.125, -0.125, -0.125},
                                            {-0.125, 1,      -0.125},
                                            {-0.125, -0.125, -0.125}});
        }

        /// <summary>
        /// Create a Gabor kernel.
        /// </summary>
        /// <param name="width">Kernel width.</param>
        /// <param name="height">Kernel height.</param>
        /// <param name="wavelength">Wavelength.</param>
        /// <param name="orientation">Orientation in radians.</param>
        /// <param name="phaseOffset">Phase offset.</param>
        /// <returns>Created Gabor kernel.</returns>
        public static Kernel BuildGabor(int width, int height, double wavelength, double orientation, double phaseOffset)
        {
            return BuildGabor(width, height, wavelength, orientation, phaseOffset, DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Create a Gabor kernel.
        /// </summary>
        /// <param name="width">Kernel width.</param>
        /// <param name="height">Kernel height.</param>
        /// <param name="wavelength">Wavelength.</param>
        /// <param name="orientation">Orientation in radians.</param>
        /// <param name="phaseOffset">Phase offset.</param>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Created Gabor kernel.</returns>
        public static Kernel BuildGabor(int width, int height, double wavelength, double orientation, double phaseOffset, KernelNormalization kernelNormalization)
        {

            // Height over width, squared for the y term of the envelope.
            double aspect = (double)height / (double)width;
            double asp2   = aspect * aspect;
            double xhalf  = (width - 1) / 2.0;
            double yhalf  = (height - 1) / 2.0;
            // Sigma is a third of the half-size, so the border sits at 3 sigma: width 7 gives
            // xhalf 3, xsigma 1 and xsigma2 2. A width or height of 1 makes the matching sigma 0,
            // and the exponent then divides by zero.
            double xsigma = xhalf / 3.0;
            double ysigma = yhalf / 3.0;
            double xsigma2 = 2 * xsigma * xsigma;
            double ysigma2 = 2 * ysigma * ysigma;
            double x1;
            double y1;
            Kernel k = new Kernel(width, height);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // x1 and y1 are the pixel's offsets from the centre, rotated by orientation;
                    // the carrier oscillates along x1.
                    x1 = (x - xhalf) * Math.Cos(orientation) + (y - yhalf) * Math.Sin(orientation);
                    y1 = (xhalf - x) * Math.Sin(orientation) + (y - yhalf) * Math.Cos(orientation);
                    // A Gaussian envelope on the rotated coordinates times a cosine carrier along
                    // x1. The wavelength is in pixels, and a phaseOffset of 0 makes the kernel
                    // symmetric about its centre.
                    k[x, y] = Math.Exp(-((x1 * x1 / xsigma2) + (y1 * y1 * asp2 / ysigma2))) *
                        Math.Cos((2.0 * Math.PI * x1 / wavelength) + phaseOffset);
                }
            }

            NormalizeKernel(k, kernelNormalization);
            return k;
        }

        #endregion

        #region — Kernel accessor —

        /// <summary>
        /// Get kernel element value.
        /// </summary>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <returns>Returns kernel element value.</returns>
        public double this[int x, int y]
        {
            // Values are stored row-major, so (x, y) maps to y * Width + x; in a 3x3 kernel, (2,
            // 1) is slot 5. Only the flat index is bounds-checked, so callers must keep x below
            // Width themselves.
            get { return m_kernel[y * m_width + x]; }
            // The setter is private, so a kernel cannot change after its builder returns.
            private set { m_kernel[y * m_width + x] = value; }
        }

        #endregion

        #region — Copying —

        /// <summary>
        /// Copy kernel data to ImageBuffer instance.
        /// </summary>
        /// <param name="dst">Destination ImageBuffer that will receive kernel data.
        ///                   Must have same size as kernel and must be an instance
        ///                   of a grayscale ImageBuffer.</param>
        /// <returns>Returns destination ImageBuffer instance.</returns>
        public ImageBuffer CopyToImageBuffer(ImageBuffer dst)
        {
            // The buffer must match the kernel exactly and be grayscale. Values are written as
            // they are, with no rescaling into a display range.
            if (Width != dst.Width || Height != dst.Height || dst.Format != BufferFormat.FormatGrayScale)
            {
                throw new SharpVisionException(
                    "Destination ImageBuffer must have the same size as source kernel and must be a grayscale ImageBuffer.");
            }

            dst.ForEachLine((y) =>
            {
                for (int x = 0; x < Width; x++)
                {
                    dst[x, y] = this[x, y];
                }
            });

            return dst;
        }

        #endregion

        #region — Properties —

        /// <summary>
        /// Kernel width;
        /// </summary>
        public int Width { get { return m_width; } }

        /// <summary>
        /// Kernel height;
        /// </summary>
        public int Height { get { return m_height; } }

        #endregion

        #region — Helper methods —

        private static void NormalizeKernel(Kernel kernel, KernelNormalization kernelNormalization)
        {
            switch (kernelNormalization)
            {
                case KernelNormalization.Sum:
                    // The same array is passed as source and destination, so the kernel is
                    // rewritten in place.
                    Normalize.DivideBySum(kernel.m_kernel, kernel.m_kernel);
                    break;
                case KernelNormalization.AbsSum:
                    Normalize.DivideBySumOfAbs(kernel.m_kernel, kernel.m_kernel);
                    break;
                case KernelNormalization.MaxSum:
                    Normalize.DivideByMaxSum(kernel.m_kernel, kernel.m_kernel);
                    break;
                case KernelNormalization.None:
                    break;
                default:
                    throw new SharpVisionException("Normalization method bot implemented");
            }
        }

        #endregion
    }
}
