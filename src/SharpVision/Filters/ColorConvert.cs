/*
 * Converts images between colour spaces pixel by pixel, writing the converted channels into a
 * destination buffer and then tagging it with the new colour space. Each two-argument method
 * checks the source's colour space tag first, so conversions chain in a fixed order: RGB feeds
 * XYZ, YUV, YCrCb, HSV, HLS, LRGBY, normalized RGB and grayscale; XYZ feeds Lab, Luv and LMS; LMS
 * feeds AC1C2. The one-argument overloads pass the image as both source and destination. Every
 * three-channel loop copies the source channels into locals before it writes, so the in-place case
 * reads unconverted values. The code treats C2 as red, C1 as green and C0 as blue.
 */
namespace SharpVision.Filters {
    using System;
    using System.Linq;

    /// <summary>
    /// Color conversion functions
    /// </summary>
    /// <remarks>
    /// A parameters destination is only optional if the source and destination is the same
    /// </remarks>
    public static class ColorConvert {

        /// <summary>
        /// Converts in place: the image is both source and destination, so its RGB channels are
        /// overwritten by the LRGBY result and its colour space tag changes.
        /// </summary>
        public static ImageBuffer RGB2LRGBY(ImageBuffer img) {
            return ColorConvert.RGB2LRGBY(img, img);
        }
        /// <summary>
        /// Convert RGB to normalized RGB
        /// </summary>
        /// <param name="img">The source image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2NormalizedRGB(ImageBuffer img) {
            return ColorConvert.RGB2NormalizedRGB(img, img);
        }

        /// <summary>
        /// Convert RGB to YCrCb
        /// </summary>
        /// <param name="img">The source image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2YCrCb(ImageBuffer img) {
            return ColorConvert.RGB2YCrCb(img, img);
        }

        /// <summary>
        /// Convert RGB to XYZ
        /// </summary>
        /// <param name="img">The source image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2XYZ(ImageBuffer img) {
            return ColorConvert.RGB2XYZ(img, img);
        }

        /// <summary>
        /// Convert RGB to YUV
        /// </summary>
        /// <param name="img">The source image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2YUV(ImageBuffer img) {
            return ColorConvert.RGB2YUV(img, img);
        }

        /// <summary>
        /// Convert XYZ to Luv
        /// </summary>
        /// <param name="img">The source image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer XYZ2Luv(ImageBuffer img) {
            return ColorConvert.XYZ2Luv(img, img);
        }

        /// <summary>
        /// Convert XYZ to Lab
        /// </summary>
        /// <param name="img">The source image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer XYZ2Lab(ImageBuffer img) {
            return ColorConvert.XYZ2Lab(img, img);
        }

        /// <summary>
        /// Convert XYZ to LMS
        /// </summary>
        /// <param name="img">The source image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer XYZ2LMS(ImageBuffer img) {
            return ColorConvert.XYZ2LMS(img, img);
        }

        /// <summary>
        /// Convert LMS to A-lms-beta space
        /// </summary>
        /// <param name="img">The sourcce image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer LMS2AC1C2(ImageBuffer img) {
            return ColorConvert.LMS2AC1C2(img, img);
        }

        /// <summary>
        /// Convert RGB to HSV
        /// </summary>
        /// <param name="img">The source image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2HSV(ImageBuffer img) {
            return ColorConvert.RGB2HSV(img, img);
        }

        /// <summary>
        /// Convert RGB to HLS
        /// </summary>
        /// <param name="img">The source image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2HLS(ImageBuffer img) {
            return ColorConvert.RGB2HLS(img, img);
        }
        /// <summary>
        /// Convert RGB to normalized RGB
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2NormalizedRGB(ImageBuffer src, ImageBuffer dst) {
            // A separate destination is replaced by whatever Helper.CheckSizeAndFormat returns.
            // When src and dst are the same object, that check is skipped.
            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            // The tag check runs before the pixel loop, so a source with the wrong colour space
            // throws before any destination pixel is written.
            if (src.ColorSpace != BufferColorSpace.RGB) {
                throw new SharpVisionException("Source ImageBuffer must have a RGB color space");
            }

            dst.ForEachPixel(delegate(int i) {
                var red = src[i, Channel.C2];
                var green = src[i, Channel.C1];
                var blue = src[i, Channel.C0];

                // Each channel is divided by the channel sum and rescaled to 0..255, so the
                // outputs sum to 255 whenever the sum is at least 1. Math.Max keeps the divisor at
                // 1 or more: for black (sum 0) the factor is 1 and all outputs stay 0. Example:
                // r=100, g=50, b=50 gives sum 200 and factor 0.005, so the outputs are 127.5,
                // 63.75 and 63.75.
                var factor = 1.0 / Math.Max(red + green + blue, 1.0);

                dst[i, Channel.C2] = 255 * red * factor;
                dst[i, Channel.C1] = 255 * green * factor;
                dst[i, Channel.C0] = 255 * blue * factor;
            }, true);

            // Later conversions accept this buffer only by its ColorSpace tag, so the tag must
            // match the data just written.
            dst.m_colorSpace = BufferColorSpace.NormalizedRGB;

            return dst;
        }
        /// <summary>
        /// Convert RGB to LRGBY
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2LRGBY(ImageBuffer src, ImageBuffer dst) {
            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            if (src.ColorSpace != BufferColorSpace.RGB) {
                throw new SharpVisionException("Source ImageBuffer must have a RGB color space");
            }

            dst.ForEachPixel(delegate(int i) {
                var r = src[i, Channel.C2];
                var g = src[i, Channel.C1];
                var b = src[i, Channel.C0];

                // Y is the plain mean of the channels. Pr, Pg and Pb are each channel's offset
                // from Y, and Pw is the mean of the red and green offsets. C1 holds half of red
                // minus green and C2 holds half of blue minus Pw, both shifted by 127. Example:
                // r=g=b=100 gives (100, 127, 127); r=200, g=100, b=0 gives Y=100, Pr=100, Pg=0,
                // Pb=-100, Pw=50, so C1=177 and C2=52.
                var Y = (r + g + b) / 3.0;

                var Pr = r - Y;
                var Pg = g - Y;
                var Pb = b - Y;
                var Pw = (Pr + Pg) / 2.0;

                dst[i, Channel.C0] = Y;
                dst[i, Channel.C1] = 127.0 + (Pr - Pg) / 2.0;
                dst[i, Channel.C2] = 127.0 + (Pb - Pw) / 2.0;
            }, true);

            dst.m_colorSpace = BufferColorSpace.LRGBY;

            return dst;
        }
        /// <summary>
        /// Convert RGB to YCrCb
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2YCrCb(ImageBuffer src, ImageBuffer dst) {
            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            if (src.ColorSpace != BufferColorSpace.RGB) {
                throw new SharpVisionException("Source ImageBuffer must have a RGB color space");
            }

            dst.ForEachPixel(delegate(int i) {
                var r = src[i, Channel.C2];
                var g = src[i, Channel.C1];
                var b = src[i, Channel.C0];
                // The luma weights sum to 1.0, so a gray pixel r=g=b=v gives Y=v and both
                // difference channels exactly 128. C1 carries the scaled red difference and C2 the
                // scaled blue difference.
                var Y = 0.299 * r + 0.587 * g + 0.114 * b;

                dst[i, Channel.C0] = Y;
                dst[i, Channel.C1] = (r - Y) * 0.713 + 128.0;
                dst[i, Channel.C2] = (b - Y) * 0.564 + 128.0;
            }, true);

            dst.m_colorSpace = BufferColorSpace.YCrCb;

            return dst;
        }

        /// <summary>
        /// Convert RGB to grayscale
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <param name="psychovisual">Take psychovisual intensity in account</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2Grayscale(ImageBuffer src, ImageBuffer dst, bool psychovisual) {
            // A null destination is allocated here as a grayscale buffer of the source size. A
            // caller-supplied destination must already have grayscale format. Unlike the other
            // conversions, this method does not set m_colorSpace.
            if (dst == null) {
                dst = new ImageBuffer(src.Width, src.Height, BufferFormat.FormatGrayScale);
            }

            Helper.CheckSize(src, dst);

            if (src.ColorSpace != BufferColorSpace.RGB) {
                throw new SharpVisionException("Source ImageBuffer must have a RGB color space");
            }

            if (dst.Format != BufferFormat.FormatGrayScale) {
                throw new SharpVisionException("Destination ImageBuffer must be a grayscale ImageBuffer");
            }

            // Without psychovisual weighting each channel counts equally. With it, the same
            // 0.299/0.587/0.114 weights as in RGB2YCrCb and RGB2YUV apply. Example: pure red 255
            // gives 85 unweighted and about 76.2 weighted.
            if (!psychovisual) {
                dst.ForEachPixel(
                    delegate(int i) { dst[i] = (src[i, Channel.C2] + src[i, Channel.C1] + src[i, Channel.C0]) / 3.0; },
                    true);
            }
            else {
                dst.ForEachPixel(delegate(int i) {
                    dst[i] = 0.299 * src[i, Channel.C2] + 0.587 * src[i, Channel.C1] + 0.114 * src[i, Channel.C0];
                }, true);
            }

            return dst;
        }

        /// <summary>
        /// Convert RGB to XYZ
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2XYZ(ImageBuffer src, ImageBuffer dst) {
            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            if (src.ColorSpace != BufferColorSpace.RGB) {
                throw new SharpVisionException("Source ImageBuffer must have a RGB color space");
            }

            dst.ForEachPixel(delegate(int i) {
                var r = src[i, Channel.C2];
                var g = src[i, Channel.C1];
                var b = src[i, Channel.C0];
                // The second row's weights sum to 1.0, so r=g=b=255 gives Y=255, while X comes out
                // about 242.4 and Z about 277.7.
                dst[i, Channel.C0] = 0.412411 * r + 0.357585 * g + 0.180454 * b;
                dst[i, Channel.C1] = 0.212649 * r + 0.715169 * g + 0.072182 * b;
                dst[i, Channel.C2] = 0.019332 * r + 0.119195 * g + 0.950390 * b;
            }, true);

            dst.m_colorSpace = BufferColorSpace.XYZ;

            return dst;
        }

        /// <summary>
        /// Convert RGB to YUV
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2YUV(ImageBuffer src, ImageBuffer dst) {
            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            if (src.ColorSpace != BufferColorSpace.RGB) {
                throw new SharpVisionException("Source ImageBuffer must have a RGB color space");
            }

            dst.ForEachPixel(delegate(int i) {
                var r = src[i, Channel.C2];
                var g = src[i, Channel.C1];
                var b = src[i, Channel.C0];
                // Y uses the luma weights. The U and V rows each sum to about 0.001, so gray
                // pixels give U and V near 0. No offset is added, so these two channels can be
                // negative.
                dst[i, Channel.C0] = 0.299 * r + 0.587 * g + 0.114 * b;
                dst[i, Channel.C1] = -0.147 * r - 0.289 * g + 0.437 * b;
                dst[i, Channel.C2] = 0.615 * r - 0.514 * g - 0.100 * b;
            }, true);

            dst.m_colorSpace = BufferColorSpace.YUV;

            return dst;
        }

        /// <summary>
        /// Convert XYZ to Lab
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer XYZ2Lab(ImageBuffer src, ImageBuffer dst) {
            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            if (src.ColorSpace != BufferColorSpace.XYZ) {
                throw new SharpVisionException("Source ImageBuffer must have a XYZ color space");
            }

            dst.ForEachPixel(delegate(int i) {
                var x = src[i, Channel.C0];
                var y = src[i, Channel.C1];
                var z = src[i, Channel.C2];
                // L depends on y alone. a and b compare the compressed x and z, each divided by
                // its fixed white value, against compressed y, which enters unscaled. With y = 1.0
                // and x, z at 0.950456 and 1.088754, L is 100 and a = b = 0.
                dst[i, Channel.C0] = L_F(y);
                dst[i, Channel.C1] = 500.0 * (Lab_F(x / 0.950456) - Lab_F(y));
                dst[i, Channel.C2] = 200.0 * (Lab_F(y) - Lab_F(z / 1.088754));
            }, true);

            dst.m_colorSpace = BufferColorSpace.Lab;

            return dst;
        }

        /// <summary>
        /// Uses the cube root above 0.008856 and a straight line below it. The two pieces meet at
        /// the threshold, both giving about 0.2069, so the curve has no jump there.
        /// </summary>
        private static double Lab_F(double x) {
            if (x > 0.008856) {
                return Math.Pow(x, 1.0 / 3.0);
            }
            else {
                return (7.787 * x + 16.0 / 116.0);
            }
        }

        /// <summary>
        /// Uses the same threshold as Lab_F. Above it the result is 116 times the cube root minus
        /// 16, below it 903.3 times x. Both pieces give about 8.0 at 0.008856, and x = 1.0 gives
        /// 100.
        /// </summary>
        private static double L_F(double x) {
            if (x > 0.008856) {
                return 116.0 * Math.Pow(x, 1.0 / 3.0) - 16.0;
            }
            else {
                return 903.3 * x;
            }
        }

        /// <summary>
        /// Convert XYZ to Luv
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer XYZ2Luv(ImageBuffer src, ImageBuffer dst) {
            // The reference-white chromaticities are computed once per call, before the pixel
            // loop: Un is about 0.1978 and Vn about 0.4683.
            double Un = LUv_F(0.950456, 1.0, 1.088754);
            double Vn = LuV_F(0.950456, 1.0, 1.088754);

            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            if (src.ColorSpace != BufferColorSpace.XYZ) {
                throw new SharpVisionException("Source ImageBuffer must have a XYZ color space");
            }

            dst.ForEachPixel(delegate(int i) {
                var x = src[i, Channel.C0];
                var y = src[i, Channel.C1];
                var z = src[i, Channel.C2];
                dst[i, Channel.C0] = L_F(y);
                // u and v scale with the L value just written to dst C0, so a pixel with L = 0
                // always gets u = v = 0. Reading dst here is correct in place too, because x, y
                // and z were already copied out.
                dst[i, Channel.C1] = 13.0 * dst[i, Channel.C0] * (LUv_F(x, y, z) - Un);
                dst[i, Channel.C2] = 13.0 * dst[i, Channel.C0] * (LuV_F(x, y, z) - Vn);
            }, true);

            dst.m_colorSpace = BufferColorSpace.Luv;

            return dst;
        }

        /// <summary>
        /// Both helpers share the denominator x + 15y + 3z. Testing the numerator's variable for
        /// zero returns 0 without dividing, which covers a black pixel where all inputs, and so the
        /// denominator, are 0.
        /// </summary>
        private static double LUv_F(double x, double y, double z) {
            return x == 0.0 ? 0.0 : 4.0 * x / (x + 15.0 * y + 3.0 * z);
        }
        private static double LuV_F(double x, double y, double z) {
            return y == 0.0 ? 0.0 : 9.0 * y / (x + 15.0 * y + 3.0 * z);
        }

        /// <summary>
        /// Convert XYZ to LMS
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer XYZ2LMS(ImageBuffer src, ImageBuffer dst) {
            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            if (src.ColorSpace != BufferColorSpace.XYZ) {
                throw new SharpVisionException("Source ImageBuffer must have a XYZ color space");
            }

            dst.ForEachPixel(delegate(int i) {
                var x = src[i, Channel.C0];
                var y = src[i, Channel.C1];
                var z = src[i, Channel.C2];
                // The third row uses only z. Input (1, 1, 1) gives about 0.6654, 0.3346 and
                // 0.0080.
                dst[i, Channel.C0] = 0.15514 * x + 0.54312 * y - 0.03286 * z;
                dst[i, Channel.C1] = -0.15514 * x + 0.45684 * y + 0.03286 * z;
                dst[i, Channel.C2] = 0.0 * x + 0.0 * y + 0.00801 * z;
            }, true);

            dst.m_colorSpace = BufferColorSpace.LMS;

            return dst;
        }

        /// <summary>
        /// Convert LMS to A-lms-beta space
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer LMS2AC1C2(ImageBuffer src, ImageBuffer dst) {
            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            if (src.ColorSpace != BufferColorSpace.LMS) {
                throw new SharpVisionException("Source ImageBuffer must have a LMS color space");
            }

            dst.ForEachPixel(delegate(int i) {
                // Each channel is replaced by its natural log, so A is a scaled weighted log sum
                // and C1 and C2 are scaled log differences. Equal L, M and S give C1 = C2 = 0. A
                // channel of 0 gives negative infinity and a negative channel gives NaN, and that
                // value carries into every output using that channel.
                var l = Math.Log(src[i, Channel.C0]);
                var m = Math.Log(src[i, Channel.C1]);
                var s = Math.Log(src[i, Channel.C2]);

                dst[i, Channel.C0] = 22.6 * (0.612 * l + 0.369 * m + 0.019 * s);
                dst[i, Channel.C1] = 64.0 * (l - m);
                dst[i, Channel.C2] = 10.0 * (l - s);
            }, true);

            dst.m_colorSpace = BufferColorSpace.AC1C2;

            return dst;
        }

        /// <summary>
        /// Compares C2 with C1 first, then settles the rest against C0 to name the channels holding
        /// the largest and smallest value at pixel i. Ties fall to later branches: when C2 equals
        /// C1 the else branch runs, and a gray pixel returns C0 as both max and min. Example: (C2,
        /// C1, C0) = (200, 50, 100) gives max C2 and min C1.
        /// </summary>
        private static void GetRGBMinMax(ImageBuffer src, int i, out Channel minChannel, out Channel maxChannel) {
            if (src[i, Channel.C2] > src[i, Channel.C1]) {
                if (src[i, Channel.C2] > src[i, Channel.C0]) {
                    maxChannel = Channel.C2;
                }
                else {
                    maxChannel = Channel.C0;
                }

                if (src[i, Channel.C1] < src[i, Channel.C0]) {
                    minChannel = Channel.C1;
                }
                else {
                    minChannel = Channel.C0;
                }
            }
            else {
                if (src[i, Channel.C1] > src[i, Channel.C0]) {
                    maxChannel = Channel.C1;
                }
                else {
                    maxChannel = Channel.C0;
                }

                if (src[i, Channel.C2] < src[i, Channel.C0]) {
                    minChannel = Channel.C2;
                }
                else {
                    minChannel = Channel.C0;
                }
            }
        }

        /// <summary>
        /// Convert RGB to HSV
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2HSV(ImageBuffer src, ImageBuffer dst) {
            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            if (src.ColorSpace != BufferColorSpace.RGB) {
                throw new SharpVisionException("Source ImageBuffer must have a RGB color space");
            }

            dst.ForEachPixel(delegate(int i) {
                Channel minChannel = Channel.C0;
                Channel maxChannel = Channel.C0;

                GetRGBMinMax(src, i, out minChannel, out maxChannel);

                var r = src[i, Channel.C2];
                var g = src[i, Channel.C1];
                var b = src[i, Channel.C0];
                var min = src[i, minChannel];

                // V, the maximum channel, is stored in C2 first and then read back as the maximum
                // when computing S and H.
                dst[i, Channel.C2] = src[i, maxChannel];

                // Black (V = 0) and gray (max equals min) get S = 0 and H = 0, which also avoids
                // dividing by zero below. Otherwise S = (max - min) / max lies in 0..1, and H is
                // in degrees, offset by 0, 120 or 240 according to the maximum channel.
                if (dst[i, Channel.C2] != 0 && dst[i, Channel.C2] != min) {
                    dst[i, Channel.C1] = (dst[i, Channel.C2] - min) / dst[i, Channel.C2];

                    switch (maxChannel) {
                        case Channel.C2:
                            dst[i, Channel.C0] = (g - b) * 60.0 / (dst[i, Channel.C2] - min);
                            break;
                        case Channel.C1:
                            dst[i, Channel.C0] = 120.0 + (b - r) * 60.0 / (dst[i, Channel.C2] - min);
                            break;
                        case Channel.C0:
                            dst[i, Channel.C0] = 240.0 + (r - g) * 60.0 / (dst[i, Channel.C2] - min);
                            break;
                    }

                    // A negative hue arises only when red is the maximum and blue exceeds green,
                    // and adding 360 wraps it. Example: r=255, g=0, b=128 gives (0-128)*60/255 ≈
                    // -30.1, which is stored as about 329.9.
                    if (dst[i, Channel.C0] < 0) {
                        dst[i, Channel.C0] = 360.0 + dst[i, Channel.C0];
                    }
                }
                else {
                    dst[i, Channel.C1] = 0;
                    dst[i, Channel.C0] = 0;
                }
            }, true);

            dst.m_colorSpace = BufferColorSpace.HSV;

            return dst;
        }

        /// <summary>
        /// Convert RGB to HLS
        /// </summary>
        /// <param name="src">The source image</param>
        /// <param name="dst">The destination image</param>
        /// <returns>The destination image</returns>
        public static ImageBuffer RGB2HLS(ImageBuffer src, ImageBuffer dst) {
            if (src != dst) {
                dst = Helper.CheckSizeAndFormat(src, dst);
            }

            if (src.ColorSpace != BufferColorSpace.RGB) {
                throw new SharpVisionException("Source ImageBuffer must have a RGB color space");
            }

            dst.ForEachPixel(delegate(int i) {
                Channel minChannel = Channel.C0;
                Channel maxChannel = Channel.C0;

                GetRGBMinMax(src, i, out minChannel, out maxChannel);

                var r = src[i, Channel.C2];
                var g = src[i, Channel.C1];
                var b = src[i, Channel.C0];
                var max = src[i, maxChannel];
                var min = src[i, minChannel];

                // L is the mean of max and min on the 0..255 scale, stored in C1.
                dst[i, Channel.C1] = (max + min) / 2.0;

                // Zero lightness or max equal to min gives S = 0 and H = 0. Saturation divides the
                // spread by max + min in the darker half and by 510 - (max + min) in the lighter
                // half. The 127.5 split and the 510 term treat channels as spanning 0 to 255.
                // Example: max=200, min=100 gives L=150, so S = 100/210 ≈ 0.476.
                if (dst[i, Channel.C1] != 0 && max != min) {
                    if (dst[i, Channel.C1] <= 127.5) {
                        dst[i, Channel.C2] = (max - min) / (max + min);
                    }
                    else {
                        dst[i, Channel.C2] = (max - min) / (510.0 - (max + min));
                    }

                    // Hue uses the same 60-degree sector formula and negative wrap as RGB2HSV,
                    // with H in C0 and S in C2.
                    switch (maxChannel) {
                        case Channel.C2:
                            dst[i, Channel.C0] = (g - b) * 60.0 / (max - min);
                            break;
                        case Channel.C1:
                            dst[i, Channel.C0] = 120.0 + (b - r) * 60.0 / (max - min);
                            break;
                        case Channel.C0:
                            dst[i, Channel.C0] = 240.0 + (r - g) * 60.0 / (max - min);
                            break;
                    }

                    if (dst[i, Channel.C0] < 0) {
                        dst[i, Channel.C0] = 360.0 + dst[i, Channel.C0];
                    }
                }
                else {
                    dst[i, Channel.C2] = 0;
                    dst[i, Channel.C0] = 0;
                }
            }, true);

            dst.m_colorSpace = BufferColorSpace.HLS;

            return dst;
        }
    }
}
