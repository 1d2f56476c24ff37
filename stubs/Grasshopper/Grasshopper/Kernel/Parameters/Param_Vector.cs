// Stand-in for the older node editor's SDK: a parameter holding vectors.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Vector : GH_PersistentParam<GH_Vector>
  {
    public Param_Vector() : base("Vector", "Vector", "Contains a collection of vectors", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("9c4f2522-6b5a-4cc5-8842-612cf892d2bf");
  }
}
