/*
 * Checks ImageBuffer construction, file decoding, border copies, arithmetic, Blit, Statistics and
 * the memory pool. WriteHdr assembles a small Radiance HDR file byte by byte, so the decoder is
 * tested against values known in advance without fixture images. The pool and parallel-copy tests
 * change static DefaultConfig settings and restore them in finally blocks. The class shares the
 * "SharpVision" collection with the filter tests so those global changes never overlap a test
 * running at the same time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using SharpVision;
using SharpVision.Computation;
using SharpVision.Drawing;
using Xunit;

namespace Drararen.Tests
{
    /// <summary>ImageBuffer files, borders, arithmetic, Blit, Statistics and the memory pool.</summary>
    [Collection("SharpVision")]
    public class SharpVisionImageTests
    {
        // Writes a 10x8 Radiance file: row 0 run-length coded (one pixel repeated), row 1 in the newer
        // run-length scanline (runs of R, G and B, literal exponents), the others flat;
        // pixel (x, y) of rows 1 to 7 is R=128 G=64 B=32 with exponent 128 + (x + y) % 4.
        internal static string WriteHdr(string dir, string header)
        {
            string file = Path.Combine(dir, "test.hdr");
            using (FileStream fs = File.Create(file))
            {
                // The header ends with a blank line and then the resolution line: 8 rows top to
                // bottom, 10 columns.
                byte[] head = System.Text.Encoding.ASCII.GetBytes(header + "\n\n-Y 8 +X 10\n");
                fs.Write(head, 0, head.Length);
                // R 128 and B 32 with exponent 130 decode to 128 / 256 * 2^2 = 2.0 and 32 / 256 *
                // 4 = 0.5.
                fs.Write(new byte[] { 128, 64, 32, 130, 1, 1, 1, 9 }, 0, 8);
                // The 2, 2 marker and the width bytes 0, 10 start a new-style scanline. 138 is a
                // run of 10 (138 - 128) for each of R, G and B, and the final 10 announces the ten
                // literal exponents written by the loop below.
                fs.Write(new byte[] { 2, 2, 0, 10, 138, 128, 138, 64, 138, 32, 10 }, 0, 11);
                for (int y = 1; y < 8; y++)
                    for (int x = 0; x < 10; x++)
                        if (y == 1)
                            fs.WriteByte((byte)(128 + (x + y) % 4));
                        else
                            fs.Write(new byte[] { 128, 64, 32, (byte)(128 + (x + y) % 4) }, 0, 4);
            }
            return file;
        }

        /// <summary>
        /// Keeps the load in its own stack frame, so nothing it allocates stays reachable from the
        /// caller's locals when GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ImageBuffer LoadHdr(string file)
        {
            return new ImageBuffer(file);
        }

        [Fact]
        public void HdrFileDecodesToItsValuesAndKeepsThemWhenTheDecoderBufferIsCollected()
        {
            string file = WriteHdr(TestFiles.NewFolder(), "#?RADIANCE\nFORMAT=32-bit_rle_rgbe");
            DefaultConfig.MaxPoolSize = DefaultConfig.MaxPoolSize;   // empties the pool
            ImageBuffer hdr = LoadHdr(file);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Another buffer of the same size is allocated after the collection and kept alive to
            // the end, so the values are checked after freed or pooled memory may have been handed
            // out again.
            ImageBuffer other = new ImageBuffer(10, 8, BufferFormat.FormatColor);

            Assert.Equal(BufferFormat.FormatColor, hdr.Format);
            Assert.Equal(10, hdr.Width);
            Assert.Equal(8, hdr.Height);
            for (int x = 0; x < 10; x++)
            {
                Assert.Equal(2.0, hdr[x, 0, RGB.R]);
                Assert.Equal(0.5, hdr[x, 0, RGB.B]);
            }
            for (int y = 1; y < 8; y++)
                for (int x = 0; x < 10; x++)
                {
                    // Mantissas 128, 64 and 32 over 256 give 0.5, 0.25 and 0.125, each scaled by
                    // 2^((x + y) % 4) from the exponent.
                    double scale = Math.Pow(2, (x + y) % 4);
                    Assert.Equal(0.5 * scale, hdr[x, y, RGB.R]);
                    Assert.Equal(0.25 * scale, hdr[x, y, RGB.G]);
                    Assert.Equal(0.125 * scale, hdr[x, y, RGB.B]);
                }
            GC.KeepAlive(other);
        }

        [Fact]
        public void UnsupportedFilesAndFormatsThrowSharpVisionException()
        {
            string dir = TestFiles.NewFolder();
            ImageBuffer image = new ImageBuffer(4, 4, BufferFormat.FormatGrayScale);
            // An unknown extension fails when saving.
            Assert.Throws<SharpVisionException>(() => image.Save(Path.Combine(dir, "a.xyz")));
            File.WriteAllText(Path.Combine(dir, "b.xyz"), "not an image");
            Assert.Throws<SharpVisionException>(() => new ImageBuffer(Path.Combine(dir, "b.xyz")));
            // A header with a different magic line is rejected, and so is an unknown FORMAT value.
            Assert.Throws<SharpVisionException>(() => new ImageBuffer(WriteHdr(dir, "#?RGBE")));
            Assert.Throws<SharpVisionException>(() => new ImageBuffer(WriteHdr(dir, "#?RADIANCE\nFORMAT=32-bit_rle_xyzw")));
            Assert.Throws<SharpVisionException>(() => new ImageBuffer(4, 4, BufferFormat.Undefined));
            Assert.Throws<SharpVisionException>(() => new ImageBuffer(0, 4, BufferFormat.FormatGrayScale));
            // A three-value Fill and GetChannel are rejected on a grayscale buffer.
            Assert.Throws<SharpVisionException>(() => image.Fill(1, 2, 3));
            Assert.Throws<SharpVisionException>(() => image.GetChannel(0));
        }

        [Fact]
        public void DisposedBufferGoesBackToThePoolAndComesOutCleared()
        {
            int maxPoolSize = DefaultConfig.MaxPoolSize;
            try
            {
                // Assigning the size also resets the pool, as the HDR test relies on; the original
                // size is restored in finally.
                DefaultConfig.MaxPoolSize = 10;
                Assert.True(DefaultConfig.UseMemoryPool);
                ImageBuffer first = new ImageBuffer(23, 17, BufferFormat.FormatGrayScale);
                first.Fill(7);
                first.Dispose();
                // The same-size allocation after Dispose must come back zeroed, even though the
                // disposed block held 7s.
                ImageBuffer second = new ImageBuffer(23, 17, BufferFormat.FormatGrayScale);
                for (int i = 0; i < second.NbValues; i++)
                    Assert.Equal(0, second[i]);
            }
            finally
            {
                DefaultConfig.MaxPoolSize = maxPoolSize;
            }
        }

        [Fact]
        public void BorderModesFillTheBorderByTheirRules()
        {
            ImageBuffer image = new ImageBuffer(3, 2, BufferFormat.FormatGrayScale);
            image.ForEachPixel(i => image[i] = i + 1);   // 1 2 3 / 4 5 6
            // Reads row 3 of a copy with a 2-pixel border, which is image row 1 (4 5 6): two
            // border columns on the left and two on the right.
            Func<ImageBuffer, double[]> row = b => new[] { b[0, 3], b[1, 3], b[5, 3], b[6, 3] };

            Assert.Equal(new double[] { 4, 4, 6, 6 }, row(image.CreateCopyWithBorder(2, BorderMode.Replicate)));
            // Mirror repeats the edge pixel: x = -1 maps to 0 and x = -2 to 1, giving 5, 4 on the
            // left and 6, 5 on the right. Tile wraps with period 3 instead.
            Assert.Equal(new double[] { 5, 4, 6, 5 }, row(image.CreateCopyWithBorder(2, BorderMode.Mirror)));
            Assert.Equal(new double[] { 5, 6, 4, 5 }, row(image.CreateCopyWithBorder(2, BorderMode.Tile)));
            // The fill value is global, so it is reset to 0 in finally for the other tests that
            // pad with Fill.
            DefaultConfig.SetBorderFill(9);
            try
            {
                ImageBuffer filled = image.CreateCopyWithBorder(2, BorderMode.Fill);
                Assert.Equal(new double[] { 9, 9, 9, 9 }, row(filled));
                Assert.Equal(9, filled[3, 0]);
                // ImageWidth is the inner width and Width includes both borders: 3 + 2 * 2 = 7.
                Assert.Equal(3, filled.ImageWidth);
                Assert.Equal(7, filled.Width);
            }
            finally
            {
                DefaultConfig.SetBorderFill(0);
            }
            // The (0, 2) overload adds no columns and two rows at the top and bottom. Mirror maps
            // row 3 to 0 and row -2 to 1; Tile wraps with period 2.
            ImageBuffer mirror = image.CreateCopyWithBorder(0, 2, BorderMode.Mirror);
            ImageBuffer tile = image.CreateCopyWithBorder(0, 2, BorderMode.Tile);
            Assert.Equal(new double[] { 5, 2, 1, 1, 5, 6 },
                new[] { mirror[1, 0], mirror[1, 1], mirror[0, 5], tile[0, 0], tile[1, 1], tile[2, 5] });
            // Each channel's border takes its own fill value, so corners and edges of the 4x4
            // result hold 7, 8 and 9.
            ImageBuffer coloured = new ImageBuffer(2, 2, BufferFormat.FormatColor).CreateCopyWithBorder(1, 7.0, 8.0, 9.0);
            Assert.Equal(new double[] { 7, 8, 9 }, new[] { coloured[0, 0, Channel.C0], coloured[3, 0, Channel.C1], coloured[3, 3, Channel.C2] });
            Assert.Throws<SharpVisionException>(() => image.CreateCopyWithBorder(1, (BorderMode)7));
        }

        [Fact]
        public void ArithmeticAndMathsWorkValueByValue()
        {
            ImageBuffer a = new ImageBuffer(4, 3, BufferFormat.FormatColor);
            ImageBuffer b = new ImageBuffer(4, 3, BufferFormat.FormatColor);
            // Values run from -10 upwards, so negatives, zero and positives are all covered.
            a.ForEachValue(i => a[i] = i - 10);
            b.Fill(2);

            // Operators mix images and scalars value by value; b is 2 everywhere.
            ImageBuffer r = ((a + b) * 3 - a / b) - 1;
            ImageBuffer abs = Maths.Abs(a), pow = Maths.Pow(b, 3), min = Maths.Min(a, b), max = Maths.Max(a, 0.5);
            for (int i = 0; i < a.NbValues; i++)
            {
                Assert.Equal((a[i] + 2) * 3 - a[i] / 2 - 1, r[i]);
                Assert.Equal(Math.Abs(a[i]), abs[i]);
                Assert.Equal(8, pow[i]);
                Assert.Equal(Math.Min(a[i], 2), min[i]);
                Assert.Equal(Math.Max(a[i], 0.5), max[i]);
            }
            Assert.Equal(-a[5], (-a)[5]);
            Assert.Equal(10 - a[5], (10 - a)[5]);
            Assert.Equal(Math.PI / 4, Maths.Atan2(b, b)[0], 12);
            Assert.Equal(Math.PI / 2, Maths.Atan2(b - b, b)[0], 12);   // x = 0, y = 2
            // Operands must match in size and in format.
            Assert.Throws<SharpVisionException>(() => a + new ImageBuffer(3, 3, BufferFormat.FormatColor));
            Assert.Throws<SharpVisionException>(() => a * new ImageBuffer(4, 3, BufferFormat.FormatGrayScale));
        }

        [Fact]
        public void BlitCopiesAddsBlendsAndClipsRectangles()
        {
            ImageBuffer src = new ImageBuffer(4, 3, BufferFormat.FormatColor);
            // Values 1..36, so each copied value identifies its source value.
            src.ForEachValue(i => src[i] = i + 1);
            ImageBuffer dst = new ImageBuffer(5, 5, BufferFormat.FormatColor);
            dst.Fill(100);

            Blit.Copy(src, dst, new Point(3, 3), new Rectangle(1, 0, 3, 3));   // clipped to 2x2
            // The source rectangle starts at column 1, so dst (3, 3) receives src (1, 0) and dst
            // (4, 4) receives src (2, 1); dst (2, 3) is outside the copy and keeps 100.
            Assert.Equal(src[1, 0, Channel.C2], dst[3, 3, Channel.C2]);
            Assert.Equal(src[2, 1, Channel.C0], dst[4, 4, Channel.C0]);
            Assert.Equal(100, dst[2, 3, Channel.C0]);
            // With a negative offset the source is clipped at the top-left: src (1, 1) lands on
            // (0, 0), and columns 3 onward keep 100.
            Blit.Copy(src, dst, new Point(-1, -1));
            Assert.Equal(src[1, 1, Channel.C1], dst[0, 0, Channel.C1]);
            Assert.Equal(100, dst[3, 0, Channel.C1]);

            ImageBuffer gray = new ImageBuffer(3, 3, BufferFormat.FormatGrayScale);
            gray.Fill(4);
            ImageBuffer acc = new ImageBuffer(3, 3, BufferFormat.FormatGrayScale);
            // acc starts at 0. The first Add gives 4 everywhere and the offset Add raises only the
            // lower-right 2x2 to 8. Blend then gives 0.75 * acc + 0.25 * 4, i.e. 4 and 7, which
            // Max with 4 leaves unchanged.
            Blit.Add(gray, acc);
            Blit.Add(gray, acc, new Point(1, 1));
            Blit.Blend(gray, acc, 0.25);
            Blit.Max(gray, acc);
            Assert.Equal(4, acc[0, 0]);
            Assert.Equal(0.75 * 8 + 1, acc[2, 2]);
        }

        [Fact]
        public void WholeBufferCopyCopiesEveryValueWhatEverTheNumberOfTasks()
        {
            int tasks = DefaultConfig.MinParallelLoopSize;
            try
            {
                // The low threshold makes the copy split into parallel chunks; a chunk copied to
                // the wrong offset would show as a mismatch in the modulo-251 pattern.
                DefaultConfig.MinParallelLoopSize = 3;
                ImageBuffer src = new ImageBuffer(178, 178, BufferFormat.FormatGrayScale);
                src.ForEachValue(i => src[i] = i % 251 + 1);
                ImageBuffer copy = src.CreateCopy();
                for (int i = 0; i < src.NbValues; i++)
                    Assert.Equal(src[i], copy[i]);
            }
            finally
            {
                DefaultConfig.MinParallelLoopSize = tasks;
            }
        }

        [Fact]
        public void StatisticsOfADrawnImage()
        {
            ImageBuffer image = new ImageBuffer(6, 4, BufferFormat.FormatGrayScale);
            image.ForEachPixel(i => image[i] = i < 12 ? 10 : 20);   // top half 10, bottom half 20
            image[4, 1] = 50;
            // This leaves eleven 10s, eleven 20s, one 50 and one 1, so the sum is 110 + 220 + 51 =
            // 381.
            image[1, 3] = 1;

            Point maxAt, minAt;
            Assert.Equal(50, Statistics.Max(image, out maxAt));
            Assert.Equal(new Point(4, 1), maxAt);
            Assert.Equal(1, Statistics.Min(image, out minAt));
            Assert.Equal(new Point(1, 3), minAt);
            Assert.Equal(10 * 11 + 20 * 11 + 51, Statistics.Sum(image));
            Assert.Equal(381.0 / 24, Statistics.Mean(image), 12);
            double mean2 = (100.0 * 11 + 400 * 11 + 2500 + 1) / 24;
            // The population variance: the mean of the squares minus the square of the mean.
            Assert.Equal(mean2 - Math.Pow(381.0 / 24, 2), Statistics.Variance(image), 9);
            // With 24 sorted values, index 11 is 10 and index 12 is 20; the result is 20, not
            // their mean 15.
            Assert.Equal(20, Statistics.Median(image));

            var maxima = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<double, Point>>();
            Statistics.LocalMax(image, maxima);
            // LocalMax collects value and position pairs, and the lone 50 must be among them.
            Assert.Contains(maxima, p => p.Value == new Point(4, 1) && p.Key == 50);

            ImageBuffer halves = new ImageBuffer(8, 8, BufferFormat.FormatGrayScale);
            halves.ForEachPixel(i => halves[i] = i < 32 ? 0 : 200);
            // Two equally likely values give exactly one bit, so the logarithm is base 2.
            Assert.Equal(1.0, Statistics.Entropy(halves), 12);

            ImageBuffer masses = new ImageBuffer(4, 1, BufferFormat.FormatGrayScale);
            masses[0] = 1; masses[1] = 1; masses[3] = 2;   // mass 4 centred at 7/4: mu30 = -1.875, over 4 ^ (1 + 3 / 2)
            // The normalization divides by 4^2.5 = 32.
            Assert.Equal(-1.875 / 32, Statistics.NormalizeCentralGeometricMoments(masses, 3, 0), 12);
        }
    }
}
