/*
 * Tests VisualSystem on flat synthetic frames. They cover the fixation point taken from the
 * predator interest map, with and without hysteresis and at a map downscaling of 0, and the
 * top-down feedback map under a positive and then a negative factor. Further tests cover entropy
 * normalization, motion after the frame size changes, and the timing messages DebugService relays
 * during an update. Most tests overwrite the predator map that the system holds after an Update,
 * then call CalcFixationPoint so it reads those written values.
 */
using System.Windows.Forms;
using Drararen.Utils;
using Drararen.Vision;
using SharpVision;
using SharpVision.Computation;
using Xunit;

namespace Drararen.Tests
{
    public class VisionTests
    {
        /// <summary>
        /// Runs one Update on a flat 64 by 48 frame and hands back the predator map instance the
        /// attention system holds. Writes into it change what the next CalcFixationPoint sees.
        /// </summary>
        private static VisualSystem UpdatedSystem(out ImageBuffer predator)
        {
            VisualSystem vs = new VisualSystem(false);
            ImageBuffer image = new ImageBuffer(64, 48, BufferFormat.FormatColor);
            image.Fill(20);
            vs.Update(image);
            predator = vs.Attention.GetMap(MapTypes.Interest_Predator);
            return vs;
        }

        [Fact]
        public void FixationGoesToThePredatorMaximumOrStaysWithinTheHysteresis()
        {
            ImageBuffer predator;
            VisualSystem vs = UpdatedSystem(out predator);
            // Map pixel (x, y) is expected at image point (x * scale, y * scale).
            int scale = vs.Maps.MapsDownscaling;
            // A flat 10 with a single 100 makes (3, 2) the only maximum.
            predator.Fill(10);
            predator[3, 2] = 100;
            vs.CalcFixationPoint();
            Assert.Equal(new System.Drawing.Point(3 * scale, 2 * scale), vs.FixationPoint);

            // With hysteresis, a new maximum of 105 against the current 100 does not move the
            // fixation, but 120 does.
            vs.FixationMethod = FixationMethod.Hysteresis;
            predator[10, 9] = 105;
            vs.CalcFixationPoint();
            Assert.Equal(new System.Drawing.Point(3 * scale, 2 * scale), vs.FixationPoint);
            predator[10, 9] = 120;
            vs.CalcFixationPoint();
            Assert.Equal(new System.Drawing.Point(10 * scale, 9 * scale), vs.FixationPoint);

            // a downscaling of 0 gives full-size maps, as 1 does
            vs.Maps.MapsDownscaling = 0;
            // The new Update rebuilds the maps at the new downscaling, here as wide as the
            // 64-pixel frame.
            ImageBuffer image = new ImageBuffer(64, 48, BufferFormat.FormatColor);
            image.Fill(20);
            vs.Update(image);
            predator = vs.Attention.GetMap(MapTypes.Interest_Predator);
            Assert.Equal(64, predator.Width);
            predator.Fill(10);
            predator[5, 7] = 100;
            vs.CalcFixationPoint();
            // At full size, map and image coordinates are the same, so there is no scaling.
            Assert.Equal(new System.Drawing.Point(5, 7), vs.FixationPoint);
        }

        [Fact]
        public void FeedbackFavoursTheVisitedAreaOrTheUnvisitedOnes()
        {
            VisualSystem vs = new VisualSystem(false);
            BasicTopDownSystem topDown = new BasicTopDownSystem(vs) { FeedbackFactor = 0.5, ForgettingFactor = 0.1 };
            vs.TopDownSystem = topDown;
            ImageBuffer image = new ImageBuffer(64, 48, BufferFormat.FormatColor);
            image.Fill(20);
            vs.Update(image);
            vs.Update(image);

            int scale = vs.Maps.MapsDownscaling;
            ImageBuffer feedback = topDown.FeedbackMap.Map;
            System.Drawing.Point fixation = vs.FixationPoint;
            // Picks the corner across from the fixation on each axis: column 15 when the fixation
            // is in the left half (X < 32), else column 0, and row 11 or row 0 against Y < 24.
            int farX = fixation.X < 32 ? 15 : 0, farY = fixation.Y < 24 ? 11 : 0;
            Assert.True(feedback[fixation.X / scale, fixation.Y / scale] > feedback[farX, farY]);

            // negative feedback: normalized like the positive one, at most 1
            topDown.FeedbackFactor = -0.5;
            vs.Update(image);
            fixation = vs.FixationPoint;
            farX = fixation.X < 32 ? 15 : 0; farY = fixation.Y < 24 ? 11 : 0;
            // With the factor reversed, the fixated area is now lower than the far corner.
            Assert.True(feedback[fixation.X / scale, fixation.Y / scale] < feedback[farX, farY]);
            Assert.True(Statistics.Max(feedback) <= 1.0);
        }

        [Fact]
        public void EntropiesAreNormalizedToTheHighestOneAndMotionFollowsAFrameSizeChange()
        {
            ImageBuffer twoValues = new ImageBuffer(8, 8, BufferFormat.FormatGrayScale), fourValues = twoValues.CreateFrom();
            twoValues.ForEachPixel(i => twoValues[i] = 100 * (i % 2));
            fourValues.ForEachPixel(i => fourValues[i] = 100 * (i % 4));
            // The null entry sits between the two maps and is passed as it is.
            MapInfo[] infos = { new MapInfo(twoValues), null, new MapInfo(fourValues) };
            Utilities.NormalizeEntropies(infos);
            Assert.Equal(1.0, infos[0].Entropy, 6);
            Assert.True(infos[2].Entropy < 1.0);

            // with motion, a larger frame after a smaller one, then a smaller one with the fixation outside it
            VisualSystem vs = new VisualSystem();
            ImageBuffer small = new ImageBuffer(32, 24, BufferFormat.FormatColor), large = new ImageBuffer(64, 48, BufferFormat.FormatColor);
            small.Fill(20);
            large.Fill(20);
            vs.Update(small);
            vs.Update(large);
            ImageBuffer predator = vs.Attention.GetMap(MapTypes.Interest_Predator);
            predator.Fill(10);
            // (15, 11) lies in the predator map of the large frame. The next, smaller frame must
            // bring the fixation back inside 32 by 24.
            predator[15, 11] = 100;
            vs.CalcFixationPoint();
            vs.Update(small);
            Assert.True(vs.FixationPoint.X < 32 && vs.FixationPoint.Y < 24);
            // After the size change, the motion map holds nothing above 0.
            Assert.Equal(0.0, Statistics.Max(vs.Maps.GetConspicuityMap(ConspicuityTypes.Motion)));
        }

        [Fact]
        public void DebugServiceRelaysUpdateTimingMessages()
        {
            System.Text.StringBuilder messages = new System.Text.StringBuilder();
            // The handler locks the builder, so messages appended from more than one thread cannot
            // interleave.
            DebugService.DisplayMessageDelegate handler = m => { lock (messages) messages.AppendLine(m); };
            DebugService.SetUIThreadControl(new Control());
            DebugService.DisplayMessageHandler += handler;
            try
            {
                ImageBuffer predator;
                UpdatedSystem(out predator);
            }
            finally
            {
                // The handler and the UI control are both cleared, so later tests neither feed
                // this builder nor post to the control.
                DebugService.DisplayMessageHandler -= handler;
                DebugService.SetUIThreadControl(null);
            }
            // Each message is prefixed with the full name of the method that timed it.
            Assert.Contains("Drararen.Vision.VisualSystem.Update - Update attentional system time: ", messages.ToString());
            Assert.Contains("Calc fixation point time: ", messages.ToString());
        }
    }
}
