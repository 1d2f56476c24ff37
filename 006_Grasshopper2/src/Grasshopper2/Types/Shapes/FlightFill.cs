using Grasshopper2.UI;

namespace Grasshopper2.Types.Shapes;

/// <summary>Strategies when filling flights in a stairwell.</summary>
public enum FlightFill
{
    /// <summary>Landings are extended so that steps on flights may be the exact specified depth.</summary>
    [UiInfo("Landings are extended so that steps on flights may be the exact specified depth.")]
    Exact = 0,

    /// <summary>Steps on flights are stretched or squeezed from the specified depth.</summary>
    [UiInfo("Steps on flights are stretched or squeezed from the specified depth.")]
    Approximate = 1
}
