/*
 * Constraints on tangent arcs between two curves. Along, Against and Clear limit each curve
 * separately, while Circle, Shortest and Longest reshape the whole result.
 */
using Grasshopper2.UI;

namespace CurveComponents.Circles;

public enum TangentArcConstraint
   {
    [UiName("Any"), UiInfo("Both parallel and anti-parallel tangent curves are allowed."),UiTint("Blue7")]
    Any,

    [UiName("Along"), UiInfo("Only parallel tangent curves are allowed."), UiTint("Lime8")]
    Along,

    [UiName("Against"), UiInfo("Only anti-parallel tangent curves are allowed."), UiTint("Yellow8")]
    Against,

    [UiName("Clear"), UiInfo("Only tangent curves which do not intersect with the source curve are allowed."), UiTint("Pink7")]
    NonIntersecting,

    /// <summary>
    /// In TangentArcs2, a Circle, Shortest or Longest choice on either curve is applied to both.
    /// Circle wins over Shortest, and Shortest wins over Longest.
    /// </summary>
    [UiName("Circle"), UiInfo("Full tangent circle."), UiTint("Cyan7")]
    Circle,

    [UiName("Shortest"), UiInfo("Shortest of both competing tangent arcs."), UiTint("Violet4")]
    Shortest,

    [UiName("Longest"), UiInfo("Longest of both competing tangent arcs."), UiTint("Violet8")]
    Longest,
   }
