/*
 * Builds on and off center-surround maps for each scale from startScale to endScale, each only
 * over a square retina window around a fixation point. The constructor takes two box-filtered
 * versions of the integral image per scale and splits their difference by sign into the two
 * columns. SumAllScales accumulates every level of one column into a destination buffer, placing
 * each at the retina window's position scaled to the destination's resolution. The indexer and
 * Save read the stored levels.
 */
using System;
using System.Drawing;
using SharpVision;
using System.Threading.Tasks;
using SharpVision.Filters;

namespace Drararen.Vision
{
  public class CenterSurroundCol : ICenterSurround
  {
    /// <summary>
    /// Base center box width; from scale 1 upward both box sizes grow by powers of two from it.
    /// </summary>
    private const int m_boxSize = 3;

    /// <summary>
    /// Both arrays are indexed by scale minus m_startScale and hold retinaSize by retinaSize
    /// grayscale buffers.
    /// </summary>
    private ImageBuffer[] m_onColumn;
    private ImageBuffer[] m_offColumn;

    private int m_startScale;
    private int m_endScale;
    private int m_surroundSize;
    /// <summary>
    /// Fixation point in original-image pixels; with m_retinaSize it places each level inside the
    /// destination in SumAllScales.
    /// </summary>
    private Point m_lastLocation;
    private int m_retinaSize;
    /// <summary>
    /// Input image size, used to map the retina window and the level resolutions onto a destination
    /// of any size.
    /// </summary>
    private int m_originalWidth;
    private int m_originalHeight;

    /// <summary>
    /// Simple copy Constructor
    /// </summary>
    public CenterSurroundCol(CenterSurroundCol source)
    {
      m_startScale = source.m_startScale;
      m_endScale = source.m_endScale;
      m_surroundSize = source.m_surroundSize;
      m_lastLocation = source.m_lastLocation;
      m_retinaSize = source.m_retinaSize;
      m_originalWidth = source.m_originalWidth;
      m_originalHeight = source.m_originalHeight;

      // The off arrays are walked with the on-array length; the main constructor always makes both
      // the same length.
      m_onColumn = new ImageBuffer[source.m_onColumn.Length];
      m_offColumn = new ImageBuffer[source.m_offColumn.Length];
      for (int i = 0; i < m_onColumn.Length; i++)
      {
        m_onColumn[i] = source.m_onColumn[i].CreateCopy();
        m_offColumn[i] = source.m_offColumn[i].CreateCopy();
      }
    }

    /// <summary>
    /// The main Constructor that generate Center/Surround for the appendant image
    /// </summary>
    /// <param name="image">The input image</param>
    /// <param name="startScale">The index of the first level to build</param>
    /// <param name="endScale">The index of the last level to build</param>
    /// <param name="location">The center of the retinal blur</param>
    /// <param name="retinaSize">The size of the retinal blur</param>
    public CenterSurroundCol(IntegralImage image, int startScale, int endScale, int surroundSize, Point location, int retinaSize)
    {
      // Save of main parameters
      m_startScale = startScale;

      // Calculate the number of possible levels of the Pyramid/Center-Surround
      int pyramidPossibleNbLevels = (int)Math.Ceiling(Math.Log(Math.Min(image.ImageWidth, image.ImageHeight)) / Math.Log(2));
      // Non-negative endScale is capped at the top possible level; negative endScale counts down
      // from it. For a 640x480 image, ceil(log2(480)) gives 9 levels, so endScale 10 becomes 8 and
      // endScale -2 becomes max(9-2-1, 1) = 6.
      if (endScale >= 0)
        m_endScale = Math.Min(pyramidPossibleNbLevels - 1, endScale);
      else
        m_endScale = Math.Max(pyramidPossibleNbLevels + endScale - 1, 1);
      m_surroundSize = surroundSize;
      m_lastLocation = location;
      m_retinaSize = retinaSize;
      m_originalWidth = image.ImageWidth;
      m_originalHeight = image.ImageHeight;

      // One slot per built scale, so the parallel loop below can fill slots without sharing any.
      m_onColumn = new ImageBuffer[m_endScale - m_startScale + 1];
      m_offColumn = new ImageBuffer[m_endScale - m_startScale + 1];

      Parallel.For(m_startScale, m_endScale + 1, delegate(int i)
      {
        int factor = (int)Math.Pow(2, i);
        // Retina window centred on the fixation point in the coordinates of a level 2^i times
        // smaller, clipped to that level's bounds.
        Rectangle ROI = new Rectangle(location.X / factor - retinaSize / 2, location.Y / factor - retinaSize / 2, retinaSize, retinaSize);
        ROI.Intersect(new Rectangle(0, 0, image.ImageWidth / factor, image.ImageHeight / factor));
        m_onColumn[i - m_startScale] = new ImageBuffer(retinaSize, retinaSize, BufferFormat.FormatGrayScale);
        m_offColumn[i - m_startScale] = new ImageBuffer(retinaSize, retinaSize, BufferFormat.FormatGrayScale);

        ImageBuffer blured1 = new ImageBuffer(retinaSize, retinaSize, image.Format);
        ImageBuffer blured2 = new ImageBuffer(retinaSize, retinaSize, image.Format);

        // Scale 0 uses a 1-pixel center and a surroundSize surround; from scale 1 the center box
        // is 2^(i-1)*3 and the surround is 2^(i-1)*(3+surroundSize), e.g. scale 2 with
        // surroundSize 5 gives 6 and 16.
        int widthBox = (i == 0) ? 1 : (int)Math.Pow(2, i - 1) * m_boxSize;
        int heightBox = (i == 0) ? 1 : (int)Math.Pow(2, i - 1) * m_boxSize;
        Utilities.FastROIBox(image, blured1, widthBox, heightBox, factor, factor, ROI);
        widthBox = (i == 0) ? surroundSize : (int)Math.Pow(2, i - 1) * (m_boxSize + surroundSize);
        heightBox = (i == 0) ? surroundSize : (int)Math.Pow(2, i - 1) * (m_boxSize + surroundSize);
        Utilities.FastROIBox(image, blured2, widthBox, heightBox, factor, factor, ROI);

        m_onColumn[i - m_startScale].ForEachPixel(j =>
        {
          // Surround minus center: a positive value goes to the on map, a zero or negative value
          // is negated into the off map, so each pixel is written in only one of the two.
          double cs = blured2[j] - blured1[j];
          if (cs > 0)
            m_onColumn[i - startScale][j] = cs;
          else
            m_offColumn[i - startScale][j] = -cs;
        });
      });
    }

    /// <summary>
    /// Get the wanted level
    /// </summary>
    /// <param name="scale">The index of the level</param>
    public ImageBuffer this[int scale, OnOff onOff]
    {
      get
      {
        // Valid scales run from m_startScale to m_startScale plus the column length minus one.
        if (scale - m_startScale >= 0 && scale - m_startScale < m_onColumn.Length)
          return (onOff == OnOff.On) ? m_onColumn[scale - m_startScale] : m_offColumn[scale - m_startScale];
        else
          throw new Exception("Index must be between " + m_startScale + " and " + m_endScale + "...");
      }
    }

    /// <summary>
    /// Sum all the maps of the pyramid in a specified one
    /// </summary>
    /// <param name="dest">The destination ImageBuffer</param>
    /// <param name="onOff">Choose On or Off></param>
    public void SumAllScales(ImageBuffer dest, OnOff onOff)
    {
      ImageBuffer[] currentColumn;
      if (onOff == OnOff.On)
        currentColumn = m_onColumn;
      else
        currentColumn = m_offColumn;

      dest.Clear();
      for (int j = m_startScale; j <= m_endScale; j++)
      {
        int factor = (int)Math.Pow(2, j);
        // Ratio of level resolution to destination resolution: with a 640-wide original and
        // 160-wide destination, scale 1 gives 2 (level finer than dest) and scale 3 gives 0.5.
        double scaleX = (double)m_originalWidth / (double)(dest.Width * factor);
        double scaleY = (double)m_originalHeight / (double)(dest.Height * factor);
        
        ImageBuffer currentLevel;
        // A finer level is first box-shrunk to destination resolution, then added directly; a
        // coarser one is kept and sampled bilinearly with a sub-pixel step.
        if (scaleX > 1 || scaleY > 1)
        {
          currentLevel = new ImageBuffer((int)(currentColumn[j - m_startScale].Width / scaleX), (int)(currentColumn[j - m_startScale].Height / scaleY), dest.Format);
          Scale.FastResize(currentColumn[j - m_startScale], currentLevel, DownsamplingMethod.Box, UpsamplingMethod.NearestNeighbor);
          scaleX = 1.0;
          scaleY = 1.0;
        }
        else
        {
          currentLevel = currentColumn[j - m_startScale];
        }

        // Retina window of the level expressed in original pixels, then rescaled to destination
        // pixels and clipped to it.
        Rectangle visibleZone = new Rectangle(m_lastLocation.X - (m_retinaSize / 2) * factor, m_lastLocation.Y - (m_retinaSize / 2) * factor, m_retinaSize * factor, m_retinaSize * factor);
        visibleZone.X = visibleZone.X * dest.Width / m_originalWidth;
        visibleZone.Y = visibleZone.Y * dest.Height / m_originalHeight;
        visibleZone.Width = visibleZone.Width * dest.Width / m_originalWidth;
        visibleZone.Height = visibleZone.Height * dest.Height / m_originalHeight;
        visibleZone.Intersect(new Rectangle(0, 0, dest.Width, dest.Height));

        // Exact 1.0 is only reached through the resize branch or a level whose resolution already
        // matches the destination.
        if(scaleX == 1.0 && scaleY == 1.0)
          SharpVision.Drawing.Blit.Add(currentLevel, dest, new Point(visibleZone.X, visibleZone.Y));
        else
          dest.ParallelFor(0, visibleZone.Height, delegate(int y)
          {
            for (int i = 0; i < visibleZone.Width; i++)
            {
              dest[visibleZone.Left + i, visibleZone.Top + y] = dest[visibleZone.Left + i, visibleZone.Top + y] + currentLevel.GetPixelBilinear(scaleX * i, scaleY * y);
            }
          });
      }
    }

    /// <summary>
    /// Save all levels into PNG file
    /// </summary>
    /// <param name="fileName">Destination file name</param>
    /// <param name="onOff">Choose on or off maps</param>
    public void Save(string fileName, OnOff onOff)
    {
      int index = fileName.LastIndexOf('.');
      for (int i = 0; i < m_onColumn.Length; i++)
      {
        // For "out.png" this writes "out-On-00.png", "out-On-01.png" and so on; the number is the
        // array index, not the scale.
        string finalFileName = fileName.Substring(0, index) + "-" + onOff.ToString() + "-" + i.ToString("00") + fileName.Substring(index);
        if (onOff == OnOff.On)
          m_onColumn[i].Save(finalFileName);
        else
          m_offColumn[i].Save(finalFileName);
      }
    }
  }
}
