/*
 * Integrates a set of named, typed image-valued state buffers through time. DataMapSet stores each
 * DataMap under its name, its type and the pair of both, and rejects a duplicate pair.
 * DataMapsSolver owns one such set plus a table that maps each type to a derivative function, so a
 * type must be registered with AddDataMapType before maps of that type are added. Each Step calls
 * every map's function so Derivatives can be filled from the current state, advances Values by the
 * chosen explicit Euler or Runge-Kutta scheme, then clamps every value into [MinValue, MaxValue].
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharpVision;

namespace Drararen.DynSys
{
    /// <summary>
    /// Pairs a payload with the name and type it is indexed under; there are no setters, so an
    /// entry always keeps the name and type it was stored with.
    /// </summary>
    public struct DataMap<T>
    {
        #region Variables

        private T m_data;
        private String m_name;
        private String m_type;

        #endregion Variables

        #region Constructors

        public DataMap(DataMap<T> data)
        {
            m_data = data.Data;
            m_name = data.Name;
            m_type = data.Type;
        }

        public DataMap(T data, String name, String type)
        {
            m_data = data;
            m_name = name;
            m_type = type;
        }

        #endregion Constructors

        #region Properties

        public T Data
        {
            get { return m_data; }
        }
        
        public String Name
        {
            get { return m_name; }
        }
        public String Type
        {
            get { return m_type; }
        }

        #endregion Properties
    }

    /// <summary>
    /// Keeps three indexes over the same entries: a list per name, a list per type, and a single
    /// entry per name and type pair.
    /// </summary>
    public class DataMapSet<T> 
    {
        #region Variables

        private Dictionary<String, List<DataMap<T>?>> m_namesIdx;
        private Dictionary<String, List<DataMap<T>?>> m_typesIdx;
        /// <summary>
        /// Keyed by name + "\0" + type, so pairs such as ("ab", "c") and ("a", "bc") do not
        /// collide.
        /// </summary>
        private Dictionary<String, DataMap<T>?> m_namesTypesIdx;

        #endregion Variables

        #region Constructors

        public DataMapSet()
        {
            m_namesIdx = new Dictionary<string, List<DataMap<T>?>>();
            m_typesIdx = new Dictionary<string, List<DataMap<T>?>>();
            m_namesTypesIdx = new Dictionary<string, DataMap<T>?>();
        }

        #endregion Constructors

        #region Methods

        public void Add(T data, String nameID, String typeID)
        {
            // The duplicate check runs before any index is touched, so a rejected Add leaves all
            // three indexes unchanged.
            if (m_namesTypesIdx.ContainsKey(nameID + "\0" + typeID))
            {
                throw new Exception("Data with name and type : '" + nameID + ", " + typeID + "' already exist.");
            }

            DataMap<T> tmp = new DataMap<T>(data, nameID, typeID);

            if (!m_namesIdx.ContainsKey(nameID))
            {
                m_namesIdx[nameID] = new List<DataMap<T>?>();
            }
            m_namesIdx[nameID].Add(tmp);

            if (!m_typesIdx.ContainsKey(typeID))
            {
                m_typesIdx[typeID] = new List<DataMap<T>?>();
            }
            m_typesIdx[typeID].Add(tmp);

            m_namesTypesIdx[nameID + "\0" + typeID] = tmp;
        }

        /// <summary>
        /// Returns the stored list itself, which later Adds extend; an unknown name throws
        /// KeyNotFoundException from the dictionary indexer, as do the other two lookups.
        /// </summary>
        public List<DataMap<T>?> GetFromName(String nameID)
        {
            return m_namesIdx[nameID];
        }

        public DataMap<T>? GetFromNameAndType(String nameID, String typeID)
        {
            return m_namesTypesIdx[nameID + "\0" + typeID];
        }

        public List<DataMap<T>?> GetFromType(String typeID)
        {
            return m_typesIdx[typeID];
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Enumerates the pair index, so each entry appears once even though it is also listed
        /// under its name and its type; order follows the dictionary.
        /// </summary>
        public IEnumerable<DataMap<T>?> Data
        {
            get {
                foreach (DataMap<T>? data in m_namesTypesIdx.Values)
                {
                    if (data != null)
                    {
                        yield return data;
                    }
                }
            }
        }
        #endregion Properties
    }

    public class DataMapsSolver<T>
            where T : IMappableData
    {
        #region Types

        /// <summary>
        /// Called once per map per stage with that map and the whole set, so it may read other
        /// maps; the solver reads the map's Derivatives right after all these calls finish.
        /// </summary>
        public delegate void FunctionToSolveDelegate(DataMap<T> datatoSolve, DataMapSet<T> dataMapSet);
        private delegate void SolvingMethodDelegate();

        #endregion Types

        #region Variables

        private double m_stepValue;
        private SolvingMethodDelegate m_solvingMethod;

        private double m_minValue;
        private double m_maxValue;

        private Dictionary<String, FunctionToSolveDelegate> m_dataMapTypes;

        private DataMapSet<T> m_dataMaps;

        #endregion Variables

        #region Constructors
        public DataMapsSolver(SolvingMethod method, double timeStep, double minVal, double maxVal)
        {
            switch(method)
            {
                case SolvingMethod.EulerExplicit:
                    m_solvingMethod = EulerExplicitSolver;
                    break;
                case SolvingMethod.RungeKuttaClassic:
                    m_solvingMethod = RungeKuttaClassicSolver;
                    break;
                case SolvingMethod.RK2:
                    m_solvingMethod = RK2Solver;
                    break;
                default:
                    // Any other enum value throws here, so m_solvingMethod is set whenever
                    // construction succeeds.
                    throw new Exception("Solving Method not implemented");
            }

            m_stepValue = timeStep;
            m_minValue = minVal;
            m_maxValue = maxVal;

            m_dataMapTypes = new Dictionary<string, FunctionToSolveDelegate>();
            m_dataMaps =  new DataMapSet<T>();
        }

        /// <summary>
        /// Defaults to clamping into [0, largest value of the pixel type]: float.MaxValue when
        /// ImageBuffer.PixelType is float, double.MaxValue otherwise.
        /// </summary>
        public DataMapsSolver(SolvingMethod method, double timeStep) 
            : this (method, timeStep , 0, ImageBuffer.PixelType == typeof(float) ? float.MaxValue : double.MaxValue)
        {
        }

        #endregion Constructors

        #region Properties

        public double StepValue
        {
            get { return m_stepValue; }
            set { m_stepValue = value; }
        }

        public double MinValue
        {
            get { return m_minValue; }
            set { m_minValue = value; }
        }

        public double MaxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clamping runs only after the whole step, so intermediate Runge-Kutta stages may see
        /// values outside the bounds.
        /// </summary>
        public void Step()
        {
            m_solvingMethod();

            OverflowCheck();
        }

        public void AddDataMapType(String dataType, FunctionToSolveDelegate funcToSolve)
        {
            if (m_dataMapTypes.ContainsKey(dataType))
            {
                throw new Exception("DataType '" + dataType+ "' already defined.");
            }

            m_dataMapTypes[dataType] = funcToSolve;
        }

        /// <summary>
        /// The type needs a function from AddDataMapType first; a repeated name and type pair
        /// throws from DataMapSet.Add.
        /// </summary>
        public void AddDataMap(T initialDataMap, String dataName, String dataType)
        {
            if (!m_dataMapTypes.ContainsKey(dataType))
            {
                throw new Exception("Unknown DataMap type : '" + dataType + "'");
            }
            m_dataMaps.Add(initialDataMap, dataName, dataType);
        }

        private void OverflowCheck()
        {
            foreach(DataMap<T>? data in m_dataMaps.Data)
            {
                ImageBuffer iData = data.Value.Data.Values;
                iData.ForEachValue(i =>
                {
                    // Lower bound first, then upper: with MinValue 5 and MaxValue 3, a value 4
                    // becomes 5 and then 3, so the upper bound wins on an inverted range.
                    if (iData[i] < m_minValue)
                    {
                        iData[i] = m_minValue;
                    }
                    if (iData[i] > m_maxValue)
                    {
                        iData[i] = m_maxValue;
                    }
                }
                );
            }
        }

        private void RungeKuttaClassicSolver()
        {
            // Classic fourth-order scheme: stages at half, half and full step, weighted 1/6, 1/3,
            // 1/3, 1/6.
            RungeKuttaSolver(new double[] { 0.5, 0.5, 1.0 }, new double[] { 1.0 / 6, 1.0 / 3, 1.0 / 3, 1.0 / 6 });
        }

        private void RK2Solver()
        {
            // Midpoint method: weight 0 on k1 and 1 on k2, so the step uses only the slope at the
            // half step.
            RungeKuttaSolver(new double[] { 0.5 }, new double[] { 0.0, 1.0 });
        }

        // Explicit Runge-Kutta step whose stage s+1 is evaluated at Values = initial + stageSteps[s] * step * k(s),
        // the step ending at initial + step * sum(weights[s] * k(s))
        private void RungeKuttaSolver(double[] stageSteps, double[] weights)
        {
            // The map list is taken once so index m names the same map in maps, initial and sum
            // for the whole step; weights must be one longer than stageSteps, since the last stage
            // writes the final result.
            List<DataMap<T>?> maps = new List<DataMap<T>?>(m_dataMaps.Data);
            ImageBuffer[] initial = new ImageBuffer[maps.Count];
            ImageBuffer[] sum = new ImageBuffer[maps.Count];
            for (int m = 0; m < maps.Count; m++)
            {
                // initial keeps the start-of-step values, because Values is overwritten at every
                // stage.
                initial[m] = maps[m].Value.Data.Values.CreateCopy();
                sum[m] = initial[m].CreateFrom();
            }

            for (int s = 0; s < weights.Length; s++)
            {
                // All derivative functions finish before any Values change, so within a stage
                // every map's derivatives come from the same state.
                Parallel.ForEach(m_dataMaps.Data, data =>
                {
                    m_dataMapTypes[data.Value.Type](data.Value, m_dataMaps);
                }
                );

                Parallel.For(0, maps.Count, m =>
                {
                    ImageBuffer currentData = maps[m].Value.Data.Values;
                    ImageBuffer derivativeData = maps[m].Value.Data.Derivatives;
                    double stageStep = s < stageSteps.Length ? stageSteps[s] * m_stepValue : 0;

                    currentData.ForEachValue(i =>
                    {
                        sum[m][i] += weights[s] * derivativeData[i];
                        // For RK2 with step 0.1, start value 1 and k1 = 2: stage 0 writes 1 + 0.05
                        // * 2 = 1.1; if k2 = 3, stage 1 has sum 0 * 2 + 1 * 3 = 3 and writes 1 +
                        // 0.1 * 3 = 1.3.
                        currentData[i] = initial[m][i] + (s < stageSteps.Length ? stageStep * derivativeData[i] : m_stepValue * sum[m][i]);
                    }
                    );
                }
                );
            }

            // Releases the per-step copies; the maps' own Values buffers keep the new state.
            for (int m = 0; m < maps.Count; m++)
            {
                initial[m].Dispose();
                sum[m].Dispose();
            }
        }

        private void EulerExplicitSolver()
        {
            // As in the Runge-Kutta stages, all derivatives are computed before any value moves.
            Parallel.ForEach(m_dataMaps.Data, data =>
            {
                m_dataMapTypes[data.Value.Type](data.Value, m_dataMaps);
            }
            );

            Parallel.ForEach(m_dataMaps.Data, data =>
            {
                ImageBuffer currentData = data.Value.Data.Values;
                ImageBuffer derivativeData = data.Value.Data.Derivatives;

                currentData.ForEachValue( i =>
                {
                    // Forward Euler: value plus StepValue times derivative, e.g. 2 + 0.1 * (-5) =
                    // 1.5.
                    currentData[i] = currentData[i] +
                        m_stepValue * derivativeData[i];
                }
                );
                
            }
            );
        }

        #endregion Methods
    }
}
