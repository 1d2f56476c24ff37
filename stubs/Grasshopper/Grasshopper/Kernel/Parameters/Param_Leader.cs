// Stand-in for the older node editor's SDK: a parameter holding leader data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Leader : GH_PersistentParam<GH_Leader>
  {
    public Param_Leader() : base("Leader", "Leader", "Contains a collection of leaders", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("4a5b7884-cce6-5c60-958d-4e9ca3fb73d0");
  }
}
