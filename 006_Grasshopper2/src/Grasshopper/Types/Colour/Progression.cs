/*
 * Lists the ways a gradient derives colour between its grips, and each value carries a UI tint
 * name and info text. The explicit numbers group related modes by tens: 1 and 2 take a single
 * grip's colour, 10 and 11 blend adjacent grips, 20 and 21 fit cubics through all grips, and 30
 * weights every grip.
 */
using System.Linq;

using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Colour
{
    public enum Progression
    {
        [UiTint("Gray 9")]
        [UiInfo("Gradient colour is derived from the nearest grip.")]
        Nearest = 1,

        [UiTint("Gray 8")]
        [UiInfo("Gradient colour is derived from the immediate grip to the left.")]
        Immediate = 2,

        [UiTint("Green 9")]
        [UiInfo("Gradient colour is interpolated linearly between adjacent grips.")]
        Linear = 10,

        [UiTint("Green 8")]
        [UiInfo("Gradient colour is interpolated using a smooth in/out polynomial between adjacent grips.")]
        Smooth = 11,

        [UiTint("Yellow 9")]
        [UiInfo("Gradient colour is interpolated using a cubic polynomial through all grips.")]
        Cubic = 20,

        [UiTint("Yellow 8")]
        [UiInfo("Gradient colour is interpolated using a cubic polynomial through all grips, where the derivatives at the start and at the end of the gradient are kept continuous.")]
        Cyclic = 21,

        [UiTint("Pink 8")]
        [UiInfo("Gradient colour is a weighted average of all grips.")]
		Gaussian = 30
    }
}
