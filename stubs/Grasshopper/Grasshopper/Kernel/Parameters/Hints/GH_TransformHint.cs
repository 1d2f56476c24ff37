// Stand-in for the older node editor's SDK: the type hint Transform (data cast to Rhino.Geometry.Transform).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_TransformHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("5b79f948-13f5-4012-b53a-194511265bcb");
    public string TypeName => "Transform";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Transform>(data, out target);
  }
}
