// Stand-in for the older node editor's SDK: the type hint TextEntity (data cast to Rhino.Geometry.TextEntity).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_TextEntityHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("7fba8442-a2f8-47d5-a13a-a58d2fa54dca");
    public string TypeName => "TextEntity";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.TextEntity>(data, out target);
  }
}
