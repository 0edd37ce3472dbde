using System.Windows.Forms;
using Drararen.Utils;
using Drararen.Vision;
using SharpVision;
using Xunit;

namespace Drararen.Tests
{
    public class VisionTests
    {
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
            int scale = vs.Maps.MapsDownscaling;
            predator.Fill(10);
            predator[3, 2] = 100;
            vs.CalcFixationPoint();
            Assert.Equal(new System.Drawing.Point(3 * scale, 2 * scale), vs.FixationPoint);

            vs.FixationMethod = FixationMethod.Hysteresis;
            predator[10, 9] = 105;
            vs.CalcFixationPoint();
            Assert.Equal(new System.Drawing.Point(3 * scale, 2 * scale), vs.FixationPoint);
            predator[10, 9] = 120;
            vs.CalcFixationPoint();
            Assert.Equal(new System.Drawing.Point(10 * scale, 9 * scale), vs.FixationPoint);
        }

        [Fact]
        public void PositiveFeedbackFavoursTheVisitedArea()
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
            int farX = fixation.X < 32 ? 15 : 0, farY = fixation.Y < 24 ? 11 : 0;
            Assert.True(feedback[fixation.X / scale, fixation.Y / scale] > feedback[farX, farY]);
        }

        [Fact]
        public void DebugServiceRelaysUpdateTimingMessages()
        {
            System.Text.StringBuilder messages = new System.Text.StringBuilder();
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
                DebugService.DisplayMessageHandler -= handler;
                DebugService.SetUIThreadControl(null);
            }
            Assert.Contains("Drararen.Vision.VisualSystem.Update - Update attentional system time: ", messages.ToString());
            Assert.Contains("Calc fixation point time: ", messages.ToString());
        }
    }
}
