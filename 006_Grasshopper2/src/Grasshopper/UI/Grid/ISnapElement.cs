/*
 * A grid snap target with a radius and per-axis flags; it measures distance and projects a point,
 * returning success.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Grid
{
  public interface ISnapElement
  {
    double Radius { get; }
    bool AffectsX { get; }
    bool AffectsY { get; }

    bool IsInRange(PointF point);
    float DistanceTo(PointF point);
    bool Project(PointF point, out PointF projected, out double x, out double y);
  }
}
