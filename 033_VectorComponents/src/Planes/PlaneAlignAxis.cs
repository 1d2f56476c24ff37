/*
 * Lists which plane axis is turned toward a target direction; ZNeg turns the normal away instead,
 * and each value carries a display name, description and tint through attributes.
 */
using System.Linq;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace VectorComponents.Planes
{
    /// <summary>
    /// Members take implicit values in declaration order, X=0 through ZNeg=3, so reordering them
    /// changes those numbers.
    /// </summary>
    public enum PlaneAlignAxis
    {
        [UiName("X-Axis"), UiInfo("Rotate the X-axis towards the new direction."), UiTint("Red7")]
        X,

        [UiName("Y-Axis"), UiInfo("Rotate the Y-axis towards the new direction."), UiTint("Green7")]
        Y,

        [UiName("Z-Axis"), UiInfo("Rotate the Z-axis, or normal, towards the new direction."), UiTint("Blue7")]
        Z,

        /// <summary>
        /// Turning the normal away from a direction is the same as turning it toward the reversed
        /// direction.
        /// </summary>
        [UiName("Anti-Normal"), UiInfo("Rotate the Z-axis, or normal, away from the new direction."), UiTint("Cyan7")]
        ZNeg,
    }
}
