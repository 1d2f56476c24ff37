// Stand-in for the older node editor's SDK: a parameter holding points.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Point : GH_PersistentParam<GH_Point>
  {
    public Param_Point() : base("Point", "Point", "Contains a collection of points", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("fbac3e32-f100-4292-8692-77240a42fd1a");
  }
}
