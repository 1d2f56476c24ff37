// Stand-in for the older node editor's SDK: a parameter holding breps.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Brep : GH_PersistentParam<GH_Brep>
  {
    public Param_Brep() : base("Brep", "Brep", "Contains a collection of breps", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("a243c2ad-86b5-4db0-9b65-bc9e203be89c");
  }
}
