/*
 * Exercises the SharpVision filters on small synthetic images whose correct output can be written
 * as a closed-form function of the pixel coordinates. Each test builds its inputs with Gray, or by
 * setting colour pixels directly, then runs one family of operations: colour conversion, blurs,
 * convolution, gradients, thresholds, normalization, scaling, flips, geometric transforms,
 * pyramids or integral images. Results are checked with AssertAll or with explicit value arrays,
 * and error cases expect SharpVisionException. The class is in the "SharpVision" xUnit collection
 * with the image tests, so xUnit never runs the two classes at the same time; the image tests
 * change static DefaultConfig settings.
 */
using System;
using System.Drawing;
using SharpVision;
using SharpVision.Filters;
using Xunit;

namespace Drararen.Tests
{
    /// <summary>SharpVision's filters, scaling, geometry, pyramids and integral images.</summary>
    [Collection("SharpVision")]
    public class SharpVisionFilterTests
    {
        /// <summary>
        /// Fills each pixel with value(x, y), row by row, so a test can pass the same lambda again
        /// as the expected result.
        /// </summary>
        private static ImageBuffer Gray(int width, int height, Func<int, int, double> value)
        {
            ImageBuffer image = new ImageBuffer(width, height, BufferFormat.FormatGrayScale);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    image[x, y] = value(x, y);
            return image;
        }

        /// <summary>
        /// Checks every pixel against expected(x, y) to the given number of decimal digits,
        /// skipping a frame of width margin where border handling departs from the closed form;
        /// with margin 1 on an 8x6 image, x runs 1..6 and y 1..4. It reads the two-index indexer
        /// only.
        /// </summary>
        internal static void AssertAll(ImageBuffer image, Func<int, int, double> expected, int margin = 0, int digits = 9)
        {
            for (int y = margin; y < image.Height - margin; y++)
                for (int x = margin; x < image.Width - margin; x++)
                    Assert.Equal(expected(x, y), image[x, y], digits);
        }

        [Fact]
        public void ColorConvertGivesOpponentAndLuminanceChannels()
        {
            // A two-pixel image, a neutral gray and pure red, whose expected values are easy to
            // derive for every conversion.
            ImageBuffer rgb = new ImageBuffer(2, 1, BufferFormat.FormatColor);
            rgb.SetPixel(0, 0, 60, 60, 60);
            rgb.SetPixel(1, 0, 0, 0, 255);   // red (channels are B, G, R)

            ImageBuffer lrgby = ColorConvert.RGB2LRGBY(rgb, null);
            Assert.Equal(BufferColorSpace.LRGBY, lrgby.ColorSpace);
            // L is the channel mean in both pixels (60, then 255 / 3 = 85), and the neutral gray
            // sits at 127 on both opponent channels.
            Assert.Equal(new double[] { 60, 127, 127, 85, 254.5, 63.25 },
                new[] { lrgby[0, 0, LRGBY.L], lrgby[0, 0, LRGBY.RG], lrgby[0, 0, LRGBY.BY],
                        lrgby[1, 0, LRGBY.L], lrgby[1, 0, LRGBY.RG], lrgby[1, 0, LRGBY.BY] });
            ImageBuffer ycrcb = ColorConvert.RGB2YCrCb(rgb, null);
            Assert.Equal(60, ycrcb[0, 0, YCrCb.Y], 9);
            Assert.Equal(128, ycrcb[0, 0, YCrCb.Cr], 9);
            // The flag picks weighted or plain averaging: true gives 0.299 * 255 for red, false
            // gives 255 / 3 = 85.
            Assert.Equal(0.299 * 255, ColorConvert.RGB2Grayscale(rgb, null, true)[1, 0], 9);
            Assert.Equal(85, ColorConvert.RGB2Grayscale(rgb, null, false)[1, 0], 9);
            // Hue probes in B, G, R order: red, green, blue, a red-blue mix, (R 100, G 200, B 50),
            // a gray and white.
            ImageBuffer hues = new ImageBuffer(7, 1, BufferFormat.FormatColor);
            hues.SetPixel(0, 0, 0, 0, 255);
            hues.SetPixel(1, 0, 0, 255, 0);
            hues.SetPixel(2, 0, 255, 0, 0);
            hues.SetPixel(3, 0, 128, 0, 255);
            hues.SetPixel(4, 0, 50, 200, 100);
            hues.SetPixel(5, 0, 60, 60, 60);
            hues.SetPixel(6, 0, 255, 255, 255);
            ImageBuffer hsv = ColorConvert.RGB2HSV(hues, null);
            // Hues are in degrees. Pixel 3 has R = 255 as max, G = 0 and B = 128, so it lands 60 *
            // 128 / 255 below 360. Pixel 4 has G = 200 as max and min 50, so 120 + 60 * (50 - 100)
            // / 150 = 100.
            double[] expected = { 0, 120, 240, 360 - 128 * 60 / 255.0, 100 };
            for (int x = 0; x < 5; x++)
                Assert.Equal(expected[x], hsv[x, 0, HSV.H], 9);
            // S = (max - min) / max = 150 / 200 = 0.75, and V is the max itself, on the 0..255
            // scale.
            Assert.Equal(0.75, hsv[4, 0, HSV.S], 12);
            Assert.Equal(200, hsv[4, 0, HSV.V]);
            Assert.Equal(new double[] { 0, 0, 60, 0, 0 }, new[] { hsv[5, 0, HSV.H], hsv[5, 0, HSV.S], hsv[5, 0, HSV.V], hsv[6, 0, HSV.H], hsv[6, 0, HSV.S] });
            ImageBuffer hls = ColorConvert.RGB2HLS(hues, null);
            // L is (max + min) / 2 on the 0..255 scale and S is on 0..1. Red gives 127.5 and 1.
            // Pixel 4 gives L = 125 and S = 150 / (200 + 50) = 0.6.
            Assert.Equal(new double[] { 0, 127.5, 1, 100, 125, 0.6 },
                new[] { hls[0, 0, HLS.H], hls[0, 0, HLS.L], hls[0, 0, HLS.S], hls[4, 0, HLS.H], hls[4, 0, HLS.L], hls[4, 0, HLS.S] }, (a, b) => Math.Abs(a - b) < 1e-9);
            // Grays have hue and saturation 0, and L equals the level.
            Assert.Equal(new double[] { 0, 60, 0, 0, 255, 0 },
                new[] { hls[5, 0, HLS.H], hls[5, 0, HLS.L], hls[5, 0, HLS.S], hls[6, 0, HLS.H], hls[6, 0, HLS.L], hls[6, 0, HLS.S] });
            Assert.Equal(-25.5, ColorConvert.RGB2YUV(hues, null)[2, 0, YUV.V], 9);   // blue
            // A red value of 1 is treated as full scale here: the result matches the usual CIE Luv
            // coordinates of pure red. The black pixel must map to zeros rather than dividing by
            // zero.
            ImageBuffer unitRed = new ImageBuffer(2, 1, BufferFormat.FormatColor);
            unitRed.SetPixel(0, 0, 0, 0, 1);   // and a black pixel
            ImageBuffer luv = ColorConvert.XYZ2Luv(ColorConvert.RGB2XYZ(unitRed, null), null);
            Assert.Equal(new double[] { 53.238, 175.007, 37.750, 0, 0, 0 },
                new[] { luv[0, 0, Luv.L], luv[0, 0, Luv.u], luv[0, 0, Luv.v], luv[1, 0, Luv.L], luv[1, 0, Luv.u], luv[1, 0, Luv.v] }, (a, b) => Math.Abs(a - b) < 1e-3);

            // the one-argument calls convert in place and agree with the two-argument ones
            ImageBuffer pixel = new ImageBuffer(1, 1, BufferFormat.FormatColor);
            pixel.SetPixel(0, 0, 50, 200, 100);
            // The XYZ and LMS versions of the pixel feed the conversions that expect those spaces.
            ImageBuffer xyz = ColorConvert.RGB2XYZ(pixel, null);
            ImageBuffer lms = ColorConvert.XYZ2LMS(xyz, null);
            // Each method group is named twice. The two delegate types make the compiler bind the
            // two-argument overload in the first slot and the one-argument overload in the second.
            foreach (var (source, convert, convertInPlace) in new (ImageBuffer, Func<ImageBuffer, ImageBuffer, ImageBuffer>, Func<ImageBuffer, ImageBuffer>)[] {
                (pixel, ColorConvert.RGB2YCrCb, ColorConvert.RGB2YCrCb), (pixel, ColorConvert.RGB2XYZ, ColorConvert.RGB2XYZ),
                (pixel, ColorConvert.RGB2YUV, ColorConvert.RGB2YUV), (pixel, ColorConvert.RGB2HSV, ColorConvert.RGB2HSV),
                (pixel, ColorConvert.RGB2HLS, ColorConvert.RGB2HLS), (xyz, ColorConvert.XYZ2Luv, ColorConvert.XYZ2Luv),
                (xyz, ColorConvert.XYZ2Lab, ColorConvert.XYZ2Lab), (xyz, ColorConvert.XYZ2LMS, ColorConvert.XYZ2LMS),
                (lms, ColorConvert.LMS2AC1C2, ColorConvert.LMS2AC1C2) })
            {
                ImageBuffer expectedPixel = convert(source, null);
                // A copy is converted because the in-place call overwrites its argument, and
                // pixel, xyz and lms are reused by later entries.
                ImageBuffer inPlace = convertInPlace(source.CreateCopy());
                foreach (Channel c in new[] { Channel.C0, Channel.C1, Channel.C2 })
                    Assert.Equal(expectedPixel[0, 0, c], inPlace[0, 0, c], 9);
            }
            // Converters check the colour space of their input: an LRGBY buffer and a plain RGB
            // buffer passed to the wrong converter both throw.
            Assert.Throws<SharpVisionException>(() => ColorConvert.RGB2YCrCb(lrgby, null));
            Assert.Throws<SharpVisionException>(() => ColorConvert.XYZ2Lab(rgb, null));
        }

        [Fact]
        public void BlursOfAConstantImageAreThatConstant()
        {
            ImageBuffer gray = Gray(9, 7, (x, y) => 7);
            // Margin 0 means the border rows and columns must also stay 7, so every default border
            // rule keeps a constant image constant.
            AssertAll(Blur.FastBox(gray, null, 3, 3), (x, y) => 7);
            AssertAll(Blur.Box(gray, gray.CreateFrom(), 5, 3), (x, y) => 7);
            AssertAll(Blur.Gaussian(gray, gray.CreateFrom(), 1.0, 1.0), (x, y) => 7);
            ImageBuffer colour = new ImageBuffer(9, 7, BufferFormat.FormatColor);
            colour.Fill(7, 8, 9);
            // A non-square window on a colour image; one corner, the centre and the opposite
            // corner are each checked in a different channel.
            ImageBuffer blurred = Blur.FastBox(colour, null, 3, 5);
            Assert.Equal(new double[] { 7, 8, 9 }, new[] { blurred[0, 6, Channel.C0], blurred[4, 3, Channel.C1], blurred[8, 0, Channel.C2] });
        }

        [Fact]
        public void BoxBlurAveragesTheNeighbourhoodWithItsBorderMode()
        {
            ImageBuffer spot = Gray(7, 7, (x, y) => x == 3 && y == 3 ? 9 : 0);
            // The 3x3 mean spreads the single 9 as 9 / 9 = 1 over the spot's 3x3 neighbourhood.
            AssertAll(Blur.FastBox(spot, null, 3, 3), (x, y) => Math.Abs(x - 3) <= 1 && Math.Abs(y - 3) <= 1 ? 1 : 0);
            ImageBuffer ramp = Gray(7, 5, (x, y) => x * x + 3 * y);
            ImageBuffer box = Blur.Box(ramp, ramp.CreateFrom(), 3, 3);
            // FastBox must match Box on a non-linear ramp at every pixel, borders included, so
            // both use the same default border rule.
            AssertAll(Blur.FastBox(ramp, null, 3, 3), (x, y) => box[x, y]);
            // Fill mode pads with the border fill, which is 0 here because the border test
            // restores it to 0. The corner window holds four 9s, giving 36 / 9 = 4; an edge window
            // holds six, giving 6.
            ImageBuffer corner = Blur.FastBox(Gray(5, 5, (x, y) => 9), null, 3, 3, BorderMode.Fill);
            Assert.Equal(4, corner[0, 0], 9);
            Assert.Equal(6, corner[2, 0], 9);
            Assert.Equal(9, corner[2, 2], 9);
        }

        [Fact]
        public void ConvolutionFollowsTheKernelLayoutAndStep()
        {
            ImageBuffer ramp = Gray(8, 6, (x, y) => x + 10 * y);
            // The single 1 sits in the middle row, left column. The result at x is the pixel at x
            // - 1, and at x = 0 it stays the edge value, as Math.Max shows.
            Kernel left = Kernel.FromArray(new double[,] { { 0, 0, 0 }, { 1, 0, 0 }, { 0, 0, 0 } });
            AssertAll(Convolve.WithKernel(ramp, ramp.CreateFrom(), left), (x, y) => Math.Max(x - 1, 0) + 10 * y);
            // A four-neighbour Laplacian of a linear ramp is zero; the one-pixel margin excludes
            // the edges.
            AssertAll(Convolve.WithKernel(ramp, ramp.CreateFrom(), Kernel.Build3x3Laplacian4()), (x, y) => 0, 1);

            SeparableKernel smooth = SeparableKernel.FromArrays(new double[] { 1, 2, 1 }, new double[] { 1, 2, 1 }, KernelNormalization.Sum);
            // [1, 2, 1] times [1, 2, 1] sums to 16, so the normalized centre is 4 / 16.
            Assert.Equal(0.25, smooth[1, 1], 12);
            AssertAll(Convolve.WithSeparableKernel(ramp, ramp.CreateFrom(), smooth), (x, y) => x + 10 * y, 1);

            ImageBuffer half = new ImageBuffer(4, 3, BufferFormat.FormatGrayScale);
            Convolve.WithSeparableKernel(ramp, half, SeparableKernel.BuildBox(2, 2, KernelNormalization.None));
            // The half-size destination sets a step of 2; each output is the mean of the 2x2 block
            // at (2x, 2y). For example (1, 1) averages 22, 23, 32 and 33 to 27.5.
            AssertAll(half, (x, y) => 2 * x + 0.5 + 10 * (2 * y + 0.5));
            Convolve.WithSeparableKernel(ramp, half, SeparableKernel.Build1x3YDerivative(KernelNormalization.None));
            // Each value is the source one row above minus one row below on the stepped grid: 10 *
            // (2y - 1) - 10 * (2y + 1) = -20. In row 0 the row above is the edge row itself,
            // giving -10.
            AssertAll(half, (x, y) => y == 0 ? -10 : -20);
            Convolve.WithSeparableKernel(ramp, half, SeparableKernel.Build3x1XDerivative(KernelNormalization.None));
            AssertAll(half, (x, y) => x == 0 ? -1 : -2);
            // A 5x4 destination is neither the 8x6 source size nor its half, so the call is
            // rejected.
            Assert.Throws<SharpVisionException>(() => Convolve.WithKernel(ramp, new ImageBuffer(5, 4, BufferFormat.FormatGrayScale), left));
        }

        [Fact]
        public void GradientOfARampIsItsSlope()
        {
            ImageBuffer ramp = Gray(8, 8, (x, y) => 2 * x + 5 * y);
            Gradient sobel = new Gradient(ramp, GradientType.Sobel3x3);
            // The Sobel outputs are -2 times the slope (-4 for 2, -10 for 5), the same sign as the
            // derivative kernels above.
            AssertAll(sobel.X, (x, y) => -4, 1);
            AssertAll(sobel.Y, (x, y) => -10, 1);
            Gradient simple = new Gradient(ramp, GradientType.Derivative2x1);
            // The two-point derivative gives minus the slope.
            Assert.Equal(-2, simple.X[3, 3], 9);
            Assert.Equal(-5, simple.Y[3, 3], 9);
            Assert.Throws<SharpVisionException>(() => new Gradient(ramp, (GradientType)9));
        }

        [Fact]
        public void ThresholdsKeepOrDropValuesAroundTheLevel()
        {
            ImageBuffer ramp = Gray(6, 1, (x, y) => x);
            // Level 3 counts as passing in both Binary and BinaryInv, so the value 3 becomes 1 in
            // each.
            AssertAll(Threshold.Binary(ramp, ramp.CreateFrom(), 3), (x, y) => x >= 3 ? 1 : 0);
            AssertAll(Threshold.BinaryInv(ramp, ramp.CreateFrom(), 3), (x, y) => x <= 3 ? 1 : 0);
            // Mask keeps the original value at or above the level instead of 1.
            AssertAll(Threshold.Mask(ramp, ramp.CreateFrom(), 3), (x, y) => x >= 3 ? x : 0);
            ImageBuffer spot = Gray(7, 7, (x, y) => x == 3 && y == 3 ? 9 : 1);
            ImageBuffer adaptive = Threshold.Adaptive(spot, spot.CreateFrom(), 3, DownsamplingMethod.Box, 1, 0);
            // The spot passes, its left neighbour fails and a far corner of the flat background
            // passes.
            Assert.Equal(new double[] { 1, 0, 1 }, new[] { adaptive[3, 3], adaptive[2, 3], adaptive[0, 0] });
            ImageBuffer colour = new ImageBuffer(6, 1, BufferFormat.FormatColor);
            Assert.Throws<SharpVisionException>(() => Threshold.Binary(colour, colour, 3));
            // Adaptive thresholding accepts Box downsampling but rejects NearestNeighbor.
            Assert.Throws<SharpVisionException>(() => Threshold.Adaptive(spot, spot.CreateFrom(), 3, DownsamplingMethod.NearestNeighbor, 1, 0));
        }

        [Fact]
        public void NormalizeStretchesClipsAndDividesBySums()
        {
            ImageBuffer ramp = Gray(5, 2, (x, y) => x + 5 * y);   // 0..9
            // The range 0..9 maps linearly onto -1..1, so 0 becomes -1 and 9 becomes 1.
            AssertAll(Normalize.MinMax(ramp, null, -1, 1), (x, y) => -1 + (x + 5 * y) * 2 / 9.0);
            AssertAll(Normalize.Clip(ramp, null, 2, 6), (x, y) => Math.Min(Math.Max(x + 5 * y, 2), 6));
            // The values 0..9 sum to 45.
            AssertAll(Normalize.DivideBySum(ramp, ramp.CreateFrom()), (x, y) => (x + 5 * y) / 45.0);
            ImageBuffer oneThree = Gray(2, 1, (x, y) => 1 + 2 * x);
            // The values 1 and 3 sum to 4, giving 0.25 and 0.75.
            AssertAll(Normalize.DivideByMaxSum(oneThree, oneThree.CreateFrom()), (x, y) => 0.25 + 0.5 * x);
            // A constant image has zero range and maps to the lower bound instead of failing.
            AssertAll(Normalize.MinMax(Gray(3, 2, (x, y) => 4), null, -1, 1), (x, y) => -1);
            ImageBuffer centred = ramp.CreateFrom();
            Normalize.MeanStdDev(ramp, centred, 10, 2);
            Assert.Equal(10, SharpVision.Computation.Statistics.Mean(centred), 9);
            Assert.Equal(2, SharpVision.Computation.Statistics.StandardDeviation(centred), 9);

            foreach (int width in new[] { 4, 120 })   // the second one is summed in parallel
            {
                ImageBuffer colour = new ImageBuffer(width, 100, BufferFormat.FormatColor);
                // Channel sums are n, 2n and -4n. Both checked results equal the channel value
                // over 2n, the C1 sum.
                colour.Fill(1, 2, -4);
                double n = colour.NbPixels;
                ImageBuffer bySum = Normalize.DivideBySum(colour, colour.CreateFrom());
                Assert.Equal(new double[] { 1 / (2 * n), 1 / n }, new[] { bySum[0, 0, Channel.C0], bySum[3, 2, Channel.C1] });
                // Here the divisor is 4n, the magnitude of the C2 sum.
                Assert.Equal(2 / (4 * n), Normalize.DivideBySumOfAbs(colour, colour.CreateFrom())[1, 1, Channel.C1], 12);
                colour.Fill(1, 2, 3);
                // Sums are n, 2n and 3n, and both results are the value over 3n.
                ImageBuffer byMaxSum = Normalize.DivideByMaxSum(colour, colour.CreateFrom());
                Assert.Equal(new double[] { 1 / (3 * n), 1 / n }, new[] { byMaxSum[0, 0, Channel.C0], byMaxSum[2, 1, Channel.C2] }, (a, b) => Math.Abs(a - b) < 1e-12);
                colour.Fill(-1, -4, 2);   // the most negative channel sum wins
                Assert.Equal(-1 / n, Normalize.DivideByMaxSum(colour, colour.CreateFrom())[1, 1, Channel.C1], 12);
            }
        }

        [Fact]
        public void ScalingResamplesByTheRequestedMethod()
        {
            ImageBuffer blocks = Gray(8, 6, (x, y) => x + 10 * y);
            ImageBuffer half = new ImageBuffer(4, 3, BufferFormat.FormatGrayScale);
            // Nearest neighbour keeps the top-left pixel of each 2x2 block: (2x, 2y) holds 2x +
            // 20y.
            AssertAll(Scale.Down2x(blocks, half, DownsamplingMethod.NearestNeighbor), (x, y) => 2 * x + 20 * y);
            AssertAll(Scale.Down2x(blocks, half, DownsamplingMethod.Box), (x, y) => 2 * x + 0.5 + 10 * (2 * y + 0.5));
            AssertAll(Scale.FastResize(blocks, half, DownsamplingMethod.Box, UpsamplingMethod.Bilinear), (x, y) => 2 * x + 0.5 + 10 * (2 * y + 0.5));
            ImageBuffer twice = new ImageBuffer(16, 12, BufferFormat.FormatGrayScale);
            // Each source pixel is repeated over a 2x2 block, hence the integer divisions.
            AssertAll(Scale.Resize(blocks, twice, DownsamplingMethod.Box, UpsamplingMethod.NearestNeighbor), (x, y) => x / 2 + 10 * (y / 2));
            // Output (x, y) samples the source at (x / 2, y / 2). Bilinear interpolation is exact
            // on a linear ramp, and the margin skips the edge samples.
            AssertAll(Scale.Resize(blocks, twice, DownsamplingMethod.Box, UpsamplingMethod.Bilinear), (x, y) => x / 2.0 + 5 * y, 1);
            foreach (var (width, height) in new[] { (6, 3), (5, 3), (4, 4), (2, 3) })
                Assert.Throws<SharpVisionException>(() => Scale.Down2x(blocks, new ImageBuffer(width, height, BufferFormat.FormatGrayScale), DownsamplingMethod.Box));
            // A 3x1 destination for a 5x3 source is rejected.
            Assert.Throws<SharpVisionException>(() => Scale.Down2x(Gray(5, 3, (x, y) => 1), new ImageBuffer(3, 1, BufferFormat.FormatGrayScale), DownsamplingMethod.Box));
        }

        [Fact]
        public void FlipsMirrorPixelsWithTheirChannels()
        {
            ImageBuffer colour = new ImageBuffer(3, 2, BufferFormat.FormatColor);
            // Channel offsets 0, 10 and 20 let each value identify both its source pixel and its
            // channel.
            colour.ForEachPixel(i => { colour[i, Channel.C0] = i; colour[i, Channel.C1] = 10 + i; colour[i, Channel.C2] = 20 + i; });
            ImageBuffer copy = Flip.XAxis(colour, null);
            // The one-argument overload flips in place; the copying result and the flipped
            // original are both checked.
            Flip.XAxis(colour);
            foreach (ImageBuffer flipped in new[] { copy, colour })
                for (int y = 0; y < 2; y++)
                    for (int x = 0; x < 3; x++)
                    {
                        // XAxis mirrors columns: the pixel at x came from column 2 - x of the same
                        // row.
                        int i = y * 3 + 2 - x;
                        Assert.Equal(new double[] { i, 10 + i, 20 + i },
                            new[] { flipped[x, y, Channel.C0], flipped[x, y, Channel.C1], flipped[x, y, Channel.C2] });
                    }
            ImageBuffer gray = Gray(3, 3, (x, y) => x + 3 * y);
            AssertAll(Flip.YAxis(gray, null), (x, y) => x + 3 * (2 - y));
            AssertAll(Flip.XAxis(gray, null), (x, y) => 2 - x + 3 * y);

            // quadrants of an odd size: the last column and row stay in place
            Func<int, int, double> swapped = (x, y) => x < 4 && y < 2 ? 1 + (x + 2) % 4 + 5 * ((y + 1) % 2) : 1 + x + 5 * y;
            // Inside the 4x2 area, columns move by 2 modulo 4 and rows 0 and 1 trade places. For
            // example (0, 0) receives pixel (2, 1), whose value is 1 + 2 + 5 = 8.
            AssertAll(Flip.SwapQuadrants(Gray(5, 3, (x, y) => 1 + x + 5 * y), null), swapped);
            ImageBuffer odd = new ImageBuffer(5, 3, BufferFormat.FormatColor);
            // C1 stays 0 and C2 holds the negated index, so the check shows that all channels move
            // together and that none is filled in.
            odd.ForEachPixel(i => { odd[i, Channel.C0] = 1 + i; odd[i, Channel.C2] = -1 - i; });
            foreach (ImageBuffer quadrants in new[] { Flip.SwapQuadrants(odd, null), Flip.SwapQuadrants(odd) })
                for (int y = 0; y < 3; y++)
                    for (int x = 0; x < 5; x++)
                        Assert.Equal(new[] { swapped(x, y), 0, -swapped(x, y) },
                            new[] { quadrants[x, y, Channel.C0], quadrants[x, y, Channel.C1], quadrants[x, y, Channel.C2] });
        }

        [Fact]
        public void GeometricTransformsMovePixelsWhereTheyBelong()
        {
            ImageBuffer image = Gray(5, 5, (x, y) => 1 + x + 5 * y);
            // Output (x, y) takes input (x - 2, y + 1); the two uncovered left columns and the
            // bottom row get the fill value 0.
            AssertAll(GeometricTransform.Translate(image, null, 2, -1, BorderMode.Fill), (x, y) => x >= 2 && y < 4 ? 1 + (x - 2) + 5 * (y + 1) : 0);
            // A 180-degree turn about (2, 2) sends (x, y) to (4 - x, 4 - y), checked to 5 digits.
            AssertAll(GeometricTransform.Rotate(image, null, 180, new Point(2, 2), BorderMode.Replicate, UpsamplingMethod.Bilinear),
                (x, y) => 1 + (4 - x) + 5 * (4 - y), 0, 5);
            // Output (x, y) samples the source at the centre plus its offset rotated by -30
            // degrees. On the ramp x + 10y that sample has a closed form, and margin 2 keeps it
            // inside the image.
            double c = Math.Cos(-Math.PI / 6), s = Math.Sin(-Math.PI / 6);
            AssertAll(GeometricTransform.Rotate(Gray(9, 9, (x, y) => x + 10 * y), null, 30, new Point(4, 4), BorderMode.Replicate, UpsamplingMethod.Bilinear),
                (x, y) => 4 + (x - 4) * c - (y - 4) * s + 10 * (4 + (y - 4) * c + (x - 4) * s), 2);
            ImageBuffer colour = new ImageBuffer(8, 8, BufferFormat.FormatColor);
            colour.Fill(3, 4, 5);
            // Halving keeps the 8x8 size and puts the content, shrunk to 4x4, in [2, 6) on both
            // axes; the rest is fill. (7, 2) lies outside, so C2 there is 0.
            ImageBuffer small = GeometricTransform.Scale(colour, null, 0.5, 0.5, BorderMode.Fill, UpsamplingMethod.Bilinear, DownsamplingMethod.Box);
            Assert.Equal(new double[] { 3, 0, 5, 0 }, new[] { small[3, 3, Channel.C0], small[0, 0, Channel.C0], small[4, 4, Channel.C2], small[7, 2, Channel.C2] });
            ImageBuffer smallGray = GeometricTransform.Scale(Gray(8, 8, (x, y) => 3), null, 0.5, 0.5, BorderMode.Fill, UpsamplingMethod.Bilinear, DownsamplingMethod.Box);
            AssertAll(smallGray, (x, y) => x >= 2 && x < 6 && y >= 2 && y < 6 ? 3 : 0);
        }

        [Fact]
        public void PyramidLevelsHalveTheImage()
        {
            ImageBuffer image = Gray(16, 12, (x, y) => x + 16 * y);
            Pyramid box = Pyramid.BuildBox(image, 10);
            // Asking for 10 levels of a 16x12 image yields 4: 16x12, 8x6, 4x3 and 2x1.
            Assert.Equal(4, box.NbLevels);
            Assert.Equal(new[] { 2, 1 }, new[] { box[3].Width, box[3].Height });
            // Level 1 holds 2x2 block means, e.g. (1, 1) = 2.5 + 16 * 2.5 = 42.5.
            AssertAll(box[1], (x, y) => 2 * x + 0.5 + 16 * (2 * y + 0.5));
            AssertAll(Pyramid.BuildNN(image, 2)[1], (x, y) => 2 * x + 32 * y);
            Assert.Equal(3, Pyramid.BuildGaussian(image, -1).NbLevels);
            Assert.Throws<SharpVisionException>(() => box[4]);

            ImageBuffer constant = Gray(16, 16, (x, y) => 6);
            // A box pyramid built from a compatible integral image of a constant must keep the
            // constant on every level.
            Pyramid fromIntegral = Pyramid.BuildBox(Pyramid.CreateCompatibleIntegralImage(constant, 3, 1), 3);
            for (int i = 0; i < 3; i++)
                AssertAll(fromIntegral[i], (x, y) => 6);
            ImageBuffer sum = new ImageBuffer(16, 16, BufferFormat.FormatGrayScale);
            // All three levels, each 6, are brought to 16x16 and added together: 3 * 6 = 18.
            fromIntegral.SumAllScales(sum, UpsamplingMethod.Bilinear, DownsamplingMethod.Box);
            AssertAll(sum, (x, y) => 18);

            // an odd height: the last row has no row below it in the next level
            Pyramid odd = Pyramid.BuildNN(Gray(4, 5, (x, y) => x + 4 * y), 2);
            Pyramid across = new Pyramid(4, 5, BufferFormat.FormatGrayScale, 1);
            foreach (UpsamplingMethod method in new[] { UpsamplingMethod.Bilinear, UpsamplingMethod.Bicubic, UpsamplingMethod.NearestNeighbor })
                odd.AcrossScaleDiff(across, method);
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 4; x++)
                    Assert.Equal(x % 2 + 4 * (y % 2), across[0][x, y], 9);
        }

        [Fact]
        public void IntegralImagesGiveBoxSums()
        {
            // A non-constant pattern of values 0..4, so that box sums depend on where the window
            // lies.
            ImageBuffer image = Gray(9, 7, (x, y) => (x * 7 + y * 3) % 5);
            ImageBuffer viaIntegral = image.CreateFrom();
            // The integral image is built with a 2-pixel Replicate border and must give the same
            // 3x3 means as the direct blur in that mode.
            Blur.FastBox(new IntegralImage(image, 2, BorderMode.Replicate), viaIntegral, 3, 3);
            ImageBuffer direct = Blur.FastBox(image, null, 3, 3, BorderMode.Replicate);
            AssertAll(viaIntegral, (x, y) => direct[x, y]);
            // The 3x3 sum at (4, 3) must be 9 times the direct blur's mean there.
            Assert.Equal(9 * direct[4, 3], new IntegralImage(image, 2).GetRectSum(4, 3, 3, 3, Channel.C0), 9);

            ImageBuffer colour = new ImageBuffer(9, 7, BufferFormat.FormatColor);
            colour.Fill(1, 2, 3);
            // C1 is 2 everywhere, so the nine-pixel sum is 18.
            Assert.Equal(3 * 3 * 2, new IntegralImage(colour, 2).GetRectSum(4, 3, 3, 3, Channel.C1), 9);

            ImageBuffer constant = Gray(12, 12, (x, y) => 5);
            ImageBuffer rotated = new ImageBuffer(12, 12, BufferFormat.FormatGrayScale);
            // Box blurring through IntegralImageR must keep a constant image constant.
            Blur.FastBox(new IntegralImageR(constant, 4, BorderMode.Replicate), rotated, 2, 2);
            AssertAll(rotated, (x, y) => 5);
        }
    }
}
