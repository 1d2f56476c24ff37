// Stand-in for the older node editor's SDK: the type hint TextDot (data cast to Rhino.Geometry.TextDot).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_TextDotHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("fcfc547f-6264-449c-9884-33c4382ee4e7");
    public string TypeName => "TextDot";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.TextDot>(data, out target);
  }
}
