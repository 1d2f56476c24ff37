// Stand-in for the older node editor's SDK: a parameter holding point cloud data.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_PointCloud : GH_PersistentParam<GH_PointCloud>
  {
    public Param_PointCloud() : base("Point Cloud", "Point Cloud", "Contains a collection of point clouds", "Params", "Geometry") { }

    public override Guid ComponentGuid => new Guid("d24ad8ed-c34b-5588-b2e4-c6f28a9d4031");
  }
}
