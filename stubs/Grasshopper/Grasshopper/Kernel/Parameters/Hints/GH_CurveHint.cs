// Stand-in for the older node editor's SDK: the type hint Curve (data cast to Rhino.Geometry.Curve).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_CurveHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("859a3c08-6019-47ed-97c5-7f0c505272ac");
    public string TypeName => "Curve";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Curve>(data, out target);
  }
}
