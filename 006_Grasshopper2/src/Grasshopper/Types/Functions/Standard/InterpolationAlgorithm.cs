/*
 * Selects the interpolation scheme for sampled standard functions, with a UI name, info text and
 * tint attached to each value, and explicit numbers from 0 to 9.
 */
using Grasshopper.UI;

namespace Grasshopper.Types.Functions.Standard
{
    public enum InterpolationAlgorithm
    {
        [UiName("Nearest")]
        [UiInfo("Nearest neighbour interpolation.")]
        [UiTint("Gray 9")]
        NearestNeighbour = 0,
        
        [UiInfo("Linear interpolation between adjacent samples.")]
        [UiTint("Green 8")]
        Linear = 1,
        
        /// <summary>
        /// Only positive samples work, because the logarithm of zero or of a negative value is
        /// undefined.
        /// </summary>
        [UiName("Log-Linear")]
        [UiInfo("Logarithmic interpolation between adjacent samples. Only works for positive values.")]
        [UiTint("Green 7")]
        LogLinear = 2,

        [UiInfo("Cubic interpolation between four adjacent samples.")]
        [UiTint("Lime 9")]
        Cubic = 3,

        [UiInfo("Akima-spline interpolation between four adjacent samples.")]
        [UiTint("Lime 8")]
        Akima = 4,

        /// <summary>
        /// A cubic variant that stays monotone between samples, so it avoids the overshoot plain
        /// Cubic can show.
        /// </summary>
        [UiName("Monotone")]
        [UiInfo("Monotone cubic interpolation with no overshooting.")]
        [UiTint("Lime 7")]
        CubicMonotone = 5,

        /// <summary>
        /// This rational scheme can produce poles, and FloaterHormann below is the pole-free
        /// rational option.
        /// </summary>
        [UiName("Bulirsch-Stoer")]
        [UiInfo("Rational interpolation with a tendency for creating poles.")]
        [UiTint("Red 8")]
        BulirschStoer = 6,

        [UiName("Equidistant")]
        [UiInfo("Polynomial interpolation optimised for equidistant samples.")]
        [UiTint("Red 7")]
        EquidistantPolynomial = 7,

        [UiName("Floater-Hormann")]
        [UiInfo("Rational interpolation without poles.")]
        [UiTint("Teal 9")]
        FloaterHormann = 8,

        [UiName("Polynomial")]
        [UiInfo("Neville polynomial spline interpolation.")]
        [UiTint("Teal 8")]
        NevillePolynomial = 9
    }
}
