// Stand-in for the older node editor's SDK: a parameter holding booleans.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Boolean : GH_PersistentParam<GH_Boolean>
  {
    public Param_Boolean() : base("Boolean", "Boolean", "Contains a collection of booleans", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("ee259b43-9bb9-4889-82e0-88b2514235e7");
  }
}
