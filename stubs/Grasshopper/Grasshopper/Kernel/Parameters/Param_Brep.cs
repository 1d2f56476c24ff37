// Stand-in for the older node editor's SDK: a parameter holding breps.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Brep : GH_PersistentParam<GH_Brep>
  {
    public Param_Brep() : base("Brep", "Brep", "Contains a collection of breps", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("919e146f-30ae-4aae-be34-4d72f555e7da");
  }
}
