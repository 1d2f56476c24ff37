/*
 * Snap target with a radius and projection axes; Project can be limited to the radius and returns
 * a description.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Snap
{
  public interface ISnapElement
  {
    double Radius { get; }
    SnapProjection Projection { get; }
    bool Project(double x, double y, bool limitToRadius, out double xʹ, out double yʹ, out string description);
  }
}
