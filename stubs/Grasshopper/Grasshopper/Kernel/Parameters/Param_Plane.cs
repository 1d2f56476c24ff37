// Stand-in for the older node editor's SDK: a parameter holding planes.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Plane : GH_PersistentParam<GH_Plane>
  {
    public Param_Plane() : base("Plane", "Plane", "Contains a collection of planes", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("b98dc1b3-5c76-4269-abad-a640a72da6e2");
  }
}
