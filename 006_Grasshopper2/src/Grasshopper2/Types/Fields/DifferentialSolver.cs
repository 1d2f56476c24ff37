using Grasshopper2.UI;

namespace Grasshopper2.Types.Fields;

/// <summary>Numerical algorithm for solving differential field flows.</summary>
public enum DifferentialSolver
{
    /// <summary>Single step solver. Fast, but inaccurate.</summary>
    [UiInfo("Single step solver. Fast, but inaccurate."), UiTint("Gray 9")]
    Euler = 0,

    /// <summary>Second order Runge-Kutta solver. Requires two samples per step.</summary>
    [UiName("Runge-Kutta 2"), UiInfo("Second order Runge-Kutta solver. Requires two samples per step."), UiTint("Lime 9")]
    RungeKutta2 = 1,

    /// <summary>Third order Runge-Kutta solver. Requires three samples per step.</summary>
    [UiName("Runge-Kutta 3"), UiInfo("Third order Runge-Kutta solver. Requires three samples per step."), UiTint("Lime 8")]
    RungeKutta3 = 2,

    /// <summary>Fourth order Runge-Kutta solver. Requires four samples per step.</summary>
    [UiName("Runge-Kutta 4"), UiInfo("Fourth order Runge-Kutta solver. Requires four samples per step."), UiTint("Lime 7")]
    RungeKutta4 = 3
}
