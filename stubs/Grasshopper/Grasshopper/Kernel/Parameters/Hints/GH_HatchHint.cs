// Stand-in for the older node editor's SDK: the type hint Hatch (data cast to Rhino.Geometry.Hatch).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_HatchHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("68ef2b1c-20ca-4560-93bc-576ddd83a36d");
    public string TypeName => "Hatch";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Hatch>(data, out target);
  }
}
