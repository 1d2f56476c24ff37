// Stand-in for the older node editor's SDK: a parameter holding text.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_String : GH_PersistentParam<GH_String>
  {
    public Param_String() : base("String", "String", "Contains a collection of text", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4");
  }
}
