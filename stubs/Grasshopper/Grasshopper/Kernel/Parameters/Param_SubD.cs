// Stand-in for the older node editor's SDK: a parameter holding SubDs.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_SubD : GH_PersistentParam<GH_SubD>
  {
    public Param_SubD() : base("SubD", "SubD", "Contains a collection of SubDs", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("ffcce060-a2d5-45c3-8162-61eb8d8571a1");
  }
}
