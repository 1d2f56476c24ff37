/*
 * Two option sets for rounding an edge. EasingType lists the transition profiles in order of
 * rising continuity: chamfer with positional, fillet with tangency, and blend with curvature
 * continuity, plus a blend variant with setback corner surfaces. FilletType chooses which distance
 * sets the size of the rounding.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.Freeform
{
    public enum EasingType
    {
        [UiName("Chamfer"), UiInfo("A flat bevel flattening the edge with positional continuity."), UiTint("Cyan4")]
        Chamfer = 0,
        [UiName("Fillet"), UiInfo("A circular arc rounding the edge with tangency continuity."), UiTint("Lime4")]
        Fillet,
        [UiName("Blend"), UiInfo("A smooth transition rounding the edge with curvature continuity."), UiTint("Blue4")]
        Blend,
        [UiName("Blend Setback"), UiInfo("Same as blend, but with setback surfaces at rounded corners."), UiTint("Blue5")]
        BlendSetback
    }

    /// <summary>
    /// Values are explicit and differ from declaration order: DistanceFromEdge is 0 and
    /// RollingBall, listed first, is 1, so code storing or casting these must use the numbers, not
    /// list position.
    /// </summary>
    public enum FilletType
    {
        [UiName("Rolling Ball"), UiInfo("The radius of a rolling ball determines the size of the fillet."), UiTint("Lime4")]
        RollingBall = 1,
        [UiName("Edge Distance"), UiInfo("The distance from the surface edge determines the size of the fillet."), UiTint("Cyan4")]
        DistanceFromEdge = 0,
        [UiName("Rail Distance"), UiInfo("The distance between the fillet edges determines the size of the fillet."), UiTint("Blue4")]
        DistanceBetweenRails = 2
    }
}
