using System;
using System.Linq;
using SharpVision;
using SharpVision.Drawing;
using SharpVision.Computation;
using System.Drawing;

namespace Drararen.Vision
{
	public static class Utilities
	{
		#region Entropy

		/// <summary>
		/// Compute the entropy for each image.
		/// </summary>
		/// <param name="images">The images.</param>
		/// <param name="entropies">The entropies.</param>
		/// <param name="normalize">if set to <c>true</c> normalize values from highest to lowest, otherwise all entropies are set to 1.</param>
		public static void ProcessEntropies(ImageBuffer[] images, double[] entropies, bool normalize)
		{
			double maxVal = 0;

			for (int i = 0; i < images.Length; i++)
			{
				if (images[i] != null)
				{
					// Lower entropy gives a higher score. Zero entropy would score exactly 1 and
					// is forced to 0 instead.
					double entrop = 1.0 - Statistics.Entropy(images[i]) / 8.0;
					if(entrop == 1) entrop = 0;
					entropies[i] = entrop;

					if (entrop > maxVal)
					{
						maxVal = entrop;
					}
				}
			}

			// Without normalization, or when every score is 0, all entries become 1, including
			// slots whose image is null. When normalizing, null slots keep their earlier value and
			// are divided too.
			if (maxVal != 0 && normalize)
			{
				for (int i = 0; i < entropies.Length; i++)
					entropies[i] = entropies[i] / maxVal;
			}
			else
			{
				for (int i = 0; i < entropies.Length; i++)
					entropies[i] = 1;
			}
		}

		/// <summary>
		/// Normalize the entropies.
		/// </summary>
		/// <param name="mapInfos">The mapInfos.</param>
		public static void NormalizeEntropies(MapInfo[] mapInfos)
		{
			double maxVal = 0;

			for (int i = 0; i < mapInfos.Length; i++)
			{
				if (mapInfos[i] != null)
				{
					// Entropy is overwritten in place with the score. Null entries are skipped
					// here and below.
					double entrop = 1.0 - mapInfos[i].Entropy / 8.0;
					if (entrop == 1) entrop = 0;
					mapInfos[i].Entropy = entrop;

					if (entrop > maxVal)
					{
						maxVal = entrop;
					}
				}
			}

			if (maxVal != 0)
			{
				for (int i = 0; i < mapInfos.Length; i++)
					if (mapInfos[i] != null)
						mapInfos[i].Entropy = mapInfos[i].Entropy / maxVal;
			}
			else
			{
				// When every score is 0, each non-null map gets the same weight of 1.
				for (int i = 0; i < mapInfos.Length; i++)
					if (mapInfos[i] != null)
						mapInfos[i].Entropy = 1;
			}
		}

		#endregion

		/// <summary>
		/// Scales an image with the scarcity boost method.
		/// </summary>
		/// <param name="image">The image to scale.</param>
		/// <remarks>
		/// This algorithm allows to put into evidence items in an image which are scarce.
		/// Items which are far from the mean int the distribution of pixels are boosted, while others are erased.
		/// Yet, if the image is constant in magnitude, the result may simply be black.
		/// </remarks>
		public static ImageBuffer ScarcityBoost(ImageBuffer image)
		{
			int nbBins = 16;

			int maxVal = (int)Math.Ceiling(Statistics.Max(image));

			if (maxVal != 0)
			{
				// The 1.001 factor keeps the maximum value in the last bin. For maxVal 255, div is
				// about 0.0627 and 255 * div is about 15.98, which gives index 15 rather than 16.
				double div = nbBins / (maxVal * 1.001);
				Histogram1D histo = new Histogram1D(image, 0, maxVal, nbBins);
				double numPixMult = 1.0 / image.NbPixels;
				// mult is 1 / log(1/N), and log(count/N) is also negative, so each bin weight is
				// log(p) / log(1/N). A bin holding every pixel gets 0, and a bin holding one pixel
				// gets 1.
				double mult = 1 / Math.Log(numPixMult);

				for (int i = 0; i < nbBins; i++)
				{
					if (histo[i] != 0)
						histo[i] = (mult) * Math.Log(histo[i] * numPixMult);
					else
						histo[i] = 0;
				}
				// The image is modified in place and returned. An all-zero image is returned
				// unchanged.
				image.ForEachPixel(i => image[i] = image[i] * histo[(int)(div * image[i])]);
			}

			return image;
		}

		/// <summary>
		/// Computes box filter means over a region of interest from an integral image.
		/// </summary>
		/// <param name="src">The source integral image.</param>
		/// <param name="dst">The destination image.</param>
		/// <param name="filterWidth">Width of the filter.</param>
		/// <param name="filterHeight">Height of the filter.</param>
		/// <param name="xStep">The horizontal step.</param>
		/// <param name="yStep">The vertical step.</param>
		/// <param name="ROI">The region of interest.</param>
		public static ImageBuffer FastROIBox(IntegralImage src, ImageBuffer dst, int filterWidth, int filterHeight,
			int xStep, int yStep, Rectangle ROI)
		{
			int halfW = filterWidth / 2;
			int halfH = filterHeight / 2;

			// Corners sit at posX and posX + filterWidth, so the window starts one column before
			// the first summed pixel, less half the filter to centre it. The ROI origin is scaled
			// by the step, while dst is written from (0, 0).
			int decX = src.LeftBorderWidth - 1 - halfW + ROI.X * xStep;
			int decY = src.TopBorderHeight - 1 - halfH + ROI.Y * yStep;

			// Borders must reach half the filter on every side so that every corner read stays
			// inside the integral image.
			if (src.LeftBorderWidth < halfW || src.RightBorderWidth < halfW || src.TopBorderHeight < halfH || src.BottomBorderHeight < halfH)
				throw new SharpVisionException("Source intergral image borders size must be larger or equal to half the filter size");

			double div = 1.0 / (filterWidth * filterHeight);

			dst.ParallelFor(0, ROI.Height, y =>
			{
				int posY = y * yStep + decY;
				for (int x = 0; x < ROI.Width; x++)
				{
					int posX = x * xStep + decX;
					// The box sum uses four corners: bottom-right plus top-left minus the other
					// two, then divided by the pixel count.
					dst[x, y] = div * (src[posX, posY] + src[posX + filterWidth, posY + filterHeight] - src[posX + filterWidth, posY] - src[posX, posY + filterHeight]);
				}
			});
			return dst;
		}

		public static ImageBuffer FastROIBox(IntegralImageR src, ImageBuffer dst, int filterWidth, int filterHeight, int xStep, int yStep, Rectangle ROI)
		{
			int filterHalfW = (filterWidth - filterHeight) / 2;
			int decX = src.LeftBorderWidth - filterHalfW + ROI.X * xStep;
			int decY = src.TopBorderHeight - filterHeight - filterHalfW + ROI.Y * yStep;

			// This variant needs borders of the full filter size on every side, not half.
			if (src.LeftBorderWidth < filterWidth || src.RightBorderWidth < filterWidth
				|| src.TopBorderHeight < filterHeight || src.BottomBorderHeight < filterHeight)
				throw new SharpVisionException("Source intergral image borders size must be larger or equal to the filter size");

			// The divisor counts twice the filter area.
			double div = 1.0 / (filterWidth * filterHeight * 2);
			dst.ParallelFor(0, ROI.Height, y =>
			{
				int posY = y * yStep + decY;
				for (int x = 0; x < ROI.Width; x++)
				{
					int posX = x * xStep + decX;
					dst[x, y] = div * (src[posX + filterWidth, posY + filterWidth] + src[posX - filterHeight, posY + filterHeight] - src[posX, posY] - src[posX + filterWidth - filterHeight, posY + filterWidth + filterHeight]);
				}
			});
			return dst;
		}

	}
}
