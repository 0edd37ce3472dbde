/*
 * Loads per-frame statistics for every map type from a semicolon-separated text file, or wraps a
 * list the caller already has. Each line becomes one DynSysStats holding min, max, mean and
 * entropy arrays with one slot per MapTypes value. The Get*Values methods then slice across the
 * frames, giving one statistic of one map type as an array in file order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drararen.Vision;

namespace Drararen.Mesures
{
    public class DynSysStatsSet
    {
        private string m_commandLine;   

        private List<DynSysStats> m_stats;
        public DynSysStatsSet(string dataFile)
        {
            m_stats = new List<DynSysStats>();

            using (StreamReader sr = new StreamReader(dataFile))
            {
                string line;

                if ((line = sr.ReadLine()).StartsWith("Command line: "))
                {
                    m_commandLine = line.Substring("Command line: ".Length); 
                }

                // After the command-line header, four more header lines are skipped unread, so
                // data starts on the sixth line.
                sr.ReadLine();
                sr.ReadLine();
                sr.ReadLine();
                sr.ReadLine();

                // The expected columns depend on how many values MapTypes has, so adding a map
                // type changes the file format this accepts.
                int entries = Enum.GetValues(typeof(MapTypes)).Length;

                while (!sr.EndOfStream)
                {
                    double[] min = new double[entries];                        
                    double[] max = new double[entries];
                    double[] avg = new double[entries];
                    double[] entrop = new double[entries];                    

                    string[] data = sr.ReadLine().Split(';');
                    
                    // Each line holds three leading fields, which are ignored, then four blocks of
                    // `entries` values in the order min, max, mean, entropy. With two map types, a
                    // line must have 11 fields: 3–4 min, 5–6 max, 7–8 mean and 9–10 entropy. Any
                    // other count throws, and nothing is returned for the file.
                    if(data.Length != 3 + 4*entries)
                    {
                        throw(new Exception("Error reading DynSysStats : wrong number of data."));
                    }

                    for (int i = 0; i < entries; i++)
                    {
                        min[i] = Convert.ToDouble(data[3 + i]);                        
                        max[i] = Convert.ToDouble(data[3 + entries + i]);
                        avg[i] = Convert.ToDouble(data[3 + 2*entries + i]);
                        entrop[i] = Convert.ToDouble(data[3 + 3*entries + i]);                        
                    }

                    m_stats.Add(new DynSysStats(min, max, avg, entrop));
                }
            }
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, and sets CommandLine to "none".
        /// </summary>
        public DynSysStatsSet(List<DynSysStats> stats)
        {
            m_commandLine = "none";   
            m_stats = stats;
        }

        public IEnumerable<DynSysStats> Stats
        {
            get
            {
                foreach (DynSysStats stat in m_stats)
                {
                    yield return stat;
                }
            }
        }

        public DynSysStats this[int i]
        {
            get { return m_stats[i]; }
        }        

        public int Length
        {
            get { return m_stats.Count; }
        }

        public string CommandLine
        {
            get { return m_commandLine; }
        }

        /// <summary>
        /// Indexes the array that GetStats returns by the integer value of mapType, so it relies on
        /// enum values matching array positions. The result holds one value per loaded frame.
        /// </summary>
        public double[] GetMinValues(MapTypes mapType)
        {
            return (from stat in m_stats
                    select stat.GetStats(DynSysStats.StatType.Min)[(int)mapType]).ToArray();            
        }

        public double[] GetMaxValues(MapTypes mapType)
        {
            return (from stat in m_stats
                    select stat.GetStats(DynSysStats.StatType.Max)[(int)mapType]).ToArray();
        }

        public double[] GetMeanValues(MapTypes mapType)
        {
            return (from stat in m_stats
                    select stat.GetStats(DynSysStats.StatType.Mean)[(int)mapType]).ToArray();
        }

        public double[] GetEntropyValues(MapTypes mapType)
        {
            return (from stat in m_stats
                    select stat.GetStats(DynSysStats.StatType.Entropy)[(int)mapType]).ToArray();
        }
    }
}
