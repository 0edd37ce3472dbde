using System;
using Drararen.DynSys;
using SharpVision;
using Xunit;

namespace Drararen.Tests
{
    public class DynSysTests
    {
        // y' = z, z' = -y from (1, 0): one step of each method, whose exact results are its Taylor polynomial
        private static double[] OneOscillatorStep(SolvingMethod method, double h, double min, double max)
        {
            DataMapsSolver<SimpleMappableData> solver = new DataMapsSolver<SimpleMappableData>(method, h, min, max);
            solver.AddDataMapType("Y", (d, set) => d.Data.Derivatives[0] = set.GetFromName("z")[0].Value.Data.Values[0]);
            solver.AddDataMapType("Z", (d, set) => d.Data.Derivatives[0] = -set.GetFromName("y")[0].Value.Data.Values[0]);
            ImageBuffer y = new ImageBuffer(1, 1, BufferFormat.FormatGrayScale), z = y.CreateFrom();
            y[0] = 1;
            solver.AddDataMap(new SimpleMappableData(y), "y", "Y");
            solver.AddDataMap(new SimpleMappableData(z), "z", "Z");
            solver.Step();
            return new[] { y[0], z[0] };
        }

        [Fact]
        public void EachSolvingMethodStepsACoupledSystem()
        {
            double h = 0.1;
            Assert.Equal(new[] { 1, -h }, OneOscillatorStep(SolvingMethod.EulerExplicit, h, -10, 10));
            double[] rk2 = OneOscillatorStep(SolvingMethod.RK2, h, -10, 10);
            Assert.Equal(1 - h * h / 2, rk2[0], 12);
            Assert.Equal(-h, rk2[1], 12);
            double[] rk4 = OneOscillatorStep(SolvingMethod.RungeKuttaClassic, h, -10, 10);
            Assert.Equal(1 - h * h / 2 + h * h * h * h / 24, rk4[0], 12);
            Assert.Equal(-h + h * h * h / 6, rk4[1], 12);
        }

        [Fact]
        public void StepClampsValuesToTheSolverRange()
        {
            Assert.Equal(new[] { 0.5, 0 }, OneOscillatorStep(SolvingMethod.EulerExplicit, 0.1, 0, 0.5));
        }

        [Fact]
        public void MapsOfUnknownTypeAndTwiceDefinedTypesAreRefused()
        {
            DataMapsSolver<SimpleMappableData> solver = new DataMapsSolver<SimpleMappableData>(SolvingMethod.RK2, 0.1);
            solver.AddDataMapType("Prey", (d, set) => { });
            Assert.Throws<Exception>(() => solver.AddDataMapType("Prey", (d, set) => { }));
            Assert.Throws<Exception>(() => solver.AddDataMap(new SimpleMappableData(new ImageBuffer(1, 1, BufferFormat.FormatGrayScale)), "a", "Predator"));
        }
    }
}
