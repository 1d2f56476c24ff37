// Stand-in for the older node editor's SDK: a parameter holding text.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_String : GH_PersistentParam<GH_String>
  {
    public Param_String() : base("String", "String", "Contains a collection of text", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("c2647bd0-91e5-4fdb-8dd1-9e65bd8a6817");
  }
}
