/*
 * Lists five quaternion constants, each tagged with a description and a colour tint through
 * Grasshopper2 UI attributes.
 */
using Grasshopper2.UI;

namespace TransformComponents.Quaternions;

#region keywords

public enum Constant
{
    [UiInfo("The identity quaternion doesn't transform a shape.")]
    [UiTint("Gray 9")]
    Identity,
    [UiInfo("The I quaternion yields 1i+0j+0k.")]
    [UiTint("Red 8")]
    I,
    [UiInfo("The J quaternion yields 0i+1j+0k.")]
    [UiTint("Green 8")]
    J,
    [UiInfo("The K quaternion yields 0i+0j+1k.")]
    [UiTint("Blue 8")]
    K,
    /// <summary>
    /// Only this member sets UiName, giving it a display name other than its identifier.
    /// </summary>
    [UiName("Zero"), UiInfo("The Zero quaternion yields 0i+0j+0k.")]
    [UiTint("Gray 3")]
    Z
}

#endregion
