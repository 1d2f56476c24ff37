// Stand-in for the older node editor's SDK: the type hint Point3d (data cast to Rhino.Geometry.Point3d).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_Point3dHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("b5ec065d-9010-4ba8-a010-fee7f1809303");
    public string TypeName => "Point3d";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Point3d>(data, out target);
  }
}
