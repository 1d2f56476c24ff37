// Stand-in for the older node editor's SDK: a parameter holding transformations.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Transform : GH_PersistentParam<GH_Transform>
  {
    public Param_Transform() : base("Transform", "Transform", "Contains a collection of transformations", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("28f40e48-e739-4211-91bd-f4aefa5965f8");
  }
}
