using System.Diagnostics;
using System.IO;
using SharpVision;
using SharpVision.Capture;
using Xunit;

namespace Drararen.Tests
{
    public class FFmpegReaderTests
    {
        [Fact]
        public void ReadsEachFrameOfAVideoWithTheSquareWhereItWasDrawn()
        {
            // 30 frames (H.264, which holds back B-frames): a white 10x10 square on a dark 80x60
            // background, at x = 4 + 2 * frame, y = 24
            string video = Path.Combine(TestFiles.NewFolder(), "square.mp4");
            using (Process ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -f lavfi -i " +
                "color=c=0x202020:s=80x60:r=10:d=3[bg];color=c=white:s=10x10[sq];[bg][sq]overlay=x=4+20*t:y=24:shortest=1 " +
                "-c:v libx264 -pix_fmt yuv420p " + video) { UseShellExecute = false }))
                ffmpeg.WaitForExit();

            int frames = 0;
            using (FFmpegReader reader = new FFmpegReader(video))
            {
                Assert.Equal(80, reader.Width);
                Assert.Equal(60, reader.Height);
                ImageBuffer image = new ImageBuffer(reader.Width, reader.Height, BufferFormat.FormatColor);
                for (; ; frames++)
                {
                    try
                    {
                        reader.GetImage(image);
                    }
                    catch (EndOfStreamException)
                    {
                        break;
                    }
                    int left = 80, top = 60, right = -1, bottom = -1;
                    for (int y = 0; y < 60; y++)
                        for (int x = 0; x < 80; x++)
                            if (image[x, y, RGB.G] > 128)
                            {
                                left = System.Math.Min(left, x);
                                top = System.Math.Min(top, y);
                                right = System.Math.Max(right, x);
                                bottom = System.Math.Max(bottom, y);
                            }
                    Assert.Equal(new[] { 4 + 2 * frames, 24, 13 + 2 * frames, 33 }, new[] { left, top, right, bottom });
                }
            }
            Assert.Equal(30, frames);
        }
    }
}
