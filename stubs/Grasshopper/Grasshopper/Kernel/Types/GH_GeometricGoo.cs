// Stand-in for the older node editor's SDK: the base of data items holding geometry.
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
  public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
  {
    protected GH_GeometricGoo() { }
    protected GH_GeometricGoo(T internal_data) : base(internal_data) { }

    public abstract BoundingBox Boundingbox { get; }
    public abstract IGH_GeometricGoo DuplicateGeometry();
    public abstract IGH_GeometricGoo Transform(Transform xform);
    public override IGH_Goo Duplicate() => DuplicateGeometry();
  }
}
