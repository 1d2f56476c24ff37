/*
 * Five loft styles numbered 1 to 5 that differ in how the surface follows the input curves along
 * the loft direction: matched control points, chord-length, square-root chord-length or uniform
 * parameterisation, or straight ruled sections. No member has the value 0.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.Freeform
{
    public enum GrasshopperLoft
    {
        [UiInfo("A loosely fit surface whose control-points match those of the input curves."), UiTint("Yellow 7")]
        Loose = 1,
        [UiInfo("A surface whose parameterisation in the loft direction is based on the chord lengths."), UiTint("Lime 6")]
        Normal = 2,
        [UiInfo("A tightly fit surface whose parameterisation in the loft direction is based on the square roots of the chord lengths."), UiTint("Cyan 6")]
        Tight = 3,
        [UiInfo("A surface whose parameterisation in the loft direction is uniform."), UiTint("Blue 6")]
        Uniform = 4,
        [UiInfo("A surface with straight sections between curves. This yields a sequence of ruled surfaces."), UiTint("Violet 6")]
        Ruled = 5
    }
}
