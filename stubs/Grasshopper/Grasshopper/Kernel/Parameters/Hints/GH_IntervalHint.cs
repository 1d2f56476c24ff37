// Stand-in for the older node editor's SDK: the type hint Interval (data cast to Rhino.Geometry.Interval).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_IntervalHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("4bcb4089-2bfa-41f9-b423-3481071d0c48");
    public string TypeName => "Interval";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Interval>(data, out target);
  }
}
