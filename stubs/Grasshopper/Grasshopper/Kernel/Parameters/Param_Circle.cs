// Stand-in for the older node editor's SDK: a parameter holding circle data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Circle : GH_PersistentParam<GH_Curve>
  {
    public Param_Circle() : base("Circle", "Circle", "Contains a collection of circles", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("d1028c72-ff86-4057-9eb0-36c687a4d98c");
  }
}
