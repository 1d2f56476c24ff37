// Stand-in for the older node editor's SDK: no type hint: the script gets the data item's value as it is (object).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_NullHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("d60b594f-d9ad-483b-94dd-d61c28495a73");
    public string TypeName => "object";
    public bool Cast(object data, out object target)
    {
      target = GH_Convert.Unwrap(data);
      return true;
    }
  }
}
