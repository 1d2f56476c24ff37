// Stand-in for the older node editor's SDK: a parameter holding meshes.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Mesh : GH_PersistentParam<GH_Mesh>
  {
    public Param_Mesh() : base("Mesh", "Mesh", "Contains a collection of meshes", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("1e936df3-0eea-4246-8549-514cb8862b7a");
  }
}
