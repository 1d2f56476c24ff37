using Grasshopper2.UI;

namespace Grasshopper2.Types.Functions;

/// <summary>Specification of a fitting function.</summary>
public enum FitKind
{
    /// <summary>Straight line in the form $f(x) = ax + b$.</summary>
    [UiInfo("Straight line in the form $f(x) = ax + b$."), UiTint("Lime 9")]
    Linear = 0,

    /// <summary>Polynomial of the second degree in the form $f(x) = ax² + bx + c$.</summary>
    [UiInfo("Polynomial of the second degree in the form $f(x) = ax² + bx + c$."), UiTint("Lime8")]
    Quadratic = 1,

    /// <summary>Polynomial of the third degree in the form $f(x) = ax³ + bx² + cx + d$.</summary>
    [UiInfo("Polynomial of the third degree in the form $f(x) = ax³ + bx² + cx + d$."), UiTint("Lime7")]
    Cubic = 2,

    /// <summary>Polynomial of the fourth degree.</summary>
    [UiInfo("Polynomial of the fourth degree."), UiTint("Lime6")]
    Quartic = 3,

    /// <summary>Polynomial of the fifth degree.</summary>
    [UiInfo("Polynomial of the fifth degree."), UiTint("Lime5")]
    Quintic = 4,

    /// <summary>Polynomial of the sixth degree.</summary>
    [UiInfo("Polynomial of the sixth degree."), UiTint("Lime4")]
    Sextic = 5,

    /// <summary>Polynomial of the seventh degree.</summary>
    [UiInfo("Polynomial of the seventh degree."), UiTint("Lime3")]
    Septic = 6,

    /// <summary>Polynomial of the eighth degree.</summary>
    [UiInfo("Polynomial of the eighth degree."), UiTint("Lime2")]
    Octic = 7,

    /// <summary>Gaussian bell curve with variable mean, deviation and amplitude.</summary>
    [UiInfo("Gaussian bell curve with variable mean, deviation and amplitude."), UiTint("Blue8")]
    Gaussian = 8,

    /// <summary>Exponential decay governed by a half-life, starting at the leftmost sample.</summary>
    [UiInfo("Exponential decay governed by a half-life, starting at the leftmost sample."), UiTint("Blue7")]
    Decay = 9,

    /// <summary>Logarithmic curve with variable base, limit and zero-crossing.</summary>
    [UiInfo("Logarithmic curve with variable base, limit and zero-crossing."), UiTint("Pink7")]
    Logarithm = 10,

    /// <summary>Sine wave superimposed on a linear trend, in the form $f(x) = a·\sin(dx - b) + ex + c$.</summary>
    [UiInfo("Sine wave superimposed on a linear trend, in the form $f(x) = a·\\sin(dx - b) + ex + c$."), UiTint("Yellow8")]
    Sinusoid = 11
}

/// <summary>Minimisation criterion for fitting functions.</summary>
public enum FitMetric
{
    /// <summary>Minimise the sum of squared deviations. The classic choice, but sensitive to outliers.</summary>
    [UiName("Least Squares"), UiInfo("Minimise the sum of squared deviations. The classic choice, but sensitive to outliers."), UiTint("Lime8")]
    LeastSquares = 0,

    /// <summary>Minimise the sum of absolute deviations. Far more tolerant of outliers.</summary>
    [UiName("Least Deviations"), UiInfo("Minimise the sum of absolute deviations. Far more tolerant of outliers."), UiTint("Yellow8")]
    LeastDeviations = 1,

    /// <summary>Minimise the single largest deviation. No sample is allowed to stray further than any other.</summary>
    [UiName("Minimax"), UiInfo("Minimise the single largest deviation. No sample is allowed to stray further than any other."), UiTint("Orange8")]
    Minimax = 2
}
