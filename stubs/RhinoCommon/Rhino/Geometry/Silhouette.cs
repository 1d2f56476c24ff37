// Stand-in for the host SDK: Rhino.Geometry.Silhouette, a silhouette curve of a shape seen from a view.
// Finding silhouettes of freeform shapes is kernel work: Compute finds none and returns an empty array.
using System.Collections.Generic;
using System.Threading;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
  public class Silhouette
  {
    public Curve Curve { get; private set; }

    public static Silhouette[] Compute(GeometryBase geometry, SilhouetteType silhouetteType, ViewportInfo viewport,
      double tolerance, double angleToleranceRadians, IEnumerable<Plane> clippingPlanes, CancellationToken cancelToken)
      => new Silhouette[0];
  }
}
