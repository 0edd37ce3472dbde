/*
 * Runs Drararen.CLI.exe through TestFiles.Run on disc images drawn for each test and checks its
 * result files, saliency map and messages, and checks Settings.Parse directly. Result files hold
 * header text, then one semicolon-separated line per fixation after a line starting with "Frame
 * number"; Fixations extracts these lines. The tests cover fixation placement, list input with
 * repeat and resizing, the statistics columns, a parameters file saved by VisualSystem, feedback
 * options, the direct saliency map, and the help and error messages.
 */
using System;
using System.IO;
using System.Linq;
using Drararen.CLI;
using Drararen.Vision;
using SharpVision;
using SharpVision.Computation;
using Xunit;

namespace Drararen.Tests
{
    public class CliTests
    {
        private static string[] Fixations(string resultFile)
        {
            // Skips every line up to and including the "Frame number" header; when no such line
            // exists, the result is empty.
            return File.ReadAllLines(resultFile).SkipWhile(l => !l.StartsWith("Frame number")).Skip(1).ToArray();
        }

        [Fact]
        public void FixationsFallOnTheBrightRedDisc()
        {
            string dir = TestFiles.NewFolder();
            string image = TestFiles.DrawDisc(Path.Combine(dir, "disc.png"), 128, 96, 90, 30, 10, 220, 30, 30);

            TestFiles.Run("Drararen.CLI.exe", image, "-o", Path.Combine(dir, "out"), "--nbIterations=60");

            string result = Path.Combine(dir, "out", "disc.txt");
            Assert.Contains("Resized size: 128x96", File.ReadAllText(result));
            string[] fixations = Fixations(result);
            Assert.Equal(60, fixations.Length);
            // Frame numbers start at 0.
            Assert.Equal("0", fixations[0].Split(';')[0]);
            // A fixation counts as on the disc when columns 1 and 2 lie strictly within 20 pixels
            // of (90, 30); more than 45 of the 60, which is over 75%, must do so.
            int onDisc = fixations.Select(l => l.Split(';').Select(int.Parse).ToArray())
                .Count(f => (f[1] - 90) * (f[1] - 90) + (f[2] - 30) * (f[2] - 30) < 20 * 20);
            Assert.True(onDisc > 45, onDisc + " of 60 fixations on the disc");
        }

        [Fact]
        public void ListRepeatResizeAndStatisticsColumns()
        {
            string dir = TestFiles.NewFolder();
            TestFiles.DrawDisc(Path.Combine(dir, "a.png"), 160, 120, 40, 80, 12, 30, 30, 220);
            TestFiles.DrawDisc(Path.Combine(dir, "b.png"), 120, 160, 60, 60, 12, 220, 220, 30);
            string list = Path.Combine(dir, "list.txt");
            File.WriteAllLines(list, new[] { Path.Combine(dir, "a.png"), Path.Combine(dir, "b.png") });
            string output = Path.Combine(dir, "out");

            TestFiles.Run("Drararen.CLI.exe", "-l", list, "-o", output, "--nbIterations=10", "--nbHeatingIterations=5",
                "--repeat=3", "--resizeMode=Max", "--resizeTo=64", "--outputStats");

            // The names are sorted because Directory.GetFiles gives no set order; --repeat=3 gives
            // the suffixes -000 to -002 for each listed image.
            Assert.Equal(new[] { "a-000.txt", "a-001.txt", "a-002.txt", "b-000.txt", "b-001.txt", "b-002.txt" },
                Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f));
            // With Max and 64, the longer side becomes 64: 160x120 becomes 64x48, and 120x160
            // becomes 48x64.
            Assert.Contains("Resized size: 64x48", File.ReadAllText(Path.Combine(output, "a-001.txt")));
            Assert.Contains("Resized size: 48x64", File.ReadAllText(Path.Combine(output, "b-002.txt")));
            string[] fixations = Fixations(Path.Combine(output, "b-000.txt"));
            Assert.Equal(10, fixations.Length);
            // With --outputStats, each line has the 3 base columns plus 20 statistics.
            Assert.All(fixations, l => Assert.Equal(3 + 20, l.Split(';').Length));
        }

        [Fact]
        public void SettingsParseReadsFolderListAndOptions()
        {
            string dir = TestFiles.NewFolder();
            File.WriteAllText(Path.Combine(dir, "a.png"), "");
            File.WriteAllText(Path.Combine(dir, "clip.avi"), "");
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "");

            Settings folder = new Settings();
            // The folder given with -d is sorted by extension: the .png goes to the images, the
            // .avi to the videos, and the .txt to neither. "min" is matched to ResizeMode.Min
            // despite its case.
            folder.Parse(new[] { "-d", dir, "--resizeMode=min", "--feedbackFactor=0.5", "-p", "params.xml" });
            Assert.Equal(new[] { Path.Combine(dir, "a.png") }, folder.sourceImages);
            Assert.Equal(new[] { Path.Combine(dir, "clip.avi") }, folder.sourceVideos);
            Assert.Equal(ResizeMode.Min, folder.resizeMode);
            Assert.Equal(0.5, folder.feedbackFactor);
            Assert.Equal("params.xml", folder.parameters);

            // Assert.Throws needs exactly System.Exception, both for an unknown option and for a
            // source that is neither an image nor a video.
            Assert.Throws<Exception>(() => new Settings().Parse(new[] { "a.png", "--unknown" }));
            Assert.Throws<Exception>(() => new Settings().Parse(new[] { "notes.txt" }));
        }

        [Fact]
        public void ParametersFileSavedByVisualSystemChangesTheRun()
        {
            string dir = TestFiles.NewFolder();
            string image = TestFiles.DrawDisc(Path.Combine(dir, "disc.png"), 64, 48, 20, 20, 6, 220, 30, 30);
            // Only Attention.MinValue is changed from the VisualSystem(false) defaults, so any
            // effect in the run comes from loading the file with -p.
            VisualSystem saved = new VisualSystem(false);
            saved.Attention.MinValue = 50;
            saved.Save(Path.Combine(dir, "params.xml"));

            TestFiles.Run("Drararen.CLI.exe", image, "-o", Path.Combine(dir, "out"), "--nbIterations=10", "--outputStats",
                "-p", Path.Combine(dir, "params.xml"));

            // columns 3 to 7 hold the maps' minimums: the loaded MinValue bounds them
            string[] fixations = Fixations(Path.Combine(dir, "out", "disc.txt"));
            Assert.Equal(10, fixations.Length);
            Assert.All(fixations, l => Assert.True(double.Parse(l.Split(';')[7]) >= 50, l));
        }

        [Fact]
        public void FeedbackRunsThroughTheTopDownSystem()
        {
            string dir = TestFiles.NewFolder();
            string image = TestFiles.DrawDisc(Path.Combine(dir, "disc.png"), 64, 48, 20, 20, 6, 220, 30, 30);

            TestFiles.Run("Drararen.CLI.exe", image, "-o", Path.Combine(dir, "out"), "--nbIterations=20",
                "--feedbackFactor=0.5", "--forgettingFactor=0.1");

            // The run must still produce one fixation line per iteration with feedback and
            // forgetting turned on.
            Assert.Equal(20, Fixations(Path.Combine(dir, "out", "disc.txt")).Length);
        }

        [Fact]
        public void DirectSaliencyMapIsBrightestOnTheDisc()
        {
            string dir = TestFiles.NewFolder();
            string image = TestFiles.DrawDisc(Path.Combine(dir, "disc.png"), 128, 96, 90, 30, 10, 220, 30, 30);

            TestFiles.Run("Drararen.CLI.exe", image, "-o", dir, "--directSaliencyMap");

            // --directSaliencyMap writes the map next to the image as disc-SM.png; its brightest
            // point must be less than 12 pixels from (90, 30) on each axis.
            ImageBuffer map = new ImageBuffer(Path.Combine(dir, "disc-SM.png"));
            System.Drawing.Point max;
            Statistics.Max(map, out max);
            Assert.True(Math.Abs(max.X - 90) < 12 && Math.Abs(max.Y - 30) < 12, max.ToString());
        }

        [Fact]
        public void HelpTinyAndMissingImagesGiveTheirMessages()
        {
            string dir = TestFiles.NewFolder();
            string tiny = TestFiles.DrawDisc(Path.Combine(dir, "tiny.png"), 12, 40, 5, 5, 2, 220, 30, 30);

            Assert.Contains("List of options", TestFiles.Run("Drararen.CLI.exe", "--help"));
            // A 12x40 image is rejected as too small, and a missing file gives the opening error;
            // both are checked in the text that Run returns.
            Assert.Contains("Source Image too small", TestFiles.Run("Drararen.CLI.exe", tiny, "-o", dir));
            Assert.Contains("There was a problem opening image file", TestFiles.Run("Drararen.CLI.exe", Path.Combine(dir, "missing.png"), "-o", dir));
        }
    }
}
