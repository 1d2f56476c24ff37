// Stand-in for the older node editor's SDK: a parameter holding block instance data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_InstanceReference : GH_PersistentParam<GH_ObjectWrapper>
  {
    public Param_InstanceReference() : base("Block Instance", "Block Instance", "Contains a collection of block instances", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("a5c38ab1-ae49-594b-817a-19f86c0a32c4");
  }
}
