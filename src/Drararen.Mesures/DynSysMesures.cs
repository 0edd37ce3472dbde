/*
 * Finds a start frame in a series of per-frame statistics by repeatedly comparing the mean values
 * of the Interest_Predator map with their own average.
 */
using Drararen.Vision;

namespace Drararen.Mesures
{
    public class DynSysMesures
    {
        private DynSysStatsSet m_statsSet;

        public DynSysMesures(DynSysStatsSet statsSet)
        {
            m_statsSet = statsSet;
        }

        /// <summary>
        /// Each pass averages the values from the previous start index to the end. It then scans
        /// from frame 0, skipping a leading run at or above that mean and then values at or below
        /// it, and takes the index where the scan stops as the new start. It stops when the start
        /// no longer moves, the scan runs off the end, or after 1000 passes. For [5,1,1,6,2,8], the
        /// mean 3.83 gives index 3. The mean of 6,2,8 is 5.33, which again gives 3, so 3 is
        /// returned.
        /// </summary>
        public int StartTime()
        {
            int j = 0;
            int indexLastPeak = 0;
            int index = 0;
            double mean = 0.0;
            double[] meanValues = m_statsSet.GetMeanValues(MapTypes.Interest_Predator);            
            
            if (meanValues.Length == 0)
                return 0;

            do
            {
                indexLastPeak = index;

                mean = 0;
                for (int i = indexLastPeak; i < meanValues.Length; i++)
                    mean += meanValues[i];
                mean /= (meanValues.Length - indexLastPeak);

                index = 0;
                if (meanValues[0] > mean)
                {
                    do
                    {
                        ++index;
                    }while(index < meanValues.Length && meanValues[index] >= mean);

                }

                do
                {
                    ++index;
                } while (index < meanValues.Length && meanValues[index] <= mean);

                j++;
            } while (indexLastPeak != index && index < meanValues.Length && j < 1000);

            return indexLastPeak;
        }
    }
}
