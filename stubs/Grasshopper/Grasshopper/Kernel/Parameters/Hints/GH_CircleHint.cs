// Stand-in for the older node editor's SDK: the type hint Circle (data cast to Rhino.Geometry.Circle).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_CircleHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("d14b003d-6c35-4ce2-8e1d-028be74ef029");
    public string TypeName => "Circle";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Circle>(data, out target);
  }
}
