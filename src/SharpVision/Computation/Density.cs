using System;
using System.Drawing;
using SharpVision.Computation;
using SharpVision.Filters;
namespace SharpVision.Computation
{
    /// <summary>
    /// Class for the mathematical density of the images.
    /// </summary>
    public static class Density
    {
        #region MedianDensity
        /// <summary>
        /// Calculates the median density of all the rectangle zone in an image.
        /// </summary>
        /// <param name="image">The loaded image.</param>
        /// <param name="rect">The rectangle ROI to calculate the median computation.</param>
        /// <returns>The result of median density in double format.</returns>
        public static double MedianDensity(ImageBuffer image, Rectangle rect)
        {
            // Copies the ROI into its own buffer, so rect must lie inside the image.
            ImageBuffer neighBorhood = new ImageBuffer(rect.Width, rect.Height, image.Format);
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                    neighBorhood[x - rect.Left, y - rect.Top] = image[x, y];
            // Statistics.Median takes the element at count / 2 of the sorted values, which is the
            // upper middle for an even count.
            return Statistics.Median(neighBorhood);
        }
        /// <summary>
        /// Calculate the median value of the matrix of image.
        /// </summary>
        /// <param name="image">The loaded image.</param>
        /// <returns>The result of median density in double format.</returns>
        public static double MedianDensity(ImageBuffer image)
        {
            Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
            return MedianDensity(image, rect);
        }
        #endregion

        #region ThresholdDensity
        /// <summary>
        /// Calculate the share of pixels above the threshold in the rectangle zone of an image.
        /// </summary>
        /// <param name="image">The loaded image.</param>
        /// <param name="threshold">The max threshold.</param>
        /// <param name="rect">The rectangle ROI to calculate the density computation.</param>
        /// <returns>The result of threshold density in double format.</returns>
        public static double ThresholdDensity(ImageBuffer image, int threshold, Rectangle rect)
        {
            // The fraction of pixels strictly above threshold, in [0, 1]: 25 pixels of a 10 by 10
            // rect give 0.25. Pixels are addressed as y * Stride + x. An empty rect gives 0 / 0,
            // which is NaN.
            double density = 0;

            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                    if (image[y * image.Stride + x] > threshold)
                        density++;

            return density / (rect.Width * rect.Height);
        }
        /// <summary>
        /// Apply the density computation on the image with the highlighter of Threshold.
        /// </summary>
        /// <param name="image">The loaded image.</param>
        /// <param name="threshold">The max threshold.</param>
        /// <returns>The result of threshold density in double format.</returns>
        public static double ThresholdDensity(ImageBuffer image, int threshold)
        {
            Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
            return ThresholdDensity(image, threshold, rect);
        }
        #endregion

        #region VarationDensity
        /// <summary>
        /// A special computation on neighborhoods, by calculating the variarion between each pixels on the region.
        /// </summary>
        /// <param name="image">The loaded image.</param>
        /// <param name="rect">The rectangle ROI to calculate the varation density computation.</param>
        /// <param name="grayLevelMin">The min gray level value.</param>
        /// <param name="grayLevelMax">The max gray level value.</param>
        /// <returns>The result of varation density in double format.</returns>
        public static double VarationDensity(ImageBuffer image, Rectangle rect, int grayLevelMin, int grayLevelMax)
        {
            // Adds the absolute difference between each pixel and the next in raster order. The
            // last pixel of a row is compared with the first of the next row, and the very last
            // pixel adds nothing. Each difference is scaled by the gray range and the sum by the
            // pixel count. A 2 by 1 rect holding 0 and 255 with the default range gives 255 / 255
            // / 2 = 0.5. Equal grayLevelMin and grayLevelMax give Infinity or NaN.
            double density = 0;

            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                    if (x != (rect.Right - 1))
                        density += (Math.Abs(image[y * image.Stride + x] - image[y * image.Stride + (x + 1)])) / (grayLevelMax - grayLevelMin);
                    else if (y != (rect.Bottom - 1))
                        density += (Math.Abs(image[y * image.Stride + x] - image[(y + 1) * image.Stride + rect.Left])) / (grayLevelMax - grayLevelMin);

            density /= (rect.Width * rect.Height);
            return density;
        }
        /// <summary>
        /// A special computation on neighborhoods, by calculating the variarion between each pixels on the region.
        /// </summary>
        /// <param name="image">The loaded image.</param>
        /// <param name="rect">The rectangle ROI to calculate the varation density computation.</param>
        /// <returns>The result of varation density in double format.</returns>
        public static double VarationDensity(ImageBuffer image, Rectangle rect)
        {
            // The range 0 to 255 matches 8-bit gray levels.
            return VarationDensity(image, rect, 0, 255);
        }
        /// <summary>
        /// Apply the computation of varation density by calculating the variarion between each pixels on the region.
        /// </summary>
        /// <param name="image">The loaded image.</param>
        /// <returns>The result of varation density in double format.</returns>
        public static double VarationDensity(ImageBuffer image)
        {
            Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
            return VarationDensity(image, rect, 0, 255);
        }
        #endregion
    }
}
