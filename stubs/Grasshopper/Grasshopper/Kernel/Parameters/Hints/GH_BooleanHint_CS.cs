// Stand-in for the older node editor's SDK: the type hint bool (data cast to bool).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_BooleanHint_CS : IGH_TypeHint
  {
    public Guid HintID => new Guid("e847fd49-18e7-48b0-90d6-4f18fc10e662");
    public string TypeName => "bool";
    public bool Cast(object data, out object target) => GH_HintCast.To<bool>(data, out target);
  }
}
