// Stand-in for the older node editor's SDK: the type hint Leader (data cast to Rhino.Geometry.Leader).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_LeaderHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("b3641e46-e35b-449d-ba24-b4f3952066dd");
    public string TypeName => "Leader";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Leader>(data, out target);
  }
}
