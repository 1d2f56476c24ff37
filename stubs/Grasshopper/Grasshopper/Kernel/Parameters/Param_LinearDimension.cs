// Stand-in for the older node editor's SDK: a parameter holding linear dimension data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_LinearDimension : GH_PersistentParam<GH_LinearDimension>
  {
    public Param_LinearDimension() : base("Linear Dimension", "Linear Dimension", "Contains a collection of linear dimensions", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("ad97e09f-a99f-5f97-af70-29868b687e0c");
  }
}
