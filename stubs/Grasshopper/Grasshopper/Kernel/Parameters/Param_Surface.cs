// Stand-in for the older node editor's SDK: a parameter holding surface data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Surface : GH_PersistentParam<GH_Surface>
  {
    public Param_Surface() : base("Surface", "Surface", "Contains a collection of surfaces", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("2061c1d5-7141-54e2-bef2-f27007636920");
  }
}
