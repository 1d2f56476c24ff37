using Grasshopper2.UI;

namespace Grasshopper2.Types.Functions;

/// <summary>Sample filtering strategy for fitting functions.</summary>
public enum FitTrimming
{
    /// <summary>Keep all valid samples.</summary>
    [UiInfo("Keep all valid samples."), UiTint("Gray 6")]
    None = 0,

    /// <summary>Discard the worst fitted percentage of samples. The threshold is a percentage from zero to one hundred.</summary>
    [UiInfo("Discard the worst fitted percentage of samples. The threshold is a percentage from zero to one hundred."), UiTint("Lime8")]
    Percentage = 1,

    /// <summary>Discard all samples which deviate further from the fitted function than the threshold.</summary>
    [UiInfo("Discard all samples which deviate further from the fitted function than the threshold."), UiTint("Yellow8")]
    Deviation = 2,

    /// <summary>Discard all samples which deviate further than the threshold times the standard deviation of all deviations.</summary>
    [UiInfo("Discard all samples which deviate further than the threshold times the standard deviation of all deviations."), UiTint("Orange8")]
    Sigma = 3,

    /// <summary>Discard the worst fitted samples until the fitting error drops below the threshold.</summary>
    [UiName("Error Target"), UiInfo("Discard the worst fitted samples until the fitting error drops below the threshold."), UiTint("Red 8")]
    Target = 4
}
