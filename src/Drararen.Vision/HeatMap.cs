using System;
using System.Drawing;
using SharpVision;
using SharpVision.Drawing;
using SharpVision.Filters;

namespace Drararen.Vision

{
	/// <summary>
	/// This class generates heat maps by gaussian average centered on fixation points
	/// </summary>
	/// <remarks>
	/// <para>
	/// The heat map is a 1 channel image that gives a value in [0..1] which 
	/// corresponds to the probability that a fixation happened at this point of the image
	/// </para>
	/// </remarks>
	[Serializable()]
	public class HeatMap
	{
		/// <summary>
		/// Constructor of the heat map
		/// </summary>
		/// <param name='source'>
		/// An image sample of the input data to retieve the good size
		/// </param>
		public HeatMap(ImageBuffer source, double foveaSize)
		{
			m_source = source;

			m_fixations = new ImageBuffer(source.Width, source.Height, BufferFormat.FormatGrayScale);
			
			m_foveaSize = foveaSize;
			UpdateFoveaSize();
		}

		/// <summary>
		/// Sets the size of the fovea.
		/// </summary>
		/// <value>
		/// The size.
		/// </value>
		public double FoveaSize { get { return m_foveaSize; } set { {m_foveaSize = value; UpdateFoveaSize();} } }


		private void UpdateFoveaSize()
		{
			// The Gaussian side is twice the fovea size times the larger image dimension, rounded
			// up. For example, 640x480 with foveaSize 0.05 gives 64. m_fixations must already
			// exist here, which is why the constructor creates it first.
			int size = (int)Math.Ceiling(Math.Max(m_fixations.Width, m_fixations.Height) * m_foveaSize * 2);
			// The buffer is kept when the size is unchanged, but the kernel is always rewritten
			// into it.
			if (m_gaussian == null || m_gaussian.Width != size || m_gaussian.Height != size)
				m_gaussian = new  ImageBuffer(size, size, BufferFormat.FormatGrayScale);
			
			// Sigma is 0.3 of the half side in both directions. For example, size 64 gives 9.6.
			SeparableKernel kernel = SeparableKernel.BuildGaussian(size, size, 0.3*size/2, 0.3*size/2);
			kernel.CopyToImageBuffer(m_gaussian);
		}

		public void AddFixation(Point fixation)
		{
			AddFixation(fixation, 0.0);
		}

		/// <summary>
		/// Adds the fixation to the heat map
		/// </summary>
		/// <param name='fixation'>
		/// Fixation point
		/// </param>
		public void AddFixation(Point fixation, double forgettingFactor)
		{
			// Decay scales the existing map before the new Gaussian is added, so the newest
			// fixation is never attenuated. A factor of 0 (the one-argument overload) skips the
			// pass.
			if (forgettingFactor > 0)
				m_fixations.ForEachPixel(i => m_fixations[i] = m_fixations[i] * (1 -  forgettingFactor));
				
			m_lastFixation = fixation;
			// offset the fixation to draw the Gaussian centered on the fixation
			fixation.X -= m_gaussian.Width / 2;
			fixation.Y -= m_gaussian.Height / 2;

			// Add the Gaussian to the fixation map
			Blit.Add(m_gaussian, m_fixations, fixation);	
		}
		
		/// <summary>
		/// Gets the map.
		/// </summary>
		/// <returns>
		/// The map.
		/// </returns>
		public ImageBuffer GetMap()
		{
			// This is the live buffer, so later fixations change what callers hold.
			return m_fixations;
		}

		#region Private fields

		ImageBuffer m_fixations, m_gaussian;
		ImageBuffer m_source;
		double m_foveaSize;
		Point m_lastFixation;
		#endregion
	}
}
