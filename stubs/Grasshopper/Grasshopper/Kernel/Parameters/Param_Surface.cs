// Stand-in for the older node editor's SDK: a parameter holding surface data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Surface : GH_PersistentParam<GH_Surface>
  {
    public Param_Surface() : base("Surface", "Surface", "Contains a collection of surfaces", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("deaf8653-5528-4286-807c-3de8b8dad781");
  }
}
