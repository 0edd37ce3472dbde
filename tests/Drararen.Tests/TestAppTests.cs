/*
 * Checks the test application from the outside: the options dialog writes Options.xml on OK and
 * leaves it byte-for-byte unchanged on Cancel, GraphBuilder sends each trajectory point to its
 * nearest heat map extremum, and graphs are built from the result file the command-line program
 * writes. TestFiles creates each temporary folder, finds controls by name and starts that program
 * under Mono. The options test also points XDG_CONFIG_HOME at a new folder and restores it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Drararen.Mesures;
using Drararen.TestApp;
using Drararen.Vision;
using SharpVision;
using SharpVision.Computation;
using Xunit;
using ZedGraph;

namespace Drararen.Tests
{
    /// <summary>
    /// xUnit never runs test classes of the same collection in parallel, so the environment
    /// variable changed below cannot leak into another class of "Entry assembly" while this test
    /// runs.
    /// </summary>
    [Collection("Entry assembly")]
    public class TestAppTests
    {
        [Fact]
        public void OptionsRoundTripThroughTheDialogOkAndCancelSavesNothing()
        {
            // Application.UserAppDataPath lies under XDG_CONFIG_HOME with Mono: keep Options.xml in a temp folder
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The new folder is empty, so the first Options.Load has no saved file to read, and
            // the checks below see the values a first start gives.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestFiles.NewFolder());
            try
            {
                // The path is only read back later, to compare the file's bytes before and after
                // Cancel.
                string file = Path.Combine(Application.UserAppDataPath, "Options.xml");
                using (OptionsForm form = new OptionsForm(Options.Load()))
                {
                    // A fresh configuration gives a blend of 0.5, the colour map applied, and
                    // every display map checked.
                    Assert.Equal(0.5m, TestFiles.Find<NumericUpDown>(form, "minHeatMapBlend").Value);
                    Assert.True(TestFiles.Find<CheckBox>(form, "applyColoMapBox").Checked);
                    CheckedListBox maps = TestFiles.Find<CheckedListBox>(form, "displayMapsList");
                    Assert.Equal(maps.Items.Count, maps.CheckedItems.Count);

                    // checked while hidden: the folder dialogs open only on a visible form
                    TestFiles.Find<CheckBox>(form, "saveDebugFrames").Checked = true;
                    TestFiles.Find<CheckBox>(form, "saveDebugLogs").Checked = true;
                    form.Show();
                    TestFiles.Find<CheckBox>(form, "applyColoMapBox").Checked = false;
                    TestFiles.Find<CheckBox>(form, "forgettingHeatmapBox").Checked = true;
                    TestFiles.Find<CheckBox>(form, "separateImage").Checked = true;
                    TestFiles.Find<CheckBox>(form, "onlyLastFrame").Checked = true;
                    TestFiles.Find<TextBox>(form, "debugFolder").Text = "/tmp/debug";
                    TestFiles.Find<NumericUpDown>(form, "minHeatMapBlend").Value = 0.3m;
                    TestFiles.Find<NumericUpDown>(form, "nbHeatFrames").Value = 12;
                    TestFiles.Find<NumericUpDown>(form, "nbStepsPerFrame").Value = 3;
                    // Leaves exactly two maps checked, IntensityOn and HeatMap, and unchecks every
                    // other one.
                    for (int i = 0; i < maps.Items.Count; i++)
                        maps.SetItemChecked(i, (string)maps.Items[i] == "IntensityOn" || (string)maps.Items[i] == "HeatMap");
                    // OK writes the options, so the reload below reads back what this click saved.
                    TestFiles.Find<Button>(form, "okButton").PerformClick();
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }

                Options saved = Options.Load();
                // Ten settings are compared in one object array. The blend is expected as the
                // float 0.3f, though the control holds the decimal 0.3m, because boxed values are
                // equal only when their types match.
                Assert.Equal(new object[] { false, true, true, true, true, true, "/tmp/debug", 0.3f, 12, 3 },
                    new object[] { saved.ApplyColorMap, saved.ForgettingHeatMap, saved.SaveDebugFrames, saved.SaveDebugLogs,
                        saved.SeparateImages, saved.OnlyLastFrame, saved.DebugFolder, saved.MinHeatMapBlend,
                        saved.NbHeatFrames, saved.NbStepsPerFrame });
                Assert.Equal(new[] { "IntensityOn", "HeatMap" }, saved.DisplayedMaps);

                // unchecking one of the two keeps the folder the other still uses
                foreach (string box in new[] { "saveDebugFrames", "saveDebugLogs" })
                    using (OptionsForm form = new OptionsForm(saved))
                    {
                        form.Show();
                        TestFiles.Find<CheckBox>(form, box).Checked = false;
                        Assert.Equal("/tmp/debug", TestFiles.Find<TextBox>(form, "debugFolder").Text);
                    }

                // Snapshot of the saved file, taken before the dialog that is about to be
                // cancelled.
                byte[] bytes = File.ReadAllBytes(file);
                // A form built from the saved options must show the values the first dialog wrote.
                using (OptionsForm form = new OptionsForm(saved))
                {
                    form.Show();
                    Assert.Equal(0.3m, TestFiles.Find<NumericUpDown>(form, "minHeatMapBlend").Value);
                    Assert.Equal(3m, TestFiles.Find<NumericUpDown>(form, "nbStepsPerFrame").Value);
                    Assert.True(TestFiles.Find<CheckBox>(form, "forgettingHeatmapBox").Checked);
                    Assert.Equal(new[] { "IntensityOn", "HeatMap" }, TestFiles.Find<CheckedListBox>(form, "displayMapsList").CheckedItems.Cast<string>());
                    TestFiles.Find<CheckBox>(form, "separateImage").Checked = false;
                    TestFiles.Find<NumericUpDown>(form, "nbHeatFrames").Value = 40;
                    // Two values are changed before Cancel, so the byte comparison below proves
                    // that Cancel writes nothing.
                    TestFiles.Find<Button>(form, "cancelButton").PerformClick();
                    Assert.Equal(DialogResult.Cancel, form.DialogResult);
                }
                Assert.Equal(bytes, File.ReadAllBytes(file));
            }
            finally
            {
                // Runs even when an assert fails, so later tests find the configuration folder
                // they started with.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            }
        }

        [Fact]
        public void TrajectoryPointsGoToTheirNearestHeatMapExtremum()
        {
            // The extremum values come from 1.0 - j * 0.2: 1.0, 0.8 and 0.6 for centres 0, 1 and
            // 2.
            Point[] centres = { new Point(20, 20), new Point(80, 60), new Point(20, 90) };
            List<KeyValuePair<double, Point>> extremums = centres.Select((c, j) => new KeyValuePair<double, Point>(1.0 - j * 0.2, c)).ToList();
            // With seed 3 the points are the same on every run. Point i lies within 15 pixels on
            // each axis of centre i % 3, so there are ten points around each centre.
            Random random = new Random(3);
            List<Point> points = Enumerable.Range(0, 30)
                .Select(i => new Point(centres[i % 3].X + random.Next(-15, 16), centres[i % 3].Y + random.Next(-15, 16))).ToList();

            GraphBuilder builder = new GraphBuilder(400, 300);
            builder.BuildTrajectoryGraph(points, extremums, true, true);

            // Curve 0 is the trajectory, with Y negated. The points are compared as sorted
            // strings, so only which points are present counts, not their order.
            PointPairList trajectory = builder.GraphPane.CurveList[0].Points;
            Assert.Equal(points.Count, trajectory.Count);
            Assert.Equal(points.Select(p => p.X + "," + (-p.Y)).OrderBy(s => s), trajectory.Select(p => p.X + "," + p.Y).OrderBy(s => s));
            foreach (PointPair p in trajectory)
            {
                // The sign of p.Y is flipped back before measuring squared distance. Z must hold
                // the index of the nearest centre.
                int nearest = Enumerable.Range(0, 3).OrderBy(j => Math.Pow(p.X - centres[j].X, 2) + Math.Pow(-p.Y - centres[j].Y, 2)).First();
                Assert.Equal(nearest, p.Z);
            }
            // Curve 1 holds the extremums in list order, also with Y negated.
            Assert.Equal(centres.Select(c => c.X + "," + (-c.Y)), builder.GraphPane.CurveList[1].Points.Select(p => p.X + "," + p.Y));
        }

        [Fact]
        public void GraphsAreBuiltFromTheCliResultFiles()
        {
            string dir = TestFiles.NewFolder();
            // A 96 by 64 dark image with a disc of radius 8 centred at (30, 30).
            string image = TestFiles.DrawDisc(Path.Combine(dir, "disc.png"), 96, 64, 30, 30, 8, 220, 30, 30);
            // The program writes disc.txt, named after the image, into dir. What it prints is not
            // checked.
            TestFiles.Run("Drararen.CLI.exe", image, "-o", dir, "--nbIterations=40", "--outputStats");
            string result = Path.Combine(dir, "disc.txt");
            List<Point> points = new DataPoints(result).Points.ToList();
            DynSysStatsSet stats = new DynSysStatsSet(result);
            HeatMap heatMap = new HeatMap(new ImageBuffer(96, 64, BufferFormat.FormatGrayScale), 0.05);
            points.ForEach(p => heatMap.AddFixation(p));
            List<KeyValuePair<double, Point>> extremums = new List<KeyValuePair<double, Point>>();
            Statistics.LocalMax(heatMap.GetMap(), extremums, 10);
            GraphBuilder builder = new GraphBuilder(400, 300);
            GraphPane pane = builder.GraphPane;

            // With no extremums given, the pane holds a single curve: the trajectory, with every Y
            // negated.
            builder.BuildTrajectoryGraph(points, false, true);
            Assert.Equal(points.Select(p => -(double)p.Y), pane.CurveList.Single().Points.Select(p => p.Y));
            builder.BuildTrajectoryGraph(points, extremums, true, false);
            // 40 trajectory points, matching --nbIterations=40, plus one point per extremum.
            Assert.Equal(new[] { 40, extremums.Count }, pane.CurveList.Select(c => c.Points.Count));
            builder.BuildPhasePlaneGraph(points, true);
            // The 40 points give 39 in each of the two phase plane curves, one fewer than the
            // trajectory.
            Assert.Equal(new[] { 39, 39 }, pane.CurveList.Select(c => c.Points.Count));
            builder.BuildStatsGraph(stats.Stats.ToList(), DynSysStats.StatType.Mean, true);
            // One curve per MapTypes name, in enum order, so curve 4 holds the Interest_Predator
            // means.
            Assert.Equal(Enum.GetNames(typeof(MapTypes)), pane.CurveList.Select(c => c.Label.Text));
            Assert.Equal(stats.GetMeanValues(MapTypes.Interest_Predator), pane.CurveList[4].Points.Select(p => p.Y));
            builder.BuildStatsPhasePlaneGraph(stats.Stats.ToList(), DynSysStats.StatType.Entropy, false);
            Assert.All(pane.CurveList, c => Assert.Equal(39, c.Points.Count));
            builder.BuildLineGraph("Saccades", "pixels", new List<double> { 3, 1, 4 }, 5, false);
            // X runs in steps of 5 across the three values: 0, 5 and 10.
            Assert.Equal(new[] { 0.0, 5, 10 }, pane.CurveList.Single().Points.Select(p => p.X));
            builder.BuildBarGraph("Saccades", "pixels", new List<double> { 3, 1, 4 }, 5, false);
            // The bar axis covers the same 0 to 10, widened by 0.5 at each end.
            Assert.Equal(new[] { -0.5, 10.5 }, new[] { pane.XAxis.Scale.Min, pane.XAxis.Scale.Max });
        }
    }
}
