using SharpVision;
using SharpVision.Computation;

namespace Drararen.Vision
{
	public class MapInfo
	{
		public MapInfo(ImageBuffer map)
		{
			m_map = map;
			UpdateValues();
		}

		/// <summary>
		/// Gets or sets the map.
		/// </summary>
		/// <value>
		/// The map.
		/// </value>
		public ImageBuffer Map { get { return m_map; } set { m_map = value; UpdateValues(); } }
		
		/// <summary>
		/// Gets or sets the entropy.
		/// </summary>
		/// <value>
		/// The entropy.
		/// </value>
		public double Entropy { get { return m_entropy; } set { m_entropy = value;} }
		
		/// <summary>
		/// Gets or sets the max intensity.
		/// </summary>
		/// <value>
		/// The max intensity.
		/// </value>
		public double MaxIntensity { get { return m_maxIntensity; } set { m_maxIntensity = value;} }

		#region Private methods
		/// <summary>
		/// Runs on construction and on every Map assignment, overwriting any Entropy or
		/// MaxIntensity set directly.
		/// </summary>
		private void UpdateValues() {
			m_maxIntensity = Statistics.Max(m_map);
			// Entropy is taken over the range from 0 to the maximum intensity, so the maximum must
			// be computed first.
			m_entropy = Statistics.Entropy(m_map, 0, m_maxIntensity); 
		}
		#endregion Private methods

		#region Private fields
		private ImageBuffer m_map;
		private double m_entropy;
		private double m_maxIntensity;
		#endregion Private fields
	}
}
