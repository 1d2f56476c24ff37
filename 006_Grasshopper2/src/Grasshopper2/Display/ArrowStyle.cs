/*
 * Chooses whether an arrow's length and placement follow world space, the camera's units-per-pixel
 * scale or fixed screen pixels, or whether it is drawn as a pointer or a mid-line marker. Each
 * member carries UiInfo text and a tint for the user interface.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Display
{
  public enum ArrowStyle
  {
    [UiInfo("Arrow shaft is drawn in 3D world space as a line segment defined by the anchor and the vector.")]
    [UiTint("Blue5")]
    World,

    [UiInfo("Arrow is resized based on the units-per-pixel scale at the anchor point.")]
    [UiTint("Cyan5")]
    Camera,

    [UiInfo("Arrow is always drawn exactly as long on screen as the vector length.")]
    [UiTint("Lime6")]
    Screen,

    [UiInfo("Arrow is drawn perpendicular to the original arrow direction, pointing at the anchor point.")]
    [UiTint("Yellow6")]
    Pointer,

    [UiInfo("The arrow head is drawn in the middle of the vector line, as a small multiple of the stroke width.")]
    [UiTint("Pink8")]
    Marker
  }
}
