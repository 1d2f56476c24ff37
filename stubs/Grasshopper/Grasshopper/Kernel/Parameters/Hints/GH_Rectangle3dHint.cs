// Stand-in for the older node editor's SDK: the type hint Rectangle3d (data cast to Rhino.Geometry.Rectangle3d).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_Rectangle3dHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("97ff1d38-6ac2-440c-90f6-f4d9ab0f8749");
    public string TypeName => "Rectangle3d";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Rectangle3d>(data, out target);
  }
}
