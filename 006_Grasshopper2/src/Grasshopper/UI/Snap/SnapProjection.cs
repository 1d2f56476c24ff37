/*
 * Axes a snap projects onto; XY (3) holds both bits.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Snap
{
  public enum SnapProjection
  {
    None = 0,
    X = 1,
    Y = 2,
    XY = X | Y
  }
}
