// Stand-in for the older node editor's SDK: a parameter holding rectangle data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Rectangle : GH_PersistentParam<GH_Curve>
  {
    public Param_Rectangle() : base("Rectangle", "Rectangle", "Contains a collection of rectangles", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("0bf794bb-9c28-5438-af4b-62418d9847c6");
  }
}
