// Stand-in for the older node editor's SDK: a parameter holding ordinate dimension data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_OrdinateDimension : GH_PersistentParam<GH_OrdinateDimension>
  {
    public Param_OrdinateDimension() : base("Ordinate Dimension", "Ordinate Dimension", "Contains a collection of ordinate dimensions", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("7599e9ca-d794-5a63-bdde-de974a015f0c");
  }
}
