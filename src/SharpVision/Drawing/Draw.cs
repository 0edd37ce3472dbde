using System.Linq;

namespace SharpVision.Drawing
{
    /// <summary>
    /// A group of drawing functions
    /// </summary>
    public static class Draw
    {
        #region Circle variants

        #region CirclePoints

        /// <summary>
        /// Writes the eight mirror images of (x, y) in one octant around (cx, cy). Coinciding
        /// points are written more than once, which only works because a plain write can be
        /// repeated.
        /// </summary>
        private static void CirclePoints(ImageBuffer dest, int cx, int cy, int x, int y, double grayLevel)
        {
            dest.SetPixel(cx + x, cy + y, grayLevel);
            dest.SetPixel(cx - x, cy + y, grayLevel);
            dest.SetPixel(cx + x, cy - y, grayLevel);
            dest.SetPixel(cx - x, cy - y, grayLevel);
            dest.SetPixel(cx + y, cy + x, grayLevel);
            dest.SetPixel(cx - y, cy + x, grayLevel);
            dest.SetPixel(cx + y, cy - x, grayLevel);
            dest.SetPixel(cx - y, cy - x, grayLevel);
        }

        /// <summary>
        /// Blending must touch each pixel exactly once, or it is blended twice and comes out too
        /// strong. On the axes (x == 0) and on the diagonal (x == y) some of the eight mirror
        /// images are the same pixel. So the alpha circles use this eight-point form only while 0
        /// &lt; x &lt; y, and use CirclePoints4x and CirclePoints4xy at the two ends.
        /// </summary>
        private static void CirclePoints8(ImageBuffer dest, int cx, int cy, int x, int y, double grayLevel, double alpha)
        {
            // The new value is alpha times the drawn level plus (1 - alpha) times the old level.
            // For example, alpha 0.25 drawing 200 over 100 gives 50 + 75 = 125. Alpha 1 replaces
            // the pixel and alpha 0 leaves it as it was.
            if (dest.IsInside(cx + x, cy + y))
                dest[cx + x, cy + y] = alpha * grayLevel + (1 - alpha) * dest[cx + x, cy + y];
            if (dest.IsInside(cx - x, cy + y))
                dest[cx - x, cy + y] = alpha * grayLevel + (1 - alpha) * dest[cx - x, cy + y];
            if (dest.IsInside(cx + x, cy - y))
                dest[cx + x, cy - y] = alpha * grayLevel + (1 - alpha) * dest[cx + x, cy - y];
            if (dest.IsInside(cx - x, cy - y))
                dest[cx - x, cy - y] = alpha * grayLevel + (1 - alpha) * dest[cx - x, cy - y];
            if (dest.IsInside(cx + y, cy + x))
                dest[cx + y, cy + x] = alpha * grayLevel + (1 - alpha) * dest[cx + y, cy + x];
            if (dest.IsInside(cx - y, cy + x))
                dest[cx - y, cy + x] = alpha * grayLevel + (1 - alpha) * dest[cx - y, cy + x];
            if (dest.IsInside(cx + y, cy - x))
                dest[cx + y, cy - x] = alpha * grayLevel + (1 - alpha) * dest[cx + y, cy - x];
            if (dest.IsInside(cx - y, cy - x))
                dest[cx - y, cy - x] = alpha * grayLevel + (1 - alpha) * dest[cx - y, cy - x];
        }

        /// <summary>
        /// The callers use this only at the start, with x = 0, so it writes the four axis points
        /// once each. The (cx - x) images are left out because they equal the (cx + x) ones when x
        /// is 0.
        /// </summary>
        private static void CirclePoints4x(ImageBuffer dest, int cx, int cy, int x, int y, double grayLevel, double alpha)
        {
            if (dest.IsInside(cx + x, cy + y))
                dest[cx + x, cy + y] = alpha * grayLevel + (1 - alpha) * dest[cx + x, cy + y];
            if (dest.IsInside(cx + x, cy - y))
                dest[cx + x, cy - y] = alpha * grayLevel + (1 - alpha) * dest[cx + x, cy - y];
            if (dest.IsInside(cx + y, cy + x))
                dest[cx + y, cy + x] = alpha * grayLevel + (1 - alpha) * dest[cx + y, cy + x];
            if (dest.IsInside(cx - y, cy + x))
                dest[cx - y, cy + x] = alpha * grayLevel + (1 - alpha) * dest[cx - y, cy + x];
        }

        /// <summary>
        /// Used only when the walk lands exactly on the diagonal (x == y). There the swapped (y, x)
        /// images repeat the (x, y) ones, so only these four are blended.
        /// </summary>
        private static void CirclePoints4xy(ImageBuffer dest, int cx, int cy, int x, int y, double grayLevel, double alpha)
        {
            if (dest.IsInside(cx + x, cy + y))
                dest[cx + x, cy + y] = alpha * grayLevel + (1 - alpha) * dest[cx + x, cy + y];
            if (dest.IsInside(cx - x, cy + y))
                dest[cx - x, cy + y] = alpha * grayLevel + (1 - alpha) * dest[cx - x, cy + y];
            if (dest.IsInside(cx + x, cy - y))
                dest[cx + x, cy - y] = alpha * grayLevel + (1 - alpha) * dest[cx + x, cy - y];
            if (dest.IsInside(cx - x, cy - y))
                dest[cx - x, cy - y] = alpha * grayLevel + (1 - alpha) * dest[cx - x, cy - y];
        }

        /// <summary>
        /// This is the three-channel form of the opaque eight-point write. The same rule on
        /// repeated writes applies.
        /// </summary>
        private static void CirclePoints(ImageBuffer dest, int cx, int cy, int x, int y, double channel1, double channel2, double channel3)
        {
            dest.SetPixel(cx + x, cy + y, channel1, channel2, channel3);
            dest.SetPixel(cx - x, cy + y, channel1, channel2, channel3);
            dest.SetPixel(cx + x, cy - y, channel1, channel2, channel3);
            dest.SetPixel(cx - x, cy - y, channel1, channel2, channel3);
            dest.SetPixel(cx + y, cy + x, channel1, channel2, channel3);
            dest.SetPixel(cx - y, cy + x, channel1, channel2, channel3);
            dest.SetPixel(cx + y, cy - x, channel1, channel2, channel3);
            dest.SetPixel(cx - y, cy - x, channel1, channel2, channel3);
        }

        /// <summary>
        /// This is the three-channel form of the blended eight-point write. Every channel is
        /// blended with the same alpha.
        /// </summary>
        private static void CirclePoints8(ImageBuffer dest, int cx, int cy, int x, int y, double channel1, double channel2, double channel3, double alpha)
        {
            if (dest.IsInside(cx + x, cy + y))
            {
                dest[cx + x, cy + y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx + x, cy + y, Channel.C0];
                dest[cx + x, cy + y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx + x, cy + y, Channel.C1];
                dest[cx + x, cy + y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx + x, cy + y, Channel.C2];
            }
            if (dest.IsInside(cx - x, cy + y))
            {
                dest[cx - x, cy + y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx - x, cy + y, Channel.C0];
                dest[cx - x, cy + y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx - x, cy + y, Channel.C1];
                dest[cx - x, cy + y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx - x, cy + y, Channel.C2];
            }
            if (dest.IsInside(cx + x, cy - y))
            {
                dest[cx + x, cy - y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx + x, cy - y, Channel.C0];
                dest[cx + x, cy - y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx + x, cy - y, Channel.C1];
                dest[cx + x, cy - y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx + x, cy - y, Channel.C2];
            }
            if (dest.IsInside(cx - x, cy - y))
            {
                dest[cx - x, cy - y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx - x, cy - y, Channel.C0];
                dest[cx - x, cy - y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx - x, cy - y, Channel.C1];
                dest[cx - x, cy - y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx - x, cy - y, Channel.C2];
            }
            if (dest.IsInside(cx + y, cy + x))
            {
                dest[cx + y, cy + x, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx + y, cy + x, Channel.C0];
                dest[cx + y, cy + x, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx + y, cy + x, Channel.C1];
                dest[cx + y, cy + x, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx + y, cy + x, Channel.C2];
            }
            if (dest.IsInside(cx - y, cy + x))
            {
                dest[cx - y, cy + x, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx - y, cy + x, Channel.C0];
                dest[cx - y, cy + x, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx - y, cy + x, Channel.C1];
                dest[cx - y, cy + x, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx - y, cy + x, Channel.C2];
            }
            if (dest.IsInside(cx + y, cy - x) && x != 0)
            {
                dest[cx + y, cy - x, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx + y, cy - x, Channel.C0];
                dest[cx + y, cy - x, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx + y, cy - x, Channel.C1];
                dest[cx + y, cy - x, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx + y, cy - x, Channel.C2];
            }
            if (dest.IsInside(cx - y, cy - x) && x != 0)
            {
                dest[cx - y, cy - x, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx - y, cy - x, Channel.C0];
                dest[cx - y, cy - x, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx - y, cy - x, Channel.C1];
                dest[cx - y, cy - x, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx - y, cy - x, Channel.C2];
            }
        }

        private static void CirclePoints4x(ImageBuffer dest, int cx, int cy, int x, int y, double channel1, double channel2, double channel3, double alpha)
        {
            if (dest.IsInside(cx + x, cy + y))
            {
                dest[cx + x, cy + y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx + x, cy + y, Channel.C0];
                dest[cx + x, cy + y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx + x, cy + y, Channel.C1];
                dest[cx + x, cy + y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx + x, cy + y, Channel.C2];
            }
            if (dest.IsInside(cx + x, cy - y))
            {
                dest[cx + x, cy - y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx + x, cy - y, Channel.C0];
                dest[cx + x, cy - y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx + x, cy - y, Channel.C1];
                dest[cx + x, cy - y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx + x, cy - y, Channel.C2];
            }
            if (dest.IsInside(cx + y, cy + x))
            {
                dest[cx + y, cy + x, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx + y, cy + x, Channel.C0];
                dest[cx + y, cy + x, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx + y, cy + x, Channel.C1];
                dest[cx + y, cy + x, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx + y, cy + x, Channel.C2];
            }
            if (dest.IsInside(cx - y, cy + x))
            {
                dest[cx - y, cy + x, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx - y, cy + x, Channel.C0];
                dest[cx - y, cy + x, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx - y, cy + x, Channel.C1];
                dest[cx - y, cy + x, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx - y, cy + x, Channel.C2];
            }
        }

        private static void CirclePoints4xy(ImageBuffer dest, int cx, int cy, int x, int y, double channel1, double channel2, double channel3, double alpha)
        {
            if (dest.IsInside(cx + x, cy + y))
            {
                dest[cx + x, cy + y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx + x, cy + y, Channel.C0];
                dest[cx + x, cy + y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx + x, cy + y, Channel.C1];
                dest[cx + x, cy + y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx + x, cy + y, Channel.C2];
            }
            if (dest.IsInside(cx - x, cy + y))
            {
                dest[cx - x, cy + y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx - x, cy + y, Channel.C0];
                dest[cx - x, cy + y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx - x, cy + y, Channel.C1];
                dest[cx - x, cy + y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx - x, cy + y, Channel.C2];
            }
            if (dest.IsInside(cx + x, cy - y))
            {
                dest[cx + x, cy - y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx + x, cy - y, Channel.C0];
                dest[cx + x, cy - y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx + x, cy - y, Channel.C1];
                dest[cx + x, cy - y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx + x, cy - y, Channel.C2];
            }
            if (dest.IsInside(cx - x, cy - y))
            {
                dest[cx - x, cy - y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[cx - x, cy - y, Channel.C0];
                dest[cx - x, cy - y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[cx - x, cy - y, Channel.C1];
                dest[cx - x, cy - y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[cx - x, cy - y, Channel.C2];
            }
        }

        #endregion

        #region Circle Function definition

        /// <summary>
        /// Draws the outline of a circle into an ImageBuffer
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the circle is drawn</param>
        /// <param name="xCenter">The x coordinate of the center of the circle</param>
        /// <param name="yCenter">The y coordinate of the center of the circle</param>
        /// <param name="radius">The radius of the circle</param>
        /// <param name="grayLevel">The gray value/intensity used for the circle</param>
        public static void Circle(ImageBuffer dest, int xCenter, int yCenter, int radius, double grayLevel)
        {
            // A gray call on a color buffer is passed on with the same value in all three
            // channels. Only gray buffers take the single-value path below.
            if (dest.Format == BufferFormat.FormatColor)
            {
                Circle(dest, xCenter, yCenter, radius, grayLevel, grayLevel, grayLevel);
            }
            else
            {
                int x = 0;
                int y = radius;
                // This is an integer form of the midpoint start value 5/4 - radius. Dropping the
                // fraction does not change which way any later decision goes, because d stays an
                // integer.
                int d = 1 - radius;

                CirclePoints(dest, xCenter, yCenter, x, y, grayLevel);

                // The last pass can step to x > y, as with radius 2, which ends on (2, 1). Those
                // points mirror ones already written. The plain writes are repeatable, so this
                // does no harm here, but it is why the alpha variants use a different loop. A
                // radius of 0 or below never enters the loop, so only the four points at distance
                // |radius| on the axes are drawn.
                while (x < y)
                {
                    x++;
                    // This is the midpoint decision. A negative d keeps y, and the increment uses
                    // the already advanced x. With the old x, 2 * x + 1 is the same as the classic
                    // 2 * x + 3.
                    if (d < 0) d += 2 * x + 1;
                    else
                    {
                        y--;
                        // y must be decremented before this update, because the formula uses the
                        // new x and the new y. With the old values this is the classic 2 * (x - y)
                        // + 5.
                        d += 2 * (x - y) + 1;
                    }

                    CirclePoints(dest, xCenter, yCenter, x, y, grayLevel);
                }
            }
        }

        /// <summary>
        /// Draws the outline of a circle into an ImageBuffer with alpha blending
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the circle is drawn</param>
        /// <param name="xCenter">The x coordinate of the center of the circle</param>
        /// <param name="yCenter">The y coordinate of the center of the circle</param>
        /// <param name="radius">The radius of the circle</param>
        /// <param name="grayLevel">The gray value/intensity used for the circle</param>
        /// <param name="alpha">The transparency of the graphical element in the range from 0 (transparent) to 1 (opaque)</param>
        public static void Circle(ImageBuffer dest, int xCenter, int yCenter, int radius, double grayLevel, double alpha)
        {
            // This forwards to the blended three-channel overload, so the one-blend-per-pixel rule
            // is kept in color buffers as well.
            if (dest.Format == BufferFormat.FormatColor)
            {
                Circle(dest, xCenter, yCenter, radius, grayLevel, grayLevel, grayLevel, alpha);
            }
            else
            {
                int x = 0;
                int y = radius;
                int d = 1 - radius;

                CirclePoints4x(dest, xCenter, yCenter, x, y, grayLevel, alpha);

                // The axis points were drawn before the loop, so x is advanced before each plot.
                // Example for radius 3: d starts at -2. At x = 1, d becomes 1 and the eight points
                // (1, 3) are drawn. At x = 2, y drops to 2, so the loop ends and the diagonal pass
                // draws (2, 2).
                do
                {
                    x++;

                    if (d < 0) d += 2 * x + 1;
                    else
                    {
                        y--;
                        d += 2 * (x - y) + 1;
                    }

                    // The step may have reached or crossed the diagonal, and the eight-point form
                    // must not be used there. Points with x > y mirror points that were already
                    // blended.
                    if (x < y)
                        CirclePoints8(dest, xCenter, yCenter, x, y, grayLevel, alpha);
                } while (x < y);

                // This is true only when the walk hits the diagonal exactly. For radius 1 the walk
                // goes from (0, 1) to (1, 0), so only the four axis points are drawn.
                if (x == y)
                    CirclePoints4xy(dest, xCenter, yCenter, x, y, grayLevel, alpha);
            }
        }

        /// <summary>
        /// Draws the outline of a circle into an ImageBuffer
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the circle is drawn</param>
        /// <param name="xCenter">The x coordinate of the center of the circle</param>
        /// <param name="yCenter">The y coordinate of the center of the circle</param>
        /// <param name="radius">The radius of the circle</param>
        /// <param name="channel1">The value of channel 1</param>
        /// <param name="channel2">The value of channel 2</param>
        /// <param name="channel3">The value of channel 3</param>
        public static void Circle(ImageBuffer dest, int xCenter, int yCenter, int radius, double channel1, double channel2, double channel3)
        {
            // The three-channel overloads reject any buffer that is not FormatColor with a
            // SharpVisionException. The gray overloads never reach this, because they only forward
            // color buffers.
            if (dest.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("Method only valid for Color ImageBuffers.");

            int x = 0;
            int y = radius;
            int d = 1 - radius;

            CirclePoints(dest, xCenter, yCenter, x, y, channel1, channel2, channel3);

            while (x < y)
            {
                x++;

                if (d < 0) d += 2 * x + 1;
                else
                {
                    y--;
                    d += 2 * (x - y) + 1;
                }

                CirclePoints(dest, xCenter, yCenter, x, y, channel1, channel2, channel3);
            }
        }

        /// <summary>
        /// Draws the outline of a circle into an ImageBuffer with alpha blending
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the circle is drawn</param>
        /// <param name="xCenter">The x coordinate of the center of the circle</param>
        /// <param name="yCenter">The y coordinate of the center of the circle</param>
        /// <param name="radius">The radius of the circle</param>
        /// <param name="channel1">The value of channel 1</param>
        /// <param name="channel2">The value of channel 2</param>
        /// <param name="channel3">The value of channel 3</param>
        /// <param name="alpha">The transparency of the graphical element in the range from 0 (transparent) to 1 (opaque)</param>
        public static void Circle(ImageBuffer dest, int xCenter, int yCenter, int radius, double channel1, double channel2, double channel3, double alpha)
        {
            // The shape of the loop matches the gray alpha overload. The helpers change only in
            // that they write three channels.
            if (dest.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("Method only valid for Color ImageBuffers.");

            int x = 0;
            int y = radius;
            int d = 1 - radius;

            CirclePoints4x(dest, xCenter, yCenter, x, y, channel1, channel2, channel3, alpha);

            do
            {
                x++;

                if (d < 0) d += 2 * x + 1;
                else
                {
                    y--;
                    d += 2 * (x - y) + 1;
                }

                if (x < y)
                    CirclePoints8(dest, xCenter, yCenter, x, y, channel1, channel2, channel3, alpha);
            } while (x < y);

            if (x == y)
                CirclePoints4xy(dest, xCenter, yCenter, x, y, channel1, channel2, channel3, alpha);
        }

        #endregion
        #endregion

        #region Line variants

        #region Line definition

        /// <summary>
        /// Draws a line into an ImageBuffer
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the line is drawn</param>
        /// <param name="x0">The horizontal start coordinate of the line</param>
        /// <param name="y0">The vertical start coordinate of the line</param>
        /// <param name="x1">The horizontal end coordinate of the line</param>
        /// <param name="y1">The vertical end coordinate of the line</param>
        /// <param name="grayLevel">The gray value/intensity used for the line</param>
        public static void Line(ImageBuffer dest, int x0, int y0, int x1, int y1, double grayLevel)
        {
            if (dest.Format == BufferFormat.FormatColor)
            {
                Line(dest, x0, y0, x1, y1, grayLevel, grayLevel, grayLevel);
            }
            else
            {
                int dy = y1 - y0;
                int dx = x1 - x0;
                int stepx, stepy;

                if (dy < 0) { dy = -dy; stepy = -1; }
                else stepy = 1;
                if (dx < 0) { dx = -dx; stepx = -1; }
                else stepx = 1;
                // Both deltas are doubled so the half-pixel start error (dx >> 1 or dy >> 1) stays
                // an exact integer. The coordinate differences must therefore stay within half the
                // int range, or the shift overflows.
                dy <<= 1;
                dx <<= 1;

                // Each pixel is checked on its own, so a line that runs partly outside the buffer
                // still draws its visible part. The walk itself still goes through the pixels
                // outside.
                if (dest.IsInside(x0, y0))
                    dest[x0, y0] = grayLevel;
                // The axis with the larger change is stepped by one every iteration. Equal
                // changes, including a single point, go to the y branch. For a single point that
                // branch never loops, so only the start pixel is drawn.
                if (dx > dy)
                {
                    // The error term starts at dy - dx / 2 in doubled units. Example for (0,0) to
                    // (4,2): dx = 8, dy = 4, fraction = 0. The plotted points are (0,0), (1,1),
                    // (2,1), (3,2), (4,2).
                    int fraction = dy - (dx >> 1);
                    // Each pass moves x0 by stepx toward x1, so the loop ends exactly at x1. The
                    // end pixel is included because the plot comes after the step.
                    while (x0 != x1)
                    {
                        // When the error is not negative, the minor axis takes one step.
                        // Subtracting dx brings the error back below the threshold before dy is
                        // added for the next column.
                        if (fraction >= 0)
                        {
                            y0 += stepy;
                            fraction -= dx;
                        }
                        x0 += stepx;
                        fraction += dy;
                        if (dest.IsInside(x0, y0))
                            dest[x0, y0] = grayLevel;
                    }
                }
                else
                {
                    // This mirrors the x branch with the roles of x and y swapped. x moves at most
                    // one pixel per row.
                    int fraction = dx - (dy >> 1);
                    while (y0 != y1)
                    {
                        if (fraction >= 0)
                        {
                            x0 += stepx;
                            fraction -= dy;
                        }
                        y0 += stepy;
                        fraction += dx;
                        if (dest.IsInside(x0, y0))
                            dest[x0, y0] = grayLevel;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a line into an ImageBuffer with alpha blending
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the line is drawn</param>
        /// <param name="x0">The horizontal start coordinate of the line</param>
        /// <param name="y0">The vertical start coordinate of the line</param>
        /// <param name="x1">The horizontal end coordinate of the line</param>
        /// <param name="y1">The vertical end coordinate of the line</param>
        /// <param name="grayLevel">The gray value/intensity used for the line</param>
        /// <param name="alpha">The transparency of the graphical element in the range from 0 (transparent) to 1 (opaque)</param>
        public static void Line(ImageBuffer dest, int x0, int y0, int x1, int y1, double grayLevel, double alpha)
        {
            if (dest.Format == BufferFormat.FormatColor)
            {
                Line(dest, x0, y0, x1, y1, grayLevel, grayLevel, grayLevel, alpha);
            }
            else
            {
                int dy = y1 - y0;
                int dx = x1 - x0;
                int stepx, stepy;

                if (dy < 0) { dy = -dy; stepy = -1; }
                else stepy = 1;
                if (dx < 0) { dx = -dx; stepx = -1; }
                else stepx = 1;
                dy <<= 1;
                dx <<= 1;

                // The start pixel is drawn here, and the loop steps before it plots. Every pixel
                // of the line is therefore blended exactly once.
                if (dest.IsInside(x0, y0))
                    dest[x0, y0] = alpha * grayLevel + (1 - alpha) * dest[x0, y0];

                if (dx > dy)
                {
                    int fraction = dy - (dx >> 1);
                    while (x0 != x1)
                    {
                        if (fraction >= 0)
                        {
                            y0 += stepy;
                            fraction -= dx;
                        }
                        x0 += stepx;
                        fraction += dy;
                        if (dest.IsInside(x0, y0))
                            dest[x0, y0] = alpha * grayLevel + (1 - alpha) * dest[x0, y0];
                    }
                }
                else
                {
                    int fraction = dx - (dy >> 1);
                    while (y0 != y1)
                    {
                        if (fraction >= 0)
                        {
                            x0 += stepx;
                            fraction -= dy;
                        }
                        y0 += stepy;
                        fraction += dx;
                        if (dest.IsInside(x0, y0))
                            dest[x0, y0] = alpha * grayLevel + (1 - alpha) * dest[x0, y0];
                    }
                }
            }
        }

        /// <summary>
        /// Draws a line into an ImageBuffer
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the line is drawn</param>
        /// <param name="x0">The horizontal start coordinate of the line</param>
        /// <param name="y0">The vertical start coordinate of the line</param>
        /// <param name="x1">The horizontal end coordinate of the line</param>
        /// <param name="y1">The vertical end coordinate of the line</param>
        /// <param name="channel1">The value of channel 1</param>
        /// <param name="channel2">The value of channel 2</param>
        /// <param name="channel3">The value of channel 3</param>
        public static void Line(ImageBuffer dest, int x0, int y0, int x1, int y1, double channel1, double channel2, double channel3)
        {
            if (dest.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("Method only valid for Color ImageBuffers.");

            int dy = y1 - y0;
            int dx = x1 - x0;
            int stepx, stepy;

            if (dy < 0) { dy = -dy; stepy = -1; }
            else stepy = 1;
            if (dx < 0) { dx = -dx; stepx = -1; }
            else stepx = 1;
            dy <<= 1;
            dx <<= 1;

            if (dest.IsInside(x0, y0))
            {
                dest[x0, y0, Channel.C0] = channel1;
                dest[x0, y0, Channel.C1] = channel2;
                dest[x0, y0, Channel.C2] = channel3;
            }

            if (dx > dy)
            {
                int fraction = dy - (dx >> 1);
                while (x0 != x1)
                {
                    if (fraction >= 0)
                    {
                        y0 += stepy;
                        fraction -= dx;
                    }
                    x0 += stepx;
                    fraction += dy;
                    if (dest.IsInside(x0, y0))
                    {
                        dest[x0, y0, Channel.C0] = channel1;
                        dest[x0, y0, Channel.C1] = channel2;
                        dest[x0, y0, Channel.C2] = channel3;
                    }
                }
            }
            else
            {
                int fraction = dx - (dy >> 1);
                while (y0 != y1)
                {
                    if (fraction >= 0)
                    {
                        x0 += stepx;
                        fraction -= dy;
                    }
                    y0 += stepy;
                    fraction += dx;
                    if (dest.IsInside(x0, y0))
                    {
                        dest[x0, y0, Channel.C0] = channel1;
                        dest[x0, y0, Channel.C1] = channel2;
                        dest[x0, y0, Channel.C2] = channel3;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a line into an ImageBuffer with alpha blending
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the line is drawn</param>
        /// <param name="x0">The horizontal start coordinate of the line</param>
        /// <param name="y0">The vertical start coordinate of the line</param>
        /// <param name="x1">The horizontal end coordinate of the line</param>
        /// <param name="y1">The vertical end coordinate of the line</param>
        /// <param name="channel1">The value of channel 1</param>
        /// <param name="channel2">The value of channel 2</param>
        /// <param name="channel3">The value of channel 3</param>
        /// <param name="alpha">The transparency of the graphical element in the range from 0 (transparent) to 1 (opaque)</param>
        public static void Line(ImageBuffer dest, int x0, int y0, int x1, int y1, double channel1, double channel2, double channel3, double alpha)
        {
            if (dest.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("Method only valid for Color ImageBuffers.");

            int dy = y1 - y0;
            int dx = x1 - x0;
            int stepx, stepy;

            if (dy < 0) { dy = -dy; stepy = -1; }
            else stepy = 1;
            if (dx < 0) { dx = -dx; stepx = -1; }
            else stepx = 1;
            dy <<= 1;
            dx <<= 1;

            if (dest.IsInside(x0, y0))
            {
                dest[x0, y0, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[x0, y0, Channel.C0];
                dest[x0, y0, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[x0, y0, Channel.C1];
                dest[x0, y0, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[x0, y0, Channel.C2];
            }

            if (dx > dy)
            {
                int fraction = dy - (dx >> 1);
                while (x0 != x1)
                {
                    if (fraction >= 0)
                    {
                        y0 += stepy;
                        fraction -= dx;
                    }
                    x0 += stepx;
                    fraction += dy;
                    if (dest.IsInside(x0, y0))
                    {
                        dest[x0, y0, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[x0, y0, Channel.C0];
                        dest[x0, y0, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[x0, y0, Channel.C1];
                        dest[x0, y0, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[x0, y0, Channel.C2];
                    }
                }
            }
            else
            {
                int fraction = dx - (dy >> 1);
                while (y0 != y1)
                {
                    if (fraction >= 0)
                    {
                        x0 += stepx;
                        fraction -= dy;
                    }
                    y0 += stepy;
                    fraction += dx;
                    if (dest.IsInside(x0, y0))
                    {
                        dest[x0, y0, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[x0, y0, Channel.C0];
                        dest[x0, y0, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[x0, y0, Channel.C1];
                        dest[x0, y0, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[x0, y0, Channel.C2];
                    }
                }
            }
        }

        #endregion
        #endregion

        #region Rect variants

        #region Rect definition

        /// <summary>
        /// Draws the outline of a rectangle into an ImageBuffer
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the rectangle is drawn</param>
        /// <param name="x0">The  horizontal start coordinate of the rectangle</param>
        /// <param name="y0">The vertical start coordinate of the rectangle</param>
        /// <param name="x1">The  horizontal end coordinate of the rectangle</param>
        /// <param name="y1">The vertical end coordinate of the rectangle</param>
        /// <param name="grayLevel">The gray value/intensity used for the rectangle</param>
        public static void Rect(ImageBuffer dest, int x0, int y0, int x1, int y1, double grayLevel)
        {
            if (dest.Format == BufferFormat.FormatColor)
            {
                Rect(dest, x0, y0, x1, y1, grayLevel, grayLevel, grayLevel);
            }
            else
            {
                // The corners are clipped once, and the loops below write without IsInside checks.
                // They rely on the clipped values being valid coordinates.
                y0 = dest.ClipY(y0);
                y1 = dest.ClipY(y1);
                x0 = dest.ClipX(x0);
                x1 = dest.ClipX(x1);

                // The top and bottom edges include both corners. If x0 > x1 after clipping, this
                // loop does not run and neither edge is drawn.
                for (int x = x0; x <= x1; x++)
                {
                    dest[x, y0] = grayLevel;
                    dest[x, y1] = grayLevel;
                }

                // The side edges start at y0 + 1 and end before y1, because the corners were
                // already written by the horizontal loop. In the alpha variants, starting at y0
                // would blend the corners twice. If y1 <= y0 + 1, no side pixels are drawn.
                for (int y = y0 + 1; y < y1; y++)
                {
                    dest[x0, y] = grayLevel;
                    dest[x1, y] = grayLevel;
                }
            }
        }

        /// <summary>
        /// Draws the outline of a rectangle into an ImageBuffer with alpha blending
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the rectangle is drawn</param>
        /// <param name="x0">The  horizontal start coordinate of the rectangle</param>
        /// <param name="y0">The vertical start coordinate of the rectangle</param>
        /// <param name="x1">The  horizontal end coordinate of the rectangle</param>
        /// <param name="y1">The vertical end coordinate of the rectangle</param>
        /// <param name="grayLevel">The gray value/intensity used for the rectangle</param>
        /// <param name="alpha">The transparency of the graphical element in the range from 0 (transparent) to 1 (opaque).</param>
        public static void Rect(ImageBuffer dest, int x0, int y0, int x1, int y1, double grayLevel, double alpha)
        {
            if (dest.Format == BufferFormat.FormatColor)
            {
                Rect(dest, x0, y0, x1, y1, grayLevel, grayLevel, grayLevel, alpha);
            }
            else
            {
                y0 = dest.ClipY(y0);
                y1 = dest.ClipY(y1);
                x0 = dest.ClipX(x0);
                x1 = dest.ClipX(x1);

                // The same corner split as in the opaque version keeps every outline pixel at one
                // blend.
                for (int x = x0; x <= x1; x++)
                {
                    dest[x, y0] = alpha * grayLevel + (1 - alpha) * dest[x, y0];
                    dest[x, y1] = alpha * grayLevel + (1 - alpha) * dest[x, y1];
                }

                for (int y = y0 + 1; y < y1; y++)
                {
                    dest[x0, y] = alpha * grayLevel + (1 - alpha) * dest[x0, y];
                    dest[x1, y] = alpha * grayLevel + (1 - alpha) * dest[x1, y];
                }
            }
        }

        /// <summary>
        /// Draws the outline of a rectangle into an ImageBuffer
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the rectangle is drawn</param>
        /// <param name="x0">The  horizontal start coordinate of the rectangle</param>
        /// <param name="y0">The vertical start coordinate of the rectangle</param>
        /// <param name="x1">The  horizontal end coordinate of the rectangle</param>
        /// <param name="y1">The vertical end coordinate of the rectangle</param>
        /// <param name="channel1">The value of channel 1</param>
        /// <param name="channel2">The value of channel 2</param>
        /// <param name="channel3">The value of channel 3</param>
        public static void Rect(ImageBuffer dest, int x0, int y0, int x1, int y1, double channel1, double channel2, double channel3)
        {
            y0 = dest.ClipY(y0);
            y1 = dest.ClipY(y1);
            x0 = dest.ClipX(x0);
            x1 = dest.ClipX(x1);

            // Here the clipping happens before the format check. The check still comes before any
            // pixel is written, so a rejected buffer is left as it was.
            if (dest.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("Method only valid for Color ImageBuffers.");

            // The three channels of a pixel are written together, so every drawn pixel takes the
            // full color.
            for (int x = x0; x <= x1; x++)
            {
                dest[x, y0, Channel.C0] = channel1;
                dest[x, y0, Channel.C1] = channel2;
                dest[x, y0, Channel.C2] = channel3;
                dest[x, y1, Channel.C0] = channel1;
                dest[x, y1, Channel.C1] = channel2;
                dest[x, y1, Channel.C2] = channel3;
            }

            for (int y = y0 + 1; y < y1; y++)
            {
                dest[x0, y, Channel.C0] = channel1;
                dest[x0, y, Channel.C1] = channel2;
                dest[x0, y, Channel.C2] = channel3;
                dest[x1, y, Channel.C0] = channel1;
                dest[x1, y, Channel.C1] = channel2;
                dest[x1, y, Channel.C2] = channel3;
            }
        }

        /// <summary>
        /// Draws the outline of a rectangle into an ImageBuffer with alpha blending
        /// </summary>
        /// <param name="dest">The ImageBuffer on which the rectangle is drawn</param>
        /// <param name="x0">The  horizontal start coordinate of the rectangle</param>
        /// <param name="y0">The vertical start coordinate of the rectangle</param>
        /// <param name="x1">The  horizontal end coordinate of the rectangle</param>
        /// <param name="y1">The vertical end coordinate of the rectangle</param>
        /// <param name="channel1">The value of channel 1</param>
        /// <param name="channel2">The value of channel 2</param>
        /// <param name="channel3">The value of channel 3</param>
        /// <param name="alpha">The transparency of the graphical element in the range from 0 (transparent) to 1 (opaque).</param>
        public static void Rect(ImageBuffer dest, int x0, int y0, int x1, int y1, double channel1, double channel2, double channel3, double alpha)
        {
            y0 = dest.ClipY(y0);
            y1 = dest.ClipY(y1);
            x0 = dest.ClipX(x0);
            x1 = dest.ClipX(x1);

            // As in the opaque color overload, a non-color buffer is rejected before anything is
            // drawn.
            if (dest.Format != BufferFormat.FormatColor)
                throw new SharpVisionException("Method only valid for Color ImageBuffers.");

            // Every channel is blended with the same alpha, using the formula given for
            // CirclePoints8.
            for (int x = x0; x <= x1; x++)
            {
                dest[x, y0, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[x, y0, Channel.C0];
                dest[x, y0, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[x, y0, Channel.C1];
                dest[x, y0, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[x, y0, Channel.C2];
                dest[x, y1, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[x, y1, Channel.C0];
                dest[x, y1, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[x, y1, Channel.C1];
                dest[x, y1, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[x, y1, Channel.C2];
            }

            for (int y = y0 + 1; y < y1; y++)
            {
                dest[x0, y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[x0, y, Channel.C0];
                dest[x0, y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[x0, y, Channel.C1];
                dest[x0, y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[x0, y, Channel.C2];
                dest[x1, y, Channel.C0] = alpha * channel1 + (1 - alpha) * dest[x1, y, Channel.C0];
                dest[x1, y, Channel.C1] = alpha * channel2 + (1 - alpha) * dest[x1, y, Channel.C1];
                dest[x1, y, Channel.C2] = alpha * channel3 + (1 - alpha) * dest[x1, y, Channel.C2];
            }
        }
        #endregion
        #endregion
    }
}
