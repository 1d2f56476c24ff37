// Stand-in for the older node editor's SDK: the type hint double (data cast to double).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_DoubleHint_CS : IGH_TypeHint
  {
    public Guid HintID => new Guid("2b79d48a-f4cf-4e4f-8a91-110d58fb2231");
    public string TypeName => "double";
    public bool Cast(object data, out object target) => GH_HintCast.To<double>(data, out target);
  }
}
