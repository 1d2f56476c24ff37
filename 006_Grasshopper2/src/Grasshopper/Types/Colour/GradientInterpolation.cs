using Grasshopper.UI;

namespace Grasshopper.Types.Colour
{
    /// <summary>
    /// Specifies how the Gradient gets interpolated.
    /// </summary>
    public enum GradientInterpolation
    {
        /// <summary>
        /// Gradient colour is derived from the nearest grip.
        /// </summary>
        [UiInfo("Gradient colour is derived from the nearest grip.")]
        Nearest = 1,

        /// <summary>
        /// Gradient colour is derived from the immediate grip to the left.
        /// </summary>
        [UiInfo("Gradient colour is derived from the immediate grip to the left.")]
        Immediate = 2,

        /// <summary>
        /// Gradient colour is interpolated linearly between adjacent grips.
        /// </summary>
        [UiInfo("Gradient colour is interpolated linearly between adjacent grips.")]
        Linear = 10,

        /// <summary>
        /// Gradient colour is interpolated using a smooth in/out polynomial between adjacent grips.
        /// </summary>
        [UiInfo("Gradient colour is interpolated using a smooth in/out polynomial between adjacent grips.")]
        Smooth = 11,

        /// <summary>
        /// Gradient colour is interpolated using a cubic polynomial through all grips.
        /// </summary>
        [UiInfo("Gradient colour is interpolated using a cubic polynomial through all grips.")]
        Cubic = 20,

        /// <summary>
        /// Gradient colour is interpolated using a cubic polynomial through all grips, where the derivatives at the
        /// start and at the end of the gradient are kept continuous.
        /// </summary>
        [UiInfo("Gradient colour is interpolated using a cubic polynomial through all grips, where the " +
                "derivatives at the start and at the end of the gradient are kept continuous.")]
        Cyclic = 21,

        /// <summary>
        /// Gradient colour is a weighted average of all grips.
        /// </summary>
        [UiInfo("Gradient colour is a weighted average of all grips.")]
        Gaussian = 30,
    }
}
