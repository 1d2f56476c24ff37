// Stand-in for the older node editor's SDK: the type hint Polyline (data cast to Rhino.Geometry.Polyline).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_PolylineHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("f0263c39-7f99-4a57-a332-9bce21a61728");
    public string TypeName => "Polyline";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Polyline>(data, out target);
  }
}
