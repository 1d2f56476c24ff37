// Stand-in for the older node editor's SDK: a parameter holding two-dimensional domains.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Interval2D : GH_PersistentParam<GH_Interval2D>
  {
    public Param_Interval2D() : base("Interval2D", "Interval2D", "Contains a collection of two-dimensional domains", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("14313f98-5a61-40a0-aee5-883e5cc9a9c2");
  }
}
