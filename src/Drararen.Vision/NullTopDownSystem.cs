/*
 * Supplies neutral top-down weighting: SetMapsSize builds a feedback map and one map per
 * conspicuity type, all filled with 1, and Update changes nothing. Until SetMapsSize runs, both
 * map properties return null, and each call replaces the maps rather than resizing them.
 */
using SharpVision;
using SharpVision.Drawing;
using SharpVision.Filters;
using Drararen.Utils;

namespace Drararen.Vision
{
	public class NullTopDownSystem:ITopDownSystem
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NullTopDownSystem"/> class.
		/// </summary>
		public NullTopDownSystem ()
		{

		}
		
		public void SetMapsSize(System.Drawing.Size mapsSize)
		{
			// create feedback maps according to selected size
			ImageBuffer newFBMap = new ImageBuffer(mapsSize.Width, mapsSize.Height, BufferFormat.FormatGrayScale);
			newFBMap.Fill(1);
			m_feedbackMap = new MapInfo(newFBMap);
			
			m_topDownMaps = new MapInfo[EnumHelper.GetEnumLength<ConspicuityTypes>()];
			for (int i=0;i<m_topDownMaps.Length;i++) {
					newFBMap = new ImageBuffer(mapsSize.Width, mapsSize.Height, BufferFormat.FormatGrayScale);
					newFBMap.Fill(1);
					m_topDownMaps[i] = new MapInfo(newFBMap);

			}
		}
			
		
		public MapInfo [] TopDownMaps
		{
			get{return this.m_topDownMaps;}
		}
		
		
		public MapInfo FeedbackMap
		{
			get{return this.m_feedbackMap;}
		}


		/// <summary>
		/// Nothing is tracked here, so the all-ones maps stay as they were built.
		/// </summary>
		public void Update()
		{
		}

		private MapInfo[] m_topDownMaps;
		private MapInfo m_feedbackMap;
	}
}
