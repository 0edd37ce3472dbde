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
        private static T Field<T>(SystemParametersPanel panel, string name) where T : Control
        {
            return (T)panel.Controls.Find(name, true)[0];
        }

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
            Assert.Equal(50m, Field<NumericUpDown>(shown, "numberOfIterations").Value);
            Assert.Equal(0.3m, Field<NumericUpDown>(shown, "foveaSize").Value);
            Assert.True(Field<RadioButton>(shown, "fixationHysteresis").Checked);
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

            Field<RadioButton>(panel, "fixationHysteresis").Checked = true;
            Assert.Equal(FixationMethod.Hysteresis, vs.FixationMethod);
            Assert.True(Field<NumericUpDown>(panel, "hysteresisThreshold").Enabled);
            Field<RadioButton>(panel, "fixationMax").Checked = true;
            Assert.Equal(FixationMethod.Max, vs.FixationMethod);
            Assert.False(Field<NumericUpDown>(panel, "hysteresisThreshold").Enabled);
            Field<NumericUpDown>(panel, "foveaSize").Value = 0.2m;
            Assert.Equal(0.2, vs.Maps.FoveaSize);
            Assert.Equal(0.2, heatMap.FoveaSize);
        }
    }
}
