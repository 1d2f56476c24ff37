// Stand-in for the older node editor's SDK: a data item holding geometry that can be moved.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public interface IGH_GeometricGoo : IGH_Goo
  {
    BoundingBox Boundingbox { get; }
    IGH_GeometricGoo DuplicateGeometry();
    IGH_GeometricGoo Transform(Transform xform);
  }
}
