using Grasshopper.Kernel.Parameters.Hints;
using System;

using Ghs = Grasshopper.Kernel.Parameters;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// Provides a converter that ensures a value is of the GeometryBase goo hint type.
  /// </summary>
  public sealed class GeometryBaseConverter :
    BaseHintWrapper<GH_GeometryBaseHint, Ghs.Param_Geometry, Rhino.Geometry.GeometryBase>
  {
    public GeometryBaseConverter() :
      base("Rhino", default(Guid), null, null)
    {
    }
  }
}
