/*
 * Keeps one top-down map per conspicuity type and a feedback map, all held at the size last given
 * to SetMapsSize. Templates passed to SetTopDownMap are stored at their own size and resized into
 * the current maps, so they carry over to later size changes. Update adds the visual system's
 * current fixation point to a lazily created RetinalMap. When FeedbackFactor is nonzero, it also
 * rewrites the feedback map from the normalized retinal map. SetMapsSize must run before Update or
 * SetTopDownMap write into the maps.
 */
using System;
using System.Drawing;
using SharpVision;
using SharpVision.Computation;
using SharpVision.Drawing;
using SharpVision.Filters;
using Drararen.Utils;

namespace Drararen.Vision
{
	public class BasicTopDownSystem:ITopDownSystem
	{
		public BasicTopDownSystem(VisualSystem visualSystem)
		{
			this.m_visualSystem = visualSystem;
			m_feedbackFactor = 0;
			m_forgettingFactor = 0;
			m_topDownMapsTemplates = new ImageBuffer[EnumHelper.GetEnumLength<ConspicuityTypes>()];
			m_topDownMaps = new MapInfo[EnumHelper.GetEnumLength<ConspicuityTypes>()];
			m_currentMapsSize = Size.Empty;
		}
		public double FeedbackFactor { get{return m_feedbackFactor;} set{ m_feedbackFactor = value;} }
		
		public double ForgettingFactor {get {return m_forgettingFactor;} set {m_forgettingFactor = value;} }

		public void SetMapsSize(Size mapsSize)
		{
			m_currentMapsSize = mapsSize;
			// create feedback maps according to selected size
			ImageBuffer newFBMap = new ImageBuffer(mapsSize.Width, mapsSize.Height, BufferFormat.FormatGrayScale);
			// On the first call there is no map to carry over, so the feedback map starts as an
			// all-ones weight; later calls resize the previous feedback map to the new size.
			if (m_feedbackMap == null)
				newFBMap.Fill(1);
			else
				Scale.FastResize(m_feedbackMap.Map, newFBMap, DownsamplingMethod.Box, UpsamplingMethod.Bilinear);
			m_feedbackMap = new MapInfo(newFBMap);
			
			for (int i=0;i<m_topDownMaps.Length;i++) {
					newFBMap = new ImageBuffer(mapsSize.Width, mapsSize.Height, BufferFormat.FormatGrayScale);
					// Types with no template get an all-ones map.
					if (m_topDownMapsTemplates[i] == null)
						newFBMap.Fill(1);
					else
						Scale.FastResize(m_topDownMapsTemplates[i], newFBMap, DownsamplingMethod.Box, UpsamplingMethod.Bilinear);
					m_topDownMaps[i] = new MapInfo(newFBMap);
				
			}
		}

		public MapInfo [] TopDownMaps
		{
			get{return this.m_topDownMaps;}
		}

		public void SetTopDownMap(ImageBuffer map, ConspicuityTypes type)
		{
			// save the map
			m_topDownMapsTemplates[(int)type] = map;
			// resize to the current size
			if (m_currentMapsSize != Size.Empty)
				Scale.FastResize(m_topDownMapsTemplates[(int)type], m_topDownMaps[(int)type].Map, DownsamplingMethod.Box, UpsamplingMethod.Bilinear);
		}
		
		public MapInfo FeedbackMap
		{
			get{return this.m_feedbackMap;}
		}


		public RetinalMap RetinalMap { get { return this.m_retinalMap; } }

		/// <summary>
		/// Updates this instance. Records the collected eye movements.
		/// </summary>
		public void Update()
		{
			if (m_retinalMap == null)
				m_retinalMap = new RetinalMap(m_visualSystem.Maps.Source, 0.1);// This is hard coded here - this value is used everywhere else...
			
			m_retinalMap.AddFixation(m_visualSystem.FixationPoint, m_forgettingFactor);
			
			if (m_feedbackFactor != 0)
			{
				// The result always lies between 1/(1+fd) and 1. With fd = 1, a normalized retinal
				// value n of 0 gives 0.5 and n of 1 gives 1 in the positive branch; the negative
				// branch swaps those ends.
				double fd = Math.Abs(m_feedbackFactor);
			// modify the feedback map according to the current retinal map state.
				if (m_feedbackFactor > 0)
					// favor areas that were already visited (inhibit-of-return)
					Scale.FastResize(((1+fd*Normalize.MinMax(m_retinalMap.GetMap(), m_retinalMap.GetMap().CreateFrom(), 0.0,1.0)) ) / (1+fd), m_feedbackMap.Map, DownsamplingMethod.Box, UpsamplingMethod.Bilinear);
				else
					// Favor unvisited areas
					Scale.FastResize((1+fd*(1 - Normalize.MinMax(m_retinalMap.GetMap(), m_retinalMap.GetMap().CreateFrom(), 0.0,1.0)))/(1+fd), m_feedbackMap.Map, DownsamplingMethod.Box, UpsamplingMethod.Bilinear);	
			}
		}

		private double m_feedbackFactor;
		private double m_forgettingFactor;
		private Size m_currentMapsSize;
		private ImageBuffer[] m_topDownMapsTemplates;
		private MapInfo[] m_topDownMaps;
		private MapInfo m_feedbackMap;
		private VisualSystem m_visualSystem;
		private RetinalMap m_retinalMap;
	}
}
