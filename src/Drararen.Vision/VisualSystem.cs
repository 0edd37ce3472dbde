/*
 * Runs one visual-attention cycle per frame and chooses where to fixate next. Update feeds the
 * image and the current fixation to the conspicuity maps, resizes the top-down system to the
 * intensity map when needed, wraps each conspicuity map with its normalized entropy for the
 * attentional system, then calls CalcFixationPoint on the resulting predator interest map. The
 * fixation point is kept in image pixels and carries over between calls, so each frame's maps
 * depend on the previous frame's choice. Save and Load round-trip the settings through XML.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Drararen.DynSys.Utils;
using SharpVision;
using SharpVision.Computation;
using Drararen.Utils;
using System.Diagnostics;
using System.Drawing;

namespace Drararen.Vision
{
	/// <summary>
	/// The modes of calculation for fixation points.
	/// </summary>
	public enum FixationMethod { Max, Hysteresis };

	[Serializable]
	public class VisualSystem
	{
		#region Variables

		private ConspicuityMaps m_maps;
		private AttentionalSystem m_attention;
		private ITopDownSystem m_topDown;

		/// <summary>
		/// (-1,-1) marks that no fixation exists yet; Update replaces it with the image center
		/// before the first map update.
		/// </summary>
		private Point m_fixationPoint = new Point(-1, -1);
		private FixationMethod m_fixationMethod;
		/// <summary>
		/// Relative margin for hysteresis mode: 0.1 means a new maximum must exceed the interest at
		/// the current fixation by more than 10 percent.
		/// </summary>
		private double m_hysteresisThreshold = 0.1;
		#endregion

		#region Constructors

		public VisualSystem()
			: this(true)
		{

		}

		public VisualSystem(bool enableMotion)
		{
			m_maps = new ConspicuityMaps(enableMotion);
			m_attention = new AttentionalSystem(enableMotion);
			// Must be affected only after attention system has been computed to get correct predator map size.
			m_topDown = new NullTopDownSystem();
		}

		#endregion

		#region Properties

		public Point FixationPoint { get { return m_fixationPoint; } }

		public AttentionalSystem Attention
		{
			get { return m_attention; }
			set { m_attention = value; }
		}

		public ConspicuityMaps Maps
		{
			get { return m_maps; }
			set { m_maps = value; }
		}

		/// <summary>
		/// Save does not write this, so an instance returned by Load keeps the NullTopDownSystem
		/// set by the parameterless constructor.
		/// </summary>
		[XmlIgnore]
		public ITopDownSystem TopDownSystem
		{
			get { return m_topDown; }
			set { m_topDown = value; }
		}

		public FixationMethod FixationMethod
		{
			get { return m_fixationMethod; }
			set { m_fixationMethod = value; }
		}

		public double HysteresisThreshold
		{
			get { return m_hysteresisThreshold; }
			set { m_hysteresisThreshold = value; }
		}

		#endregion

		#region Load/Save methods

		public void Save(string fileName)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(VisualSystem));

			using (StreamWriter sw = new StreamWriter(fileName))
			{
				serializer.Serialize(sw, this);
			}
		}

		public static VisualSystem Load(string fileName)
		{
			VisualSystem vs = null;

			if (File.Exists(fileName))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(VisualSystem));
				// DTDs are rejected and no external resolver is used while reading the file.
				XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

				using (StreamReader sr = new StreamReader(fileName))
				using (XmlReader reader = XmlReader.Create(sr, settings))
				{
					vs = (VisualSystem)serializer.Deserialize(reader);
				}
			}
			else throw new FileNotFoundException("Could not load setting file : '" + fileName + "'.");
			return vs;
		}

		#endregion

		#region Update methods

		/// <summary>
		/// Updates the system with a new image.
		/// The system is evolved from current state.
		/// </summary>
		/// <param name="image">The image.</param>
		public void Update(ImageBuffer image)
		{
			if (image != null && ((m_fixationPoint.X == -1 && m_fixationPoint.Y == -1) || m_fixationPoint.X >= image.Width || m_fixationPoint.Y >= image.Height))
			{
				m_fixationPoint = new Point(image.Width / 2, image.Height / 2);
			}

			m_maps.Update(image, m_fixationPoint);
			ImageBuffer intensity = m_maps.GetConspicuityMap(ConspicuityTypes.Intensity);
			// The top-down maps are sized to the intensity conspicuity map, and are only resized
			// when no feedback map exists yet or the map size has changed.
			if (m_topDown.FeedbackMap == null || m_topDown.FeedbackMap.Map.Width != intensity.Width || m_topDown.FeedbackMap.Map.Height != intensity.Height) m_topDown.SetMapsSize(new Size(intensity.Width, intensity.Height));
			m_topDown.Update();

			Stopwatch elapsed = new Stopwatch(); elapsed.Start();
			MapInfo[] mapInfos = new MapInfo[EnumHelper.GetEnumLength<ConspicuityTypes>()];
			// One MapInfo per conspicuity type, in enum order, so index i matches ConspicuityTypes
			// value i.
			for(int i=0;i<EnumHelper.GetEnumLength<ConspicuityTypes>();i++)
			{
				mapInfos[i] = new MapInfo(m_maps.GetConspicuityMap((ConspicuityTypes)i));
			}

			// Turns raw entropies into 1 - entropy/8 and scales them so the largest is 1; if none
			// is positive, every entropy becomes 1.
			Utilities.NormalizeEntropies(mapInfos);
			m_attention.Update(mapInfos, m_topDown.TopDownMaps, m_topDown.FeedbackMap);
			elapsed.Stop();
			DebugService.DisplayMessage("Update attentional system time: " + elapsed.ElapsedMilliseconds);

			elapsed.Reset(); elapsed.Start();
			CalcFixationPoint();
			elapsed.Stop();
			DebugService.DisplayMessage("Calc fixation point time: " + elapsed.ElapsedMilliseconds);
		}

		public void CalcFixationPoint()
		{
			Point p;
			// p is in the downscaled map's coordinates; it is scaled back to image pixels below,
			// and the current fixation is divided down to read its interest value.
			double max = Statistics.Max(m_attention.GetMap(MapTypes.Interest_Predator), out p);
			int mapsDownscaling = Math.Max(m_maps.MapsDownscaling, 1);

			double fixation = m_attention.GetMap(MapTypes.Interest_Predator)[m_fixationPoint.X / mapsDownscaling, m_fixationPoint.Y / mapsDownscaling];
			double maxThreshold = (1 + m_hysteresisThreshold);
			p.X *= mapsDownscaling; p.Y *= mapsDownscaling;
			// A maximum found at the origin never moves the fixation.
			if (!(p.X == 0 && p.Y == 0))
			{
				// Hysteresis example: with a threshold of 0.1 and a current interest of 0.5, the
				// maximum must be above 0.55 to switch; Max mode always jumps to the maximum.
				if ((m_fixationMethod == FixationMethod.Hysteresis && max > maxThreshold * fixation) 
					|| m_fixationMethod == FixationMethod.Max)
				{
					m_fixationPoint = p;
				}
			}
		}

		#endregion
	}
}
