/*
 * Lists density format choices, with Undefined as the zero default.
 */
namespace SharpVision.Computation {
    public enum DensityFormat {
        Undefined=0,
        medianDensity,
        thresholdDensity,
        varationDensity
    }


}
