// Stand-in for the older node editor's SDK: the type hint DateTime (data cast to System.DateTime).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_DateTimeHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("3743d97a-fa30-4147-8516-9ec9230e9b61");
    public string TypeName => "DateTime";
    public bool Cast(object data, out object target) => GH_HintCast.To<System.DateTime>(data, out target);
  }
}
