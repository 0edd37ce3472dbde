/*
 * Selects which integration scheme DataMapsSolver wires into Step.
 */
namespace Drararen.DynSys
{
    public enum SolvingMethod
    {
        RungeKuttaClassic,
        RK2,
        EulerExplicit
    };
}
