namespace Drararen.DynSys
{
    public enum SolvingMethod
    {
        RungeKuttaClassic,
        EulerExplicit
    };
}
