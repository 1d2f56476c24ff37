/*
 * Enum of standard quaternion presets, each carrying the display text and tint shown in the UI.
 */
using Grasshopper2.UI;

namespace TransformComponents.Quaternions
{
    public enum Standard
    {
        [UiInfo("The identity quaternion doesn't transform a shape."), UiTint("Gray 9")]
        Identity,
        [UiInfo("The I quaternion yields 1i+0j+0k."), UiTint("Red 8")]
        I,
        [UiInfo("The J quaternion yields 0i+1j+0k."), UiTint("Green 8")]
        J,
        [UiInfo("The K quaternion yields 0i+0j+1k."), UiTint("Blue 8")]
        K,
        /// <summary>
        /// The member is named Z, but the UiName attribute makes it appear as "Zero".
        /// </summary>
        [UiInfo("The Zero quaternion yields 0i+0j+0k."), UiTint("Gray 3"), UiName("Zero")]
        Z
    }
}
