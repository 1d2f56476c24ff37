// Stand-in for the older node editor's SDK: the type hint Color (data cast to System.Drawing.Color).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_ColorHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("d1a123c1-bc7f-403c-873d-2239d2e3414b");
    public string TypeName => "Color";
    public bool Cast(object data, out object target) => GH_HintCast.To<System.Drawing.Color>(data, out target);
  }
}
