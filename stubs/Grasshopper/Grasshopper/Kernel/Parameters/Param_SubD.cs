// Stand-in for the older node editor's SDK: a parameter holding SubDs.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_SubD : GH_PersistentParam<GH_SubD>
  {
    public Param_SubD() : base("SubD", "SubD", "Contains a collection of SubDs", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("89cd1a12-0007-4581-99ba-66578665e610");
  }
}
