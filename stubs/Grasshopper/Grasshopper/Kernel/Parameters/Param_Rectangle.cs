// Stand-in for the older node editor's SDK: a parameter holding rectangle data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Rectangle : GH_PersistentParam<GH_Curve>
  {
    public Param_Rectangle() : base("Rectangle", "Rectangle", "Contains a collection of rectangles", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("abf9c670-5462-4cd8-acb3-f1ab0256dbf3");
  }
}
