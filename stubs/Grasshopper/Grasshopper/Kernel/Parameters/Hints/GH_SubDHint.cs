// Stand-in for the older node editor's SDK: the type hint SubD (data cast to Rhino.Geometry.SubD).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_SubDHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("ba749dbf-2774-44c4-8726-89e6064aad11");
    public string TypeName => "SubD";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.SubD>(data, out target);
  }
}
