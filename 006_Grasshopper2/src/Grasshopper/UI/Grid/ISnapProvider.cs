/*
 * A group of snap elements that can be queried by region and also measured and projected against
 * as a whole.
 */
using Eto.Drawing;
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper.UI.Snap;

namespace Grasshopper.UI.Grid
{
  public interface ISnapProvider
  {
    /// <summary>
    /// Inside this namespace, ISnapElement resolves to the Grid one, not
    /// Grasshopper.UI.Snap.ISnapElement.
    /// </summary>
    IEnumerable<ISnapElement> Elements(RectangleF region);
    bool AffectsX { get; }
    bool AffectsY { get; }
    bool IsInRange(PointF point);
    float DistanceTo(PointF point);
    bool Project(PointF point, out PointF projected, out double x, out double y);
  }
}
