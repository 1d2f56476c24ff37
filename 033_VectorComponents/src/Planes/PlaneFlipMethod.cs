/*
 * Names the ways a plane's X and Y axes can be reoriented, from leaving them alone to flipping or
 * swapping them.
 */
using Grasshopper2.UI;

namespace VectorComponents.Planes
{
    public enum PlaneFlipMethod
    {
        [UiTint("Gray 9")]
        None,

        /// <summary>
        /// Z is X cross Y, so negating X gives (-X)×Y = -(X×Y), and Z reverses as well.
        /// </summary>
        [UiName("Flip X"), UiInfo("Flip the direction of the X axis. This also flips the Z axis due the right-hand-rule."), UiTint("Red 8")]
        FlipX,


        [UiName("Flip Y"), UiInfo("Flip the direction of the Y axis. This also flips the Z axis due the right-hand-rule."), UiTint("Green 8")]
        FlipY,

        /// <summary>
        /// The two negations cancel, since (-X)×(-Y) = X×Y, so Z keeps its direction.
        /// </summary>
        [UiName("Flip X & Y"), UiInfo("Flip the direction of the X and Y axis. This retains the direction of the Z axis."), UiTint("Blue 8")]
        FlipXAndY,

        /// <summary>
        /// Swapping reverses the cross product order, and Y×X = -(X×Y), so Z reverses.
        /// </summary>
        [UiName("Swap X & Y"), UiInfo("Swap the directions of the X and Y axis. This flips the Z axis due the right-hand-rule."), UiTint("Yellow 9")]
        SwapXAndY,
    }
}
