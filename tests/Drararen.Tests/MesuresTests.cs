using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Drararen.Mesures;
using Drararen.Vision;
using SharpVision;
using Xunit;

namespace Drararen.Tests
{
    /// <summary>Drararen.CLI results (three runs with statistics) on a blue disc at (40, 80) of a 160x120 image.</summary>
    public class CliResults
    {
        public readonly string Folder = TestFiles.NewFolder();

        public CliResults()
        {
            string image = TestFiles.DrawDisc(Path.Combine(Folder, "disc.png"), 160, 120, 40, 80, 12, 30, 30, 220);
            TestFiles.Run("Drararen.CLI.exe", image, "-o", Folder, "--nbIterations=60", "--repeat=3", "--outputStats");
        }

        public string Result { get { return Path.Combine(Folder, "disc.txt"); } }

        public string[] Measures()
        {
            return File.ReadAllLines(Path.Combine(Folder, "Mesures-disc.txt"));
        }
    }

    public class MesuresTests : IClassFixture<CliResults>
    {
        private readonly CliResults m_results;

        public MesuresTests(CliResults results)
        {
            m_results = results;
        }

        private string RunTasks(params string[] tasks)
        {
            File.Delete(Path.Combine(m_results.Folder, "Mesures-disc.txt"));
            return TestFiles.Run("Drararen.Mesures.CLI.exe", new[] { m_results.Result }.Concat(tasks).Concat(new[] { "-o", Path.Combine(m_results.Folder, "Mesures-disc.txt") }).ToArray());
        }

        [Fact]
        public void HeatmapsAndVariationOfTheRepeatedRuns()
        {
            RunTasks("--meanHeatmap", "--stdDevHeatmap", "--variation");

            ImageBuffer mean = new ImageBuffer(Path.Combine(m_results.Folder, "MeanHeatMap-disc.png"));
            Point max;
            SharpVision.Computation.Statistics.Max(mean, out max);
            Assert.True(Math.Abs(max.X - 40) < 15 && Math.Abs(max.Y - 80) < 15, max.ToString());
            Assert.True(File.Exists(Path.Combine(m_results.Folder, "StdDevHeatMap-disc.png")));
            // a run with one fixation and a run with none: the standard deviation, like the mean, is half the first map
            HeatMapsSimilarity runs = new HeatMapsSimilarity(0.15);
            runs.AddDataPoints(new DataPoints("a", new Size(20, 20), new Size(20, 20), new[] { new Point(10, 10) }));
            runs.AddDataPoints(new DataPoints("b", new Size(20, 20), new Size(20, 20), new Point[0]));
            ImageBuffer halfMap = runs.BuildMeanHeatMap(), stdDev = runs.BuildStdDevHeatMap();
            Assert.All(Enumerable.Range(0, 400), i => Assert.Equal(halfMap[i], stdDev[i], 9));
            string[] variation = m_results.Measures().Single().Split(';');
            Assert.Equal(" Mean Cross Correlation", variation[1]);
            Assert.InRange(double.Parse(variation[2]), 0.5, 1.0);
            Assert.Equal(7, variation.Length);
        }

        [Fact]
        public void StartTimeOfEachStatisticsFile()
        {
            RunTasks("--startTime");

            string[] lines = m_results.Measures();
            Assert.Equal(3, lines.Length);
            Assert.All(lines, l => Assert.InRange(int.Parse(l.Split(';')[2]), 0, 59));
        }

        [Fact]
        public void CoverageTrajectoryAndSaccadesStatistics()
        {
            RunTasks("--imageCoverageWithStep=20", "--trajectoryStatsWithStep=20", "--saccadesStats");

            string[] lines = m_results.Measures();
            Assert.Equal(3, lines.Count(l => l.Contains("; JpegCompressionRatio; ") || l.Contains("; PngCompressionRatio; ") || l.Contains("; MeanOfAbsDiff; ")));
            double[] deflate = lines.First(l => l.Contains("DeflateCompressionRatios")).Split(';').Skip(2).Where(v => v.Trim() != "").Select(double.Parse).ToArray();
            Assert.Equal(3, deflate.Length);
            Assert.All(deflate, r => Assert.True(r > 0));
            Assert.Equal(3, lines.Count(l => l.Contains("SaccadesLengthFourierEntropies")));
            Assert.Equal(3, lines.Count(l => l.Contains("; MeanDisplacement; ")));
        }

        [Fact]
        public void CompareToGroundTruthAndToAnExternalModelHeatmap()
        {
            string groundTruth = TestFiles.NewFolder();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", "groundtruth.jpg"), Path.Combine(groundTruth, "disc.jpg"));
            File.WriteAllLines(Path.Combine(groundTruth, "disc.stat"), new[] { "10 20 0 11 19 1 0 0 2", "9 21 0 10 20 1 0 0 2" });

            RunTasks("--compareTo=" + groundTruth);
            string[] compared = m_results.Measures().Single().Split(';');
            Assert.Equal(" MeanCrossCorrelation", compared[1]);
            Assert.InRange(double.Parse(compared[2]), 0.5, 1.0);
            Assert.True(double.Parse(compared[6]) > 1, "fixated ground-truth points are salient: NSS " + compared[6]);

            string model = TestFiles.NewFolder();
            ImageBuffer heatmap = new ImageBuffer(40, 30, BufferFormat.FormatGrayScale);
            heatmap.ForEachPixel(i => heatmap[i] = i % 40 > 30 ? 200 : 10);
            heatmap.Save(Path.Combine(model, "disc.png"));
            string printed = TestFiles.Run("Drararen.Mesures.CLI.exe", Path.Combine(model, "disc.png"), "--compareTo=" + groundTruth, "-o", Path.Combine(model, "Mesures-disc.txt"));
            Assert.Contains("No simulated fixation points file found", printed);
            string[] external = File.ReadAllLines(Path.Combine(model, "Mesures-disc.txt")).Single().Split(';');
            Assert.True(double.Parse(external[2]) < 0, "a heat map away from the ground truth: CC " + external[2]);
        }

        [Fact]
        public void HelpAndMissingTaskMessages()
        {
            Assert.Contains("List of tasks", TestFiles.Run("Drararen.Mesures.CLI.exe", "--help"));
            Assert.Contains("No task to process", RunTasks());
        }

        [Fact]
        public void ResultFileParsersReadTheCliFiles()
        {
            string first = Path.Combine(m_results.Folder, "disc-000.txt");
            DataPoints points = new DataPoints(first);
            Assert.Equal(60, points.Length);
            Assert.Equal(new Size(160, 120), points.ResizedSize);
            string[] firstFixation = File.ReadAllLines(first)[5].Split(';');
            Assert.Equal(new Point(int.Parse(firstFixation[1]), int.Parse(firstFixation[2])), points[0]);

            DynSysStatsSet stats = new DynSysStatsSet(first);
            Assert.Equal(60, stats.Length);
            Assert.Equal(double.Parse(firstFixation[3 + 4]), stats.GetMinValues(MapTypes.Interest_Predator)[0]);
            Assert.Equal(double.Parse(firstFixation[3 + 15 + 4]), stats.GetEntropyValues(MapTypes.Interest_Predator)[0]);
        }

        [Fact]
        public void IdenticalHeatmapsCorrelateFullyWithNoDivergence()
        {
            ImageBuffer map = new ImageBuffer(20, 10, BufferFormat.FormatGrayScale);
            map.ForEachPixel(i => map[i] = 1 + i % 7);
            Assert.Equal(1.0, HeatMapsSimilarity.CrossCorrelation(map, map.CreateCopy()), 9);
            Assert.Equal(0.0, HeatMapsSimilarity.KullbackLeiblerDivergence(map, map.CreateCopy()), 5);
        }

        [Fact]
        public void TrajectoryStatisticsRules()
        {
            // saccades of lengths 0, 10, 0, 10... : a fixation every other frame, a spectrum at DC and Nyquist
            Point[] zigzag = Enumerable.Range(0, 9).Select(i => new Point(10 * ((i + 1) / 2 % 2), 0)).ToArray();
            TrajectoryStats trajectory = new TrajectoryStats(new DataPoints("z", new Size(20, 20), new Size(20, 20), zigzag));
            List<double> saccades = trajectory.SaccadesLength();
            Assert.Equal(new double[] { 10, 0, 10, 0, 10, 0, 10, 0 }, saccades);
            Assert.Equal(5, trajectory.MeanDisplacementLength(saccades));
            Assert.Equal(new KeyValuePair<int, double>(5, 1.4), trajectory.MeanTimeBetweenSaccades(saccades, 5));
            Assert.Equal(1.0 / 3, trajectory.SaccadesLengthFourierEntropy(8), 9);

            // saccades all of length 5: the whole spectrum at DC
            Point[] straight = Enumerable.Range(0, 9).Select(i => new Point(3 * i, 4 * i)).ToArray();
            TrajectoryStats constant = new TrajectoryStats(new DataPoints("s", new Size(40, 40), new Size(40, 40), straight));
            Assert.Equal(0.0, constant.SaccadesLengthFourierEntropy(8), 9);
        }
    }
}
