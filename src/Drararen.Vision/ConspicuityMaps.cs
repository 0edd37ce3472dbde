/*
 * Turns each colour frame into downscaled feature maps and groups them into motion, intensity,
 * colour and orientation conspicuity maps. Update converts the frame to a luminance channel and
 * two opponent channels and builds integral images for them in parallel. It then runs the four
 * feature computations in parallel; each writes its own entries of the feature map array, so they
 * do not overlap. Intensity, colour and orientation use either pyramid centre-surround operators
 * or, with RetinalFilter on, operators centred on the last fixation. GetDirectSaliencyMap sums the
 * conspicuity maps into a blurred saliency image at source size.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using SharpVision;
using SharpVision.Computation;
using SharpVision.Drawing;
using SharpVision.Filters;
using Drararen.Utils;

namespace Drararen.Vision
{
	/// <summary>
	/// Class that implements human conspicuity maps.
	/// </summary>
	[Serializable()]
	public class ConspicuityMaps
	{
		/// <summary>
		/// Both short constructors pass the same fixed scales, a surround size of 3 and a
		/// downscaling of 4 to the full constructor; only the motion switch differs.
		/// </summary>
		public ConspicuityMaps() : this(1, -3, 3, 4, true) {}
		public ConspicuityMaps(bool enableMotion) : this(1, -3, 3, 4, enableMotion) {}

		public ConspicuityMaps(int minScale, int maxScale, int surroundSize, int mapsDownscaling, bool enableMotion)
		{
			m_sizeChanged = false; m_nbframes = 0;

			m_minScale = minScale; m_maxScale = maxScale; m_mapsDownscaling = mapsDownscaling; m_surroundSize = surroundSize;

			m_scarcityBoost = true; // enabled by default
			m_retinalFilter = false; // disabled by default
			m_foveaSize = 0.15; // default fovea size is 15% of map size by default

			m_featureMaps = new ImageBuffer[EnumHelper.GetEnumLength<FeatureTypes>()];
			m_conspicuityMaps = new ImageBuffer[EnumHelper.GetEnumLength<ConspicuityTypes>()];
			m_motionEnabled = enableMotion;
		}

		public ImageBuffer Source { get { return m_source; } }
		
		public double FoveaSize { get { return m_foveaSize; } set { m_foveaSize = value; } }

		public bool RetinalFilter { get { return m_retinalFilter; } set { m_retinalFilter = value; } }

		public bool ScarcityBoost { get { return m_scarcityBoost; } set { m_scarcityBoost = value; } }

		public int MinScale { get { return m_minScale; } set { m_minScale = value; } }

		public int MaxScale { get { return m_maxScale; } set { m_maxScale = value; } }

		public int SurroundSize { get { return m_surroundSize; } set { m_surroundSize = value; } }

		/// <summary>
		/// Setting the downscaling marks the size as changed, so the next Update with a frame
		/// reallocates every map even when the frame size is the same.
		/// </summary>
		public int MapsDownscaling { get { return m_mapsDownscaling; } set { m_mapsDownscaling = value; m_sizeChanged = true; } }

		public void Update(ImageBuffer source, Point lastFixation)
		{
			Stopwatch timer = new Stopwatch();timer.Start();

			ImageBuffer lChannel = null;
			ImageBuffer rgChannel = null;
			ImageBuffer byChannel = null;

			// frame counter
			m_nbframes++;

			// test if size changed and do allocations if needed
			int oldWidth = 0, oldHeight = 0;
			// On the first call m_source is null, so the old size stays 0x0 and any real frame
			// triggers AllocateMemory. The first call therefore needs a non-null source, because
			// the feature and conspicuity maps exist only after allocation.
			if(m_source != null) {
				oldWidth = m_source.Width;
				oldHeight = m_source.Height;
			}
			// A null source keeps the previous frame; only the fixation is updated.
			if(source != null) {
				m_source = source;
				if(source.Width != oldWidth || source.Height != oldHeight || m_sizeChanged) {
					AllocateMemory();
					m_sizeChanged = false;
				}
			}
			
			m_lastFixation = lastFixation;

			if(source != null) {// create and prefilter feature maps
				ImageBuffer IBtemp = source.CreateFrom();
				ColorConvert.RGB2LRGBY(source, IBtemp);

				lChannel = IBtemp.GetChannel(0);
				rgChannel = IBtemp.GetChannel(1);
				byChannel = IBtemp.GetChannel(2);
				// On the first frame, or after a size change, the previous frame is set to the
				// current luminance, so motion is zero for that frame.
				if(m_previousFrame == null || m_previousFrame.Width != lChannel.Width || m_previousFrame.Height != lChannel.Height) m_previousFrame = lChannel.CreateCopy();


				// These Actions run in parallel because they are independant

				Action[] actions = new Action[]
				{
					() => {m_lIntegral = Pyramid.CreateCompatibleIntegralImage(lChannel, m_maxScale+1, m_surroundSize, m_surroundSize);},
					() => {m_lIntegralR = Pyramid.CreateCompatibleIntegralImageR(lChannel, m_maxScale+1, m_surroundSize, m_surroundSize);},
					() => {m_rgIntegral = Pyramid.CreateCompatibleIntegralImage(rgChannel, m_maxScale+1, m_surroundSize, m_surroundSize);},
					() => {m_byIntegral = Pyramid.CreateCompatibleIntegralImage(byChannel, m_maxScale+1, m_surroundSize, m_surroundSize);},
				};
				// Each action writes a different field and only reads the channels, which lets
				// them run at the same time.
				Parallel.Invoke(actions);
			}
			else {
				// Without a new frame, the integral images are kept only when the retinal filter
				// is on, because its fixation-centred operators are rebuilt from them for the new
				// fixation. Otherwise they are dropped, every feature method skips its work, and
				// the feature maps keep their values from the previous frame.
				if(!m_retinalFilter) {

					m_lIntegral = m_rgIntegral = m_byIntegral = null; // release unused
					m_lIntegralR = null;
				}
			}

			timer.Stop();
			DebugService.DisplayMessage("Inits and Intergral images time: " + timer.ElapsedMilliseconds);
			timer.Reset();timer.Start();

			//  compute feature maps
			Parallel.Invoke(new Action[] // This is a synchronization point to wait for all feature maps to be computed
			{
				() => {MotionCenterSurround(lChannel);},
				() => {IntensityCenterSurround(m_lIntegral);},
				() => {ColorCenterSurround(m_rgIntegral, m_byIntegral);},
				() => {OrientationMaps(m_lIntegral, m_lIntegralR);},
			});

			// Scarcity boost (per-dimension normalization)
			if(lChannel != null && m_scarcityBoost) {
				// Boosting runs over every feature map, but only on frames where a new source
				// arrived.
				for(int i = 0; i < m_featureMaps.Length; i++)
					Utilities.ScarcityBoost(m_featureMaps[i]);
			}


			timer.Stop();
			DebugService.DisplayMessage("Feature maps time: " + timer.ElapsedMilliseconds);
			timer.Reset();timer.Start();

			// Regroup feature maps into conspicuity maps
			double[] entropies = new double[EnumHelper.GetEnumLength<FeatureTypes>()];
			// All weights are 1.0, so each conspicuity map is the plain mean of its feature maps.
			// Motion and intensity get div = 1/2, and colour and orientation get div = 1/4; for
			// example, colour = (R+G+B+Y)/4.
			for(int i = 0; i < entropies.Length; i++) entropies[i] = 1.0;

			double div = entropies[(int)FeatureTypes.MotionOn] + entropies[(int)FeatureTypes.MotionOff];
			// If the weights summed to zero, div would stay 0 and the map would be set to zero
			// instead of dividing by zero.
			if(div != 0) div = 1.0 / div;
			m_conspicuityMaps[(int)ConspicuityTypes.Motion].ForEachPixel(i =>
			{
				m_conspicuityMaps[(int)ConspicuityTypes.Motion][i] = (entropies[(int)FeatureTypes.MotionOn] * m_featureMaps[(int)FeatureTypes.MotionOn][i]
				                                                      + entropies[(int)FeatureTypes.MotionOff] * m_featureMaps[(int)FeatureTypes.MotionOff][i]) * div;
			});

			div = entropies[(int)FeatureTypes.IntensityOn] + entropies[(int)FeatureTypes.IntensityOff];
			if(div != 0) div = 1.0 / div;
			m_conspicuityMaps[(int)ConspicuityTypes.Intensity].ForEachPixel(i =>
			{
				m_conspicuityMaps[(int)ConspicuityTypes.Intensity][i] = (entropies[(int)FeatureTypes.IntensityOn] * m_featureMaps[(int)FeatureTypes.IntensityOn][i]
				                                                         + entropies[(int)FeatureTypes.IntensityOff] * m_featureMaps[(int)FeatureTypes.IntensityOff][i]) * div;
			});

			div = entropies[(int)FeatureTypes.ColorR] + entropies[(int)FeatureTypes.ColorG] + entropies[(int)FeatureTypes.ColorB] + entropies[(int)FeatureTypes.ColorY];
			if(div != 0) div = 1.0 / div;
			m_conspicuityMaps[(int)ConspicuityTypes.Color].ForEachPixel(i =>
			{
				m_conspicuityMaps[(int)ConspicuityTypes.Color][i] = (entropies[(int)FeatureTypes.ColorR] * m_featureMaps[(int)FeatureTypes.ColorR][i]
				                                                     + entropies[(int)FeatureTypes.ColorG] * m_featureMaps[(int)FeatureTypes.ColorG][i]
				                                                     + entropies[(int)FeatureTypes.ColorB] * m_featureMaps[(int)FeatureTypes.ColorB][i]
				                                                     + entropies[(int)FeatureTypes.ColorY] * m_featureMaps[(int)FeatureTypes.ColorY][i]) * div;
			});

			div = entropies[(int)FeatureTypes.Orientation0] + entropies[(int)FeatureTypes.Orientation45] + entropies[(int)FeatureTypes.Orientation90] + entropies[(int)FeatureTypes.Orientation135];
			if(div != 0) div = 1.0 / div;

			m_conspicuityMaps[(int)ConspicuityTypes.Orientation].ForEachPixel(i =>
			{
				m_conspicuityMaps[(int)ConspicuityTypes.Orientation][i] = (entropies[(int)FeatureTypes.Orientation0] * m_featureMaps[(int)FeatureTypes.Orientation0][i]
				                                                          + entropies[(int)FeatureTypes.Orientation45] * m_featureMaps[(int)FeatureTypes.Orientation45][i]
				                                                          + entropies[(int)FeatureTypes.Orientation90] * m_featureMaps[(int)FeatureTypes.Orientation90][i]
				                                                          + entropies[(int)FeatureTypes.Orientation135] * m_featureMaps[(int)FeatureTypes.Orientation135][i]) * div;
			});

			timer.Stop();
			DebugService.DisplayMessage("Build Conspicuity maps time: " + timer.ElapsedMilliseconds);
		}

		public ImageBuffer GetFeatureMap(FeatureTypes type)
		{
			return m_featureMaps[(int)type];
		}

		public ImageBuffer GetConspicuityMap(ConspicuityTypes type)
		{
			return m_conspicuityMaps[(int)type];
		}

		public ImageBuffer GetDirectSaliencyMap()
		{
			// The accumulator is a new buffer created from the first conspicuity map. Each map is
			// boosted through a copy, so the stored conspicuity maps are not passed to the boost.
			ImageBuffer conspMap = m_conspicuityMaps[0].CreateFrom(); // this assumes that we have at least 1 map

			for(int k = 0; k < m_conspicuityMaps.Length; k++)
				conspMap += Utilities.ScarcityBoost(m_conspicuityMaps[k].CreateCopy());

			ImageBuffer resizedMap = new ImageBuffer(m_source.Width, m_source.Height, BufferFormat.FormatGrayScale);
			Scale.FastResize(conspMap, resizedMap, DownsamplingMethod.NearestNeighbor, UpsamplingMethod.NearestNeighbor);

			// The blur uses the same sizing as HeatMap's fixation Gaussian. For a 640x480 source
			// with FoveaSize 0.15, size = ceil(640*0.15*2) = 192, and sigma is 0.3*192/2 = 28.8
			// pixels in both directions. The result is then stretched to 0..255.
			int size = (int)Math.Ceiling(Math.Max(m_source.Width, m_source.Height) * m_foveaSize * 2);
			Blur.Gaussian(resizedMap, 0.3 * size / 2.0, 0.3 * size / 2.0);
			return Normalize.MinMax(resizedMap, 0.0, 255.0);
		}

		#region Private Methods
		private void AllocateMemory()
		{
			// Integer division sets the map size, and downscaling values below 1 act as 1; a
			// 640x480 source with downscaling 4 gives 160x120 maps. The buffers are replaced, not
			// resized, so buffers returned earlier by GetFeatureMap or GetConspicuityMap stop
			// being updated.
			int width = m_source.Width / Math.Max(m_mapsDownscaling, 1);
			int height = m_source.Height / Math.Max(m_mapsDownscaling, 1);

			for(int i = 0; i < m_featureMaps.Length; i++)
				m_featureMaps[i] = new ImageBuffer(width, height, BufferFormat.FormatGrayScale);

			for(int i = 0; i < m_conspicuityMaps.Length; i++)
				m_conspicuityMaps[i] = new ImageBuffer(width, height, BufferFormat.FormatGrayScale);
		}

		
		private void MotionCenterSurround(ImageBuffer lChannel)
		{
			// When motion is disabled or no frame arrived, the motion feature maps are not written
			// and keep their earlier contents.
			if(m_motionEnabled && (lChannel != null)) {
				ImageBuffer diffChannel = lChannel.CreateFrom();
				// The difference is the absolute luminance change from the stored previous frame.
				diffChannel.ForEachPixel(i => diffChannel[i] = Math.Abs(m_previousFrame[i] - lChannel[i]));

				// Compute motion CenterSurround maps
				Pyramid diffPyr = Pyramid.BuildBox(diffChannel, m_maxScale + 1);
				m_motionCS = new CenterSurroundPyr(diffPyr, m_minScale, m_maxScale, m_surroundSize);
				m_motionCS.SumAllScales(m_featureMaps[(int)FeatureTypes.MotionOn], OnOff.On);
				m_motionCS.SumAllScales(m_featureMaps[(int)FeatureTypes.MotionOff], OnOff.Off);

				// This copy must stay last, because the difference above reads the previous frame
				// before it is overwritten.
				Blit.Copy(lChannel, m_previousFrame);
			}
		}

		private void IntensityCenterSurround(IntegralImage lIntegral)
		{
			// Compute intensity CenterSurround maps
			if((lIntegral != null) && !m_retinalFilter) {
				m_lCS = new CenterSurroundPyr(lIntegral, m_minScale, m_maxScale, m_surroundSize);
			}

			if(m_retinalFilter) {
				// The retinal variant is centred on the last fixation with a radius of
				// ceil(max(width, height)*FoveaSize), for example 96 pixels for a 640x480 source
				// at 0.15. It sums straight into the feature maps without keeping an operator in a
				// field.
				CenterSurroundCol csIntensity = new CenterSurroundCol(lIntegral, m_minScale, m_maxScale, m_surroundSize, m_lastFixation, (int)Math.Ceiling(Math.Max(m_source.Width, m_source.Height) * m_foveaSize));
				csIntensity.SumAllScales(m_featureMaps[(int)FeatureTypes.IntensityOn], OnOff.On);
				csIntensity.SumAllScales(m_featureMaps[(int)FeatureTypes.IntensityOff], OnOff.Off);
			}

			if(lIntegral != null && !m_retinalFilter) {
				m_lCS.SumAllScales(m_featureMaps[(int)FeatureTypes.IntensityOn], OnOff.On);
				m_lCS.SumAllScales(m_featureMaps[(int)FeatureTypes.IntensityOff], OnOff.Off);
			}
		}

		private void ColorCenterSurround(IntegralImage rgChannel, IntegralImage byChannel)
		{
			// Compute RG and BY CenterSurround maps
			if((rgChannel != null) && !m_retinalFilter) {
				// Unlike intensity, colour builds a box pyramid from the integral image before the
				// centre-surround step.
				Pyramid rgPyr = Pyramid.BuildBox(rgChannel, m_maxScale + 1);
				m_rgCS = new CenterSurroundPyr(rgPyr, m_minScale, m_maxScale, m_surroundSize);
			}

			if((byChannel != null) && !m_retinalFilter) {
				Pyramid byPyr = Pyramid.BuildBox(byChannel, m_maxScale + 1);
				m_byCS = new CenterSurroundPyr(byPyr, m_minScale, m_maxScale, m_surroundSize);
			}

			if(m_retinalFilter) {
				CenterSurroundCol csCol = new CenterSurroundCol(rgChannel, m_minScale, m_maxScale, m_surroundSize, m_lastFixation, (int)Math.Ceiling(Math.Max(m_source.Width, m_source.Height) * m_foveaSize));

				// The on and off responses of the red-green channel fill ColorR and ColorG, and
				// those of the blue-yellow channel fill ColorB and ColorY. The pyramid path below
				// uses the same mapping.
				csCol.SumAllScales(m_featureMaps[(int)FeatureTypes.ColorR], OnOff.On);
				csCol.SumAllScales(m_featureMaps[(int)FeatureTypes.ColorG], OnOff.Off);

				csCol = new CenterSurroundCol(byChannel, m_minScale, m_maxScale, m_surroundSize, m_lastFixation, (int)Math.Ceiling(Math.Max(m_source.Width, m_source.Height) * m_foveaSize));

				csCol.SumAllScales(m_featureMaps[(int)FeatureTypes.ColorB], OnOff.On);
				csCol.SumAllScales(m_featureMaps[(int)FeatureTypes.ColorY], OnOff.Off);
			}

			if(rgChannel != null && !m_retinalFilter) {
				m_rgCS.SumAllScales(m_featureMaps[(int)FeatureTypes.ColorR], OnOff.On);
				m_rgCS.SumAllScales(m_featureMaps[(int)FeatureTypes.ColorG], OnOff.Off);
			}
			if(byChannel != null && !m_retinalFilter) {
				m_byCS.SumAllScales(m_featureMaps[(int)FeatureTypes.ColorB], OnOff.On);
				m_byCS.SumAllScales(m_featureMaps[(int)FeatureTypes.ColorY], OnOff.Off);
			}
		}

		private void OrientationMaps(IntegralImage lIntegral, IntegralImageR lIntegralR)
		{
			// Compute Orientation maps
			if((lIntegral != null) && !m_retinalFilter) {
				m_oriHV = new OrientedPyr(lIntegral, m_minScale, m_maxScale);
			}
			if((lIntegralR != null) && !m_retinalFilter) {
				m_oriDiag = new OrientedPyr(lIntegralR, m_minScale, m_maxScale);
			}

			if(m_retinalFilter) {
				// In both the retinal and pyramid paths, the plain luminance integral image yields
				// the 0 and 90 degree maps and the R integral image yields the 45 and 135 degree
				// maps.
				OrientedCol csOrientedCollHV = new OrientedCol(lIntegral, m_minScale, m_maxScale, m_lastFixation, (int)Math.Ceiling(Math.Max(m_source.Width, m_source.Height) * m_foveaSize));

				csOrientedCollHV.SumAllScales(m_featureMaps[(int)FeatureTypes.Orientation0], Orientation.Ori0);
				csOrientedCollHV.SumAllScales(m_featureMaps[(int)FeatureTypes.Orientation90], Orientation.Ori90);

				OrientedCol csOrientedCollDiag = new OrientedCol(lIntegralR, m_minScale, m_maxScale, m_lastFixation, (int)Math.Ceiling(Math.Max(m_source.Width, m_source.Height) * m_foveaSize));

				csOrientedCollDiag.SumAllScales(m_featureMaps[(int)FeatureTypes.Orientation45], Orientation.Ori45);
				csOrientedCollDiag.SumAllScales(m_featureMaps[(int)FeatureTypes.Orientation135], Orientation.Ori135);
			}

			if(lIntegral != null && !m_retinalFilter) {
				m_oriHV.SumAllScales(m_featureMaps[(int)FeatureTypes.Orientation0], Orientation.Ori0);
				m_oriHV.SumAllScales(m_featureMaps[(int)FeatureTypes.Orientation90], Orientation.Ori90);
			}
			if(lIntegralR != null && !m_retinalFilter) {
				m_oriDiag.SumAllScales(m_featureMaps[(int)FeatureTypes.Orientation45], Orientation.Ori45);
				m_oriDiag.SumAllScales(m_featureMaps[(int)FeatureTypes.Orientation135], Orientation.Ori135);
			}
		}


		#endregion Private Methods

		#region Private Fields

		// Size of the maps
		private int m_nbframes;
		/// <summary>
		/// Every feature computation reads the scales and surround size on each Update, so changing
		/// them affects the next frame without reallocation; only the downscaling marks a size
		/// change.
		/// </summary>
		private int m_minScale, m_maxScale, m_surroundSize, m_mapsDownscaling;
		private Point m_lastFixation;
		private bool m_sizeChanged;
		private bool m_scarcityBoost; // is Local Scarcity Normalization enabled
		private bool m_retinalFilter; // is Retinal Filter enabled
		private bool m_motionEnabled; // is Motion Conspicuity map computed
		private double m_foveaSize; // size of fovea (relatively to the RF filter radius factor
									// .i.e. radiusRF = fovea.Size * max(width, height))
		
		// Source image buffer
		private ImageBuffer m_source;
		/// <summary>
		/// Sized like the luminance channel and used as the reference for the motion difference.
		/// </summary>
		private ImageBuffer m_previousFrame; // previous frame

		// Maps
		private ImageBuffer[] m_featureMaps;
		private ImageBuffer[] m_conspicuityMaps;

		// CenterSurround containers
		private ICenterSurround m_motionCS;

		/// <summary>
		/// These pyramid operators persist across frames, but they are rebuilt whenever a new frame
		/// arrives with the retinal filter off.
		/// </summary>
		private ICenterSurround m_lCS;
		private ICenterSurround m_rgCS;
		private ICenterSurround m_byCS;

		// Oriented channels
		private IOriented m_oriHV, m_oriDiag;

		// Integral images
		private IntegralImage m_lIntegral;
		private IntegralImage m_rgIntegral;
		private IntegralImage m_byIntegral;
		private IntegralImageR m_lIntegralR;

		#endregion Private Fields
	}
}
