// Stand-in for the older node editor's SDK: a parameter holding hatch data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Hatch : GH_PersistentParam<GH_Hatch>
  {
    public Param_Hatch() : base("Hatch", "Hatch", "Contains a collection of hatches", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("e9dfd0a6-6848-5480-b359-0df3d86b2819");
  }
}
