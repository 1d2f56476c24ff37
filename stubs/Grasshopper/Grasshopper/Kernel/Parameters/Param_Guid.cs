// Stand-in for the older node editor's SDK: a parameter holding guid data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Guid : GH_PersistentParam<GH_Guid>
  {
    public Param_Guid() : base("Guid", "Guid", "Contains a collection of globally unique identifiers", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("faf6e3bb-4c84-4cbf-bd88-6d6a0db5667a");
  }
}
