/*
 * Declares a public, UI-annotated choice of tangent constraint with fixed values 0 to 3, plus an
 * internal, unannotated TangentCoincidence enum whose members run from None = 0 to BSubsetOfA = 3.
 */
using Grasshopper2.UI;

namespace CurveComponents.Lines;

public enum TangentConstraint
{
    [UiName("Any")]
    [UiInfo("Both parallel and anti-parallel tangent curves are allowed.")]
    [UiTint("Blue7")]
    Any = 0,

    [UiName("Along")]
    [UiInfo("Only parallel tangent curves are allowed.")]
    [UiTint("Lime8")]
    Along = 1,

    [UiName("Against")]
    [UiInfo("Only anti-parallel tangent curves are allowed.")]
    [UiTint("Yellow8")]
    Against = 2,

    [UiName("Clear")]
    [UiInfo("Only tangent curves which do not intersect with the source curve are allowed.")]
    [UiTint("Pink7")]
    NonIntersecting = 3,
}

internal enum TangentCoincidence
{
    None,
    Equal,
    ASubsetOfB,
    BSubsetOfA,
}
