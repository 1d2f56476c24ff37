using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the Point3d goo hint type.
  /// </summary>
  public sealed class Point3dConverter :
    BaseHintWrapper<GH_Point3dHint, Ghs.Param_Point, Rhino.Geometry.Point3d>
  {
    public Point3dConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
