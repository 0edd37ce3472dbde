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

        public int StartTime()
        {
            int j = 0;
            int indexLastPeak = 0;
            int index = 0;
            double mean = 0.0;
            double[] entropVal = m_statsSet.GetMeanValues(MapTypes.Interest_Predator);            
            
            if (entropVal.Length == 0)
                return 0;

            do
            {
                indexLastPeak = index;

                mean = 0;
                for (int i = indexLastPeak; i < entropVal.Length; i++)
                    mean += entropVal[i];
                mean /= (entropVal.Length - indexLastPeak);

                index = 0;
                if (entropVal[0] > mean)
                {
                    do
                    {
                        ++index;
                    }while(index < entropVal.Length && entropVal[index] >= mean);

                }

                do
                {
                    ++index;
                } while (index < entropVal.Length && entropVal[index] <= mean);

                j++;
            } while (indexLastPeak != index && index < entropVal.Length && j < 1000);

            return indexLastPeak;
        }
    }
}
