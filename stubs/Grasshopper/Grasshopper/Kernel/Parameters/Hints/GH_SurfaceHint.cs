// Stand-in for the older node editor's SDK: the type hint Surface (data cast to Rhino.Geometry.Surface).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_SurfaceHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("4f9b6142-27d4-4687-b5a6-3ffd099f8d6c");
    public string TypeName => "Surface";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.Surface>(data, out target);
  }
}
