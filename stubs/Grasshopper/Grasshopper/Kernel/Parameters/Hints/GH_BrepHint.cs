// Stand-in for the older node editor's SDK: the type hint Brep (data cast to Rhino.Geometry.Brep).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_BrepHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("1f7c89b2-85f0-43f5-82dc-05f92175d6e4");
    public string TypeName => "Brep";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Brep>(data, out target);
  }
}
