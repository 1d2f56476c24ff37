using Grasshopper2.UI;

namespace Grasshopper2.Types.Shapes;

/// <summary>Strategy for producing landing sections.</summary>
public enum LandingFill
{
    /// <summary>Each landing is entirely flat.</summary>
    [UiName("One Step")]
    [UiInfo("Each landing is entirely flat.")]
    OneStep = 0,

    /// <summary>Each landing is composed of two steps.</summary>
    [UiName("Two Steps")]
    [UiInfo("Each landing is composed of two steps.")]
    TwoSteps = 1,

    /// <summary>Landings are divided into steps in accordance with step depth guides.</summary>
    [UiName("Many Steps")]
    [UiInfo("Landings are divided into steps in accordance with step depth guides.")]
    ManySteps = 2
}
