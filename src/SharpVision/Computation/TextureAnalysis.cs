using System;
using SharpVision.Filters;
using System.Drawing;
using SharpVision.Computation;

namespace SharpVision.Computation
{
    /// <summary>
    /// Analysis of Texture: Median, Threshold, or Variable density of the image.
    /// </summary>
    public class TextureAnalysis
    {
        /// <summary>
        /// Apply the median value density of the center of the matrix by a scenario of part of the image defined by the user.
        /// </summary>
        /// <param name="image">The loaded image.</param>
        /// <param name="i">The position in the y axis.</param>
        /// <param name="j">The position in the x axis.</param>
        /// <param name="neighborhoodX">The size in the x-axis representing the zone of interest.</param>
        /// <param name="neighborhoodY">The size in the y-axis representing the zone of interest.</param>
        /// <returns>The result of median density in double format.</returns>
        private static double MedianDensity(ImageBuffer image, int i, int j, int neighborhoodX, int neighborhoodY)
        {
            // Integer division already drops the fraction, so tmpX is the half-size: neighborhoodX
            // = 5 gives 2, and the loop below visits offsets -2..2, five values.
            int tmpX = (int)(Math.Floor((double)(neighborhoodX / 2)));
            int tmpY = (int)(Math.Floor((double)(neighborhoodY / 2)));

            // Scratch buffer holding the neighborhood in visit order, which is n outer and m
            // inner.
            ImageBuffer imgCalcul = new ImageBuffer(neighborhoodX, neighborhoodY, BufferFormat.FormatGrayScale);

            int l = 0;
            // No bounds check is made. The caller must keep i ± tmpX and j ± tmpY inside the
            // image. Here n offsets the row (it is multiplied by Stride) and m offsets the column.
            for (int n = -tmpX; n <= tmpX; ++n)
                for (int m = -tmpY; m <= tmpY; ++m)
                    imgCalcul[l++] = image[(i + n) * image.Stride + (j + m)];

            return Density.MedianDensity(imgCalcul);
        }
        /// <summary>
        /// Apply the threshold density of the center of the matrix by a scenario of part of the image defined by the user.
        /// </summary>
        /// <param name="image">The loaded image.</param>
        /// <param name="i">The position in the y axis.</param>
        /// <param name="j">The position in the x axis.</param>
        /// <param name="neighborhoodX">The size in the x-axis representing the zone of interest.</param>
        /// <param name="neighborhoodY">The size in the y-axis representing the zone of interest.</param>
        /// <param name="threshold">The max threshold.</param>
        /// <returns>The result of threshold density in double format.</returns>
        private static double ThresholdDensity(ImageBuffer image, int i, int j, int neighborhoodX, int neighborhoodY, int threshold)
        {
            int tmpX = (int)(Math.Floor((double)(neighborhoodX / 2)));
            int tmpY = (int)(Math.Floor((double)(neighborhoodY / 2)));

            ImageBuffer imgCalcul = new ImageBuffer(neighborhoodX, neighborhoodY, BufferFormat.FormatGrayScale);

            int l = 0;
            for (int n = -tmpX; n <= tmpX; ++n)
                for (int m = -tmpY; m <= tmpY; ++m)
                    imgCalcul[l++] = image[(i + n) * image.Stride + (j + m)];

            return Density.ThresholdDensity(imgCalcul, threshold);
        }
        /// <summary>
        /// Apply the varation density of the center of the matrix by a scenario of part of the image defined by the user.
        /// </summary>
        /// <param name="image">The loaded image.</param>
        /// <param name="i">The position in the y axis.</param>
        /// <param name="j">The position in the x axis.</param>
        /// <param name="neighborhoodX">The size in the x-axis representing the zone of interest.</param>
        /// <param name="neighborhoodY">The size in the y-axis representing the zone of interest.</param>
        /// <returns>The result of varation density in double format.</returns>
        private static double VarationDensity(ImageBuffer image, int i, int j, int neighborhoodX, int neighborhoodY)
        {
            int tmpX = (int)(Math.Floor((double)(neighborhoodX / 2)));
            int tmpY = (int)(Math.Floor((double)(neighborhoodY / 2)));

            ImageBuffer imgCalcul = new ImageBuffer(neighborhoodX, neighborhoodY, BufferFormat.FormatGrayScale);

            int l = 0;
            for (int n = -tmpX; n <= tmpX; ++n)
                for (int m = -tmpY; m <= tmpY; ++m)
                    imgCalcul[l++] = image[(i + n) * image.Stride + (j + m)];

            return Density.VarationDensity(imgCalcul);
        }

        /// <summary>
        /// Starting from a copy means pixels closer than tmpx/tmpy to an edge keep their source
        /// values, because the loops never reach them. Those values still take part in the
        /// normalization below.
        /// </summary>
        private static ImageBuffer MedianDensityComputation(ImageBuffer image, int neighborhoodX, int neighborhoodY)
        {
            ImageBuffer imgOut = image.CreateCopy();

            int tmpx = (int)(Math.Floor((double)(neighborhoodX / 2)));
            int tmpy = (int)(Math.Floor((double)(neighborhoodY / 2)));
            // For a 10-pixel-wide image and neighborhoodX = 3, tmpx = 1 and i runs 1..8. If the
            // window is wider than the image, no pixel is computed.
            for (int j = tmpy; j < image.Height - tmpy; ++j)
                for (int i = tmpx; i < image.Width - tmpx; ++i)
                    imgOut[i, j] = Density.MedianDensity(image,
                        new Rectangle(i - tmpx, j - tmpy, neighborhoodX, neighborhoodY));

            // Stretches the whole output, borders included, to 0..255, so absolute density values
            // are not preserved.
            Normalize.MinMax(imgOut, 0, 255);
            return imgOut;
        }
        private static ImageBuffer ThresholdDensityComputation(ImageBuffer image, int neighborhoodX, int neighborhoodY, int threshold)
        {
            ImageBuffer imgOut = image.CreateCopy();

            int tmpx = (int)(Math.Floor((double)(neighborhoodX / 2)));
            int tmpy = (int)(Math.Floor((double)(neighborhoodY / 2)));
            for (int j = tmpy; j < image.Height - tmpy; ++j)
                for (int i = tmpx; i < image.Width - tmpx; ++i)
                    imgOut[i, j] = Density.ThresholdDensity(image, threshold,
                        new Rectangle(i - tmpx, j - tmpy, neighborhoodX, neighborhoodY));

            // Same stretch as the median case. A given threshold therefore yields relative, not
            // absolute, results.
            Normalize.MinMax(imgOut, 0, 255);
            return imgOut;
        }
        private static ImageBuffer VarationDensityComputation(ImageBuffer image, int neighborhoodX, int neighborhoodY)
        {
            ImageBuffer imgOut = image.CreateCopy();

            int tmpx = (int)(Math.Floor((double)(neighborhoodX / 2)));
            int tmpy = (int)(Math.Floor((double)(neighborhoodY / 2)));
            for (int j = tmpy; j < image.Height - tmpy; ++j)
                for (int i = tmpx; i < image.Width - tmpx; ++i)
                    imgOut[i, j] = Density.VarationDensity(image,
                        new Rectangle(i - tmpx, j - tmpy, neighborhoodX, neighborhoodY));

            Normalize.MinMax(imgOut, 0, 255);
            return imgOut;
        }
        /// <summary>
        /// The main scenario of type of density selected by the users of the three density computation
        /// </summary>
        /// <param name="image">the loaded image.</param>
        /// <param name="neighborhoodX">The size in the x-axis representing the zone of interest.</param>
        /// <param name="neighborhoodY">The size in the y-axis representing the zone of interest.</param>
        /// <param name="dF">The type of density selected by the user.</param>
        /// <param name="threshold">The max threshold.</param>
        /// <returns>The buffer of result of selected type of density computation.</returns>
        public static ImageBuffer DensityComputation(ImageBuffer image, 
            int neighborhoodX, int neighborhoodY, DensityFormat dF, int threshold)
        {
            // The threshold is read only by the threshold case and is ignored otherwise.
            switch (dF)
            {
                case DensityFormat.medianDensity:
                    return MedianDensityComputation(image, neighborhoodX, neighborhoodY);

                case DensityFormat.thresholdDensity:
                    return ThresholdDensityComputation(image, neighborhoodX, neighborhoodY, threshold);
                
                case DensityFormat.varationDensity:
                    return VarationDensityComputation(image, neighborhoodX, neighborhoodY);

                // Undefined returns an unnormalized copy, unlike the three computations.
                case DensityFormat.Undefined:
                    return image.CreateCopy();

                default:
                    throw new SharpVisionException("Unsupported DensityFormat");
            }
        }
        public static ImageBuffer DensityComputation(ImageBuffer image, 
            int neighborhoodX, int neighborhoodY, DensityFormat dF)
        {
            // Uses a threshold of 0, which only the threshold format reads.
            return DensityComputation(image, neighborhoodX, neighborhoodY, dF, 0);
        }
    }
}
