// Stand-in for the older node editor's SDK: the type hint Line (data cast to Rhino.Geometry.Line).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_LineHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("2492f9d7-c2ba-415d-92ce-f091dfd0af1c");
    public string TypeName => "Line";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Line>(data, out target);
  }
}
