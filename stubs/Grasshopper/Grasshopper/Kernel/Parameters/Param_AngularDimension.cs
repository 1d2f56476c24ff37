// Stand-in for the older node editor's SDK: a parameter holding angular dimension data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_AngularDimension : GH_PersistentParam<GH_AngularDimension>
  {
    public Param_AngularDimension() : base("Angular Dimension", "Angular Dimension", "Contains a collection of angular dimensions", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("ea34f378-829f-556e-ab19-058a9afb3a79");
  }
}
