// Stand-in for the older node editor's SDK: a parameter holding radial dimension data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_RadialDimension : GH_PersistentParam<GH_RadialDimension>
  {
    public Param_RadialDimension() : base("Radial Dimension", "Radial Dimension", "Contains a collection of radial dimensions", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("7d6996f7-5f0c-521c-95b8-79ec22c7a6ae");
  }
}
