// A simple list of interpolation modes for target positions

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// How intermediate target points are placed between start and end positions.
    /// </summary>
    public enum TargetedPointInterpolationMode
    {
        Linear,
        ArcAroundOrigin,
        ArcAroundMidpoint
    }
}
