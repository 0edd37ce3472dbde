using System;
using SharpVision.Drawing;
using SharpVision.Filters;

namespace SharpVision {
	/// <summary>
	/// Pyramid of image buffers.
	/// </summary>
	public class Pyramid : IDisposable {
		#region Fields
		/// <summary>
		/// Dispose has already been called
		/// </summary>
		private bool m_disposed = false;


		/// <summary>
		/// Buffer for each level of the pyramid
		/// </summary>
		private ImageBuffer[] m_levels;

		/// <summary>
		/// Number of levels in the pyramid
		/// </summary>
		private int m_nbLevels = 0;
		#endregion
		
		#region Disposing
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		public void Dispose() {
			// This object will be cleaned up by the Dispose method.
			Dispose(true);
			// Take yourself off the Finalization queue to prevent finalization code for this object from executing a second time.
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose(bool disposing) executes in two distinct scenarios. If disposing equals true, the method has 
		/// been called directly or indirectly by a user's code. Managed and unmanaged resources can be disposed.
		/// If disposing equals false, the method has been called by the runtime from inside the finalizer and you
		/// should not reference other obbjects. Only unmanaged resources can be disposed.
		/// </summary>
		/// <param name="disposing">
		/// If true, dispose the unmanaged ressources
		/// </param>
		private void Dispose(bool disposing) {
			// m_disposed makes a second call do nothing. Levels are disposed only from Dispose;
			// the finalizer only drops the array, since the level buffers may have been finalized
			// already.
			if(!m_disposed) {
				// If disposing equals true, dispose all managed ressources
				if(disposing) {
					// Dispose all images in pyramid
					foreach(ImageBuffer img in m_levels) {
						img.Dispose();
					}
				}
				// Clean up unmanaged objects
				m_levels = null;
				m_disposed = true;
			}
		}

		/// <summary>
		/// The Finalize method will be executed when the object is destroyed. It will free all unsused
		/// ressources but will not do resource-intensive cleanup as it will be called by the Garbage Collector
		/// </summary>
		~Pyramid() {	
			// This runs only when Dispose was never called, because Dispose suppresses
			// finalization.
			Dispose(false);
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates an empty pyramid
		/// </summary>
		/// <param name="width">Width of the base level</param>
		/// <param name="height">Height of the base level</param>
		/// <param name="format">Format of the pyramid</param>
		/// <param name="nbLevels">Number of levels</param>
		public Pyramid(int width, int height, BufferFormat format, int nbLevels) {
			// The asked count is limited by the smaller side, and a count of 0 or less means that
			// many levels fewer than the maximum; see CalcRealNbLevels.
			m_nbLevels = CalcRealNbLevels(width, height, nbLevels);
			m_levels = new ImageBuffer[m_nbLevels];

			m_levels[0] = new ImageBuffer(width, height, format);
			// Sizes halve with integer division: 100 x 75 gives 50 x 37, then 25 x 18.
			for(int i = 1; i < m_nbLevels; ++i) {
				width /= 2;
				height /= 2;
				m_levels[i] = new ImageBuffer(width, height, format);
			}
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="source">Source pyramid</param>
		public Pyramid(Pyramid source) {
			m_nbLevels = source.NbLevels;
			m_levels = new ImageBuffer[m_nbLevels];

			for(int i = 0; i < m_nbLevels; ++i) {
				// Each level is a buffer made by CreateCopy, not a reference to the source level.
				m_levels[i] = source[i].CreateCopy();
			}
		}
		#endregion

		#region Static builders
		/// <summary>
		/// Creates a pyramid, each level is resized by a factor 2 with nearest neighbor interpolation.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <returns>The constructed pyramid</returns>
		public static Pyramid BuildNN(ImageBuffer source, int nbLevels) {
			Pyramid p = new Pyramid(source.Width, source.Height, source.Format, nbLevels);

			// Level 0 holds the source and each next level is reduced from the previous one, so
			// the loop must run upward.
			Blit.Copy(source, p.m_levels[0]);
			for(int i = 1; i < p.m_nbLevels; ++i) {
				Filters.Scale.Down2x(p.m_levels[i - 1], p.m_levels[i], DownsamplingMethod.NearestNeighbor);
			}

			return p;
		}
		
		/// <summary>
		/// Creates a pyramid, each level is built from a 2x box blur.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <returns>The constructed pyramid</returns>
		public static Pyramid BuildBox(ImageBuffer source, int nbLevels) {
			Pyramid p = new Pyramid(source.Width, source.Height, source.Format, nbLevels);

			// This follows the same order as BuildNN; only the downsampling method differs.
			Blit.Copy(source, p.m_levels[0]);
			for(int i = 1; i < p.m_nbLevels; ++i) {
				Filters.Scale.Down2x(p.m_levels[i - 1], p.m_levels[i], DownsamplingMethod.Box);
			}

			return p;
		}
		
		/// <summary>
		/// Creates a pyramid, each level is built from a 3x3 gaussian blur.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <returns>The constructed pyramid</returns>
		public static Pyramid BuildGaussian(ImageBuffer source, int nbLevels) {
			Pyramid p = new Pyramid(source.Width, source.Height, source.Format, nbLevels);

			// This follows the same order as BuildNN; only the downsampling method differs.
			Blit.Copy(source, p.m_levels[0]);
			for(int i = 1; i < p.m_nbLevels; ++i) {
				Filters.Scale.Down2x(p.m_levels[i - 1], p.m_levels[i], DownsamplingMethod.Gaussian);
			}

			return p;
		}
		
		/// <summary>
		/// Creates a pyramid, each level is built from a box blur.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <param name="xBoxSize">The horizontal size of the box</param>
		/// <param name="yBoxSize">The vertical size of the box</param>
		/// <returns>The constructed pyramid</returns>
		/// <remarks>Uses a full convolution operation, not optimized for large box sizes</remarks>
		public static Pyramid BuildBox(ImageBuffer source, int nbLevels, int xBoxSize, int yBoxSize) {
			// Create the pyramid
			Pyramid p = new Pyramid(source.Width, source.Height, source.Format, nbLevels);

			// Build the levels
			Blit.Copy(source, p.m_levels[0]);
			for(int i = 1; i < p.m_nbLevels; ++i) {
				// Each level blurs the previous level into a buffer half its size. The box size
				// stays the same at every level while the levels halve.
				Filters.Blur.Box(p.m_levels[i - 1], p.m_levels[i], xBoxSize, yBoxSize);
			}

			// Return pyramid
			return p;
		}
		
		/// <summary>
		/// Creates a pyramid, each level is built from a gaussian blur.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <param name="xFilterSize">The horizontal size of the filter</param>
		/// <param name="yFilterSize">The vertical size of the filter</param>
		/// <param name="xSigma">The standard deviation of the filter horizontal axis</param>
		/// <param name="ySigma">The standard deviation of the filter vertical axis</param>
		/// <returns>The constructed pyramid</returns>
		public static Pyramid BuildGaussian(ImageBuffer source, int nbLevels, int xFilterSize, int yFilterSize, double xSigma, double ySigma) {
			// The kernel is built once and shared by every level.
			SeparableKernel gaussian = SeparableKernel.BuildGaussian(xFilterSize, yFilterSize, xSigma, ySigma);
			return BuildGaussian(source, nbLevels, gaussian);
		}

		/// <summary>
		/// Creates a pyramid, each level is built from a gaussian blur.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <param name="xFilterSize">The horizontal size of the filter</param>
		/// <param name="yFilterSize">The vertical size of the filter</param>
		/// <returns>The constructed pyramid</returns>
		public static Pyramid BuildGaussian(ImageBuffer source, int nbLevels, int xFilterSize, int yFilterSize) {
			SeparableKernel gaussian = SeparableKernel.BuildGaussian(xFilterSize, yFilterSize);
			return BuildGaussian(source, nbLevels, gaussian);
		}


		/// <summary>
		/// Creates a pyramid, each level is built from fast box blur.
		/// </summary>
		/// <param name="source">The IntegralImage from which the pyramid is built</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <returns>The constructed pyramid</returns>
		/// <remarks>FastBox is always clamped, border mode of the integral image is ignored</remarks>
		public static Pyramid BuildBox(IntegralImage source, int nbLevels) {
			// Create the pyramid
			Pyramid p = new Pyramid(source.ImageWidth, source.ImageHeight, source.Format, nbLevels);

			// Build the levels
			for(int i = 0; i < p.m_nbLevels; ++i) {
				// Level i uses a box of 2^i, so four levels get 1, 2, 4 and 8. Every level reads
				// the same integral image rather than the previous level, so the box doubles as
				// the level halves. Sizes are the image size without the integral image's borders.
				int box = (int)Math.Pow(2, i);
				Filters.Blur.FastBox(source, p.m_levels[i], box, box);
			}

			// Return pyramid
			return p;
		}

		/// <summary>
		/// Creates a pyramid, each level is built from fast box blur.
		/// </summary>
		/// <param name="source">The IntegralImage from which the pyramid is built</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <param name="xBoxSize">The horizontal size of the box</param>
		/// <param name="yBoxSize">The vertical size of the box</param>
		/// <returns>The constructed pyramid</returns>
		/// <remarks>FastBox is always clamped, border mode of the integral image is ignored</remarks>
		public static Pyramid BuildBox(IntegralImage source, int nbLevels, int xBoxSize, int yBoxSize) {
			// Create the pyramid
			Pyramid p = new Pyramid(source.ImageWidth, source.ImageHeight, source.Format, nbLevels);

			// Build the levels
			Blur.FastBox(source, p.m_levels[0], 1, 1);
			for(int i = 1; i < p.m_nbLevels; ++i) {
				// Level 0 uses a box of 1 and level i a box of 2^(i-1) times the given size. With
				// xBoxSize 3, levels 1 to 3 get 3, 6 and 12.
				int xBox = (int)Math.Pow(2, i - 1) * xBoxSize;
				int yBox = (int)Math.Pow(2, i - 1) * yBoxSize;
				Filters.Blur.FastBox(source, p.m_levels[i], xBox, yBox);
			}

			// Return pyramid
			return p;
		}

		/// <summary>
		/// Creates a pyramid downsampled by a factor 2 at each level, and the pyramid of the differences 
		/// between each level and its box blurred version.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="diffOfBox">The pyramid of resulting of the difference between the two pyramids</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <returns>The constructed pyramid</returns>
		public static Pyramid BuildBoxAndDiff(ImageBuffer source, out Pyramid diffOfBox, int nbLevels) {
			// Create the pyramids
			Pyramid p = new Pyramid(source.Width, source.Height, source.Format, nbLevels);
			// diffOfBox gets the same level count and sizes as p, so level j of each matches.
			diffOfBox = new Pyramid(source.Width, source.Height, source.Format, nbLevels);

			// Build the levels
			Blit.Copy(source, p.m_levels[0]);
			// Each level is blurred, subtracted, then reduced. Level j of p must be final before
			// Down2x reads it to fill level j + 1.
			for(int j = 0; j < p.m_nbLevels; ++j) {
				// Build the gaussian level pyramid
				Filters.Blur.FastBox(p.m_levels[j], diffOfBox.m_levels[j], 2, 2);

				// Build the laplacian level pyramid
				diffOfBox.m_levels[j] = p.m_levels[j] - diffOfBox.m_levels[j];

				// Reduce source to next level
				if(j != p.m_nbLevels - 1) {
					// No level follows the last one, so it is not reduced.
					Filters.Scale.Down2x(p.m_levels[j], p.m_levels[j + 1], DownsamplingMethod.NearestNeighbor);
				}
			}

			// Return gaussian pyramid
			return p;
		}

		/// <summary>
		/// Creates a pyramid downsampled by a factor 2 at each level, and the pyramid of the differences 
		/// between each level and its box blurred version.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="diffOfBox">The pyramid of resulting of the difference between the two pyramids</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <param name="xBoxSize">The horizontal size of the box</param>
		/// <param name="yBoxSize">The vertical size of the box</param>
		/// <returns>The constructed pyramid</returns>
		public static Pyramid BuildBoxAndDiff(ImageBuffer source, out Pyramid diffOfBox, int nbLevels, int xBoxSize, int yBoxSize) {
			// Create the pyramids
			Pyramid p = new Pyramid(source.Width, source.Height, source.Format, nbLevels);
			diffOfBox = new Pyramid(source.Width, source.Height, source.Format, nbLevels);

			// Build the levels
			Blit.Copy(source, p.m_levels[0]);
			// These are the same steps as above, with the given box size at every level; the box
			// does not grow while the levels halve.
			for(int j = 0; j < p.m_nbLevels; ++j) {
				// Build the gaussian level pyramid
				Filters.Blur.FastBox(p.m_levels[j], diffOfBox.m_levels[j], xBoxSize, yBoxSize);

				// Build the laplacian level pyramid
				diffOfBox.m_levels[j] = p.m_levels[j] - diffOfBox.m_levels[j];

				// Reduce source to next level
				if(j != p.m_nbLevels - 1) {
					Filters.Scale.Down2x(p.m_levels[j], p.m_levels[j + 1], DownsamplingMethod.NearestNeighbor);
				}
			}

			// Return gaussian pyramid
			return p;
		}	

		/// <summary>
		/// Creates a pyramid downsampled by a factor 2 at each level, and the pyramid of the differences 
		/// between each level and its gaussian blurred version.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="diffOfGaussian">The pyramid of resulting of the difference between the two pyramids</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <returns>The constructed pyramid</returns>
		public static Pyramid BuildGaussianAndDiff(ImageBuffer source, out Pyramid diffOfGaussian, int nbLevels) {
			// Create the pyramids
			Pyramid p = new Pyramid(source.Width, source.Height, source.Format, nbLevels);
			// The diff pyramid mirrors p level by level.
			diffOfGaussian = new Pyramid(source.Width, source.Height, source.Format, nbLevels);

			// The 3x3 gaussian blur kernel
			SeparableKernel gaussian = SeparableKernel.BuildGaussian(3, 3, 0.75, 0.75); 

			// Build the levels
			Blit.Copy(source, p.m_levels[0]);
			// The 3x3 kernel with sigma 0.75 is applied to each level at its own size, and the
			// diff level becomes the level minus its blurred copy.
			for(int j = 0; j < p.m_nbLevels; ++j) {
				// Blur level to the same size
				Filters.Convolve.WithSeparableKernel(p.m_levels[j], diffOfGaussian.m_levels[j], gaussian);

				// Build the laplacian level pyramid
				diffOfGaussian.m_levels[j] = p.m_levels[j] - diffOfGaussian.m_levels[j];

				// Reduce source to next level
				if(j != p.m_nbLevels - 1)
					Filters.Scale.Down2x(p.m_levels[j], p.m_levels[j + 1], DownsamplingMethod.NearestNeighbor);
			}

			// Return gaussian pyramid
			return p;
		}

		/// <summary>
		/// Creates a pyramid downsampled by a factor 2 at each level, and the pyramid of the differences 
		/// between each level and its gaussian blurred version.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="diffOfGaussian">The pyramid of resulting of the difference between the two pyramids</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <param name="xFilterSize">The horizontal size of the filter</param>
		/// <param name="yFilterSize">The vertical size of the filter</param>
		/// <returns>The constructed pyramid</returns>
		public static Pyramid BuildGaussianAndDiff(ImageBuffer source, out Pyramid diffOfGaussian, int nbLevels, int xFilterSize, int yFilterSize) {
			// The gaussian blur kernel
			SeparableKernel gaussian = SeparableKernel.BuildGaussian(xFilterSize, yFilterSize);

			// Build Gaussian Pyramid
			return BuildGaussianAndDiff(source, out diffOfGaussian, nbLevels, gaussian);
		}

		/// <summary>
		/// Creates a pyramid downsampled by a factor 2 at each level, and the pyramid of the differences 
		/// between each level and its gaussian blurred version.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="diffOfGaussian">The pyramid of resulting of the difference between the two pyramids</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <param name="xFilterSize">The horizontal size of the filter</param>
		/// <param name="yFilterSize">The vertical size of the filter</param>
		/// <param name="xSigma">The standard deviation of the filter horizontal axis</param>
		/// <param name="ySigma">The standard deviation of the filter vertical axis</param>
		/// <returns>The constructed pyramid</returns>
		public static Pyramid BuildGaussianAndDiff(ImageBuffer source, out Pyramid diffOfGaussian, int nbLevels, int xFilterSize, int yFilterSize, double xSigma, double ySigma) {
			// The gaussian blur kernel
			SeparableKernel gaussian = SeparableKernel.BuildGaussian(xFilterSize, yFilterSize, xSigma, ySigma);

			// Build Gaussian Pyramid
			return BuildGaussianAndDiff(source, out diffOfGaussian, nbLevels, gaussian);
		}

		/// <summary>
		/// Creates a pyramid downsampled by a factor 2 at each level, and the pyramid of the differences 
		/// between each level and a fast box blur of the source.
		/// </summary>
		/// <param name="source">The IntegralImage from which the pyramid is built</param>
		/// <param name="diffOfBox">The pyramid of resulting of the difference between the two pyramids</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <returns>The constructed pyramid</returns>
		/// <remarks>FastBox is always clamped, border mode of the integral image is ignored</remarks>
		public static Pyramid BuildBoxAndDiff(IntegralImage source, out Pyramid diffOfBox, int nbLevels) {
			// Create the pyramids
			Pyramid p = new Pyramid(source.ImageWidth, source.ImageHeight, source.Format, nbLevels);
			// Both pyramids take the image size without the borders of the integral image.
			diffOfBox = new Pyramid(source.ImageWidth, source.ImageHeight, source.Format, nbLevels);

			// Base pyramid
			Blur.FastBox(source, p.m_levels[0], 1, 1);

			// Build the levels
			for(int i = 0; i < p.m_nbLevels; ++i) {
				// Build the gaussian level pyramid
				int box = (int)Math.Pow(2, i + 1);
				// Level i of diffOfBox is a box of 2^(i+1) read from the full-resolution integral
				// image: 2, 4 and 8 for levels 0 to 2. Only level 0 of p comes from the integral
				// image; its later levels are reduced by Down2x.
				Filters.Blur.FastBox(source, diffOfBox.m_levels[i], box, box);

				// Build the laplacian level pyramid
				diffOfBox.m_levels[i] = p.m_levels[i] - diffOfBox.m_levels[i];

				// Reduce source to next level
				if(i != p.m_nbLevels - 1) {
					Filters.Scale.Down2x(p.m_levels[i], p.m_levels[i + 1], DownsamplingMethod.NearestNeighbor);
				}
			}

			// Return gaussian pyramid
			return p;
		}

		/// <summary>
		/// Creates a pyramid downsampled by a factor 2 at each level, and the pyramid of the differences 
		/// between each level and a fast box blur of the source.
		/// </summary>
		/// <param name="source">The IntegralImage from which the pyramid is built</param>
		/// <param name="diffOfBox">The pyramid of resulting of the difference between the two pyramids</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <param name="xBoxSize">The horizontal size of the box</param>
		/// <param name="yBoxSize">The vertical size of the box</param>
		/// <returns>The constructed pyramid</returns>
		/// <remarks>FastBox is always clamped, border mode of the integral image is ignored</remarks>
		public static Pyramid BuildBoxAndDiff(IntegralImage source, out Pyramid diffOfBox, int nbLevels, int xBoxSize, int yBoxSize) {
			// Create the pyramids
			Pyramid p = new Pyramid(source.ImageWidth, source.ImageHeight, source.Format, nbLevels);
			diffOfBox = new Pyramid(source.ImageWidth, source.ImageHeight, source.Format, nbLevels);

			// Base pyramid
			Blur.FastBox(source, p.m_levels[0], 1, 1);

			// Build the levels
			for(int i = 0; i < p.m_nbLevels; ++i) {
				// Build the gaussian level pyramid
				int xBox = (int)Math.Pow(2, i) * xBoxSize;
				// Level 0 already uses the given size, so with xBoxSize 3 the boxes are 3, 6 and
				// 12. Each box appears one level earlier than in BuildBox(IntegralImage, nbLevels,
				// xBoxSize, yBoxSize).
				int yBox = (int)Math.Pow(2, i) * yBoxSize;
				Filters.Blur.FastBox(source, diffOfBox.m_levels[i], xBox, yBox);

				// Build the laplacian level pyramid
				diffOfBox.m_levels[i] = p.m_levels[i] - diffOfBox.m_levels[i];

				// Reduce source to next level
				if(i != p.m_nbLevels - 1) {
					Filters.Scale.Down2x(p.m_levels[i], p.m_levels[i + 1], DownsamplingMethod.NearestNeighbor);
				}
			}

			// Return gaussian pyramid
			return p;
		}
		#endregion

		#region Static helpers
		/// <summary>
		/// Computes the required number of levels for building the source image pyramid
		/// </summary>
		/// <param name="imgWidth">The source image width</param>
		/// <param name="imgHeight">The source image height</param>
		/// <param name="nbLevels">
		/// If superior to 0, the desired number of levels.
		/// If nul or inferior, the number of levels to ignore.
		/// </param>
		/// <returns>The actual number of level to build</returns>
		private static int CalcRealNbLevels(int imgWidth, int imgHeight, int nbLevels) {
			int realNbLevels;

			// Compute the maximum pyramid depth
			int maxLevels = (int)Math.Ceiling(Math.Log((double)Math.Min(imgWidth, imgHeight)) / Math.Log(2));

			// maxLevels is the base-2 logarithm of the smaller side, rounded up. For 640 x 480 it
			// is 9, and the last level is 1 pixel high: 480, 240, 120, 60, 30, 15, 7, 3, 1. With
			// that size, nbLevels 5 gives 5, 12 gives 9, 0 gives 9, -2 gives 7 and -20 gives 1.
			if(nbLevels > 0) {
				// Number of levels asked by the user
				realNbLevels = Math.Min(maxLevels, nbLevels);
			}
			else {
				// Number of levels asked by the user 
				realNbLevels = Math.Max(maxLevels + nbLevels, 1);
			}

			return realNbLevels;
		}

		/// <summary>
		/// Creates a pyramid downsampled by a factor 2 at each level, and the pyramid of the differences 
		/// between each level and its gaussian blurred version.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="diffOfGaussian">The pyramid of resulting of the difference between the two pyramids</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <param name="gaussian">The gaussian blur filter</param>
		/// <returns>The constructed pyramid</returns>
		private static Pyramid BuildGaussianAndDiff(ImageBuffer source, out Pyramid diffOfGaussian, int nbLevels, SeparableKernel gaussian) {
			// Create the pyramid
			Pyramid p = new Pyramid(source.Width, source.Height, source.Format, nbLevels);
			diffOfGaussian = new Pyramid(source.Width, source.Height, source.Format, nbLevels);

			// Build the levels
			Blit.Copy(source, p.m_levels[0]);
			// These are the same steps as the 3x3 overload, using the caller's kernel.
			for(int i = 0; i < p.m_nbLevels; ++i) {
				// Build the gaussian level pyramid
				Filters.Convolve.WithSeparableKernel(p.m_levels[i], diffOfGaussian.m_levels[i], gaussian);

				// Build the laplacian level pyramid
				diffOfGaussian.m_levels[i] = p.m_levels[i] - diffOfGaussian.m_levels[i];

				// Reduce source to next level
				if(i != p.m_nbLevels - 1)
					Filters.Scale.Down2x(p.m_levels[i], p.m_levels[i + 1], DownsamplingMethod.NearestNeighbor);
			}

			// Return pyramid
			return p;
		}

		/// <summary>
		/// Creates a pyramid, each level is built from a gaussian blur.
		/// </summary>
		/// <param name="source">The ImageBuffer from which the pyramid is built</param>
		/// <param name="nbLevels">Number of levels</param>
		/// <param name="gaussian">The gaussian blur filter</param>
		/// <returns>The constructed pyramid</returns>
		private static Pyramid BuildGaussian(ImageBuffer source, int nbLevels, SeparableKernel gaussian) {
			Pyramid p = new Pyramid(source.Width, source.Height, source.Format, nbLevels);

			Blit.Copy(source, p.m_levels[0]);
			// Unlike the Down2x builders, the convolution reads level i - 1 and writes level i,
			// which is half its size.
			for(int i = 1; i < p.m_nbLevels; ++i) {
				Filters.Convolve.WithSeparableKernel(p.m_levels[i - 1], p.m_levels[i], gaussian);
			}

			return p;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Number of levels in the pyrmamid
		/// </summary>
		public int NbLevels {
			get {
				return m_nbLevels;
			}
		}
		
		/// <summary>
		/// Access to each level in the pyramid
		/// </summary>
		/// <param name="level">The level index</param>
		/// <returns>The level buffer</returns>
		public ImageBuffer this[int level] {
			get {
				// The index is checked against m_nbLevels, not the array, so a disposed pyramid
				// fails on the array access instead.
				if(level < 0 || level >= m_nbLevels) {
					throw new SharpVisionException("Pyramid level out of bounds");
				}

				return m_levels[level];
			}
			set {
				// The buffer is stored as given, with no size or format check; the buffer it
				// replaces is left to the caller.
				if(level < 0 || level >= m_nbLevels) {
					throw new SharpVisionException("Pyramid level out of bounds");
				}

				m_levels[level] = value;
			}
		}

		/// <summary>
		/// Width of the zero level of the pyramid
		/// </summary>
		public int Width {
			get {
				// Width, Height and Format read level 0, so they fail once the pyramid is
				// disposed.
				return m_levels[0].Width;
			}
		}

		/// <summary>
		/// Height of the zero level of the pyramid
		/// </summary>
		public int Height {
			get {
				return m_levels[0].Height;
			}
		}

		/// <summary>
		/// Format of the pyramid
		/// </summary>
		public BufferFormat Format {
			get {
				return m_levels[0].Format;
			}
		}
		#endregion

		#region Save
		/// <summary>
		/// Saves each level of the pyramid to a file, inserting the level index before the extension of the file name.
		/// </summary>
		/// <param name="fileName">The name of the file in which the levels will be written. The name must contain the extension</param>
		public void Save(String fileName) {
			// The level index goes before the last '.': out.png becomes out00.png, out01.png and
			// so on. A name without '.' makes Substring throw, since index is then -1.
			int index = fileName.LastIndexOf('.');

			for(int i = 0; i < m_nbLevels; i++) {
				String name = fileName.Substring(0, index) + i.ToString("00") + fileName.Substring(index);
				m_levels[i].Save(name);
			}
		}
		#endregion

		#region Global operator helpers
		/// <summary>
		/// Allows rapid customization of pyramids processings without having to write the iteration loop each time.
		/// </summary>
		/// <param name="processing">An Action or a lambda around a function taking one integer parameter describing the level index</param>
		public void ForEachLevel(Action<int> processing) {
			ForEachLevel(processing, false);
		}

		/// <summary>
		/// Allows rapid customization of pyramids processings without having to write the iteration loop each time.
		/// </summary>
		/// <param name="processing">An Action or a lambda around a function taking one integer parameter describing the level index</param>
		/// <param name="parallelize">When true, activates parelllelization using all available cores</param>
		/// <remarks>
		/// Should be used carrefully, since the processing delegate has no idea of how the iterator works.
		/// In fact all progressive algorithms can be tricky to parallelize and may not work when threads are too solicited. 
		/// </remarks>
		public void ForEachLevel(Action<int> processing, bool parallelize) {
			// In parallel mode, levels run at the same time and in no fixed order, so processing
			// must not depend on another level's result.
			if(parallelize) {
				Parallel.For(0, m_nbLevels, (i) => {
					processing(i);
				});
			}
			else {
				for(int i = 0; i < m_nbLevels; i++) {
					processing(i);
				}
			}
		}
		#endregion
		
		#region Pyramid flatten operators
		/// <summary>
		/// Constructs the across scale difference of this pyramid and another one.
		/// </summary>
		/// <param name="dest">The destination Pyramid, this later must have one level less than this pyramid</param>
		/// <param name="upsamplingMethod">The method used to upsample this pyramid</param>
		public void AcrossScaleDiff(Pyramid dest, UpsamplingMethod upsamplingMethod) {
			// The chosen method only changes how level i + 1 is read at the size of level i.
			switch(upsamplingMethod) {
				case UpsamplingMethod.NearestNeighbor:
					AcrossScaleDiffNN(dest);
					break;
				case UpsamplingMethod.Bilinear:
					AcrossScaleDiffBilinear(dest);
					break;
				case UpsamplingMethod.Bicubic:
					AcrossScaleDiffBicubic(dest);
					break;
				default:
					throw new SharpVisionException("Unsupported UpsamplingMethod.");
			}
		}
		#endregion

		#region Pyramid flatten helpers
		/// <summary>
		/// Summates all scales into the destination level. The destination should be at least as large as the 
		/// biggest level of the pyramid and should be the same format. All images are upsampled to the size of dest. 
		/// </summary>
		/// <param name="dest">The destination level</param>
		/// <param name="upsamplingMethod">The method used to upsample levels of the pyramid</param>
		/// <param name="downsamplingMethod">The method used to downsample big levels of the pyramid</param>
		public void SumAllScales(ImageBuffer dest, UpsamplingMethod upsamplingMethod, DownsamplingMethod downsamplingMethod) {
			// end is inclusive, so every level is summed.
			SumScales(dest, 0, this.NbLevels - 1, upsamplingMethod, downsamplingMethod);
		}

		/// <summary>
		/// Summates scales from a start level to an end level into the destination level. The destination should be at least as large as the 
		/// biggest level of the pyramid and should be the same format. All images are upsampled to the size of dest. 
		/// </summary>
		/// <param name="dest">The destination level</param>
		/// <param name="start">The starting level</param>
		/// <param name="end">The ending level</param>
		/// <param name="upsamplingMethod">The method used to upsample levels of the pyramid</param>
		/// <param name="downsamplingMethod">The method used to downsample big levels of the pyramid</param>
		public void SumScales(ImageBuffer dest, int start, int end, UpsamplingMethod upsamplingMethod, DownsamplingMethod downsamplingMethod) {
			// Safety
			if(dest.Format != this.Format) {
				throw new SharpVisionException("Dest must have the same BufferFormat as the first level of the pyramid");
			}

			// Compute flatten the image
			dest.Clear();
			// dest was cleared first, so it ends with the sum of levels start to end, both
			// inclusive. Only the format was checked; the size of dest sets the scale of every
			// level.
			for(int i = start; i <= end; i++) {
				int outWidth = dest.Width;
				int outHeight = dest.Height;
				// A scale above 1 on either axis means the level is larger than dest along it.
				double scaleX = (double)this[i].Width / (double)dest.Width;
				double scaleY = (double)this[i].Height / (double)dest.Height;

				ImageBuffer source;

				// If the source is bigger than the destination, resample before the actual summation
				if(scaleX > 1.0 || scaleY > 1.0) {
					// The level is first resized to exactly the size of dest, which is why both
					// scales are then set to 1 and the plain addition is used.
					source = new ImageBuffer(outWidth, outHeight, dest.Format);
					Filters.Scale.FastResize(this[i], source, downsamplingMethod, UpsamplingMethod.NearestNeighbor);
					scaleX = 1.0;
					scaleY = 1.0;
				}
				else {
					// The level itself is used, not a copy; it is only read.
					source = this[i];
				}

				// Compute the sum
				if(scaleX == 1.0 && scaleY == 1.0) {
					Blit.Add(source, dest);
				}
				else {
					switch(upsamplingMethod) {
						case UpsamplingMethod.NearestNeighbor:
							SumNN(dest, source);
							break;
						case UpsamplingMethod.Bilinear:
							SumBilinear(dest, source);
							break;
						case UpsamplingMethod.Bicubic:
							SumBicubic(dest, source);
							break;
						default:
							throw new SharpVisionException("Unsupported UpsamplingMethod.");
					}
				}
			}
		}

		/// <summary>
		/// Sums a source image to the dest image, upsampled using the nearest neighbor method.
		/// </summary>
		/// <param name="dest">The destination ImageBuffer</param>
		/// <param name="source">The source ImageBuffer</param>
		private void SumNN(ImageBuffer dest, ImageBuffer source) {
			int outWidth = dest.Width;
			int outHeight = dest.Height;
			// sw and sh map a dest pixel to source coordinates. With a source 160 wide and dest
			// 640, sw is 0.25 and dest column 5 reads source x 1.25. Samples are aligned on the
			// top-left corner, not on pixel centres.
			double sw = (double)source.Width / (double)outWidth;
			double sh = (double)source.Height / (double)outHeight;

			// The switch follows the pyramid's format, which SumScales has checked against dest.
			switch(m_levels[0].Format) {
				case BufferFormat.FormatGrayScale:
					// Each line writes only its own row of dest, so the order of lines does not
					// matter.
					dest.ForEachLine((y) => {
						double sy = y * sh;
						for(int x = 0; x < outWidth; x++) {
							double sx = x * sw;
							dest[x, y] = dest[x, y] + source.GetPixelNN(sx, sy);
						}
					});
					break;
				case BufferFormat.FormatColor:
					dest.ForEachLine((y) => {
						double sy = y * sh;
						for(int x = 0; x < outWidth; x++) {
							double sx = x * sw;
							dest[x, y, Channel.C0] = dest[x, y, Channel.C0] + source.GetPixelNN(sx, sy, Channel.C0);
							dest[x, y, Channel.C1] = dest[x, y, Channel.C1] + source.GetPixelNN(sx, sy, Channel.C1);
							dest[x, y, Channel.C2] = dest[x, y, Channel.C2] + source.GetPixelNN(sx, sy, Channel.C2);
						}
					});
					break;
				default:
					throw new SharpVisionException("Unsupported ImageBuffer format.");
			}
		}

		/// <summary>
		/// Sums a source image to the dest image, upsampled using the billinear method.
		/// </summary>
		/// <param name="dest">The destination ImageBuffer</param>
		/// <param name="source">The source ImageBuffer</param>
		private void SumBilinear(ImageBuffer dest, ImageBuffer source) {
			int outWidth = dest.Width;
			int outHeight = dest.Height;
			// This is the same mapping as SumNN: dest (x, y) reads source (sw * x, sh * y).
			double sw = (double)source.Width / (double)outWidth;
			double sh = (double)source.Height / (double)outHeight;

			switch(m_levels[0].Format) {
				case BufferFormat.FormatGrayScale:
					dest.ForEachLine((y) => {
						for(int x = 0; x < outWidth; x++) {
							dest[x, y] = dest[x, y] + source.GetPixelBilinear(sw * x, sh * y);
						}
					});
					break;
				case BufferFormat.FormatColor:
					dest.ForEachLine((y) => {
						for(int x = 0; x < outWidth; x++) {
							dest[x, y, Channel.C0] = dest[x, y, Channel.C0] + source.GetPixelBilinear(sw * x, sh * y, Channel.C0);
							dest[x, y, Channel.C1] = dest[x, y, Channel.C1] + source.GetPixelBilinear(sw * x, sh * y, Channel.C1);
							dest[x, y, Channel.C2] = dest[x, y, Channel.C2] + source.GetPixelBilinear(sw * x, sh * y, Channel.C2);
						}
					});
					break;
				default:
					throw new SharpVisionException("Unsupported ImageBuffer format.");
			}
		}

		/// <summary>
		/// Sums a source image to the dest image, upsampled using the bicubic method.
		/// </summary>
		/// <param name="dest">The destination ImageBuffer</param>
		/// <param name="source">The source ImageBuffer</param>
		private void SumBicubic(ImageBuffer dest, ImageBuffer source) {
			int outWidth = dest.Width;
			int outHeight = dest.Height;
			// This is the same mapping as SumNN: dest (x, y) reads source (sw * x, sh * y).
			double sw = (double)source.Width / (double)outWidth;
			double sh = (double)source.Height / (double)outHeight;

			switch(m_levels[0].Format) {
				case BufferFormat.FormatGrayScale:
					dest.ForEachLine((y) => {
						for(int x = 0; x < outWidth; x++) {
							dest[x, y] = dest[x, y] + source.GetPixelBicubic(sw * x, sh * y);
						}
					});
					break;
				case BufferFormat.FormatColor:
					dest.ForEachLine((y) => {
						for(int x = 0; x < outWidth; x++) {
							dest[x, y, Channel.C0] = dest[x, y, Channel.C0] + source.GetPixelBicubic(sw * x, sh * y, Channel.C0);
							dest[x, y, Channel.C1] = dest[x, y, Channel.C1] + source.GetPixelBicubic(sw * x, sh * y, Channel.C1);
							dest[x, y, Channel.C2] = dest[x, y, Channel.C2] + source.GetPixelBicubic(sw * x, sh * y, Channel.C2);
						}
					});
					break;
				default:
					throw new SharpVisionException("Unsupported ImageBuffer format.");
			}
		}

		/// <summary>
		/// Constructs the across scale difference of this pyramid and another one.
		/// </summary>
		/// <param name="dest">The destination Pyramid, this later must have one level less than this pyramid</param>
		private void AcrossScaleDiffNN(Pyramid dest) {
			// Safety
			if(dest.m_nbLevels != this.m_nbLevels - 1) {
				// dest holds one difference per pair of neighbouring levels, hence one level
				// fewer.
				throw new SharpVisionException("Dest must have one level less than the source pyramid");
			}
			// Only level 0 of dest is checked for size and format; its other levels must match the
			// levels of this pyramid.
			if(dest.Width != this.Width || dest.Height != this.Height || dest.Format != this.Format) {
				throw new SharpVisionException("Fist level of dest must have the same size and BufferFormat than the first level of the pyramid");
			}

			// Compute operator for each level of the source pyramid
			for(int i = 0; i < this.m_nbLevels - 1; i++) {
				// This is twice the size of level i + 1, which is one less than level i when that
				// side is odd. A width of 101 halves to 50, so only 100 columns are written and
				// the last column of dest level i keeps its value.
				int outWidth = 2 * this.m_levels[i + 1].Width;
				int outHeight = 2 * this.m_levels[i + 1].Height;

				switch(this.m_levels[i].Format) {
					case BufferFormat.FormatGrayScale:
						// Each row call writes only row y of dest[i], so rows share no output.
						dest[i].ParallelFor(0, outHeight, (y) => {
							for(int x = 0; x < outWidth; x++) {
								// Integer division maps both pixels 2k and 2k + 1 to pixel k of
								// the smaller level.
								dest[i][x, y] = this[i][x, y] - this[i + 1][x / 2, y / 2];
							}
						});
						break;
					case BufferFormat.FormatColor:
						dest[i].ParallelFor(0, outHeight, (y) => {
							for(int x = 0; x < outWidth; x++) {
								dest[i][x, y, Channel.C0] = this[i][x, y, Channel.C0] - this[i + 1][x / 2, y / 2, Channel.C0];
								dest[i][x, y, Channel.C1] = this[i][x, y, Channel.C1] - this[i + 1][x / 2, y / 2, Channel.C1];
								dest[i][x, y, Channel.C2] = this[i][x, y, Channel.C2] - this[i + 1][x / 2, y / 2, Channel.C2];
							}
						});
						break;
					default:
						throw new SharpVisionException("Unsupported ImageBuffer format.");
				}
			}
		}

		/// <summary>
		/// Constructs the across scale difference of this pyramid and another one, 
		/// subtracting billinear interpolated values of level+1 to level.
		/// </summary>
		/// <param name="dest">The destination Pyramid, this later must have one level less than this pyramid</param>
		private void AcrossScaleDiffBilinear(Pyramid dest) {
			// Safety
			if(dest.m_nbLevels != this.m_nbLevels - 1) {
				throw new SharpVisionException("Dest must have one level less than the source pyramid");
			}
			if(dest.Width != this.Width || dest.Height != this.Height || dest.Format != this.Format) {
				throw new SharpVisionException("Fist level of dest must have the same size and BufferFormat than the first level of the pyramid");
			}

			// Compute operator for each level of the source pyramid
			for(int i = 0; i < this.m_nbLevels - 1; i++) {
				int outWidth = 2 * this.m_levels[i + 1].Width;
				int outHeight = 2 * this.m_levels[i + 1].Height;

				switch(this.m_levels[i].Format) {
					case BufferFormat.FormatGrayScale:
						dest[i].ParallelFor(0, outHeight, (y) => {
							for(int x = 0; x < outWidth; x++) {
								// Level i + 1 is sampled at half the coordinates, so x 3 reads
								// 1.5, between columns 1 and 2.
								dest[i][x, y] = this[i][x, y] - this[i + 1].GetPixelBilinear(0.5 * x, 0.5 * y);
							}
						});
						break;
					case BufferFormat.FormatColor:
						dest[i].ParallelFor(0, outHeight, (y) => {
							for(int x = 0; x < outWidth; x++) {
								dest[i][x, y, Channel.C0] = this[i][x, y, Channel.C0] - this[i + 1].GetPixelBilinear(0.5 * x, 0.5 * y, Channel.C0);
								dest[i][x, y, Channel.C1] = this[i][x, y, Channel.C1] - this[i + 1].GetPixelBilinear(0.5 * x, 0.5 * y, Channel.C1);
								dest[i][x, y, Channel.C2] = this[i][x, y, Channel.C2] - this[i + 1].GetPixelBilinear(0.5 * x, 0.5 * y, Channel.C2);
							}
						});
						break;
					default:
						throw new SharpVisionException("Unsupported ImageBuffer format.");
				}
			}
		}

		/// <summary>
		/// Constructs the across scale difference of this pyramid and another one, 
		/// subtracting bicubic interpolated values of level+1 to level.
		/// </summary>
		/// <param name="dest">The destination Pyramid, this later must have one level less than this pyramid</param>
		private void AcrossScaleDiffBicubic(Pyramid dest) {
			// Safety
			if(dest.m_nbLevels != this.m_nbLevels - 1) {
				throw new SharpVisionException("Dest must have one level less than the source pyramid");
			}
			if(dest.Width != this.Width || dest.Height != this.Height || dest.Format != this.Format) {
				throw new SharpVisionException("Fist level of dest must have the same size and BufferFormat than the first level of the pyramid");
			}

			// Compute operator for each level of the source pyramid
			for(int i = 0; i < this.m_nbLevels - 1; i++) {
				int outWidth = 2 * this.m_levels[i + 1].Width;
				int outHeight = 2 * this.m_levels[i + 1].Height;

				switch(this.m_levels[i].Format) {
					case BufferFormat.FormatGrayScale:
						dest[i].ParallelFor(0, outHeight, (y) => {
							for(int x = 0; x < outWidth; x++) {
								// Level i + 1 is sampled at half the coordinates, as in the
								// bilinear version.
								dest[i][x, y] = this[i][x, y] - this[i + 1].GetPixelBicubic(0.5 * x, 0.5 * y);
							}
						});
						break;
					case BufferFormat.FormatColor:
						dest[i].ParallelFor(0, outHeight, (y) => {
							for(int x = 0; x < outWidth; x++) {
								dest[i][x, y, Channel.C0] = this[i][x, y, Channel.C0] - this[i + 1].GetPixelBicubic(0.5 * x, 0.5 * y, Channel.C0);
								dest[i][x, y, Channel.C1] = this[i][x, y, Channel.C1] - this[i + 1].GetPixelBicubic(0.5 * x, 0.5 * y, Channel.C1);
								dest[i][x, y, Channel.C2] = this[i][x, y, Channel.C2] - this[i + 1].GetPixelBicubic(0.5 * x, 0.5 * y, Channel.C2);
							}
						});
						break;
					default:
						throw new SharpVisionException("Unsupported ImageBuffer format.");
				}
			}
		}
		#endregion

		#region FastBox helpers
		/// <summary>
		/// Creates an IntegralImage compatible with the FastBox pyramid builder
		/// </summary>
		/// <param name="source">The source ImageBuffeer</param>
		/// <param name="nbLevels">The number of levels of the destination pyramid</param>
		/// <param name="filterSize">The size of the box filter</param>
		/// <returns>The IntegralImage compatible with the source pyramid</returns>
		public static IntegralImage CreateCompatibleIntegralImage(ImageBuffer source, int nbLevels, int filterSize) {
			// This uses the same filter size on both axes and the default border mode.
			return CreateCompatibleIntegralImage(source, nbLevels, filterSize, filterSize, DefaultConfig.BorderMode);
		}

		/// <summary>
		/// Creates an IntegralImage compatible with the FastBox pyramid builder
		/// </summary>
		/// <param name="source">The source ImageBuffeer</param>
		/// <param name="nbLevels">The number of levels of the destination pyramid</param>
		/// <param name="xFilterSize">The horizontal size of the filter</param>
		/// <param name="yFilterSize">The vertical size of the filter</param>
		/// <returns>The IntegralImage compatible with the source pyramid</returns>
		public static IntegralImage CreateCompatibleIntegralImage(ImageBuffer source, int nbLevels, int xFilterSize, int yFilterSize) {
			return CreateCompatibleIntegralImage(source, nbLevels, xFilterSize, yFilterSize, DefaultConfig.BorderMode);
		}

		/// <summary>
		/// Creates an IntegralImage compatible with the FastBox pyramid builder
		/// </summary>
		/// <param name="source">The source ImageBuffeer</param>
		/// <param name="nbLevels">The number of levels of the destination pyramid</param>
		/// <param name="xFilterSize">The horizontal size of the filter</param>
		/// <param name="yFilterSize">The vertical size of the filter</param>
		/// <param name="borderMode">The border mode of the integral image</param>
		/// <returns>The IntegralImage compatible with the source pyramid</returns>
		public static IntegralImage CreateCompatibleIntegralImage(ImageBuffer source, int nbLevels, int xFilterSize, int yFilterSize,
			BorderMode borderMode) {

			// Levels are counted as the pyramid constructor will count them, so the border fits
			// the deepest level actually built.
			int actualNbLevels = CalcRealNbLevels(source.Width, source.Height, nbLevels);
			// The border is half the widest box, ceil(size * 2^(levels - 1) / 2), so filter 3 with
			// 4 levels gives 3 * 8 / 2 = 12. With GetRectSum's centring, a box of width 24 around
			// an edge pixel then stays inside the bordered buffer.
			int xBoxMax = (int)Math.Ceiling(xFilterSize * Math.Pow(2, actualNbLevels - 1) / 2.0);
			int yBoxMax = (int)Math.Ceiling(yFilterSize * Math.Pow(2, actualNbLevels - 1) / 2.0);

			return new IntegralImage(source, xBoxMax, yBoxMax, borderMode);
		}


		/// <summary>
		/// Creates an IntegralImageR compatible with the FastBox pyramid builder
		/// </summary>
		/// <param name="source">The source ImageBuffeer</param>
		/// <param name="nbLevels">The number of levels of the destination pyramid</param>
		/// <param name="filterSize">The size of the box filter</param>
		/// <returns>The IntegralImageR compatible with the source pyramid</returns>
		public static IntegralImageR CreateCompatibleIntegralImageR(ImageBuffer source, int nbLevels, int filterSize) {
			return CreateCompatibleIntegralImageR(source, nbLevels, filterSize, filterSize, DefaultConfig.BorderMode);
		}

		/// <summary>
		/// Creates an IntegralImageR compatible with the FastBox pyramid builder
		/// </summary>
		/// <param name="source">The source ImageBuffeer</param>
		/// <param name="nbLevels">The number of levels of the destination pyramid</param>
		/// <param name="xFilterSize">The horizontal size of the filter</param>
		/// <param name="yFilterSize">The vertical size of the filter</param>
		/// <returns>The IntegralImageR compatible with the source pyramid</returns>
		public static IntegralImageR CreateCompatibleIntegralImageR(ImageBuffer source, int nbLevels, int xFilterSize, int yFilterSize) {
			return CreateCompatibleIntegralImageR(source, nbLevels, xFilterSize, yFilterSize, DefaultConfig.BorderMode);
		}

		/// <summary>
		/// Creates an IntegralImageR compatible with the FastBox pyramid builder
		/// </summary>
		/// <param name="source">The source ImageBuffeer</param>
		/// <param name="nbLevels">The number of levels of the destination pyramid</param>
		/// <param name="xFilterSize">The horizontal size of the filter</param>
		/// <param name="yFilterSize">The vertical size of the filter</param>
		/// <param name="borderMode">The border mode of the integral image</param>
		/// <returns>The IntegralImageR compatible with the source pyramid</returns>
		public static IntegralImageR CreateCompatibleIntegralImageR(ImageBuffer source, int nbLevels, int xFilterSize, int yFilterSize,
			BorderMode borderMode) {

			int actualNbLevels = CalcRealNbLevels(source.Width, source.Height, nbLevels);
			// The rotated integral image gets the full box size as border, not half, so filter 3
			// with 4 levels gives 24.
			int xBoxMax = (int)Math.Ceiling(xFilterSize * Math.Pow(2, actualNbLevels - 1));
			int yBoxMax = (int)Math.Ceiling(yFilterSize * Math.Pow(2, actualNbLevels - 1));

			return new IntegralImageR(source, xBoxMax, yBoxMax, borderMode);
		}
		#endregion
	}
}
