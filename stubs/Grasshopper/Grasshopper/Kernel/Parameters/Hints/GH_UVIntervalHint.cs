// Stand-in for the older node editor's SDK: the type hint UVInterval (data cast to Rhino.Geometry.UVInterval).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_UVIntervalHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("eb4d1f94-65aa-4383-a846-5a840d3abe70");
    public string TypeName => "UVInterval";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.UVInterval>(data, out target);
  }
}
