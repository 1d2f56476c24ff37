// Stand-in for the older node editor's SDK: a parameter holding vectors.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Vector : GH_PersistentParam<GH_Vector>
  {
    public Param_Vector() : base("Vector", "Vector", "Contains a collection of vectors", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("16ef3e75-e315-4899-b531-d3166b42dac9");
  }
}
