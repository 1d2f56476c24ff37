// Stand-in for the host's SubD multipipe kernel (not in the repository): building a SubD around a curve
// network is a kernel algorithm, so Create returns null and the multipipe components take their own
// failure path ("Multipipe Failure").
using System.Collections.Generic;
using Grasshopper2.Types.Numeric;
using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  internal static class MultipipeMethods
  {
    public static SubD Create(IEnumerable<Curve> curves, Point3d[] pointHints, double[] radii, double transition, double bulge,
                              double segmentSpacing, Angle kinkAngle, double cubeInsertion, MultipipeCapType caps) => null;
  }
}
