// Stand-in for the older node editor's SDK: the type hint Vector3d (data cast to Rhino.Geometry.Vector3d).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_Vector3dHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("89a3266c-17c6-4ffd-891e-e05990bb034b");
    public string TypeName => "Vector3d";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Vector3d>(data, out target);
  }
}
