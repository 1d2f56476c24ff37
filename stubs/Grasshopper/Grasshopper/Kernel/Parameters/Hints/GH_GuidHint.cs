// Stand-in for the older node editor's SDK: the type hint Guid (data cast to System.Guid).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_GuidHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("7468d924-93b5-496e-9ba8-847b49bf6919");
    public string TypeName => "Guid";
    public bool Cast(object data, out object target) => GH_HintCast.To<System.Guid>(data, out target);
  }
}
