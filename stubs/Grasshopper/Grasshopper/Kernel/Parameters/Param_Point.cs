// Stand-in for the older node editor's SDK: a parameter holding points.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Point : GH_PersistentParam<GH_Point>
  {
    public Param_Point() : base("Point", "Point", "Contains a collection of points", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("588acffe-819c-4b69-8b4a-b938f0c32af6");
  }
}
