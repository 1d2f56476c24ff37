// Stand-in for the older node editor's SDK: a parameter holding circle data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Circle : GH_PersistentParam<GH_Curve>
  {
    public Param_Circle() : base("Circle", "Circle", "Contains a collection of circles", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("3704f0f1-661d-5c2e-ad3d-4511d711e307");
  }
}
