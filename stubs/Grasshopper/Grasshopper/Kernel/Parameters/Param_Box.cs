// Stand-in for the older node editor's SDK: a parameter holding boxes.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Box : GH_PersistentParam<GH_Box>
  {
    public Param_Box() : base("Box", "Box", "Contains a collection of boxes", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("c9482db6-bea9-448d-98ff-fed6d69a8efc");
  }
}
