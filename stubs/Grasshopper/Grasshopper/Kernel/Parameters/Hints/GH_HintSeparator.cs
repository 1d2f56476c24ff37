// Stand-in for the older node editor's SDK: the separator between groups of type hints in a menu (no type name: object); it casts nothing.
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_HintSeparator : IGH_TypeHint
  {
    public Guid HintID => new Guid("91983709-6486-4d07-b297-a1900db86332");
    public string TypeName => "";
    public bool Cast(object data, out object target)
    {
      target = null;
      return false;
    }
  }
}
