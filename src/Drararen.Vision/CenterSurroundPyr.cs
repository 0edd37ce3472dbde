using System;
using System.Drawing;
using SharpVision;
using SharpVision.Filters;

namespace Drararen.Vision
{
  /// <summary>
  /// Whole-image center-surround stored in On and Off pyramids; pyramid level k holds scale
  /// startScale + k.
  /// </summary>
  public class CenterSurroundPyr : ICenterSurround
  {
    private const int m_boxSize = 3;

    private int m_startScale;
    private int m_endScale;
    private int m_surroundSize;

    private Pyramid m_onPyramid;
    private Pyramid m_offPyramid;

    /// <summary>
    /// Simple copy Constructor
    /// </summary>
    public CenterSurroundPyr(CenterSurroundPyr source)
    {
      m_startScale = source.m_startScale;
      m_endScale = source.m_endScale;
      m_surroundSize = source.m_surroundSize;

      m_onPyramid = new Pyramid(source.m_onPyramid);
      m_offPyramid = new Pyramid(source.m_offPyramid);
    }

    /// <summary>
    /// The main Constructor that generate Center/Surround for the appendant image
    /// </summary>
    /// <param name="image">The input image</param>
    /// <param name="startScale">The index of the first level to build</param>
    /// <param name="surroundSize">The size of the box blur</param>
    public CenterSurroundPyr(IntegralImage image, int startScale, int endScale, int surroundSize)
    {
      if (image.Format != BufferFormat.FormatGrayScale)
        throw new SharpVisionException("Only grayscale images are supported");

      m_startScale = startScale;
      m_surroundSize = surroundSize;

      // Setup memory on a shrinked version of the main image depending on the startScale
      int widthPyr = image.ImageWidth / (int)Math.Pow(2, startScale);
      // The base level is the image shrunk by 2^startScale: 640x480 with startScale 1 gives
      // 320x240.
      int heightPyr = image.ImageHeight / (int)Math.Pow(2, startScale);
      m_onPyramid = new Pyramid(widthPyr, heightPyr, image.Format, endScale - startScale + 1);
      // The pyramid may hold fewer levels than requested, so m_endScale is taken from NbLevels
      // below, not from endScale.
      m_offPyramid = new Pyramid(widthPyr, heightPyr, image.Format, endScale - startScale + 1);

      // Set the true endScale value depending on the number of possible level in the ImageBuffer
      m_endScale = startScale + m_onPyramid.NbLevels - 1;

      // Generate Pyramid Maps
      for (int i = m_startScale; i <= m_endScale; i++)
      {
        // Calculate current memory location and size of desired blurred images
        int widthBuffer = image.ImageWidth / (int)Math.Pow(2, i);
        // Blurred buffers are allocated at level i size, matching output level i - startScale.
        int heightBuffer = image.ImageHeight / (int)Math.Pow(2, i);
        ImageBuffer blured1 = new ImageBuffer(widthBuffer, heightBuffer, image.Format);
        ImageBuffer blured2 = new ImageBuffer(widthBuffer, heightBuffer, image.Format);

        // Apply fast blur specifying box size depending on the current level
        int widthBox = (i == 0) ? 1 : (int)Math.Pow(2, i - 1) * m_boxSize;
        // Center box is 1 at level 0, then 3, 6, 12...; surround is surroundSize at level 0, then
        // (3+surroundSize)*2^(i-1).
        int heightBox = (i == 0) ? 1 : (int)Math.Pow(2, i - 1) * m_boxSize;
        Blur.FastBox(image, blured1, widthBox, heightBox);
        widthBox = (i == 0) ? surroundSize : (int)Math.Pow(2, i - 1) * (m_boxSize + surroundSize);
        heightBox = (i == 0) ? surroundSize : (int)Math.Pow(2, i - 1) * (m_boxSize + surroundSize);
        Blur.FastBox(image, blured2, widthBox, heightBox);

        // Create Center-Surround operator between the two blurred image to create the required level
        m_onPyramid[i - startScale].ForEachPixel(j =>
        {
          // Here On holds surround above center and Off the magnitude of the reverse.
          double cs = blured2[j] - blured1[j];
          if (cs > 0)
            m_onPyramid[i - startScale][j] = cs;
          else
            m_offPyramid[i - startScale][j] = -cs;
        });
      }
    }

    /// <summary>
    /// Constructor that reuse already calculated pyramid
    /// </summary>
    /// <param name="pyramid">Input pyramid</param>
    /// <param name="startScale">The index of the first level to build</param>
    /// <param name="endScale">The index of the last level to build</param>
    /// <param name="surroundSize">The size of the box blur</param>
    public CenterSurroundPyr(Pyramid pyramid, int startScale, int endScale, int surroundSize)
    {
      // Reuses an existing pyramid: level i itself is the center and one box blur of surroundSize
      // is the surround. The input is indexed by absolute scale, so it needs at least endScale + 1
      // levels; level 0 sets the output size.
      if (pyramid[0].Format != BufferFormat.FormatGrayScale)
        throw new SharpVisionException("Only grayscale images are supported");

      m_startScale = startScale;
      m_endScale = endScale;
      m_surroundSize = surroundSize;

      // Setup memory on a shrinked version of the main image depending on the startScale
      int widthPyr = pyramid[0].Width / (int)Math.Pow(2, startScale);
      int heightPyr = pyramid[0].Height / (int)Math.Pow(2, startScale);
      // m_endScale set above is replaced below by what the output pyramid could hold.
      m_onPyramid = new Pyramid(widthPyr, heightPyr, pyramid[0].Format, endScale - startScale + 1);
      m_offPyramid = new Pyramid(widthPyr, heightPyr, pyramid[0].Format, endScale - startScale + 1);

      // Set the true endScale value depending on the number of possible level in the ImageBuffer
      m_endScale = startScale + m_onPyramid.NbLevels - 1;

      // Generate Pyramid Maps
      for (int i = m_startScale; i <= m_endScale; i++)
      {
        ImageBuffer blured = new ImageBuffer(pyramid[i].Width, pyramid[i].Height, pyramid[i].Format);
        Blur.FastBox(pyramid[i], blured, surroundSize, surroundSize);

        // Create Center-Surround operator between the two blurred image to create the required level
        m_onPyramid[i - startScale].ForEachPixel(j =>
        {
          // Sign is center minus surround here, the reverse of the integral-image constructor: On
          // holds pixels above their surround.
          double cs = pyramid[i][j] - blured[j];
          if (cs > 0)
            m_onPyramid[i - startScale][j] = cs;
          else
            m_offPyramid[i - startScale][j] = -cs;
        });
      }
    }

    /// <summary>
    /// Get the wanted level
    /// </summary>
    /// <param name="scale">The index of the level</param>
    public ImageBuffer this[int scale, OnOff onOff]
    {
      get
      {
        if (scale - m_startScale >= 0 && scale - m_startScale < m_onPyramid.NbLevels)
          return (onOff == OnOff.On) ? m_onPyramid[scale - m_startScale] : m_offPyramid[scale - m_startScale];
        else
          throw new Exception("Index must be between " + m_startScale + " and " + m_endScale + "...");
      }
    }

    /// <summary>
    /// Add retinal blur of given center and size of retina
    /// </summary>
    /// <param name="location">The retina center location</param>
    /// <param name="size">The retina size</param>    
    public void ApplyRetinalBlur(Point location, int size)
    {
      // Zeroes everything outside a size by size square centered on location/2^i in each level, so
      // coarse levels keep a wider part of the image: location (320,240), size 60, level 2 keeps x
      // 50 to 109, y 30 to 89.
      for (int i = m_startScale; i <= m_endScale; i++)
      {
        int factor = (int)Math.Pow(2, i);
        Rectangle visibleZone = new Rectangle(location.X / factor - size / 2, location.Y / factor - size / 2, size, size);
        // Each callback writes only row y of both pyramids.
        m_onPyramid[i - m_startScale].ForEachLine(y =>
        {
          for (int x = 0; x < m_onPyramid[i - m_startScale].Width; x++)
          {
            if (!visibleZone.Contains(new Point(x, y)))
            {
              m_onPyramid[i - m_startScale][x, y] = 0;
              m_offPyramid[i - m_startScale][x, y] = 0;
            }
          }
        });
      }
    }

    /// <summary>
    /// Sum all the maps of the pyramid in a specified one
    /// </summary>
    /// <param name="dest">The destination ImageBuffer</param>
    /// <param name="onOff">Choose On or Off></param>
    public void SumAllScales(ImageBuffer dest, OnOff onOff)
    {
      Pyramid currentPyramid;
      if (onOff == OnOff.On)
        currentPyramid = m_onPyramid;
      else
        currentPyramid = m_offPyramid;

      currentPyramid.SumAllScales(dest, UpsamplingMethod.Bilinear, DownsamplingMethod.Box);
    }

    /// <summary>
    /// Save all levels into PNG file
    /// </summary>
    /// <param name="fileName">Destination file name</param>
    /// <param name="onOff">Choose on or off pyramid</param>
    public void Save(string fileName, OnOff onOff)
    {
      Pyramid currentPyramid;
      if (onOff == OnOff.On)
        currentPyramid = m_onPyramid;
      else
        currentPyramid = m_offPyramid;

      currentPyramid.Save(fileName);
    }
  }
}
