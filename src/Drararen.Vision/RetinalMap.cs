using System;
using System.Linq;
using SharpVision;
using SharpVision.Drawing;
using System.Drawing;

namespace Drararen.Vision
{
	/// <summary>
	/// This class computes a retinal map to simulate the change in the spatial resolution of the image
	/// from the fovea to the extreme periphery.
	/// </summary>
	[Serializable]
	public class RetinalMap
	{
		private ImageBuffer m_blurLevel;
		private ImageBuffer m_blurModel;
		private ImageBuffer m_source;
		private ImageBuffer m_pastImage;
		private double m_foveaSize;
		private int m_nbLevels;
		private Point m_lastFixation;

		/// <summary>
		/// Initializes a new instance of the <see cref="RetinalMap"/> class.
		/// </summary>
		/// <param name="source">The source image.</param>
		/// <param name="foveaSize">Size of the fovea, relative to the maximum dimension of <paramref name="source"/>.</param>
		public RetinalMap(ImageBuffer source, double foveaSize)
		{
			m_source = source;
			// The map must exist before UpdateFoveaSize runs, because the blur size is taken from
			// its dimensions.
			m_blurLevel = new ImageBuffer(source.Width, source.Height, BufferFormat.FormatGrayScale);
			m_foveaSize = foveaSize;

			UpdateFoveaSize();
		}

		/// <summary>
		/// Gets or sets the size of the fovea.
		/// </summary>
		public double FoveaSize
		{
			get { return m_foveaSize; }
			set 
			{ 
				m_foveaSize = value;
				UpdateFoveaSize();
			}
		}

		private void UpdateFoveaSize()
		{
			// Levels follow the smaller side in powers of two. For 640x480, log2(480) is about
			// 8.9, so maxBlur is 9 and m_nbLevels is 8. At least one level is always kept.
			int maxBlur = (int)Math.Ceiling(Math.Log(Math.Min(m_source.Width, m_source.Height)) / Math.Log(2));
			m_nbLevels = Math.Max(maxBlur - 1, 1);
			// With width 640 and FoveaSize 0.1, blurSize is ceil(640 * 0.1 / 2) = 32. The model is
			// then 2 * 8 * 32 = 512 pixels wide, so its edge lies m_nbLevels blur sizes from the
			// centre.
			int blurSize = (int)Math.Ceiling(Math.Max(m_blurLevel.Width, m_blurLevel.Height) * m_foveaSize / 2);		// Compute blur size from fovea size.
			int maxSize = 2 * m_nbLevels * blurSize;

			// The buffer is reused when the size is unchanged, and its values are rewritten below
			// either way.
			if (m_blurModel == null || m_blurModel.Width != maxSize || m_blurModel.Height != maxSize)
			{
				m_blurModel = new ImageBuffer(maxSize, maxSize, BufferFormat.FormatGrayScale);				// Fovea model. Maximum size and corresponding blur.
			}

			// Compute the fovea model
			m_blurModel.ForEachLine(y =>
			{
				for (int x = 0; x < m_blurModel.Width; x++)
				{
					// Integer division puts the centre at Width / 2, and distance is counted in
					// multiples of blurSize.
					double dist = Math.Sqrt((x - m_blurModel.Width / 2) * (x - m_blurModel.Width / 2) + (y - m_blurModel.Height / 2) * (y - m_blurModel.Height / 2)) /blurSize;			// Distance from center relative to fixated size.

					// Clamping keeps model values between 0 at the rim and m_nbLevels at the
					// centre, so none goes negative.
					if (dist > m_nbLevels)
						dist = m_nbLevels;

					m_blurModel[x, y] = m_nbLevels - dist;
				}
			});
		}

		/// <summary>
		/// Add the fixation point to the retinal map.
		/// </summary>
		/// <param name="fixation">The fixation point.</param>
		public void AddFixation(Point fixation)
		{
			this.AddFixation(fixation, 0);
		}

		/// <summary>
		/// Add the fixation point to the retinal map, with a forgetting factor.
		/// </summary>
		/// <param name="fixation">The fixation point.</param>
		/// <param name="forgettingFactor">The forgetting factor. Values below 1 fade the previous map by that factor.</param>
		public void AddFixation(Point fixation, double forgettingFactor)
		{
			// Each level is scaled by (1 - forgettingFactor), so 0.25 keeps 75%. The one-argument
			// overload passes 0, which leaves the map unchanged. Values of 1 or more skip fading.
			if (forgettingFactor < 1)
				m_blurLevel.ForEachPixel(i => m_blurLevel[i] = m_blurLevel[i] * (1 - forgettingFactor));
			// The model is blitted by its top-left corner, so it is shifted by half its size to
			// centre it on the fixation. This shifted point is what m_lastFixation stores and the
			// incremental blur reuses.
			fixation.X -= m_blurModel.Width / 2;
			fixation.Y -= m_blurModel.Height / 2;

			m_lastFixation = fixation;
			Blit.Max(m_blurModel, m_blurLevel, fixation);						// Add the fovea model to the retinal map.
		}

		/// <summary>
		/// Gets the map.
		/// </summary>
		public ImageBuffer GetMap()
		{
			return m_blurLevel;
		}

		/// <summary>
		/// Create an image with the same spatial resolution as the fovea model, from a source image.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <returns>A new <see cref="ImageBuffer"/> image with the spatial resolution of the fovea.</returns>
		public ImageBuffer BluredSourceFromHeatmap(ImageBuffer source)
		{
			// This replaces the stored source for later calls as well.
			this.m_source = source;
			return this.BluredSourceFromHeatmap();
		}

		/// <summary>
		/// Create an image with the same spatial resolution as the fovea model, from the current source image.
		/// </summary>
		/// <returns>A new <see cref="ImageBuffer"/> image with the spatial resolution of the fovea.</returns>
		public ImageBuffer BluredSourceFromHeatmap()
		{
			ImageBuffer blured = m_source.CreateFrom();
			IntegralImage integral = new IntegralImage(m_source, Math.Max(m_source.Width, m_source.Height));		// We need the entire integral image for the pointer to be computed correctly. Maximum image size is the largest dimension.

			blured.ForEachLine(y =>
				{
					for (int x = 0; x < blured.Width; x++)
					{
						// Kernel width is 2^(m_nbLevels - level). The top level gives 1 and copies
						// the pixel. With 8 levels, level 5.5 gives 2^2.5, truncated to 5.
						int pixSize = (int)Math.Pow(2, m_nbLevels - m_blurLevel[x, y]);											// Compute kernel size from blur level.

						if (pixSize > 1)
						{
							blured[x, y, RGB.R] = integral.GetRectMean(x, y, pixSize, pixSize, RGB.R);			// Get color values in kernel and set the target.
							blured[x, y, RGB.G] = integral.GetRectMean(x, y, pixSize, pixSize, RGB.G);
							blured[x, y, RGB.B] = integral.GetRectMean(x, y, pixSize, pixSize, RGB.B);
						}
						else
						{
							blured[x, y, RGB.R] = m_source[x, y, RGB.R];
							blured[x, y, RGB.G] = m_source[x, y, RGB.G];
							blured[x, y, RGB.B] = m_source[x, y, RGB.B];
						}
					}
				});
			return blured;
		}

		/// <summary>
		/// Create an image with the same spatial resolution as the fovea model, 
		/// from a source image, using the last computed image if there is one.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <returns>A new <see cref="ImageBuffer"/> image with the spatial resolution of the fovea.</returns>
		public ImageBuffer IncrementalBluredSourceFromHeatmap(ImageBuffer source)
		{
			ImageBuffer blured;

			// This is set before the first-call branch so the full blur below uses the new source.
			this.m_source = source;

			// Check for null
			if (m_pastImage == null)
			{
				// On the first call the whole frame is blurred and kept as the reference for later
				// calls.
				blured = m_pastImage = BluredSourceFromHeatmap();
			}
			else
			{
				blured = m_source.CreateFrom();
				ImageBuffer localBlurLevel = m_blurLevel.CreateFrom();
				// This map holds only the model at the last fixation, for comparison with the
				// accumulated map.
				Blit.Copy(m_blurModel, localBlurLevel, m_lastFixation);						// Apply the fovea model to the retinal map.
				IntegralImage integral = new IntegralImage(m_source, Math.Max(m_source.Width, m_source.Height));		// We need the entire integral image for the pointer to be computed correctly. Maximum image size is the largest dimension.
				int maxBlur = (int)Math.Pow(2, m_nbLevels);

				blured.ForEachLine(y =>
					{
						for (int x = 0; x < blured.Width; x++)
						{
							int pixSize = (int)Math.Pow(2, m_nbLevels - m_blurLevel[x, y]);													// Compute kernel size from blur level.
							// Blurrier pixels keep more of the previous frame. With 8 levels, a
							// kernel of 16 takes 16 / 256 = 0.0625 from the past image and the
							// rest from the new source.
							double factor = pixSize / (double)maxBlur;

							if(localBlurLevel[x, y] >= m_blurLevel[x, y])																	// The local map has higher accuity, update the value.
							{
								if (pixSize > 1)
								{
									blured[x, y, RGB.R] = factor * m_pastImage[x, y, RGB.R] + (1 - factor) * integral.GetRectMean(x, y, pixSize, pixSize, RGB.R);			// Get color values in kernel and set the target.
									blured[x, y, RGB.G] = factor * m_pastImage[x, y, RGB.G] + (1 - factor) * integral.GetRectMean(x, y, pixSize, pixSize, RGB.G);
									blured[x, y, RGB.B] = factor * m_pastImage[x, y, RGB.B] + (1 - factor) * integral.GetRectMean(x, y, pixSize, pixSize, RGB.B);
								}
								else
								{
									blured[x, y, RGB.R] = m_source[x, y, RGB.R];
									blured[x, y, RGB.G] = m_source[x, y, RGB.G];
									blured[x, y, RGB.B] = m_source[x, y, RGB.B];
								}
							}
							else
							{
								blured[x, y, RGB.R] = m_pastImage[x, y, RGB.R];
								blured[x, y, RGB.G] = m_pastImage[x, y, RGB.G];
								blured[x, y, RGB.B] = m_pastImage[x, y, RGB.B];
							}
						}
					});
				// The blended frame becomes the reference for the next call.
				m_pastImage = blured;
			}

			return blured;
		}
	}
}
