// Stand-in for the older node editor's SDK: the type hint Dimension (data cast to Rhino.Geometry.Dimension).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_DimensionHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("8d658bff-81c3-4e2f-b32f-6ffda1cee3a7");
    public string TypeName => "Dimension";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Dimension>(data, out target);
  }
}
