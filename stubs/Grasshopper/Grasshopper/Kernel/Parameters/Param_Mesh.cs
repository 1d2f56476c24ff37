// Stand-in for the older node editor's SDK: a parameter holding meshes.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Mesh : GH_PersistentParam<GH_Mesh>
  {
    public Param_Mesh() : base("Mesh", "Mesh", "Contains a collection of meshes", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("4bd11b26-f81a-44d0-a0a8-0aa7e1c01755");
  }
}
