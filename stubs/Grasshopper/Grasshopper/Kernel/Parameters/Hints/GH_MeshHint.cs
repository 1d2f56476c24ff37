// Stand-in for the older node editor's SDK: the type hint Mesh (data cast to Rhino.Geometry.Mesh).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_MeshHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("bf57218e-2ce6-49c2-a4d1-06837dbb5871");
    public string TypeName => "Mesh";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Mesh>(data, out target);
  }
}
