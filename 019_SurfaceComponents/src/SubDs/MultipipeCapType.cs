/*
 * Selects how open curve ends are capped. None is 0, so it is also the enum's default value.
 */
using Grasshopper2.UI;

namespace SurfaceComponents.SubDs
{
    public enum MultipipeCapType
    {
        [UiInfo("No caps at the open ends of curves."), UiTint("Gray4")]
        None = 0,
        [UiInfo("Open curve ends are closed with semi-spherical caps."), UiTint("Blue3")]
        Round = 1,
        [UiInfo("Open curve ends are closed with flat caps."), UiTint("Blue5")]
        Flat = 2
    }
}
