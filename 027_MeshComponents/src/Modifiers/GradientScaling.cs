/*
 * Lists the ways a gradient can be stretched over numeric values, giving each member a display
 * name, a description and a tint.
 */
using Grasshopper2.UI;

namespace MeshComponents.Modifiers
{
    public enum GradientScaling
    {
        /// <summary>
        /// Value 0 is the default, so an unset field leaves the gradient unscaled.
        /// </summary>
        [UiName("None"), UiInfo("Do not rescale the gradient."), UiTint("Green7")]
        None,

        [UiName("Limits"), UiInfo("Scale the gradient to fit the entire numeric range."), UiTint("Lime7")]
        Limits,

        /// <summary>
        /// Underlying values run from 2 to 6 for StdDev1 to StdDev5, so the sigma count is the
        /// value minus 1; adding a member earlier in the list shifts that.
        /// </summary>
        [UiName("Standard Deviation (68%)"), UiInfo("Scale the gradient to fit one standard deviation of the numeric range."), UiTint("Orange7")]
        StdDev1,

        [UiName("2-Sigma Event (95%)"), UiInfo("Scale the gradient to fit two standard deviations of the numeric range."), UiTint("Orange6")]
        StdDev2,

        [UiName("3-Sigma Event (99%)"), UiInfo("Scale the gradient to fit three standard deviations of the numeric range."), UiTint("Orange5")]
        StdDev3,

        [UiName("4-Sigma Event (99.99%)"), UiInfo("Scale the gradient to fit four standard deviations of the numeric range."), UiTint("Orange4")]
        StdDev4,

        [UiName("5-Sigma Event (99.9999%)"), UiInfo("Scale the gradient to fit five standard deviations of the numeric range."), UiTint("Orange3")]
        StdDev5
    }
}
