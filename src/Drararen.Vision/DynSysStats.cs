/*
 * Holds per-map minimum, maximum, mean and entropy arrays indexed by MapTypes, either computed
 * from a set of maps or supplied ready-made, and returns them by statistic kind.
 */
using System;
using SharpVision;
using SharpVision.Computation;
using Drararen.Utils;
namespace Drararen.Vision
{
	public class DynSysStats
	{
		public enum StatType {Min, Max, Mean, Entropy}

		public DynSysStats(ImageBuffer[] maps)
		{
			m_mapsMin = new double[EnumHelper.GetEnumLength<MapTypes>()];
			m_mapsMax = new double[EnumHelper.GetEnumLength<MapTypes>()];
			m_mapsMean = new double[EnumHelper.GetEnumLength<MapTypes>()];
			m_mapsEntropy = new double[EnumHelper.GetEnumLength<MapTypes>()];

			// The maps array needs at least one entry per MapTypes value; entropy is measured over
			// each map's own minimum-to-maximum range.
			for(int i = 0; i < EnumHelper.GetEnumLength<MapTypes>(); i++) {
				m_mapsMin[i] = Statistics.Min(maps[i]);
				m_mapsMax[i] = Statistics.Max(maps[i]);
				m_mapsMean[i] = Statistics.Mean(maps[i]);
				m_mapsEntropy[i] = Statistics.Entropy(maps[i], m_mapsMin[i], m_mapsMax[i]);
			}
		}

		public DynSysStats(double[] mapsMin, double[] mapsMax, double[] mapsMean, double[] mapsEntropy)
		{
			// The arrays are stored by reference, and GetStats returns these same arrays, so later
			// changes made by either side are visible to the other.
			m_mapsMin = mapsMin;
			m_mapsMax = mapsMax;
			m_mapsMean = mapsMean;
			m_mapsEntropy = mapsEntropy;
		}

		public double[] GetStats(StatType type) {
			switch(type) {
				case StatType.Min: return m_mapsMin;
				case StatType.Max: return m_mapsMax;
				case StatType.Mean:  return m_mapsMean;				
				case StatType.Entropy:  return m_mapsEntropy;
				default: throw new Exception("Unknown map type");
			}
		}

		private double[] m_mapsMin;
		private double[] m_mapsMax;
		private double[] m_mapsMean;
		private double[] m_mapsEntropy;
	}
}
