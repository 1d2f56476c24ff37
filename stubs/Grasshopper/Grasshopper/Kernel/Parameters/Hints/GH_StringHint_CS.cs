// Stand-in for the older node editor's SDK: the type hint string (data cast to string).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_StringHint_CS : IGH_TypeHint
  {
    public Guid HintID => new Guid("89fa116c-be71-4498-b314-c29cee2edca6");
    public string TypeName => "string";
    public bool Cast(object data, out object target) => GH_HintCast.To<string>(data, out target);
  }
}
