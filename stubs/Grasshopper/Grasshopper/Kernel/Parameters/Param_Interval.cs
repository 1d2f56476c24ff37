// Stand-in for the older node editor's SDK: a parameter holding domains.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Interval : GH_PersistentParam<GH_Interval>
  {
    public Param_Interval() : base("Interval", "Interval", "Contains a collection of domains", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("15b7afe5-d0d0-43e1-b894-34fcfe3be384");
  }
}
