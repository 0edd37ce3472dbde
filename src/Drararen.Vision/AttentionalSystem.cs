using System;
using System.Linq;

using SharpVision;
using SharpVision.Filters;

using Drararen.DynSys;
using Drararen.DynSys.Utils;
using Drararen.Utils;

namespace Drararen.Vision
{
  /// <summary>
  /// Predator-prey dynamical system over image maps. There is one prey map per conspicuity type,
  /// and a predator map named "Interest" feeds on them.
  /// </summary>
  [Serializable]
  public class AttentionalSystem
  {
    #region members
    // Flag that indicates if motions have to be considered or not
    private bool m_motionEnabled;

    // Initial value of the solved data
    private double m_initialValue = 16;
    // Minimum value that can reach the solved data
    private double m_minValue = 1;
    // Maximum value that can reach the solved data
    private double m_maxValue = 65535;
    // Time step of the dynamical system solver
    private double m_timeStep = 0.3333;
    // Number of iterations to perform per time step
    private int m_nbIterations = 3;

    // System speed setting : Prey reproduction
    private double m_preyBirth = 0.007;
    // System speed setting : Prey death
    private double m_preyDeath = 0.3;
    // System speed setting : Predation rate
    private double m_predation = 0.025;
    // System speed setting : Predator death
    private double m_predatorDeath = 0.5;
    // System speed setting : Preys diffusion
    private double m_diffusion = 0.25;

    // Center-Preference coefficient
    private double m_centerPreference = 0.1;
    // Noise coefficient
    private double m_noise = 0.5;
    // Quadratic evolution term
    private double m_quadraticTerm = 0.001;

    // Conspicuity Maps
    private MapInfo[] m_conspicuityMaps;
    // Center-preference gaussian map
    private ImageBuffer m_gaussianMap;
    /// <summary>
    /// Largest MaxIntensity over the current conspicuity maps. It is refreshed on each Update and
    /// read by the prey function to scale conspicuity.
    /// </summary>
    private double m_conspicuityMapsMax;

    private MapInfo[] m_topDownMaps;
    private MapInfo m_feedbackMap;

    // Maps array
    private ImageBuffer[] m_maps;

    // The solver
    private DataMapsSolver<SimpleMappableData> m_solver;
    #endregion

    #region properties
    // Initial value of the solved data
    public double InitialValue
    {
      get { return m_initialValue; }
      // Only read when maps are allocated, so a change takes effect the next time the map size
      // changes.
      set { m_initialValue = value; }
    }
    // Minimum value that can reach the solved data
    public double MinValue
    {
      get { return m_minValue; }
      set
      {
        m_minValue = value;
        // The solver exists only after the first Update. Until then the value is stored and is
        // handed to the solver when it is built.
        if (m_solver != null)
          m_solver.MinValue = value;
      }
    }
    // Maximum value that can reach the solved data
    public double MaxValue
    {
      get { return m_maxValue; }
      set
      {
        m_maxValue = value;
        if (m_solver != null)
          m_solver.MaxValue = value;
      }
    }
    // Time step of the dynamical system solver
    public double TimeStep
    {
      get { return m_timeStep; }
      set
      {
        m_timeStep = value;
        if (m_solver != null)
          m_solver.StepValue = value;
      }
    }
    // Number of iterations to perform per time step
    public int NbIterations
    {
      get { return m_nbIterations; }
      set { m_nbIterations = value; }
    }

    // System speed setting : Prey reproduction
    public double PreyBirth
    {
      get { return m_preyBirth; }
      set { m_preyBirth = value; }
    }
    // System speed setting : Prey death
    public double PreyDeath
    {
      get { return m_preyDeath; }
      set { m_preyDeath = value; }
    }
    // System speed setting : Predation rate
    public double Predation
    {
      get { return m_predation; }
      set { m_predation = value; }
    }
    // System speed setting : Predator death
    public double PredatorDeath
    {
      get { return m_predatorDeath; }
      set { m_predatorDeath = value; }
    }
    // System speed setting : Preys diffusion
    public double Diffusion
    {
      get { return m_diffusion; }
      set { m_diffusion = value; }
    }

    // Center-Preference coefficient
    public double CenterPreference
    {
      get { return m_centerPreference; }
      set { m_centerPreference = value; }
    }
    // Noise coefficient
    public double Noise
    {
      get { return m_noise; }
      set { m_noise = value; }
    }
    // Quadratic term coefficient
    public double QuadraticTerm
    {
      get { return m_quadraticTerm; }
      set { m_quadraticTerm = value; }
    }
    #endregion

    public AttentionalSystem()
      : this(true)
    { }

    public AttentionalSystem(bool enableMotion)
    {
      m_motionEnabled = enableMotion;
      m_conspicuityMaps = new MapInfo[EnumHelper.GetEnumLength<ConspicuityTypes>()];
    }

    // Update the interest map and calculate a new iteration of the solver
    public void Update(MapInfo[] conspicuityMaps, MapInfo[] topDownMaps, MapInfo feedbackMap)
    {
      if (conspicuityMaps == null || conspicuityMaps.Length == 0 || conspicuityMaps[0] == null)
        throw new Exception("ConspicuityMaps Array must be allocated and must contain at leat one valid map");
      if (topDownMaps == null || topDownMaps.Length == 0 || topDownMaps[0] == null)
        throw new Exception("TopDownyMaps Array must be allocated and must contain at leat one valid map");
      if (feedbackMap == null)
        throw new Exception("FeedbackMap cannot be null");

      // The first Update always allocates. A size change rebuilds every map and the solver, so all
      // accumulated state starts again from InitialValue.
      if (m_maps == null || conspicuityMaps[0].Map.Width != m_maps[0].Width || conspicuityMaps[0].Map.Height != m_maps[0].Height)
        AllocateMemory(conspicuityMaps[0].Map.Width, conspicuityMaps[0].Map.Height);
      for (int i = 1; i < conspicuityMaps.Length; i++)
      {
        if (conspicuityMaps[i].Map.Width != m_maps[0].Width || conspicuityMaps[i].Map.Height != m_maps[0].Height)
          throw new Exception("All maps must have the same size !!!");
      }

      m_conspicuityMaps = conspicuityMaps;
      m_topDownMaps = topDownMaps;
      m_feedbackMap = feedbackMap;

      // Must be set before stepping, because PreyDifferentialFunc reads it on every step.
      m_conspicuityMapsMax = m_conspicuityMaps.Max(mapInfo => mapInfo.MaxIntensity);

      // Apply the required number of iteration to the solver
      for (int i = 0; i < m_nbIterations; i++)
        m_solver.Step();
    }

    // Get various stats about the dynamical system
    public DynSysStats GetDynsSysStats()
    {
      return new DynSysStats(m_maps);
    }

    // Get the wanted Map
    public ImageBuffer GetMap(MapTypes type)
    {
      // Returns null until the first Update has allocated the maps.
      if (m_maps != null)
        return m_maps[(int)type];
      return null;
    }

    // Initialize the solver
    private void InitSolver()
    {
      m_solver = new DataMapsSolver<SimpleMappableData>(SolvingMethod.RK2, m_timeStep, m_minValue, m_maxValue);
      m_solver.AddDataMapType("Prey", PreyDifferentialFunc);
      m_solver.AddDataMapType("Predator", PredatorDifferentialFunc);
        
      // Add all the maps to solve
      for (int i = 0; i < EnumHelper.GetEnumLength<MapTypes>(); i++)
      {
        // With motion disabled, Motion_Prey is never solved. Its buffer is still allocated but
        // never filled.
        if (i != (int)MapTypes.Motion_Prey || m_motionEnabled)
        {
          // MapTypes values must run from 0 without gaps, and names must follow "Name_Type":
          // "Intensity_Prey" becomes name "Intensity" with type "Prey". A name without an
          // underscore makes the second index throw.
          string[] mapNameAndType = Enum.Parse(typeof(MapTypes), i.ToString()).ToString().Split('_');
          m_solver.AddDataMap(new SimpleMappableData(m_maps[i]), mapNameAndType[0], mapNameAndType[1]);
        }
      }
    }

    // Memory allocation of all the maps
    private void AllocateMemory(int width, int height)
    {
      m_gaussianMap = new ImageBuffer(width, height, BufferFormat.FormatGrayScale);
      m_maps = new ImageBuffer[EnumHelper.GetEnumLength<MapTypes>()];
      for (int i = 0; i < m_maps.Length; i++)
      {
        m_maps[i] = new ImageBuffer(width, height, BufferFormat.FormatGrayScale);
        if (i != (int)MapTypes.Motion_Prey || m_motionEnabled)
          m_maps[i].Fill(m_initialValue);
      }

      // Generates static map
      GenerateGaussianMap();

      // (Re-)Init the solver
      InitSolver();
    }

    // Slow and simple laplacian calculation
    private ImageBuffer CalcLaplacianSlow(ImageBuffer source)
    {
      // The 3x3 box mean is (sum of 8 neighbours + centre) / 9, so 9 * (mean - centre) / 8 gives
      // the neighbour average minus the centre. For example, neighbours of 10 and a centre of 2
      // give a mean of 82/9 and a result of 8.
      ImageBuffer laplace = source.CreateFrom();

      // Laplace Operator using 8 neighbors with a 3x3 box blur
      Blur.FastBox(source, laplace, 3, 3);
      laplace.ForEachPixel(i => laplace[i] = (9 * (laplace[i] - source[i])) / 8);
      
      return laplace;
    }

    private ImageBuffer CalcLaplacian(ImageBuffer source)
    {
      // The one-pixel border lets edge pixels read four neighbours; loop indices are shifted by
      // one to match.
      ImageBuffer temp = source.CreateCopyWithBorder(1);
      ImageBuffer laplace = source.CreateFrom();
      
      // Laplace Operator
      source.ParallelFor(1, source.Height + 1, delegate(int y)
      {
        for (int i = 1; i < source.Width + 1; i++)
        {
          // This is the four-neighbour average minus the centre. For example, neighbours of 10 and
          // a centre of 2 give 0.25 * (40 - 8) = 8.
          laplace[i - 1, y - 1] = 0.25 * (temp[i - 1, y] + temp[i + 1, y] + temp[i, y - 1] + temp[i, y + 1] - 4 * temp[i, y]);
        }
      });

      return laplace;
    }

    // Generate static maps
    private void GenerateGaussianMap()
    {
      // The peak is 1 at the image centre. At the middle of an edge the exponent is (W/2)^2 / (0.2
      // * W^2) = 1.25, giving about 0.29.
      double var = 0.1;
      double variationInvX = 1.0 / (var * 2.0 * m_gaussianMap.Width * m_gaussianMap.Width);
      double variationInvY = 1.0 / (var * 2.0 * m_gaussianMap.Height * m_gaussianMap.Height);
      double normalisationFactor = 1.0 / Math.Exp(0);
      for (int y = 0; y < m_gaussianMap.Height; y++)
      {
        double posY = y - (m_gaussianMap.Height * 0.5);
        for (int x = 0; x < m_gaussianMap.Width; x++)
        {
          double posX = x - (m_gaussianMap.Width * 0.5);
          m_gaussianMap[x, y] = normalisationFactor * Math.Exp(-(posX * posX * variationInvX + posY * posY * variationInvY));
        }
      }
    }

    // Differential function to solve Prey maps
    private void PreyDifferentialFunc(DataMap<SimpleMappableData> datatoSolve, DataMapSet<SimpleMappableData> dataMapSet)
    {
      ImageBuffer conspicuity;
      double entropy;
      ImageBuffer topDownMap;

      double invMax = 1.0 / m_maxValue;
      // This scales conspicuity so the strongest map peaks at 255, the same range as the noise. A
      // maximum of zero falls back to 1 to avoid dividing by zero.
      double invConpicuityMax = (m_conspicuityMapsMax != 0) ? 255.0 / m_conspicuityMapsMax : 1.0;

      // The prey map name must match a ConspicuityTypes member. Its value indexes both the
      // conspicuity and the top-down arrays, so both must be ordered by that enum.
      object o = Enum.Parse(typeof(ConspicuityTypes), datatoSolve.Name);
      if (o != null)
      {
        ConspicuityTypes enumValue = (ConspicuityTypes)o;
        conspicuity = m_conspicuityMaps[(int)enumValue].Map;
        entropy = m_conspicuityMaps[(int)enumValue].Entropy;
        topDownMap = m_topDownMaps[(int)enumValue].Map;
      }
      else
        throw new Exception("Unknown Data type");

      // Adds the quadratic growth term. For example, prey 100 with coefficient 0.001 gives 110.
      ImageBuffer PreyAndQuad = datatoSolve.Data.Values.CreateFrom();
      PreyAndQuad.ForEachPixel(i =>
      {
        double prey = datatoSolve.Data.Values[i];
        PreyAndQuad[i] = prey + m_quadraticTerm * prey * prey;
      });

      ImageBuffer laplace = CalcLaplacian(PreyAndQuad);

      ImageBuffer predator = dataMapSet.GetFromNameAndType("Interest", "Predator").Value.Data.Values;

      ImageBuffer feedback = m_feedbackMap.Map;

      datatoSolve.Data.Derivatives.ForEachPixel(i =>
      {
        // Random influence for the noise term
        double randomInfluence = ThreadSafeRand.NextDouble() * 255;

        double prey = datatoSolve.Data.Values[i];
        // The center-preference factor ranges from 1 - CenterPreference far from the centre up to
        // 1 at the centre.
        double preyBirthAndConsp = entropy * m_preyBirth * ((1 - m_noise) * conspicuity[i] * invConpicuityMax + m_noise * randomInfluence) * (1 - m_centerPreference + m_gaussianMap[i] * m_centerPreference);
        // The factor (1 - prey / MaxValue) stops growth and diffusion as prey nears MaxValue.
        // Death and predation are not damped.
        datatoSolve.Data.Derivatives[i] = (1 - prey * invMax) * topDownMap[i] * feedback[i] * (preyBirthAndConsp * PreyAndQuad[i] + m_diffusion * laplace[i]) - prey * (m_preyDeath + m_predation * predator[i]);
      });
    }

    // Differential function to solve Predator maps
    private void PredatorDifferentialFunc(DataMap<SimpleMappableData> datatoSolve, DataMapSet<SimpleMappableData> dataMapSet)
    {
      double invMax = 1.0 / m_maxValue;

      ImageBuffer preys = datatoSolve.Data.Values.CreateFrom();
      int nbPreysTypes = 0;
      foreach (DataMap<SimpleMappableData> dataMap in dataMapSet.Data)
      {
        if (dataMap.Type == "Prey")
        {
          double preyPreference = 1.0;
          // Motion prey counts three times as much as the other prey types.
          if (dataMap.Name == ConspicuityTypes.Motion.ToString())
            preyPreference = 3.0;

          ImageBuffer currentPrey = dataMap.Data.Values;
          preys.ForEachPixel(i => preys[i] = preys[i] + currentPrey[i] * preyPreference);
          nbPreysTypes++;
        }
      }

      // This divides by the number of prey maps, not by the summed weights. For example, two maps
      // of 10, one of them Motion, give (10 + 30) / 2 = 20.
      preys.ForEachPixel(i => preys[i] = preys[i] / nbPreysTypes);

      ImageBuffer PredatorAndQuad = datatoSolve.Data.Values.CreateFrom();
      PredatorAndQuad.ForEachPixel(i =>
      {
        double predator = datatoSolve.Data.Values[i];
        PredatorAndQuad[i] = predator * preys[i] + m_quadraticTerm * predator * predator;
      });

      // Predator diffusion uses the raw values, whereas prey diffusion uses the values with the
      // quadratic term added.
      ImageBuffer laplace = CalcLaplacian(datatoSolve.Data.Values);

      datatoSolve.Data.Derivatives.ForEachPixel(i =>
      {
        double predator = datatoSolve.Data.Values[i];
        datatoSolve.Data.Derivatives[i] = (1 - predator * invMax) * (m_predation * PredatorAndQuad[i] + m_diffusion * laplace[i]) - m_predatorDeath * predator;
      });
    }
  }
}
