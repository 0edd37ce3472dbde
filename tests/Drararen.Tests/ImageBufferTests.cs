using System.Drawing;
using System.IO;
using SharpVision;
using Xunit;

namespace Drararen.Tests
{
    public class ImageBufferTests
    {
        [Fact]
        public void LoadsGrayAndColourPngAndSavesThemBackUnchanged()
        {
            string dir = TestFiles.NewFolder();
            string gray = Path.Combine(dir, "gray.png"), colour = Path.Combine(dir, "colour.png");
            ImageBuffer drawn = new ImageBuffer(20, 10, BufferFormat.FormatGrayScale);
            drawn.ForEachPixel(i => drawn[i] = (i * 7) % 256);
            drawn.Save(gray);
            using (Bitmap bmp = new Bitmap(20, 10))
            {
                for (int y = 0; y < 10; y++)
                    for (int x = 0; x < 20; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(x * 10, y * 20, 255 - x * 5));
                bmp.Save(colour);
            }

            ImageBuffer g = new ImageBuffer(gray), c = new ImageBuffer(colour);
            Assert.Equal(BufferFormat.FormatGrayScale, g.Format);
            Assert.Equal(BufferFormat.FormatColor, c.Format);
            Assert.Equal(70, g[10, 0]);
            Assert.Equal(30, c[3, 2, RGB.R]);
            Assert.Equal(40, c[3, 2, RGB.G]);
            Assert.Equal(240, c[3, 2, RGB.B]);

            g.Save(Path.Combine(dir, "gray2.png"));
            c.Save(Path.Combine(dir, "colour2.png"));
            ImageBuffer g2 = new ImageBuffer(Path.Combine(dir, "gray2.png"));
            ImageBuffer c2 = new ImageBuffer(Path.Combine(dir, "colour2.png"));
            Assert.Equal(BufferFormat.FormatGrayScale, g2.Format);
            for (int i = 0; i < g.NbValues; i++)
                Assert.Equal(g[i], g2[i]);
            for (int i = 0; i < c.NbValues; i++)
                Assert.Equal(c[i], c2[i]);
        }
    }
}
