// Stand-in for the older node editor's SDK: the type hint Complex (data cast to Grasshopper.Kernel.Types.Complex).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_ComplexHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("defe03c5-8993-482b-9ecb-444b108c6f49");
    public string TypeName => "Complex";
    public bool Cast(object data, out object target) => GH_HintCast.To<Grasshopper.Kernel.Types.Complex>(data, out target);
  }
}
