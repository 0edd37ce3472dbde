using System.Diagnostics;
using System.IO;
using System.Linq;
using SharpVision;
using SharpVision.Capture;
using Xunit;

namespace Drararen.Tests
{
    public class CliVideoTests
    {
        private static string MakeVideo(string path, string lavfiGraph)
        {
            using (Process ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -f lavfi -i " + lavfiGraph + " " + path) { UseShellExecute = false }))
                ffmpeg.WaitForExit();
            return path;
        }

        [Fact]
        public void OneFixationLinePerFrameAndStepFollowingTheSquare()
        {
            // 30 frames (H.264, which holds back B-frames): a white 10x10 square on a dark 80x60
            // background, at x = 4 + 2 * frame, y = 24
            string dir = TestFiles.NewFolder();
            string video = MakeVideo(Path.Combine(dir, "square.mp4"),
                "color=c=0x202020:s=80x60:r=10:d=3[bg];color=c=white:s=10x10[sq];[bg][sq]overlay=x=4+20*t:y=24:shortest=1 -c:v libx264 -pix_fmt yuv420p");

            using (FFmpegReader reader = new FFmpegReader(video))
            {
                Assert.True(reader.GetImage(null)[8, 28, RGB.G] > 200);
                Assert.Throws<SharpVisionException>(() => reader.GetImage(new ImageBuffer(40, 30, BufferFormat.FormatColor)));
            }

            TestFiles.Run("Drararen.CLI.exe", video, "-o", dir, "--nbStepsPerFrame=2");

            string[] fixations = File.ReadAllLines(Path.Combine(dir, "square.txt")).Skip(5).ToArray();
            Assert.Equal(60, fixations.Length);
            int onSquare = Enumerable.Range(20, 40).Count(step =>
            {
                int[] f = fixations[step].Split(';').Select(int.Parse).ToArray();
                int frame = step / 2;
                return f[1] >= 4 + 2 * frame - 8 && f[1] <= 13 + 2 * frame + 8 && f[2] >= 24 - 8 && f[2] <= 33 + 8;
            });
            Assert.True(onSquare >= 30, onSquare + " of the last 40 fixations on the square");
        }

        [Fact]
        public void MissingFileAndFileWithoutVideoGiveTheReadersErrors()
        {
            string dir = TestFiles.NewFolder();
            string audio = MakeVideo(Path.Combine(dir, "tone.mp4"), "sine=f=440:d=1");

            Assert.Contains("Could not find any video stream in file", TestFiles.Run("Drararen.CLI.exe", audio, "-o", dir));
            Assert.Contains("Could not open file", TestFiles.Run("Drararen.CLI.exe", Path.Combine(dir, "missing.avi"), "-o", dir));
        }
    }
}
