/*
 * Applies System.Math functions to image buffers value by value. Each method allocates a new
 * buffer with the source's width, height and format, then fills it through ForEachValue, whose
 * lambda gets an index i that it uses to read the source and write the result, so the source
 * buffers are only read. The two-image methods (Atan2, IEEERemainder, Min, Max) first pass both
 * inputs to Helper.CheckSize and Helper.CheckFormat, so that the same index addresses matching
 * values in both. The scalar overloads of Min and Max compare every value with one constant.
 */
using System.Linq;
using System;

namespace SharpVision.Computation
{
    public static class Maths
    {

        public static ImageBuffer Abs(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Abs(src[i]));

            return dest;
        }

        /// <summary>
        /// Raises each value to the given power; a negative value raised to a fractional power
        /// gives NaN, for example Math.Pow(-4, 0.5).
        /// </summary>
        public static ImageBuffer Pow(ImageBuffer src, double power)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Pow(src[i], power));

            return dest;
        }

        #region Trigonometric functions
        /// <summary>
        /// Sin, Cos and Tan read the values as radians.
        /// </summary>
        public static ImageBuffer Sin(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Sin(src[i]));

            return dest;
        }

        public static ImageBuffer Cos(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Cos(src[i]));

            return dest;
        }

        public static ImageBuffer Tan(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Tan(src[i]));

            return dest;
        }

        /// <summary>
        /// Asin and Acos are defined only on [-1, 1]; any value outside that range becomes NaN.
        /// </summary>
        public static ImageBuffer Asin(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Asin(src[i]));

            return dest;
        }

        public static ImageBuffer Acos(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Acos(src[i]));

            return dest;
        }

        public static ImageBuffer Atan(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Atan(src[i]));

            return dest;
        }

        /// <summary>
        /// Math.Atan2 takes y first, so srcY goes in as the first argument; the result buffer takes
        /// its size and format from srcX.
        /// </summary>
        public static ImageBuffer Atan2(ImageBuffer srcX, ImageBuffer srcY)
        {
            Helper.CheckSize(srcX, srcY);
            Helper.CheckFormat(srcX, srcY);

            ImageBuffer dest = new ImageBuffer(srcX.Width, srcX.Height, srcX.Format);

            srcX.ForEachValue(i => dest[i] = Math.Atan2(srcY[i], srcX[i]));

            return dest;
        }

        public static ImageBuffer Cosh(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Cosh(src[i]));

            return dest;
        }

        public static ImageBuffer Sinh(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Sinh(src[i]));

            return dest;
        }

        public static ImageBuffer Tanh(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Tanh(src[i]));

            return dest;
        }
        #endregion

        #region Rounding functions
        public static ImageBuffer Ceiling(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Ceiling(src[i]));

            return dest;
        }

        public static ImageBuffer Floor(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Floor(src[i]));

            return dest;
        }

        /// <summary>
        /// Math.Round without a MidpointRounding argument rounds halves to the nearest even number:
        /// 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public static ImageBuffer Round(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Round(src[i]));

            return dest;
        }

        /// <summary>
        /// Truncate drops the fraction toward zero, unlike Floor: -1.5 becomes -1 here but -2 in
        /// Floor.
        /// </summary>
        public static ImageBuffer Truncate(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Truncate(src[i]));

            return dest;
        }

        /// <summary>
        /// Divides each value by the value at the same index in divider, using the IEEE remainder:
        /// the quotient is rounded to the nearest integer, so IEEERemainder(5, 3) gives -1, not 2.
        /// </summary>
        public static ImageBuffer IEEERemainder(ImageBuffer src, ImageBuffer divider)
        {
            Helper.CheckSize(src, divider);
            Helper.CheckFormat(src, divider);

            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.IEEERemainder(src[i], divider[i]));

            return dest;
        }
        #endregion

        #region Exponential and logarithm functions
        public static ImageBuffer Exp(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Exp(src[i]));

            return dest;
        }

        /// <summary>
        /// Natural logarithm: 0 becomes negative infinity and negative values become NaN.
        /// </summary>
        public static ImageBuffer Log(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Log(src[i]));

            return dest;
        }

        /// <summary>
        /// Math.Log(a, newBase) divides the natural log of a by the natural log of newBase, so
        /// newBase 1 gives an infinite or NaN result.
        /// </summary>
        public static ImageBuffer Log(ImageBuffer src, double newBase)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Log(src[i], newBase));

            return dest;
        }

        public static ImageBuffer Log10(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Log10(src[i]));

            return dest;
        }
        #endregion

        /// <summary>
        /// Each value becomes -1, 0 or 1 according to its sign.
        /// </summary>
        public static ImageBuffer Sign(ImageBuffer src)
        {
            ImageBuffer dest = new ImageBuffer(src.Width, src.Height, src.Format);

            src.ForEachValue(i => dest[i] = Math.Sign(src[i]));

            return dest;
        }

        #region Max and min
        public static ImageBuffer Min(ImageBuffer src1, ImageBuffer src2)
        {
            Helper.CheckSize(src1, src2);
            Helper.CheckFormat(src1, src2);

            ImageBuffer dest = new ImageBuffer(src1.Width, src1.Height, src1.Format);

            src1.ForEachValue(i => dest[i] = Math.Min(src1[i], src2[i]));

            return dest;
        }

        /// <summary>
        /// Caps every value at val2: with val2 = 255 a value of 300 becomes 255. Chaining this with
        /// Max(src, 0) clamps the buffer to [0, 255].
        /// </summary>
        public static ImageBuffer Min(ImageBuffer src1, double val2)
        {
            ImageBuffer dest = new ImageBuffer(src1.Width, src1.Height, src1.Format);

            src1.ForEachValue(i => dest[i] = Math.Min(src1[i], val2));

            return dest;
        }

        public static ImageBuffer Max(ImageBuffer src1, ImageBuffer src2)
        {
            Helper.CheckSize(src1, src2);
            Helper.CheckFormat(src1, src2);

            ImageBuffer dest = new ImageBuffer(src1.Width, src1.Height, src1.Format);

            src1.ForEachValue(i => dest[i] = Math.Max(src1[i], src2[i]));

            return dest;
        }

        /// <summary>
        /// Raises every value below val2 up to val2; values above it are kept.
        /// </summary>
        public static ImageBuffer Max(ImageBuffer src1, double val2)
        {
            ImageBuffer dest = new ImageBuffer(src1.Width, src1.Height, src1.Format);

            src1.ForEachValue(i => dest[i] = Math.Max(src1[i], val2));

            return dest;
        }
        #endregion
    }
}
