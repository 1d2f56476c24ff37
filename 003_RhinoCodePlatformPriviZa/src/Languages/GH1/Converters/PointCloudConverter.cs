using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the PointCloud goo hint type.
  /// </summary>
  public sealed class PointCloudConverter :
    BaseHintWrapper<GH_PointCloudHint, Ghs.Param_PointCloud, Rhino.Geometry.PointCloud>
  {
    public PointCloudConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
