using Grasshopper2.UI;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>Interpolation algorithm for computing functions.</summary>
public enum InterpolationAlgorithm
{
    /// <summary>Nearest neighbour interpolation.</summary>
    [UiName("Nearest"), UiInfo("Nearest neighbour interpolation."), UiTint("Gray 9")]
    NearestNeighbour = 0,

    /// <summary>Linear interpolation between adjacent samples.</summary>
    [UiInfo("Linear interpolation between adjacent samples."), UiTint("Green 8")]
    Linear = 1,

    /// <summary>Logarithmic interpolation between adjacent samples. Only works for positive values.</summary>
    [UiName("Log-Linear"), UiInfo("Logarithmic interpolation between adjacent samples. Only works for positive values."), UiTint("Green 7")]
    LogLinear = 2,

    /// <summary>Cubic interpolation between four adjacent samples.</summary>
    [UiInfo("Cubic interpolation between four adjacent samples."), UiTint("Lime 9")]
    Cubic = 3,

    /// <summary>Akima-spline interpolation between four adjacent samples.</summary>
    [UiInfo("Akima-spline interpolation between four adjacent samples."), UiTint("Lime 8")]
    Akima = 4,

    /// <summary>Monotone cubic interpolation with no overshooting.</summary>
    [UiName("Monotone"), UiInfo("Monotone cubic interpolation with no overshooting."), UiTint("Lime 7")]
    CubicMonotone = 5,

    /// <summary>Rational interpolation with a tendency for creating poles.</summary>
    [UiName("Bulirsch-Stoer"), UiInfo("Rational interpolation with a tendency for creating poles."), UiTint("Red 8")]
    BulirschStoer = 6,

    /// <summary>Polynomial interpolation optimised for equidistant samples.</summary>
    [UiName("Equidistant"), UiInfo("Polynomial interpolation optimised for equidistant samples."), UiTint("Red 7")]
    EquidistantPolynomial = 7,

    /// <summary>Rational interpolation without poles.</summary>
    [UiName("Floater-Hormann"), UiInfo("Rational interpolation without poles."), UiTint("Teal 9")]
    FloaterHormann = 8,

    /// <summary>Neville polynomial spline interpolation.</summary>
    [UiName("Polynomial"), UiInfo("Neville polynomial spline interpolation."), UiTint("Teal 8")]
    NevillePolynomial = 9
}
