// Stand-in for the older node editor's SDK: a parameter holding curves.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Curve : GH_PersistentParam<GH_Curve>
  {
    public Param_Curve() : base("Curve", "Curve", "Contains a collection of curves", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("9fd6d379-a7e1-4b36-9c8d-4cc9e8fff0c3");
  }
}
