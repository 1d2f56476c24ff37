// Stand-in for the older node editor's SDK: the type hint Box (data cast to Rhino.Geometry.Box).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_BoxHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("f55360f4-0402-472c-b419-60cc143b630f");
    public string TypeName => "Box";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Box>(data, out target);
  }
}
