// Stand-in for the older node editor's SDK: the type hint Arc (data cast to Rhino.Geometry.Arc).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_ArcHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("1d5c9fcf-aa14-4f3c-bfe7-7ee96e55f413");
    public string TypeName => "Arc";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Arc>(data, out target);
  }
}
