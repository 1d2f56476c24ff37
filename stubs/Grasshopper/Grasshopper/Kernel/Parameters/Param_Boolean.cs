// Stand-in for the older node editor's SDK: a parameter holding booleans.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Boolean : GH_PersistentParam<GH_Boolean>
  {
    public Param_Boolean() : base("Boolean", "Boolean", "Contains a collection of booleans", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137");
  }
}
