// Stand-in for the older node editor's SDK: the type hint PointCloud (data cast to Rhino.Geometry.PointCloud).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_PointCloudHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("933ed846-c657-4335-a83a-c7df622c8d45");
    public string TypeName => "PointCloud";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.PointCloud>(data, out target);
  }
}
