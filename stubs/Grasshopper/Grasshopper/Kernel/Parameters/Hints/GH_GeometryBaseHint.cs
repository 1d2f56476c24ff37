// Stand-in for the older node editor's SDK: the type hint GeometryBase (data cast to Rhino.Geometry.GeometryBase).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_GeometryBaseHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("6ed900db-56db-4dbf-aa0c-bf6192531362");
    public string TypeName => "GeometryBase";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.GeometryBase>(data, out target);
  }
}
