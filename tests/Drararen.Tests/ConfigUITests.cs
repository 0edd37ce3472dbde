using System.IO;
using System.Windows.Forms;
using Drararen.Vision;
using Drararen.Vision.ConfigUI;
using SharpVision;
using Xunit;

namespace Drararen.Tests
{
    public class ConfigUITests
    {
        [Fact]
        public void SerializedPanelIsAParametersFileAndDeserializeShowsItsValuesAgain()
        {
            VisualSystem vs = new VisualSystem();
            vs.Attention.NbIterations = 50;
            vs.Attention.TimeStep = 0.25;
            vs.Maps.FoveaSize = 0.3;
            vs.FixationMethod = FixationMethod.Hysteresis;
            vs.HysteresisThreshold = 0.2;
            SystemParametersPanel panel = new SystemParametersPanel { VisualSystem = vs };
            panel.LoadParameters();
            string file = Path.Combine(TestFiles.NewFolder(), "params.xml");
            File.WriteAllText(file, panel.Serialize());

            VisualSystem loaded = VisualSystem.Load(file);
            Assert.Equal(50, loaded.Attention.NbIterations);
            Assert.Equal(0.25, loaded.Attention.TimeStep);
            Assert.Equal(0.3, loaded.Maps.FoveaSize);
            Assert.Equal(FixationMethod.Hysteresis, loaded.FixationMethod);
            Assert.Equal(0.2, loaded.HysteresisThreshold, 6);

            SystemParametersPanel shown = new SystemParametersPanel();
            shown.Deserialize(File.ReadAllText(file));
            Assert.Equal(50m, TestFiles.Find<NumericUpDown>(shown, "numberOfIterations").Value);
            Assert.Equal(0.3m, TestFiles.Find<NumericUpDown>(shown, "foveaSize").Value);
            Assert.True(TestFiles.Find<RadioButton>(shown, "fixationHysteresis").Checked);
            Assert.Equal(File.ReadAllText(file), shown.Serialize());
        }

        [Fact]
        public void ApplyParametersWritesThePanelIntoTheSystemAndHeatMapAndEditsApplyAtOnce()
        {
            VisualSystem vs = new VisualSystem();
            vs.Maps.FoveaSize = 0.25;
            HeatMap heatMap = new HeatMap(new ImageBuffer(64, 48, BufferFormat.FormatGrayScale), 0.1);
            SystemParametersPanel panel = new SystemParametersPanel { VisualSystem = vs, HeatMap = heatMap };

            vs.Attention.NbIterations = 9;
            vs.Maps.FoveaSize = 0.5;
            vs.FixationMethod = FixationMethod.Hysteresis;
            heatMap.FoveaSize = 0.4;
            panel.ApplyParameters();
            Assert.Equal(3, vs.Attention.NbIterations);
            Assert.Equal(0.25, vs.Maps.FoveaSize);
            Assert.Equal(FixationMethod.Max, vs.FixationMethod);
            Assert.Equal(0.25, heatMap.FoveaSize);

            TestFiles.Find<RadioButton>(panel, "fixationHysteresis").Checked = true;
            Assert.Equal(FixationMethod.Hysteresis, vs.FixationMethod);
            Assert.True(TestFiles.Find<NumericUpDown>(panel, "hysteresisThreshold").Enabled);
            TestFiles.Find<RadioButton>(panel, "fixationMax").Checked = true;
            Assert.Equal(FixationMethod.Max, vs.FixationMethod);
            Assert.False(TestFiles.Find<NumericUpDown>(panel, "hysteresisThreshold").Enabled);
            TestFiles.Find<NumericUpDown>(panel, "foveaSize").Value = 0.2m;
            Assert.Equal(0.2, vs.Maps.FoveaSize);
            Assert.Equal(0.2, heatMap.FoveaSize);
        }
    }
}
