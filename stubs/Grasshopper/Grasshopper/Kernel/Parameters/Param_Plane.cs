// Stand-in for the older node editor's SDK: a parameter holding planes.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Plane : GH_PersistentParam<GH_Plane>
  {
    public Param_Plane() : base("Plane", "Plane", "Contains a collection of planes", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("4f8984c4-7c7a-4d69-b0a2-183cbb330d20");
  }
}
