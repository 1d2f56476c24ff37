// Stand-in for the older node editor's SDK: a parameter holding extrusion data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Extrusion : GH_PersistentParam<GH_Extrusion>
  {
    public Param_Extrusion() : base("Extrusion", "Extrusion", "Contains a collection of extrusions", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("2a9a7551-2738-5ad9-9638-037825702ee5");
  }
}
