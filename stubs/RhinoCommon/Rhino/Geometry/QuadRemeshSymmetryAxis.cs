// Stand-in for the host SDK: Rhino.Geometry.QuadRemeshSymmetryAxis (symmetry axes of quad remeshing).
using System;

namespace Rhino.Geometry
{
  [Flags]
  public enum QuadRemeshSymmetryAxis
  {
    None = 0,
    X = 1,
    Y = 2,
    Z = 4
  }
}
