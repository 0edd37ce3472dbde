namespace SharpVision.Decompositions
{
    using System;

    // class FourierTransform - discrete Fourier transform of a grayscale image buffer
    public class FourierTransform
    {
        private double[]                        m_real;
        private double[]                        m_imaginary;
        private int                             m_width;
        private int                             m_height;

        /// <summary>
        /// Computes the two-dimensional discrete Fourier transform of a grayscale image buffer
        /// (of each line when the buffer has one line).
        /// </summary>
        public FourierTransform(ImageBuffer source)
        {
            // Only grayscale is accepted: each buffer index must map to exactly one sample in
            // m_real.
            if (source.Format != BufferFormat.FormatGrayScale)
                throw new SharpVisionException("Fourier transform needs a grayscale ImageBuffer.");

            m_width = source.Width;
            m_height = source.Height;
            m_real = new double[m_width * m_height];
            // The imaginary parts start at zero because the input is real.
            m_imaginary = new double[m_width * m_height];
            for (int i = 0; i < m_real.Length; i++)
                m_real[i] = source[i];

            // The 2-D DFT is separable. Every row is transformed in place, then every column of
            // that result. With one line, each column has n = 1 and is left unchanged.
            for (int y = 0; y < m_height; y++)
                Transform(y * m_width, 1, m_width);
            for (int x = 0; x < m_width; x++)
                Transform(x, m_width, m_height);
        }

        /// <summary>
        /// Creates the spectral density (squared modulus of each coefficient) as a grayscale ImageBuffer.
        /// </summary>
        public ImageBuffer CreateSpectralDensity()
        {
            // The squared moduli are neither scaled nor shifted: the zero-frequency term stays at
            // index 0 and can dwarf the rest.
            ImageBuffer density = new ImageBuffer(m_width, m_height, BufferFormat.FormatGrayScale);
            for (int i = 0; i < m_real.Length; i++)
                density[i] = m_real[i] * m_real[i] + m_imaginary[i] * m_imaginary[i];
            return density;
        }

        // One-dimensional DFT of the n values starting at start, step apart
        private void Transform(int start, int step, int n)
        {
            // Temporaries are needed: writing into m_real during the sum would corrupt inputs
            // still read for later k.
            double[] real = new double[n];
            double[] imaginary = new double[n];
            for (int k = 0; k < n; k++)
            {
                // Direct O(n²) sum with no 1/n factor. A whole image costs W·H·(W + H) products.
                for (int t = 0; t < n; t++)
                {
                    double angle = -2 * Math.PI * k * t / n;
                    int index = start + t * step;
                    real[k] += m_real[index] * Math.Cos(angle) - m_imaginary[index] * Math.Sin(angle);
                    imaginary[k] += m_real[index] * Math.Sin(angle) + m_imaginary[index] * Math.Cos(angle);
                }
            }
            for (int k = 0; k < n; k++)
            {
                m_real[start + k * step] = real[k];
                m_imaginary[start + k * step] = imaginary[k];
            }
        }
    }
}
