// Stand-in for the older node editor's SDK: the type hint Extrusion (data cast to Rhino.Geometry.Extrusion).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_ExtrusionHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("0ee43a7a-fdab-4341-8e87-03096888fe28");
    public string TypeName => "Extrusion";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Extrusion>(data, out target);
  }
}
