// Stand-in for the older node editor's SDK: a parameter holding arc data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_Arc : GH_PersistentParam<GH_Curve>
  {
    public Param_Arc() : base("Arc", "Arc", "Contains a collection of arcs", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("04d3eace-deaa-475e-9e69-8f804d687998");
  }
}
