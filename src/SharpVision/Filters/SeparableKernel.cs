using System;
using System.Linq;

namespace SharpVision.Filters
{
    /// <summary>
    /// Two-dimensional separable image processing kernel of any size/type.
    /// </summary>
    public class SeparableKernel
    {
        private int m_width;
        private int m_height;
        private double[] m_xKernel;
        private double[] m_yKernel;

        #region — Constructors —

        /// <summary>
        /// Private, so kernels come only from the builders; both vectors start at 0.
        /// </summary>
        private SeparableKernel(int width, int height)
        {
            m_width = width;
            m_height = height;
            m_xKernel = new double[m_width];
            m_yKernel = new double[m_height];
        }

        #endregion

        #region — Build methods —

        /// <summary>
        /// Copy data from x,y kernels to a separable two-dimensional kernel.
        /// </summary>
        /// <param name="xKernel">X component (horizontal axis) kernel.</param>
        /// <param name="yKernel">Y component (vertical axis) kenel.</param>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns a separable two-dimensional kernel.</returns>
        /// <remarks>The function copies X and Y kernels, which are effectively single-dimensional
        ///          vectors, to a two-dimensional separable kernel.</remarks>
        public static SeparableKernel FromArrays(double[] xKernel, double[] yKernel, KernelNormalization kernelNormalization)
        {
            // Width and height come from the vector lengths. The inputs are copied, so later
            // changes to the caller's arrays do not reach the kernel.
            SeparableKernel kernel = new SeparableKernel(xKernel.Length, yKernel.Length);

            xKernel.CopyTo(kernel.m_xKernel, 0);
            yKernel.CopyTo(kernel.m_yKernel, 0);
            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Copy data from x,y kernels to a separable two-dimensional kernel.
        /// </summary>
        /// <param name="xKernel">X component (horizontal axis) kernel.</param>
        /// <param name="yKernel">Y component (vertical axis) kenel.</param>
        /// <returns>Returns a separable two-dimensional kernel.</returns>
        /// <remarks>The function copies X and Y kernels, which are effectively single-dimensional
        ///          vectors, to a two-dimensional separable kernel.</remarks>
        public static SeparableKernel FromArrays(double[] xKernel, double[] yKernel)
        {
            // Uses DefaultConfig.KernelNormalization, so the result follows that shared setting;
            // the other parameterless overloads do the same.
            return FromArrays(xKernel, yKernel, DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a two-dimensional Guassian kernel with specified sigma x,y components. 
        /// </summary>
        /// <param name="width">Kernel width.</param>
        /// <param name="height">Kernel height.</param>
        /// <param name="xSigma">X sigma component.</param>
        /// <param name="ySigma">Y sigma component.</param>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of a Gaussian SeparableKernel kernel.</returns>
        /// <remarks>The function builds X and Y components one-dimensional
        ///          and horizontal/vertical kernels.</remarks>
        public static SeparableKernel BuildGaussian(int width, int height,
                                                    double xSigma, double ySigma,
                                                    KernelNormalization kernelNormalization)
        {
            SeparableKernel kernel = new SeparableKernel(width, height);

            // Each vector already sums to 1 here, so Sum normalization at the next step leaves it
            // practically unchanged; the other methods rescale it again.
            GenerateGaussian(kernel.m_xKernel, xSigma);
            GenerateGaussian(kernel.m_yKernel, ySigma);

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a two-dimensional Guassian kernel with specified sigma x,y components.
        /// </summary>
        /// <param name="width">Kernel width.</param>
        /// <param name="height">Kernel height.</param>
        /// <param name="xSigma">X sigma component.</param>
        /// <param name="ySigma">Y sigma component.</param>
        /// <returns>Returns an instance of a Gaussian SeparableKernel kernel.</returns>
        /// <remarks>The function builds X and Y components one-dimensional
        ///          and horizontal/vertical kernels.</remarks>
        public static SeparableKernel BuildGaussian(int width, int height, double xSigma, double ySigma)
        {
            return BuildGaussian(width, height, xSigma, ySigma, DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a two-dimensional Guassian kernel with sigma components calculated based on width and height.
        /// </summary>
        /// <param name="width">Kernel width.</param>
        /// <param name="height">Kernel height.</param>
        /// <returns>Returns an instance of a Gaussian SeparableKernel kernel.</returns>
        /// <remarks>The function builds X and Y components one-dimensional
        ///          and horizontal/vertical kernels.</remarks>
        public static SeparableKernel BuildGaussian(int width, int height)
        {
            // Sigma defaults to a quarter of the size: width 9 gives 0.5 * 9 / 2 = 2.25.
            return BuildGaussian(width, height, 0.5 * width / 2.0, 0.5 * height / 2.0, DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a two-dimensional Guassian kernel with sigma components calculated based on width and
        /// height.
        /// </summary>
        /// <param name="width">Kernel width.</param>
        /// <param name="height">Kernel height.</param>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of a Gaussian SeparableKernel kernel.</returns>
        /// <remarks>The function builds X and Y components one-dimensional
        ///          and horizontal/vertical kernels.</remarks>
        public static SeparableKernel BuildGaussian(int width, int height, KernelNormalization kernelNormalization)
        {
            return BuildGaussian(width, height, 0.5 * width / 2.0, 0.5 * height / 2.0, kernelNormalization);
        }

        /// <summary>
        /// Build a two-dimensional 2x1 separable kernel for detection of X derivative.
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 2x1 X derivative SeparableKernel kernel.</returns>
        public static SeparableKernel Build2x1XDerivative(KernelNormalization kernelNormalization)
        {
            // Width 2, height 1. The y vector is the single factor 1, so the 2D kernel equals the
            // x vector [1, -1], which sums to 0.
            SeparableKernel kernel = new SeparableKernel(2, 1);

            kernel.m_xKernel[0] = 1;
            kernel.m_xKernel[1] = -1;
            kernel.m_yKernel[0] = 1;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a two-dimensional 2x1 separable kernel for detection of X derivative.
        /// </summary>
        /// <returns>Returns an instance of 2x1 X derivative SeparableKernel kernel.</returns>
        public static SeparableKernel Build2x1XDerivative()
        {
            return Build2x1XDerivative(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a two-dimensional 1x2 separable kernel for detection of Y derivative.
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 1x2 Y derivative SeparableKernel kernel.</returns>
        public static SeparableKernel Build1x2YDerivative(KernelNormalization kernelNormalization)
        {
            // Width 1, height 2: the transpose of the 2x1 X derivative.
            SeparableKernel kernel = new SeparableKernel(1, 2);

            kernel.m_xKernel[0] = 1;
            kernel.m_yKernel[0] = 1;
            kernel.m_yKernel[1] = -1;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a two-dimensional 1x2 separable kernel for detection of Y derivative.
        /// </summary>
        /// <returns>Returns an instance of 1x2 Y derivative SeparableKernel kernel.</returns>
        public static SeparableKernel Build1x2YDerivative()
        {
            return Build1x2YDerivative(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a two-dimensional 3x1 separable kernel for detection of X derivative.
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 3x1 X derivative SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x1XDerivative(KernelNormalization kernelNormalization)
        {
            // A central difference: the centre weight is 0 and the two sides differ in sign, so
            // the entries sum to 0.
            SeparableKernel kernel = new SeparableKernel(3, 1);

            kernel.m_xKernel[0] = 1;
            kernel.m_xKernel[1] = 0;
            kernel.m_xKernel[2] = -1;
            kernel.m_yKernel[0] = 1;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a two-dimensional 3x1 separable kernel for detection of X derivative.
        /// </summary>
        /// <returns>Returns an instance of 3x1 X derivative SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x1XDerivative()
        {
            return Build3x1XDerivative(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a two-dimensional 1x3 separable kernel for detection of Y derivative.
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 1x3 Y derivative SeparableKernel kernel.</returns>
        public static SeparableKernel Build1x3YDerivative(KernelNormalization kernelNormalization)
        {
            // The transpose of the 3x1 X derivative.
            SeparableKernel kernel = new SeparableKernel(1, 3);

            kernel.m_xKernel[0] = 1;
            kernel.m_yKernel[0] = 1;
            kernel.m_yKernel[1] = 0;
            kernel.m_yKernel[2] = -1;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a two-dimensional 1x3 separable kernel for detection of Y derivative.
        /// </summary>
        /// <returns>Returns an instance of 1x3 Y derivative SeparableKernel kernel.</returns>
        public static SeparableKernel Build1x3YDerivative()
        {
            return Build1x3YDerivative(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a 3x3 separable Prewitt kernel for horizontal edge detection.
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 3x3 X Prewitt SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3XPrewitt(KernelNormalization kernelNormalization)
        {
            SeparableKernel kernel = new SeparableKernel(3, 3);

            kernel.m_xKernel[0] = 1;
            kernel.m_xKernel[1] = 0;
            kernel.m_xKernel[2] = -1;
            // The y vector averages three rows at 1/3 each, so every non-zero 2D entry is plus or
            // minus 1/3.
            kernel.m_yKernel[0] = 1.0 / 3.0;
            kernel.m_yKernel[1] = 1.0 / 3.0;
            kernel.m_yKernel[2] = 1.0 / 3.0;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a 3x3 separable Prewitt kernel for horizontal edge detection.
        /// </summary>
        /// <returns>Returns an instance of 3x3 X Prewitt SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3XPrewitt()
        {
            return Build3x3XPrewitt(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a 3x3 separable Prewitt kernel for vertical edge detection.
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 3x3 Y Prewitt SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3YPrewitt(KernelNormalization kernelNormalization)
        {
            SeparableKernel kernel = new SeparableKernel(3, 3);

            // The transpose of the X Prewitt: x averages and y differentiates.
            kernel.m_xKernel[0] = 1.0 / 3.0;
            kernel.m_xKernel[1] = 1.0 / 3.0;
            kernel.m_xKernel[2] = 1.0 / 3.0;
            kernel.m_yKernel[0] = 1;
            kernel.m_yKernel[1] = 0;
            kernel.m_yKernel[2] = -1;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a 3x3 separable Prewitt kernel for vertical edge detection.
        /// </summary>
        /// <returns>Returns an instance of 3x3 Y Prewitt SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3YPrewitt()
        {
            return Build3x3YPrewitt(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a 3x3 separable Sobel kernel for horizontal edge detection.
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 3x3 X Sobel SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3XSobel(KernelNormalization kernelNormalization)
        {
            SeparableKernel kernel = new SeparableKernel(3, 3);

            kernel.m_xKernel[0] = 1;
            kernel.m_xKernel[1] = 0;
            kernel.m_xKernel[2] = -1;
            // Smoothing weights [1, 2, 1] / 4 sum to 1. Corner entries come out at plus or minus
            // 0.25, and the middle entries of the outer columns at plus or minus 0.5.
            kernel.m_yKernel[0] = 0.25;
            kernel.m_yKernel[1] = 0.5;
            kernel.m_yKernel[2] = 0.25;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }
        
        /// <summary>
        /// Build a 3x3 separable Sobel kernel for horizontal edge detection.
        /// </summary>
        /// <returns>Returns an instance of 3x3 X Sobel SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3XSobel()
        {
            return Build3x3XSobel(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a 3x3 separable Sobel kernel for vertical edge detection.
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 3x3 Y Sobel SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3YSobel(KernelNormalization kernelNormalization)
        {
            SeparableKernel kernel = new SeparableKernel(3, 3);

            // The transpose of the X Sobel.
            kernel.m_xKernel[0] = 0.25;
            kernel.m_xKernel[1] = 0.5;
            kernel.m_xKernel[2] = 0.25;
            kernel.m_yKernel[0] = 1;
            kernel.m_yKernel[1] = 0;
            kernel.m_yKernel[2] = -1;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a 3x3 separable Sobel kernel for vertical edge detection.
        /// </summary>
        /// <returns>Returns an instance of 3x3 Y Sobel SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3YSobel()
        {
            return Build3x3YSobel(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a 3x3 separable Scharr kernel for horizontal edge detection.
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 3x3 X Scharr SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3XScharr(KernelNormalization kernelNormalization)
        {
            SeparableKernel kernel = new SeparableKernel(3, 3);

            kernel.m_xKernel[0] = 1;
            kernel.m_xKernel[1] = 0;
            kernel.m_xKernel[2] = -1;
            // Smoothing weights [3, 10, 3] / 16 sum to 1 and weight the centre row more than the
            // Sobel weights do.
            kernel.m_yKernel[0] = 0.1875;
            kernel.m_yKernel[1] = 0.625;
            kernel.m_yKernel[2] = 0.1875;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }
        
        /// <summary>
        /// Build a 3x3 separable Scharr kernel for horizontal edge detection.
        /// </summary>
        /// <returns>Returns an instance of 3x3 X Scharr SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3XScharr()
        {
            return Build3x3XScharr(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a 3x3 separable Scharr kernel for vertical edge detection.
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 3x3 Y Scharr SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3YScharr(KernelNormalization kernelNormalization)
        {
            SeparableKernel kernel = new SeparableKernel(3, 3);

            // The transpose of the X Scharr.
            kernel.m_xKernel[0] = 0.1875;
            kernel.m_xKernel[1] = 0.625;
            kernel.m_xKernel[2] = 0.1875;
            kernel.m_yKernel[0] = 1;
            kernel.m_yKernel[1] = 0;
            kernel.m_yKernel[2] = -1;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a 3x3 separable Scharr kernel for vertical edge detection.
        /// </summary>
        /// <returns>Returns an instance of 3x3 Y Scharr SeparableKernel kernel.</returns>
        public static SeparableKernel Build3x3YScharr()
        {
            return Build3x3YScharr(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a three positions 3x1 order second derivative kernel in the x derivation
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 3x1 order second derivative kernel in the x derivation.</returns>
        public static SeparableKernel Build3x1XSecondDerivative(KernelNormalization kernelNormalization)
        {
            SeparableKernel kernel = new SeparableKernel(3, 1);

            // The weights [1, -2, 1] sum to 0, so both a flat row and a linear ramp give 0.
            kernel.m_xKernel[0] = 1;
            kernel.m_xKernel[1] = -2;
            kernel.m_xKernel[2] = 1;
            kernel.m_yKernel[0] = 1;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a three positions 3x1 order second derivative kernel in the x derivation
        /// </summary>
        /// <returns>Returns an instance of 3x1 order second derivative kernel in the x derivation.</returns>
        public static SeparableKernel Build3x1XSecondDerivative()
        {
            return Build3x1XSecondDerivative(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a three positions 1x3 order second derivative kernel in the y derivation
        /// </summary>
        /// <param name="kernelNormalization">Kernel normalization method.</param>
        /// <returns>Returns an instance of 1x3 order second derivative kernel in the y derivation.</returns>
        public static SeparableKernel Build1x3YSecondDerivative(KernelNormalization kernelNormalization)
        {
            SeparableKernel kernel = new SeparableKernel(1, 3);

            // The transpose of the X second derivative.
            kernel.m_xKernel[0] = 1;
            kernel.m_yKernel[0] = 1;
            kernel.m_yKernel[1] = -2;
            kernel.m_yKernel[2] = 1;

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a three positions 1x3 order second derivative kernel in the y derivation
        /// </summary>
        /// <returns>Returns an instance of 1x3 order second derivative kernel in the y derivation.</returns>
        public static SeparableKernel Build1x3YSecondDerivative()
        {
            return Build1x3YSecondDerivative(DefaultConfig.KernelNormalization);
        }

        /// <summary>
        /// Build a box kernel
        /// </summary>
        /// <param name="width">Kernel width</param>
        /// <param name="height">Kernel height</param>
        /// <param name="kernelNormalization">Kernel normalization method</param>
        /// <returns>Returns an instance of box kernel with specified width and height.</returns>
        public static SeparableKernel BuildBox(int width, int height, KernelNormalization kernelNormalization)
        {
            SeparableKernel kernel = new SeparableKernel(width, height);
            // Each vector holds 1/size, so every 2D entry is 1 / (width * height): a 3x5 box gives
            // 1/15 per entry, summing to 1.
            double wval = 1.0 / (double)(width);
            double hval = 1.0 / (double)(height);
            

            for (int x = 0; x < width; x++)
            {
                kernel.m_xKernel[x] = wval;
            }

            for (int y = 0; y < height; y++)
            {
                kernel.m_yKernel[y] = hval;         
            }

            NormalizeKernel(kernel, kernelNormalization);
            return kernel;
        }

        /// <summary>
        /// Build a box kernel
        /// </summary>
        /// <param name="width">Kernel width</param>
        /// <param name="height">Kernel height</param>
        /// <returns>Returns an instance of box kernel with specified width and height.</returns>
        public static SeparableKernel BuildBox(int width, int height)
        {
            return BuildBox(width, height, DefaultConfig.KernelNormalization);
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
            // The same rules apply as for Kernel.CopyToImageBuffer; this writes the full outer
            // product, one value per pixel.
            if (Width != dst.Width || Height != dst.Height || dst.Format != BufferFormat.FormatGrayScale)
            {
                throw new
                    SharpVisionException("Destination ImageBuffer must have the same size as source kernel and must be a grayscale ImageBuffer.");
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
        /// Kernal width expressed in pixels.
        /// </summary>
        public int Width { get { return m_width; } }

        /// <summary>
        /// Kernal height expressed in pixels.
        /// </summary>
        public int Height { get { return m_height; } }

        /// <summary>
        /// Returns the live array, not a copy, so writing through it changes the kernel.
        /// </summary>
        internal double[] XKernel { get { return m_xKernel; } }

        /// <summary>
        /// Like XKernel, this returns the live y vector.
        /// </summary>
        internal double[] YKernel { get { return m_yKernel; } }

        #endregion

        #region - Accessors -
        /// <summary>
        /// Returns the value of a kernel on specified position.
        /// </summary>
        /// <param name="x">X position</param>
        /// <param name="y">Y position</param>
        /// <returns>Returns the value of a kernel on specified position.</returns>
        public double this[int x, int y]
        {
            get
            {
                // The 2D value is the outer product of the two vectors, so a W x H kernel stores
                // only W + H numbers. For the X Sobel, (0, 1) is 1 * 0.5 = 0.5.
                return m_xKernel[x] * m_yKernel[y];
            }
        }

        #endregion

        #region — Helper methods —

        /// <summary>
        /// Fills the vector with sampled Gaussian values scaled to sum to 1; sigma is measured in
        /// samples.
        /// </summary>
        private static void GenerateGaussian(double[] gaussian, double sigma)
        {
            int N = gaussian.Length;
            double twoSigmaSquared = 2.0 * sigma * sigma;
            double temp;
            double sum;

            for (int i = 0; i < N; i++)
            {
                // Offsets are measured from the vector's centre at (N - 1) / 2. N = 5 gives
                // offsets -2..2, and N = 4 gives -1.5..1.5, so an even length has no sample at
                // offset 0.
                temp = i - (N - 1) / 2.0;
                gaussian[i] = Math.Exp(-(temp * temp) / twoSigmaSquared);
            }


            sum = gaussian.Sum();
            // When every sample is 0, as with an empty vector or samples that underflow at a tiny
            // sigma, the scale stays 1 instead of dividing by zero.
            temp = sum != 0 ? 1.0 / sum : 1.0;

            for (int i = 0; i < N; i++)
            {
                gaussian[i] *= temp;
            }
        }

        /// <summary>
        /// Each vector is normalized on its own. For Sum and AbsSum this also normalizes the 2D
        /// kernel, because the sum (or the sum of magnitudes) of all products xKernel[x] *
        /// yKernel[y] equals the product of the two vector sums.
        /// </summary>
        private static void NormalizeKernel(SeparableKernel kernel, KernelNormalization kernelNormalization)
        {
            switch (kernelNormalization)
            {
                case KernelNormalization.Sum:
                    // The same array is passed as source and destination, so each vector is
                    // rewritten in place.
                    Normalize.DivideBySum(kernel.m_xKernel, kernel.m_xKernel);
                    Normalize.DivideBySum(kernel.m_yKernel, kernel.m_yKernel);
                    break;
                case KernelNormalization.AbsSum:
                    Normalize.DivideBySumOfAbs(kernel.m_xKernel, kernel.m_xKernel);
                    Normalize.DivideBySumOfAbs(kernel.m_yKernel, kernel.m_yKernel);
                    break;
                case KernelNormalization.MaxSum:
                    Normalize.DivideByMaxSum(kernel.m_xKernel, kernel.m_xKernel);
                    Normalize.DivideByMaxSum(kernel.m_yKernel, kernel.m_yKernel);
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
