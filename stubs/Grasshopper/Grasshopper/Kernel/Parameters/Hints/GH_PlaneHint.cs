// Stand-in for the older node editor's SDK: the type hint Plane (data cast to Rhino.Geometry.Plane).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_PlaneHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("743cd904-4a90-439a-8776-0e4267598dbd");
    public string TypeName => "Plane";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Plane>(data, out target);
  }
}
